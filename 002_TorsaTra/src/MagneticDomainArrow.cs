/*
 * Shows one magnetic domain as an arrow: the caller sets magnetization and strength, then calls
 * UpdateVisual to apply them.
 */
using UnityEngine;

public class MagneticDomainArrow : MonoBehaviour
{
    [HideInInspector] public int domainID;
    [HideInInspector] public Vector3 magnetization;
    [HideInInspector] public float strength;

    [Header("Visual")]
    [SerializeField] private float minLength = 0.15f;
    [SerializeField] private float maxLength = 0.6f;

    private Renderer rend;

    private void Awake()
    {
        rend = GetComponentInChildren<Renderer>();
    }

    public void UpdateVisual()
    {
        // A near-zero vector keeps the previous rotation, because it has no direction.
        if (magnetization.sqrMagnitude > 0.0001f)
            transform.localRotation = Quaternion.LookRotation(magnetization);

        // Lerp clamps strength to 0–1; for example, 0.5 gives a length of 0.375, and the color is
        // halfway from gray to red.
        float length = Mathf.Lerp(minLength, maxLength, strength);
        transform.localScale = new Vector3(1f, 1f, length);

        if (rend)
        {
            rend.material.color =
                Color.Lerp(Color.gray, Color.red, strength);
        }
    }
}
