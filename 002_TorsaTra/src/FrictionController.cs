/*
 * Shows one of four friction scenes at a time and keeps the scene lighting to match. Each Show
 * method deactivates the other three scene objects, activates its own and records it in
 * currentState. OnEnable replays currentState, so the last scene shown comes back when the
 * component is re-enabled. The fluid scene uses the ocean light instead of the global one, and
 * every other path, OnDisable included, turns the ocean light off and the global light back on.
 */
using UnityEngine;

public class FrictionController : MonoBehaviour
{
    public UnityEngine.GameObject staticFrictionGO, slidingFrictionGO, rollingFrictionGO, fluidFrictionGO;

    public enum State
    {
        STATIC,
        SLIDING,
        ROLLING,
        FLUID,
    }
    public State currentState;
    public string staticFrictionDefinition;
    public string slidingFrictionDefinition;
    public string rollingFrictionDefinition;
    public string fluidFrictionDefinition;
    public GameObject globalDirectionalLight;
    public GameObject oceanDirectionalLight;
    [SerializeField]
    private SlidingFrictionController slidingFrictionController;
    [SerializeField]
    private RollingFrictionController rollingFrictionController;
    [SerializeField]
    private FluidFrictionController fluidFrictionController;
    /// <summary>
    /// Read-only access to the sub-controllers assigned in the Inspector.
    /// </summary>
    public  SlidingFrictionController SlidingFrictionController { get => slidingFrictionController; }
    public RollingFrictionController RollingFrictionController { get => rollingFrictionController;  }
    public  FluidFrictionController FluidFrictionController { get => fluidFrictionController;  }

    private void OnEnable()
    {
        // A State value outside the four cases shows nothing and leaves every scene object as it
        // is.
        switch (currentState)
        {
            case State.STATIC:
                ShowStaticFriction();
                break;
            case State.SLIDING:
                ShowSlidingFriction();
                break;
            case State.ROLLING:
                ShowRollingFriction();
                break;
            case State.FLUID:
                ShowFluidFriction();
                break;
        }
    }

    public void ShowStaticFriction()
    {
        EnableGlobalLight();
        slidingFrictionGO.SetActive(false);
        rollingFrictionGO.SetActive(false);
        fluidFrictionGO.SetActive(false);
        staticFrictionGO.SetActive(true);
		
        currentState = State.STATIC;
    }

    public void ShowSlidingFriction()
    {
        EnableGlobalLight();
        staticFrictionGO.SetActive(false);
        rollingFrictionGO.SetActive(false);
        fluidFrictionGO.SetActive(false);
        slidingFrictionGO.SetActive(true);

        currentState = State.SLIDING;
    }

    public void ShowRollingFriction()
    {
        EnableGlobalLight();
        staticFrictionGO.SetActive(false);
        slidingFrictionGO.SetActive(false);
        fluidFrictionGO.SetActive(false);
        rollingFrictionGO.SetActive(true);

        currentState = State.ROLLING;
    }

    public void ShowFluidFriction()
    {
        // Disable the Global Directional Light and enable the Ocean Directional Light
        if (globalDirectionalLight != null)
        {
            // The global light may be left unassigned and is switched only when present, while the
            // ocean light is switched without a check.
            globalDirectionalLight.SetActive(false);
        }
        oceanDirectionalLight.SetActive(true);

        // Disable other friction state GameObjects
        staticFrictionGO.SetActive(false);
        slidingFrictionGO.SetActive(false);
        rollingFrictionGO.SetActive(false);
        fluidFrictionGO.SetActive(true);

        currentState = State.FLUID;
    }

    private void OnDisable()
    {
        EnableGlobalLight();
    }

    private void EnableGlobalLight()
    {
        // The ocean light is turned off before the null check, so it goes dark even when no global
        // light is assigned.
        oceanDirectionalLight.SetActive(false);
        if (globalDirectionalLight == null)
        {
            return;
        }
        globalDirectionalLight.SetActive(true);
    }
}
