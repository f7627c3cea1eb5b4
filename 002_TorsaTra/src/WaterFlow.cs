/*
 * Moves the object along its x axis at flowRate per second, resetting it to the local origin once
 * local x reaches 6.
 */
using UnityEngine;

public class WaterFlow : MonoBehaviour
{
    public float flowRate = 1f;

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (transform.localPosition.x >= 6f) transform.localPosition = Vector3.zero;
        transform.Translate(Vector3.right * flowRate * Time.deltaTime);
    }
}
