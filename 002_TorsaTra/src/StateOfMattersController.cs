using UnityEngine;

/// <summary>
/// Holds no behaviour.
/// </summary>
public class StateOfMattersController : MonoBehaviour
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
