using UnityEngine;

/// <summary>
/// A component with empty lifecycle methods that does nothing yet.
/// </summary>
public class ThrowBallController : MonoBehaviour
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
