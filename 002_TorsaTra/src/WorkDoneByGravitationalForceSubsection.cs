/*
 * Shows one of four topic panels at a time and records it in currentState, whose values 0 to 3
 * line up with topics 1 to 4; each ShowTopic method sets the state, deactivates the other three
 * panels and then activates its own. The four simulation controllers are held as fields and are
 * not called in this class.
 */
using PhysicsSubject;
using UnityEngine;

public class WorkDoneByGravitationalForceSubsection : MonoBehaviour
{
    public GameObject topic1GO;
    public GameObject topic2GO;
    public GameObject topic3GO;
    public GameObject topic4GO;

    public FallingObjectController fallingObjectController;
    public ObjectLiftingUpController liftingUpController;
    public InclinedPlaneSlideDownController inclinedPlaneSlideDownController;
    public WorkByGravitationalForceController workByGravitationalForceController;


    public enum State
    {
        /// <summary>
        /// With explicit values, the state can be cast to or from a zero-based topic index.
        /// </summary>
        FALL_DOWN = 0,
        LIFT_UP = 1,
        INCLINED = 2,
        GRAVITY = 3
    }

    public State currentState;

    public void ShowTopic1()
    {
        currentState = State.FALL_DOWN;

        topic2GO.SetActive(false);
        topic3GO.SetActive(false);
        topic4GO.SetActive(false);

        topic1GO.SetActive(true);

    }

    public void ShowTopic2()
    {

        currentState = State.LIFT_UP;

        topic1GO.SetActive(false);
        topic3GO.SetActive(false);
        topic4GO.SetActive(false);

        topic2GO.SetActive(true);

    }

    public void ShowTopic3()
    {

        currentState = State.INCLINED;

        topic1GO.SetActive(false);
        topic2GO.SetActive(false);
        topic4GO.SetActive(false);

        topic3GO.SetActive(true);

    }

    public void ShowTopic4()
    {

        currentState = State.GRAVITY;
        topic1GO.SetActive(false);
        topic2GO.SetActive(false);
        topic3GO.SetActive(false);

        topic4GO.SetActive(true);
    }
}
