using UnityEngine;

/// <summary>
/// Empty MonoBehaviour; it has no effect on the scene yet.
/// </summary>
public class ResultScreen : MonoBehaviour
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
