/*
 * Fires the HeatEnter or HeatExit animator trigger from the GasThermometer's heat events.
 */
using UnityEngine;

public class GasThermometerController : MonoBehaviour
{
    public GasThermometer gasThermometer;
    public Animator anim;

    private void OnEnable()
    {
        gasThermometer.OnHeat += OnGasThemrmometerHeat;
        // Rebind followed by Update(0) returns the animator to its default pose on every enable.
        anim.StopPlayback();
        anim.Rebind();
        anim.Update(0);
    }

    private void OnDisable()
    {
        gasThermometer.OnHeat -= OnGasThemrmometerHeat;
    }

    private void OnGasThemrmometerHeat(bool heat)
    {
        if(heat)
        {
            anim.SetTrigger("HeatEnter");
        }
        else
        {
            anim.SetTrigger("HeatExit");
        }
    }
}
