/*
 * Plays or pauses the hammer's Animator by setting its speed to 1 or 0 and tracks the state in
 * hammering. Start pauses the animation, so it stays still until StartHammering or
 * StartStopCurrent runs. The context menu entries call the same methods from the inspector.
 */
using UnityEngine;

public class Sec3MechanicalEquivalentofHeatController : MonoBehaviour {
    public string definition;
    public string heatDef;
    public string joulDef;
    public string caloryDef;
    public string specificHeatDef;

    public Transform hammer;

    [Header("Hammer Timing")]
    public float duration = 5f;

    Animator anim;
    bool hammering;

    void Start() {
        anim = hammer.GetComponent<Animator>();
        anim.speed = 0f; 
    }

    /// <summary>
    /// Toggles the state and returns the new value.
    /// </summary>
    public bool StartStopCurrent() {
        if (!hammering) {
            StartHammering();
            hammering = true;
        }
        else {
            StopHammering();
            hammering = false;
        }
        return hammering;
    }

    [ContextMenu("StartHammering")]
    public void StartHammering() {
        hammering = true;
        anim.speed = 1f;
    }


    [ContextMenu("StopHammering")]
    public void StopHammering() {
        hammering = false;
        anim.speed = 0f;
    }


    public bool IsHammering => hammering;
}
