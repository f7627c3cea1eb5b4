/*
 * Switches between spatial and temporal content by deactivating one object before activating the
 * other; the definition strings are only stored fields.
 */
using UnityEngine;

public class PeriodicityController : MonoBehaviour
{
    public GameObject spatialContents;
    public GameObject temporalContents;
    public string definition;
    public string spatialPeriodicityDefinition;
    public string temporalPeriodicityDefinition;

    public void ShowSpatialContents()
    {
        temporalContents.SetActive(false);
        spatialContents.SetActive(true);
    }

    public void ShowTemporalContents()
    {
        spatialContents.SetActive(false);
        temporalContents.SetActive(true);
    }
}
