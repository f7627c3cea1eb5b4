/*
 * Drives the velocity and speed scene. It starts and stops the PhysicsCar and keeps the info
 * button's topic in step with isVelocity. In speed mode it asks the car for a random new direction
 * every autoRotateInterval seconds while the car runs, and a direction change reported by the car
 * switches the scene into speed mode.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class Section2Controller : MonoBehaviour
{
    public GameObject carGO;
    private PhysicsCar car;
    public UIDocument infoDoc;
    private UnityEngine.UIElements.Button infoButton;
    public Vector3 initCarPosition;
    public Vector3 initCarRotation;
    public string velocityDefinition;
    public string speedDefinition;

    public string currentTopic = "বেগ";

    private float currentTime;
    public float autoRotateInterval = 2f;

    public volatile bool isVelocity = true;

    void OnEnable()
    {
        car = carGO.GetComponent<PhysicsCar>();
        // Added on enable and removed in OnDisable, so repeated enables do not stack handlers.
        car.OnDirectionChange += OnCarChangeItsDirection;

        infoButton = infoDoc.rootVisualElement.Q<UnityEngine.UIElements.Button>("infoButton");
        infoButton.text = currentTopic;
    }

    void Update()
    {
        if (!isVelocity && car.started)
        {
            currentTime += Time.deltaTime;
            // Time only builds up in speed mode while the car runs; with the default 2, a turn
            // comes every 2 s of running, and the count drops to 0 rather than keeping the excess.
            if (currentTime >= autoRotateInterval)
            {
                car.UpdateDirectionRandomly();
                currentTime = 0;
            }
        }
    }

    public void StartCar()
    {
        car.StartCar();
    }

    public void StopCar()
    {
        car.StopCar();
    }

    private void OnCarChangeItsDirection()
    {
        currentTopic = "দ্রুতি";
        infoButton.text = currentTopic;
        isVelocity = false;
    }

    void OnDisable()
    {
        car.OnDirectionChange -= OnCarChangeItsDirection;
    }

    internal void ResetSimulation()
    {
        StopCar();

        currentTopic = "বেগ";
        infoButton.text = currentTopic;

        carGO.transform.position = initCarPosition;
        carGO.transform.rotation = Quaternion.Euler(initCarRotation);
    }

    public void SetVelocityOrSpeed(bool velocity)
    {
        currentTopic = velocity ? "বেগ": "দ্রুতি";
        infoButton.text = currentTopic;
        isVelocity = velocity;

        // The car is marked for rotation only in speed mode.
        car.selectedToRotate = (!velocity);
    }
}
