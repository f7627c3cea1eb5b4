/*
 * Raises OnHeat with true when a collider tagged Burner enters its trigger, and with false when it
 * leaves. It also grows or shrinks a scale object's x in fixed steps between two limits.
 */
using System;
using UnityEngine;

public class Thermometer : MonoBehaviour
{
    public GameObject scale;

    public float scaleUpValue = 1.45f;
    public float scaleDownValue = 1f;

    public float scaleStep = 0.1f;
    public float scaleDelay = 0.1f;

    public event Action<bool> OnHeat;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Burner"))
        {
            OnHeat?.Invoke(true);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Burner"))
        {
            OnHeat?.Invoke(false);
        }
    }

    /// <summary>
    /// With the defaults, x rises from 1.0 by 0.1 up to 1.4, because another step would pass 1.45.
    /// The y and z scales are reset to 1.
    /// </summary>
    public void ScaleUp()
    {
        if (scale.transform.localScale.x + scaleStep <= scaleUpValue)
        {
            scale.transform.localScale = new Vector3(scale.transform.localScale.x + scaleStep, 1, 1);
        }
    }
    public void ScaleDown()
    {
        if (scale.transform.localScale.x - scaleStep >= scaleDownValue)
        {
            scale.transform.localScale = new Vector3(scale.transform.localScale.x - scaleStep, 1, 1);
        }
    }
}
