/*
 * Owns a runtime instance of a gas simulation prefab and passes three toggles through to its
 * constant-volume and constant-pressure flags. The instance is created on enable, destroyed on
 * disable and replaced on reset. The toggle listeners are added and removed with the same
 * enable/disable pairing. Pausing sets the global Time.timeScale, so OnDisable restores it to 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class RelationAmongHeatInternalEnergyAndWork : MonoBehaviour
{
    public GameObject gasPropertiesPrefab;
    private GameObject gasPropertiesGO;
    private GasProperties gasProperties;

    public Toggle[] constantToggles;

    /// <summary>
    /// Needs at least three toggles, in the order none, constant volume, constant pressure.
    /// </summary>
    private void OnEnable()
    {
        gasPropertiesGO = Instantiate(gasPropertiesPrefab);
        gasProperties = gasPropertiesGO.GetComponent<GasProperties>();

        constantToggles[0].onValueChanged.AddListener(OnNoneSelected);
        constantToggles[1].onValueChanged.AddListener(OnConstantVolume);
        constantToggles[2].onValueChanged.AddListener(OnConstantPressure);
    }

    private void OnConstantPressure(bool isOn)
    {
        SetPressureConstant(isOn);
    }

    private void OnConstantVolume(bool isOn)
    {
        SetVolumeConstant(isOn);
    }

    /// <summary>
    /// Only switching "none" on clears both flags; switching it off changes nothing.
    /// </summary>
    private void OnNoneSelected(bool isOn)
    {
        if (isOn)
        {
            SetPressureConstant(false);
            SetVolumeConstant(false);
        }
    }

    private void OnDisable()
    {
        if (gasPropertiesGO != null)
        {
            gasProperties = null;
            Destroy(gasPropertiesGO);
        }

        Time.timeScale = 1f;

        constantToggles[0].onValueChanged.RemoveListener(OnNoneSelected);
        constantToggles[1].onValueChanged.RemoveListener(OnConstantVolume);
        constantToggles[2].onValueChanged.RemoveListener(OnConstantPressure);
    }

    public void PauseSimulation()
    {
        Time.timeScale = 0f;
    }

    public void ResumeSimulation()
    {
        Time.timeScale = 1f;
    }

    /// <summary>
    /// The new instance starts with the prefab's own flag values, and the toggles are not applied
    /// to it again.
    /// </summary>
    public void ResetSimulation()
    {
        if (gasPropertiesGO != null)
        {
            gasProperties = null;
            Destroy(gasPropertiesGO);
        }

        gasPropertiesGO = Instantiate(gasPropertiesPrefab);
        gasProperties = gasPropertiesGO.GetComponent<GasProperties>();
    }

    /// <summary>
    /// Calls made while no instance exists are ignored.
    /// </summary>
    public void SetVolumeConstant(bool enabled)
    {
        if (gasProperties != null)
            gasProperties.volumeConstant = enabled;
    }

    public void SetPressureConstant(bool enabled)
    {
        if (gasProperties != null)
            gasProperties.pressureConstant = enabled;
    }
}
