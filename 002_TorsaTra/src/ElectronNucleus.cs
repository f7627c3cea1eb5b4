using UnityEngine;

/// <summary>
/// Holds no behaviour; it only serves as a component type to place on a nucleus object.
/// </summary>
public class ElectronNucleus : MonoBehaviour
{
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
