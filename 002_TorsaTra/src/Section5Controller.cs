/*
 * Moves a car along x with x = x0 + v0·t + ½·a·t² and v = v0 + a·t, sweeping t back and forth
 * between tMin and tMax. FixedUpdate advances t in steps of at least deltaT, places the car,
 * pushes the new velocity into PhysicsCar and raises OnPositionUpdate. When the velocity changes
 * sign, it pauses the sweep and runs a coroutine that turns the car 180° before resuming. The
 * setters for x0, v0, a and t feed GetX and GetV.
 */
using DPhysX.Utils;
using System;
using UnityEngine;

public class Section5Controller : MonoBehaviour
{
    public float carSpeed = 10f;       // Speed of the car
    public GameObject car;             // The car object
    public float deltaT = 0.01f;       // Time step for the simulation

    public Vector3 targetRotation = new Vector3(0, 180, 0); // Desired relative rotation (180° around the Y-axis)
    public float rotationSpeed = 15f;   // Speed of rotation
    public Vector3 initialRotation;

    int tDirection = 1;
    PhysicsCar physicsCar;

    float a = 0;

    public float t = 0;
    public float x0 = 0;
    public float v0 = 0;

    public bool simulate = false;
    public bool simulationPaused = false;
    public bool rotating = false;

    float timeCounter = 0;
    public float rotationDuration = 2f; // Total duration for the rotation in seconds
    public float simulationStepSize = 0.1f;
    public float tMin = -9.75f;
    public float tMax = 9.75f;
    public string accelerationDefinition;
    public string decelerationDefinition;

    // plane reposition
    public GameObject plane;
    public Vector3 planeInitPosition;

    public event Action<float> OnPositionUpdate;

    void Start()
    {
        physicsCar = car.GetComponent<PhysicsCar>();
        // On each boundary trigger from the car, the plane is shifted 1000 units along x.
        physicsCar.OnTriggerBoundary += () => { 
            plane.transform.position = new Vector3(plane.transform.position.x + 1000, plane.transform.position.y, plane.transform.position.z); 
        };
    }

    void FixedUpdate()
    {
        if (simulate && !simulationPaused)
        {
            // Frame time accumulates until it reaches deltaT. The whole accumulated amount is then
            // added to t, so a step can slightly exceed deltaT.
            timeCounter += Time.deltaTime;
            if (timeCounter >= deltaT)
            {
                // Position comes from t before t advances, so the car trails the reported t by one
                // step.
                car.transform.position = new Vector3(GetX(), car.transform.position.y, car.transform.position.z);
                t += (tDirection * timeCounter);
                OnPositionUpdate?.Invoke(t);
                // For example, t reaching 9.76 sets tDirection to -1, so later steps shrink t.
                if (t >= tMax)
                {
                    tDirection = -1;
                    PhysicsCar.OnCarDirectionChanged?.Invoke(Direction.OPPOSITE);
                }
                else if(t <= tMin)
                {
                    tDirection = 1;
                    PhysicsCar.OnCarDirectionChanged?.Invoke(Direction.SAME);
                }
                timeCounter = 0;
                float newVelocity = GetV();
                
                // A sign difference between the new velocity and the car's current one means the
                // car must turn around. With v0 = 5 and a = -1 this fires once t passes 5.
                if((newVelocity < 0 && physicsCar.GetVelocity() >= 0) || (newVelocity >= 0 && physicsCar.GetVelocity() < 0))
                {
                    rotating = true;
                    simulationPaused = true;
                }
                
                physicsCar.SetVelocity(newVelocity);
            }
        }

        // The flag is cleared at once, so the coroutine starts a single time per flip. The
        // coroutine lifts the pause when it finishes.
        if (rotating)
        {
            StartCoroutine(RotateToTarget());
            rotating = false;
        }
    }

    public void SetInitPosition(float s)
    {
        x0 = s;
        car.transform.position = new Vector3(s, car.transform.position.y, car.transform.position.z);
    }

    public void SetInitVelocity(float v0)
    {
        this.v0 = v0;
        if (physicsCar != null)
        {
            // Flips the car when the new initial velocity has a different sign from its current
            // one. This is skipped until Start has cached PhysicsCar.
            if ((v0 >= 0 && physicsCar.GetVelocity() < 0) || (v0 < 0 && physicsCar.GetVelocity() >= 0))
            {
                car.transform.Rotate(Vector3.up, 180);

            }
            physicsCar.SetVelocity(PhysicsUtils.GetVelocityInMeterPerSecond(v0));
        }
    }

    public void SetAcceleration(float a)
    {
        this.a = a;
    }

    public void SetTime(float time)
    {
        t = time;
    }

    public float GetV()
    {
        return v0 + t * a;
    }

    public float GetX()
    {
        return x0 + v0 * t + 0.5f * a * t * t;
    }

    public void StartSimulation()
    {
        simulate = true;
        PhysicsCar.OnCarStarted?.Invoke();
    }

    public void StopSimulation()
    {
        simulate = false;
        PhysicsCar.OnCarStopped?.Invoke();
    }

    private System.Collections.IEnumerator RotateToTarget()
    {
        Quaternion initialRotation = car.transform.rotation;
        // The target is relative to the current rotation, so each run adds another turn, 180°
        // about Y by default.
        Quaternion targetQuaternion = initialRotation * Quaternion.Euler(targetRotation);
        float elapsedTime = 0f;

        while (elapsedTime < rotationDuration)
        {
            car.transform.rotation = Quaternion.Lerp(initialRotation, targetQuaternion, elapsedTime / rotationDuration);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        // Snaps to the exact target, because the last Lerp factor stays below 1.
        car.transform.rotation = targetQuaternion;
        simulationPaused = false;
    }

    public void UpdatePositionEveryStep()
    {
        if (!rotating)
        {
            car.transform.position = new Vector3(GetX(), car.transform.position.y, car.transform.position.z);
            if (!simulate)
            {
                // Outside the running simulation this adds whatever timeCounter last held, and it
                // reverses at the bounds without raising direction events.
                t += (tDirection * timeCounter);
            }
            if (t >= tMax)
            {
                tDirection = -1;
            }
            else if (t <= tMin)
            {
                tDirection = 1;
            }
            if ((GetV() < 0 && physicsCar.GetVelocity() >= 0) || (GetV() >= 0 && physicsCar.GetVelocity() < 0))
            {
                if (simulate)
                {
                    simulationPaused = true;
                }
                rotating = true;
            }
            physicsCar.SetVelocity(GetV());
        }
    }

    internal void ResetPlanePosition()
    {
        // Moves the plane back to its stored start position.
        plane.transform.position = planeInitPosition;
        car.transform.rotation = Quaternion.Euler(initialRotation);
    }
}
