/*
 * Keeps three Oscillations components on one amplitude and angular frequency and toggles the graph
 * objects. Update pushes a and w to all three every frame, so a value from UpdateAmplitude, SetW
 * or the inspector reaches them by the next frame. Each OnOff method only sets one object's active
 * state.
 */
using UnityEngine;

public class OscillationsController : MonoBehaviour
{
    [Range(0f, 1.5f)]
    public float a = 1f;
    [Range(.8f, 1.5f)]
    public float w = 1.4f;
    public GameObject positionGraphGO;
    public GameObject velocityGraphGO;
    public GameObject accelerationGraphGO;
    public GameObject graphGO;
    public Oscillations positionOscillation;
    public Oscillations velocityOscillation;
    public Oscillations accelerationOscillation;
    public string definition;

    private void Update()
    {
        positionOscillation.SetAmplitude(a);
        positionOscillation.SetW(w);
        velocityOscillation.SetAmplitude(a);
        velocityOscillation.SetW(w);
        accelerationOscillation.SetAmplitude(a);
        accelerationOscillation.SetW(w);
    }

    /// <summary>
    /// Range limits only the inspector slider, so values passed here are not clamped.
    /// </summary>
    public void UpdateAmplitude(float a)
    {
        this.a = a;
    }

    public void SetW(float w)
    {
        this.w = w;
    }

    public void GraphOnOff(bool active)
    {
        graphGO.SetActive(active);
    }

    public void PositionGraphOnOff(bool active)
    {
        positionGraphGO.SetActive(active);
    }

    public void VelocityGraphOnOff(bool active)
    {
        velocityGraphGO.SetActive(active);
    }

    public void AccelerationGraphOnOff(bool active)
    {
        accelerationGraphGO.SetActive(active);
    }
}
