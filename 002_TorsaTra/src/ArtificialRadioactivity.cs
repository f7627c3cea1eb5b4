using UnityEngine;

/// <summary>
/// Empty placeholder component with no behaviour yet.
/// </summary>
public class ArtificialRadioactivity : MonoBehaviour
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
