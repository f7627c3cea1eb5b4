/*
 * Shows exactly one sub-section GameObject, chosen by the enum value, and deactivates every other
 * entry in the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class FreeandForcedVibrationsController : MonoBehaviour
{
    [Space]
    public string freeDefinition;
    public string forcedDefinition;
    [SerializeField] private Transform pointTransformPrefab;

    [SerializeField] List<GameObject> subSection;

    [SerializeField] FreeForceVibrationState freeForceVibrationState;

    public void SetCurrentSubSection(FreeForceVibrationState currentStates)
    {

        foreach (GameObject go in subSection)
        {
            go.SetActive(false);
        }
        freeForceVibrationState = currentStates;
        // The enum's integer value indexes the list, so enum order must match list order. A value
        // past the end throws ArgumentOutOfRangeException.
        subSection[(int)currentStates].SetActive(true);
    }   

}
