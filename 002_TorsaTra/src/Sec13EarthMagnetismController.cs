using UnityEngine;

/// <summary>
/// Has no behaviour; it only lets the lesson be set up as a component.
/// </summary>
public class Sec13EarthMagnetismController : MonoBehaviour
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
