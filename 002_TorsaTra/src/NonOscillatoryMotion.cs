/*
 * Shows one of four motion sections on request. Each Show method turns the other three objects off
 * before turning its own on, so after any call exactly one section is active. Disabling this
 * component hides all four, so none is visible on re-enable until a Show method runs. The four
 * definition strings are only stored as fields.
 */
using UnityEngine;

public class NonOscillatoryMotion : MonoBehaviour
{
    public GameObject rotationalMotionGO;
    public GameObject linearMotionGO;
    public GameObject translationMotionGO;
    public GameObject circularMotionGO;
    public string rotationalMotionDefinition;
    public string linearMotionDefinition;
    public string translationMotionDefinition;
    public string circularMotionDefinition;

    public void ShowRotationalMotionSection()
    {
        linearMotionGO.SetActive(false);
        translationMotionGO.SetActive(false);
        circularMotionGO.SetActive(false);
        rotationalMotionGO.SetActive(true);
    }

    public void ShowLinearMotionSection()
    {
        rotationalMotionGO.SetActive(false);
        translationMotionGO.SetActive(false);
        circularMotionGO.SetActive(false);
        linearMotionGO.SetActive(true);
    }

    public void ShowTranslationMotionSection()
    {
        rotationalMotionGO.SetActive(false);
        linearMotionGO.SetActive(false);
        circularMotionGO.SetActive(false);
        translationMotionGO.SetActive(true);
    }

    public void ShowCircularMotionSection()
    {
        rotationalMotionGO.SetActive(false);
        linearMotionGO.SetActive(false);
        translationMotionGO.SetActive(false);
        circularMotionGO.SetActive(true);
    }

    /// <summary>
    /// Fires whenever the component or its object is disabled, so the sections must still exist at
    /// that point.
    /// </summary>
    private void OnDisable()
    {
        rotationalMotionGO.SetActive(false);
        linearMotionGO.SetActive(false);
        translationMotionGO.SetActive(false);
        circularMotionGO.SetActive(false);
    }
}
