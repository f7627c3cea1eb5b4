/*
 * Forwards scene button actions to the shared GasProperties, and turns the volume handle, the
 * temperature handle and a width object on and off.
 */
using UnityEngine;

/// <summary>
/// This is to be put inside the An Ideal Gas GO
/// </summary>
public class IdealGasController : MonoBehaviour
{
    public GasProperties gasProperties;
    public GameObject volumeHandle;
    public GameObject temperatureHandle;
    public GameObject widthGO;

    public void IncrementHeavyGasBy1()
    {
        // Releases one gas particle through GasProperties; the 50 variant releases fifty the same
        // way.
        gasProperties.ReleaseGasByCount(1);
    }

    public void IncrementHeavyGasBy50()
    {
        gasProperties.ReleaseGasByCount(50);
    }

    public void DecrementHeavyGasBy1()
    {

    }

    public void DecrementHeavyGasBy50()
    {
    }

    public void IncrementLightGasBy1()
    {
    }

    public void DecrementLightGasBy1()
    {
    }

    public void IncrementLightGasBy50()
    {
    }

    public void DecrementLightGasBy50()
    {
    }

    public void SetVolumeConstant()
    {
        // Hides only the volume handle, so the temperature handle keeps its current state;
        // SetNothingConstant shows both again.
        volumeHandle.SetActive(false);
    }

    public void SetTemperatureConstant()
    {
        temperatureHandle.SetActive(false);
    }

    public void SetNothingConstant()
    {
        volumeHandle.SetActive(true);
        temperatureHandle.SetActive(true);
    }

    public void ShowHideWidth(bool show)
    {
        widthGO.SetActive(show);
    }

    public void ResetSimulation()
    {
    }
}
