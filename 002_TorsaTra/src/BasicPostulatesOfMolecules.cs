/*
 * Spawns a gas-properties object from a prefab while this component is enabled and destroys it on
 * disable. Callers can pause or resume the whole game through Time.timeScale.
 */
using UnityEngine;
using UnityEngine.UI;

public class BasicPostulatesOfMolecules : MonoBehaviour
{
    public string postulate1;
    public string postulate2;
    public string postulate3;
    public string postulate4;
    public string postulate5;
    public string postulate6;
    public string postulate7;
    
    public GameObject gasPropertiesPrefab;
    GasProperties gasProperties;

    GameObject gasPropertiesGO;
    void Start()
    {
        // Unity runs OnEnable before the first Start, so gasPropertiesGO is already assigned here.
        gasProperties = gasPropertiesGO.GetComponent<GasProperties>();;
    }
    private void OnEnable()
    {
        gasPropertiesGO=Instantiate(gasPropertiesPrefab);
    }
    private void OnDisable()
    {
        // Restores normal time so a pause does not outlast this object.
        Time.timeScale = 1;
        Destroy(gasPropertiesGO);
    }


    public void PauseSimulation()
    {
        Time.timeScale = 0;
    }

    public void ResumeSimulation()
    {
        Time.timeScale = 1;
    }
}
