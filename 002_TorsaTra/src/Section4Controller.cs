/*
 * Places two cars in a same-direction, opposite-direction or free-angle layout and, while they
 * run, reports their relative speed each frame through the event for the current layout. The
 * layout setters apply inspector positions and rotations and set the mode. OnEnable starts in the
 * same-direction layout and caches both PhysicsCar components, which Update reads. StartCars and
 * StopCars start each car and gate the per-frame reports. UpdateAngleBetweenCars turns one car and
 * stores the angle that the free-angle mode uses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Section4Controller : MonoBehaviour
{
    public List<GameObject> cars;
    public List<GameObject> infoPanels;

    public GameObject intersectionPointGO;
    GameObject origin;
    /// <summary>
    /// Chooses the reference car. It sets the sign of the same-direction difference and decides
    /// which car UpdateAngleBetweenCars turns.
    /// </summary>
    public volatile bool isCar2RelativeToCar1 = false;

    public GameObject lineAngle;
    public GameObject lineRelativeVelocity;

    public GameObject relativeVelocityHead;

    public LineRenderer relativeVelocityLine;

    bool simulationStarted = false;

    float relativeAngleInDegrees = 0;

    float car1Speed = 0;
    float car2Speed = 0;

    public Vector3 sameDirectionPosition4Car1;
    public Vector3 sameDirectionPosition4Car2;

    public Vector3 inverseDirectionPosition4Car1;
    public Vector3 inverseDirectionPosition4Car2;

    public Vector3 sameDirectionAngle4Car1;
    public Vector3 sameDirectionAngle4Car2;

    public Vector3 inverseDirectionAngle4Car1;
    public Vector3 inverseDirectionAngle4Car2;

    float adjustYAngle;

    public string relativeVelocityDefinition;

    public event Action<float> OnUpdateAlphaAngle;
    public event Action<float> OnUpdateSameDirectionV;
    public event Action<float> OnUpdateInverseDirectionV;
    public event Action<float> OnUpdateAnyDirectionV;

    Direction direction = Direction.SAME;

    enum Direction
    {
        ANY,
        SAME,
        INVERSE
    }

    PhysicsCar physicsCar1;
    PhysicsCar physicsCar2;
    void OnEnable()
    {
        SetCarsSameDirection();
        direction = Direction.SAME;
        physicsCar1 = cars[0].GetComponent<PhysicsCar>();
        physicsCar2 = cars[1].GetComponent<PhysicsCar>();

        // Read after the same-direction layout is applied, so it holds car 1's yaw in that layout
        // and serves as the zero for UpdateAngleBetweenCars.
        adjustYAngle = cars[0].transform.rotation.eulerAngles.y;
    }

    public void SetCarsSameDirection()
    {
        direction = Direction.SAME;
        cars[0].transform.localPosition = sameDirectionPosition4Car1;
        cars[1].transform.localPosition = sameDirectionPosition4Car2;

        cars[0].transform.rotation = Quaternion.Euler(sameDirectionAngle4Car1);
        cars[1].transform.rotation = Quaternion.Euler(sameDirectionAngle4Car2);
    }

    public void SetCarsInverseDirection()
    {
        direction = Direction.INVERSE;
        cars[0].transform.localPosition = inverseDirectionPosition4Car1;
        cars[1].transform.localPosition = inverseDirectionPosition4Car2;

        cars[0].transform.rotation = Quaternion.Euler(inverseDirectionAngle4Car1);
        cars[1].transform.rotation = Quaternion.Euler(inverseDirectionAngle4Car2);
    }

    private void Update()
    {
        if (simulationStarted)
        {
            if (direction == Direction.ANY)
            {
                // Free-angle mode combines both speeds by the law of cosines, using the last angle
                // that was set.
                float anyV = GetRelativeVectorMagnitude(cars[0].GetComponent<PhysicsCar>().GetVelocity(), cars[1].GetComponent<PhysicsCar>().GetVelocity(), relativeAngleInDegrees, isCar2RelativeToCar1);
                OnUpdateAnyDirectionV?.Invoke(anyV);
            }
            else if (direction == Direction.SAME)
            {
                // Same direction: the speeds subtract and the flag sets the sign. With car 1 at 15
                // and car 2 at 20 this gives 5 when the flag is set and -5 otherwise.
                float v = isCar2RelativeToCar1 ? physicsCar2.GetVelocity() - physicsCar1.GetVelocity() : physicsCar1.GetVelocity() - physicsCar2.GetVelocity();
                OnUpdateSameDirectionV?.Invoke(v);
            }
            else if (direction == Direction.INVERSE)
            {
                // Opposite directions: the speeds add, so 15 and 20 give 35 whatever the flag.
                float vInverse = physicsCar1.GetVelocity() + physicsCar2.GetVelocity();
                OnUpdateInverseDirectionV?.Invoke(vInverse);
            }
        }
    }

    /// <summary>
    /// Updates the angle between both cars in the same quadrant and direction
    /// </summary>
    public void UpdateAngleBetweenCars(float angleDegrees, bool isDecreasing)
    {
        relativeAngleInDegrees = angleDegrees;

        if (isCar2RelativeToCar1)
        {
            // Car 2 turns the opposite way from car 1, and both are offset from the stored
            // baseline yaw.
            cars[1].transform.eulerAngles = new Vector3(0, -angleDegrees + adjustYAngle, 0);
        }
        else
        {
            cars[0].transform.eulerAngles = new Vector3(0, angleDegrees + adjustYAngle, 0);
        }
    }

    private Vector3? FindLineIntersection(Vector3 p1, Vector3 d1, Vector3 p2, Vector3 d2)
    {
        float denominator = d1.x * d2.z - d1.z * d2.x;

        if (Mathf.Approximately(denominator, 0f))
        {
            return null;
        }

        float t = ((p2.x - p1.x) * d2.z - (p2.z - p1.z) * d2.x) / denominator;

        return p1 + t * d1;
    }

    float GetRelativeVectorMagnitude(float v1, float v2, float alphaInDegree, bool isARelativeToB)
    {
        // Uses 180° minus the angle between the cars. With both speeds at 10, an angle of 0 gives
        // 0, 90 gives about 14.14 and 180 gives 20.
        return Mathf.Sqrt(Mathf.Pow(v1, 2) + Mathf.Pow(v2, 2) + 2 * v1 * v2 * Mathf.Cos(Mathf.Deg2Rad * (180 - alphaInDegree)));
    }

    float GetRelativeVectorAngle(float v1, float v2, float alphaInDegree, bool isARelativeToB)
    {
        return Mathf.Atan((v2 * Mathf.Sin(Mathf.Deg2Rad * (180 - alphaInDegree))) / (v1 + (v2 * Mathf.Cos(Mathf.Deg2Rad * (180 - alphaInDegree)))));
    }

    public void StartCars()
    {
        foreach (GameObject b in cars)
        {
            b.GetComponent<PhysicsCar>().StartCar();
        }
        simulationStarted = true;
    }

    internal void StopCars()
    {
        foreach (GameObject b in cars)
        {
            b.GetComponent<PhysicsCar>().StopCar();
        }
        simulationStarted = false;
    }

    public void UpdateSpeed(int velocityKmPerHour, int carIndex)
    {
        // carIndex indexes the cars list, so only 0 and 1 mean anything here. An input of 90 km/h
        // becomes about 25 m/s.
        PhysicsCar car = cars[carIndex].GetComponent<PhysicsCar>();
        float metersPerSecondVelocity = velocityKmPerHour * 0.277778f; // 0.277778 is the conversion factor from km/h to m/s

        car.SetVelocity(metersPerSecondVelocity);
    }

    internal void SetCarsAnyDirection()
    {
        // The mode must be set after this call because the call itself resets it to SAME.
        SetCarsSameDirection();
        direction = Direction.ANY;
    }
}
