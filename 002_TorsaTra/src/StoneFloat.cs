/*
 * Bobs the object between heights -1.3 and -0.7 and, in step, pulses a light on it or a child
 * between intensity 0.3 and 0.9, at a rate set by speed.
 */
using UnityEngine;

public class StoneFloat : MonoBehaviour
{
    public float speed;
    Light light;

    void Start()
    {
        light = GetComponentInChildren<Light>();
    }

    void Update()
    {
        light.intensity = 0.6f + Mathf.Sin(Time.time * speed) * 0.3f;
        transform.position = new Vector3(transform.position.x, -1f + Mathf.Sin(Time.time * speed) * 0.3f, transform.position.z);
    }
}
