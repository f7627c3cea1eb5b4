/*
 * Switches a layered UV scroll between upward and downward rates. It flips an optional flow
 * component to match.
 */
using UnityEngine;

//Smoke value Change
public class SmokeValueChange : MonoBehaviour
{
    [SerializeField] private ScrollingUVs_Layers scrollingUVsLayers;

    [Tooltip("Optional: particle flow driven along the plume. Flips together with the UV scroll.")]
    [SerializeField] private SmokePathFlow smokePathFlow;
    
    public void ScrollPositiveValueChange()
    {
        // Only the V component scrolls, and the two unit rates give opposite directions at the
        // same speed.
        scrollingUVsLayers.uvAnimationRate = new Vector2(0f,1f);
        if (smokePathFlow != null) smokePathFlow.SetFlowDirection(true);
    }

    public void ScrollNagetiveValueChange()
    {
        scrollingUVsLayers.uvAnimationRate = new Vector2(0f,-1f);
        if (smokePathFlow != null) smokePathFlow.SetFlowDirection(false);
    }
}
