/*
 * Switches an electromagnet display between steady and alternating current. Awake records each
 * electricity line's scroll speed as its base. DC restores those bases, while AC runs Oscillate,
 * which scales them by a sine wave every frame. Whenever the sine changes sign, Oscillate calls
 * SetPolarity so that the spawner and arrow charges swap. SetPowerType toggles between the two
 * modes and reports whether AC is now on, and the display starts in DC.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Sec20ElectromagnetController : MonoBehaviour
{
    public string definition;

    [SerializeField]
    private Transform dcTr, acTr;

    [Header("Electricity")]
    [SerializeField]
    private Utilities.TextureScroller[] electricityLines;
    [SerializeField]
    private float[] baseScrollMain;

    [SerializeField] private float oscillationSpeed = 2f;
    private Coroutine oscillationRoutine;

    [Header("Oscillation")]
    [SerializeField]
    private ForceFieldArrow forceFieldArrow;
    [SerializeField]
    private ForceFieldSpawner forceFieldSpawner;

    bool lastPolarityPositive;

    bool powerIsAC = false;

    void Awake()
    {
        // Base speeds must be captured before any oscillation scales them, since StartDCCurrent
        // reads them back from this array to restore the lines.
        baseScrollMain = new float[electricityLines.Length];
        for (int i = 0; i < electricityLines.Length; i++)
        {
            baseScrollMain[i] = electricityLines[i].scrollSpeedY;
        }
    }

    private void Start()
    {
        StartDCCurrent();
    }

    public bool SetPowerType()
    {
        if (!powerIsAC)
        {
            StartACCurrent();
            powerIsAC = true;
        }
        else
        {
            StartDCCurrent();
            powerIsAC = false;
        }

        return powerIsAC;
    }


    [ContextMenu("AC")]
    public void StartACCurrent()
    {
        oscillationRoutine = StartCoroutine(Oscillate());
        acTr.gameObject.SetActive(true);
        dcTr.gameObject.SetActive(false);
    }

    [ContextMenu("DC")]
    public void StartDCCurrent()
    {
        if (oscillationRoutine != null)
        {
            StopCoroutine(oscillationRoutine);
        }

        dcTr.gameObject.SetActive(true);
        acTr.gameObject.SetActive(false);

        for (int i = 0; i < electricityLines.Length; i++)
        {
            electricityLines[i].scrollSpeedY = baseScrollMain[i];
        }
    }

    private IEnumerator Oscillate()
    {
        float t = 0f;

        lastPolarityPositive = true;
        SetPolarity(true);

        while (true)
        {
            // With oscillationSpeed 2, one full sine period takes 2π/2 ≈ 3.14 seconds, so the
            // scroll speed passes through zero and reverses every half period.
            t += Time.deltaTime * oscillationSpeed;

            float sin = Mathf.Sin(t);

            // Move textures
            for (int i = 0; i < electricityLines.Length; i++)
            {
                electricityLines[i].scrollSpeedY =
                    baseScrollMain[i] * sin;
            }

            // A sine of exactly zero counts as positive.
            bool currentPolarityPositive = sin >= 0f;

            if (currentPolarityPositive != lastPolarityPositive)
            {
                SetPolarity(currentPolarityPositive);
                lastPolarityPositive = currentPolarityPositive;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Gives the two charges opposite signs: forward makes index 0 positive and index 1 negative.
    /// Both lists need at least two entries.
    /// </summary>
    void SetPolarity(bool forward)
    {
        forceFieldSpawner.isPositiveCharge[0] = forward;
        forceFieldSpawner.isPositiveCharge[1] = !forward;
        forceFieldArrow.chargePolarity[0] = forward;
        forceFieldArrow.chargePolarity[1] = !forward;
    }
}
