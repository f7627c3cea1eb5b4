using UnityEngine;

/// <summary>
/// Carries no fields, and both lifecycle methods below run no code.
/// </summary>
public class Pistol : MonoBehaviour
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
