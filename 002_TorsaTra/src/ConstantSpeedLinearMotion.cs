using UnityEngine;

/// <summary>
/// Sets the earth and sky back to their start positions when the reset flag is ticked.
/// </summary>
public class ConstantSpeedLinearMotion : MonoBehaviour
{
    public GameObject earth;
    public GameObject sky;
    public Vector3 earthPositionInit;
    public Vector3 skyPositionInit;
    public bool reset;


    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (reset)
        {
            // The flag is cleared first so the reset runs only once per tick.
            reset = false;
            ResetSimulation();
        }
    }

    private void ResetSimulation()
    {
        earth.transform.position = earthPositionInit;
        sky.transform.position = skyPositionInit;
    }
}
