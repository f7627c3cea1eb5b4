/*
 * Adds a constant field with the same value everywhere to MagneticFieldManager while this
 * component is enabled.
 */
using UnityEngine;

public class UniformMagneticField : MonoBehaviour, IMagneticFieldSource
{
    public Vector3 direction = Vector3.right;
    public float strength = 1f;
    public bool fieldOn = true;

    private void OnEnable()
    {
        // Requires MagneticFieldManager.Instance to be set before this component enables.
        MagneticFieldManager.Instance.Register(this);
    }

    private void OnDisable()
    {
        MagneticFieldManager.Instance.Unregister(this);
    }

    public Vector3 GetFieldAt(Vector3 position)
    {
        // Switching the field off keeps the source registered but makes it contribute zero.
        if (!fieldOn) return Vector3.zero;
        // Normalizing means only strength sets the magnitude, whatever the length of direction.
        return direction.normalized * strength;
    }
}
