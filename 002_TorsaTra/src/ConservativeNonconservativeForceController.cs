/*
 * Writes one of two presets into the car's force field, which sets how many impulses the car's
 * next click fires.
 */
using UnityEngine;

public class ConservativeNonconservativeForceController : MonoBehaviour
{
    public ConservativeForceCar conservativeForceCar;
    public float conservativeForce = 110;
    public float nonconservativeForce = 50;

    public string conservativeForceDefinition;
    public string nonconservativeForceDefinition;

    public void SetConservativeForce()
    {
        conservativeForceCar.force = conservativeForce;
    }

    public void SetNonconservativeForce()
    {
        conservativeForceCar.force = nonconservativeForce;
    }
}
