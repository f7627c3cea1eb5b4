/*
 * Drives a comparison of two trains: the left one runs at constant speed, and the right one
 * accelerates and can brake, each with a ball. It copies its parameters into both TrainControllers
 * at Start and again whenever a setter is called. It also starts the trains and drops the balls,
 * resets everything, and passes camera-view and force-vector toggles on. isSimulationRunning and
 * isBrakeApplied mirror train state so that each brake call is matched by one toggle of the right
 * train.
 */
using UnityEngine;

public class SimulationController2 : MonoBehaviour
{
    [Header("Train References")]
    public TrainController leftTrain;
    public TrainController rightTrain;


    [Header("Ball References")]
    public BallController2 leftBall;
    public BallController2 rightBall;

    [Header("Camera References")]
    public CameraControllers2 cameraController;

    [Header("Simulation Parameters")]
    [Tooltip("Constant speed for the inertial train (m/s)")]
    public float inertialTrainSpeed = 5f;
    [Tooltip("Acceleration for the non-inertial train (m/s²)")]
    public float nonInertialTrainAcceleration = 2f;
    [Tooltip("Maximum speed for the non-inertial train (m/s)")]
    public float nonInertialTrainMaxSpeed = 15f;
    [Tooltip("Brake deceleration for the non-inertial train (m/s²)")]
    public float nonInertialTrainBrakeDeceleration = 5f;

    [Header("Simulation State")]
    [SerializeField] private bool isSimulationRunning = false;
    [SerializeField] private bool isBrakeApplied = false;

    void Start()
    {
        // Initialize train parameters
        leftTrain.constantSpeed = inertialTrainSpeed;
        rightTrain.acceleration = nonInertialTrainAcceleration;
        rightTrain.maxSpeed = nonInertialTrainMaxSpeed;
        rightTrain.brakeDeceleration = nonInertialTrainBrakeDeceleration;
    }


    /// <summary>
    /// The method can also be run from the component's context menu in the editor.
    /// </summary>
    [ContextMenu("StartSim")]
    public void StartSimulationAndDropBalls()
    {
        // The trains start only on the first call; later calls only drop the balls again.
        if (!isSimulationRunning)
        {
            leftTrain.StartMovement();
            rightTrain.StartMovement();
            isSimulationRunning = true;
        }

        leftBall.DropBall();
        rightBall.DropBall();
    }

    public void ResetSimulation()
    {
        leftTrain.StopMovement();
        rightTrain.StopMovement();

        // The right train only offers a toggle, so it is flipped only when the brake was applied,
        // which leaves the brake off after a reset.
        if (isBrakeApplied)
        {
            rightTrain.ToggleBrake();
            isBrakeApplied = false;
        }

        leftBall.ResetBall();
        rightBall.ResetBall();

        isSimulationRunning = false;
    }

    public void SetCameraView(bool isInternalView)
    {
        if (isInternalView)
        {
            cameraController.SetViewMode(CameraControllers2.ViewMode.Internal);
        }
        else
        {
            cameraController.SetViewMode(CameraControllers2.ViewMode.External);
        }
    }

    public void SetForceVectorsVisibility(bool showVectors)
    {
        leftBall.ToggleForceVectors(showVectors);
        rightBall.ToggleForceVectors(showVectors);
    }

    public void ToggleBrake() 
    {
        // Ignored before the simulation starts; otherwise the train's brake and the local flag
        // flip together.
        if (isSimulationRunning)
        {
            rightTrain.ToggleBrake();
            isBrakeApplied = !isBrakeApplied;
        }
    }

    public void ApplyBrake()
    {
        // Acts only when the brake is off, so repeated calls cannot toggle it back.
        if (isSimulationRunning && !isBrakeApplied)
        {
            rightTrain.ToggleBrake();
            isBrakeApplied = true;
        }
    }

    public void ReleaseBrake()
    {
        // Acts only when the brake is on, the mirror of ApplyBrake.
        if (isSimulationRunning && isBrakeApplied)
        {
            rightTrain.ToggleBrake();
            isBrakeApplied = false;
        }
    }

    public void SetInertialTrainSpeed(float speed)
    {
        inertialTrainSpeed = speed;
        // Written straight to the train, so a running train uses the new speed from its next
        // physics step.
        leftTrain.constantSpeed = speed;
    }

    public void SetNonInertialTrainParameters(float acceleration, float maxSpeed, float brakeDeceleration)
    {
        nonInertialTrainAcceleration = acceleration;
        nonInertialTrainMaxSpeed = maxSpeed;
        nonInertialTrainBrakeDeceleration = brakeDeceleration;

        // The trains are updated at once, so the new values take effect mid-run.
        rightTrain.acceleration = acceleration;
        rightTrain.maxSpeed = maxSpeed;
        rightTrain.brakeDeceleration = brakeDeceleration;
    }

    public bool IsSimulationRunning()
    {
        return isSimulationRunning;
    }

    public bool IsBrakeApplied()
    {
        return isBrakeApplied;
    }

    public bool IsInInternalView()
    {
        return cameraController.currentViewMode == CameraControllers2.ViewMode.Internal;
    }

    public bool AreForceVectorsVisible()
    {
        // Only the left ball's flag is read; SetForceVectorsVisibility sets both balls to the same
        // value.
        return leftBall.showForceVectors;
    }
}
