/*
 * Controls a set of cars compared side by side. StartCars and StopCars act on every car's
 * PhysicsCar. UpdateSpeed converts a km/h figure to the car's velocity and raises OnUpdateCarSpeed
 * with that car's index. UpdateInfo writes the figure, passed through PhysicsUtils.GetEnToBnNum,
 * into one of two labels, and ResetSimulation stops the cars and restores their saved poses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;
using static UnityEngine.UI.Dropdown;

public class Section3Controller : MonoBehaviour
{
    public List<GameObject> cars;
    public List<GameObject> infoPanels;
    public UIDocument car1InfoDoc;
    public UIDocument car2InfoDoc;
    private UnityEngine.UIElements.Label car1InfoLabel;
    private UnityEngine.UIElements.Label car2InfoLabel;
    public string uniformVelocityDefinition;
    public string nonuniformVelocityDefinition;

    public List<Vector3> initCarPositions;
    public List<Vector3> initCarRotations;
    public event Action<int> OnUpdateCarSpeed;

    void OnEnable()
    {
        car1InfoLabel = car1InfoDoc.rootVisualElement.Q<UnityEngine.UIElements.Label>("infoLabel");
        car2InfoLabel = car2InfoDoc.rootVisualElement.Q<UnityEngine.UIElements.Label>("infoLabelCar2");
    }

    public void StartCars()
    {
        foreach (GameObject car in cars)
        {
            var _car = car.GetComponent<PhysicsCar>();
            _car.StartCar();
        }
    }

    internal void StopCars()
    {
        foreach (GameObject car in cars)
        {
            var _car = car.GetComponent<PhysicsCar>();
            _car.StopCar();
        }
    }

    public void UpdateSpeed(int velocityKmPerHour, int carIndex)
    {
        var _car = cars[carIndex].GetComponent<PhysicsCar>();
        // 0.277778 is 1000 / 3600, turning km/h into m/s: 36 km/h gives about 10.
        var velocity = velocityKmPerHour * .277778f;
        _car.SetVelocity(velocity);

        if (OnUpdateCarSpeed != null)
            OnUpdateCarSpeed(carIndex);
    }

    public void UpdateInfo(int velocity, int carIndex)
    {
        var velocityStr = velocity.ToString();
        var velocityStrBn = PhysicsUtils.GetEnToBnNum(velocityStr);

        // Index 0 writes the first label; any other index writes the second label, with text
        // naming car index + 1.
        if (carIndex == 0)
        {
            car1InfoLabel.text = $"Car {carIndex + 1}: {velocityStrBn} km/h";
        }
        else
        {
            car2InfoLabel.text = $"Car {carIndex + 1}: {velocityStrBn} km/h";
        }
    }

    public void ResetSimulation()
    {
        StopCars();

        // initCarPositions and initCarRotations need at least as many entries as cars, matched by
        // index, or the list indexer throws.
        for (int i = 0; i < cars.Count; i++)
        {
            cars[i].transform.position = initCarPositions[i];
            cars[i].transform.rotation = Quaternion.Euler(initCarRotations[i]);
        }
    }
}
