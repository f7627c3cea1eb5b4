/*
 * Points, scales and tints an arrow to show the summed field of a list of point charges at the
 * arrow's position. LateUpdate recomputes only when the dirty flag is set, by MarkDirty,
 * OnValidate or the initial value, or when StateChanged sees the arrow, a charge or a polarity
 * change against its cached snapshot. UpdateArrow adds up inverse-square contributions, can
 * flatten the sum onto a plane, then sets rotation, scale and a color through one shared
 * MaterialPropertyBlock. Awake must run first so that tr, mpb and colorId exist.
 */
using System.Collections.Generic;
using UnityEngine;

public class FroceArrowPoint : MonoBehaviour
{
    [Header("Charge References")]
    public List<Transform> charges = new List<Transform>();
    /// <summary>
    /// Matched to charges by index: true is positive, and a charge with no entry here counts as
    /// positive.
    /// </summary>
    public List<bool> chargePolarity = new List<bool>();

    [Header("Visual Settings")]
    [SerializeField] private Color positiveColor = Color.red;
    [SerializeField] private Color negativeColor = Color.blue;
    public float maxFieldStrength = 1f;
    public float scaleMultiplier = 1f;
    [SerializeField] private float minScale = 0.2f;
    [SerializeField] private float maxScale = 1f;
    [SerializeField] private bool isScalable = true;

    [Header("Plane")]
    [Tooltip("Keep the arrow flat on the horizontal plane (like the field grid).")]
    [SerializeField] private bool flattenToPlane = true;
    [SerializeField] private Vector3 planeNormal = Vector3.up;

    [Tooltip("URP: _BaseColor, Built-in: _Color")]
    [SerializeField] private string colorProperty = "_BaseColor";

    [SerializeField] private Renderer[] rend;

    /// <summary>
    /// Floor on squared distance, so a charge at the arrow's own position gives a large but finite
    /// term instead of a division by zero.
    /// </summary>
    private const float MinDistSqr = 0.0001f;
    private const float MoveEpsilon = 1e-6f;

    private Transform tr;
    private MaterialPropertyBlock mpb;
    private int colorId;

    public Vector3 CurrentFieldDirection { get; private set; } = Vector3.forward;
    public float CurrentFieldStrength { get; private set; }

    private Vector3[] lastChargePos = new Vector3[0];
    private bool[] lastPolarity = new bool[0];
    private Vector3 lastPos;
    private bool dirty = true;

    public Vector3 GetDirection() => CurrentFieldDirection;

    private void Awake()
    {
        tr = transform;

        mpb = new MaterialPropertyBlock();
        colorId = Shader.PropertyToID(colorProperty);

        if (rend == null || rend.Length == 0)
            rend = GetComponentsInChildren<Renderer>();
    }

    public void MarkDirty() => dirty = true;

    private void LateUpdate()
    {
        if (charges == null || charges.Count == 0)
            return;

        // When dirty is set, StateChanged is skipped, so its snapshot stays old and the next frame
        // usually recomputes once more.
        if (!dirty && !StateChanged())
            return;

        dirty = false;
        UpdateArrow();
    }

    private void UpdateArrow()
    {
        Vector3 p = tr.position;

        Vector3 E = Vector3.zero;
        float net = 0f;

        int n = charges.Count;
        for (int i = 0; i < n; i++)
        {
            Transform c = charges[i];
            if (!c)
                continue;
            {
                Vector3 d = p - c.position;
                float distSqr = Mathf.Max(d.sqrMagnitude, MinDistSqr);
                float k = 1f / distSqr;

                bool isPos = (i >= chargePolarity.Count) || chargePolarity[i];

                if (!isPos)
                    k = -k;

                // Unit direction times ±1/r². For example, a positive charge 2 units away gives
                // distSqr 4 and k 0.25, which adds a vector of length 0.25 pointing away from it.
                E += d * (k / Mathf.Sqrt(distSqr));
                // The signed 1/r² sum lets nearer charges decide which color is the base.
                net += k;
            }
        }

        if (flattenToPlane)
            E = E - planeNormal * Vector3.Dot(E, planeNormal);

        float mag = E.magnitude;
        CurrentFieldStrength = mag;

        // Near zero, direction and rotation keep their last values instead of normalizing a tiny
        // vector.
        if (mag > MoveEpsilon)
        {
            CurrentFieldDirection = E / mag;

            tr.rotation = flattenToPlane
                ? Quaternion.LookRotation(CurrentFieldDirection, planeNormal)
                : Quaternion.LookRotation(CurrentFieldDirection);
        }

        // With mag 0.5 and maxFieldStrength 1, t is 0.5, so the scale is Lerp(0.2, 1, 0.5) = 0.6
        // times scaleMultiplier. The Max stops a zero maximum from dividing by zero.
        float t = Mathf.Clamp01(mag / Mathf.Max(maxFieldStrength, MoveEpsilon));

        if (isScalable)
            tr.localScale = Vector3.one * (Mathf.Lerp(minScale, maxScale, t) * scaleMultiplier);

        bool positive = net > 0f;

        // A net of exactly zero uses negativeColor as the base. The color moves toward the
        // opposite color as t grows and reaches it fully at t = 1.
        Color baseCol = net > 0f ? positiveColor : negativeColor;
        Color oppCol = positive ? negativeColor : positiveColor;

        ApplyColor(Color.Lerp(baseCol, oppCol, t));
    }

    private void ApplyColor(Color color)
    {
        if (rend == null)
            return;

        for (int i = 0; i < rend.Length; i++)
        {
            Renderer r = rend[i];
            if (!r)
                continue;

            // Reads the renderer's current overrides into the shared block first, so its other
            // properties survive the SetPropertyBlock call.
            r.GetPropertyBlock(mpb);
            mpb.SetColor(colorId, color);
            r.SetPropertyBlock(mpb);
        }
    }

    private bool StateChanged()
    {
        int n = charges.Count;
        bool changed = false;

        // A change in count swaps in new zeroed arrays and forces a recompute.
        if (lastChargePos.Length != n)
        {
            lastChargePos = new Vector3[n];
            lastPolarity = new bool[n];
            changed = true;
        }

        Vector3 p = tr.position;
        if ((p - lastPos).sqrMagnitude > MoveEpsilon)
        {
            lastPos = p;
            changed = true;
        }

        for (int i = 0; i < n; i++)
        {
            var c = charges[i];
            // A destroyed or missing charge keeps its last cached position.
            if (c)
            {
                Vector3 cp = c.position;
                if ((cp - lastChargePos[i]).sqrMagnitude > MoveEpsilon)
                {
                    lastChargePos[i] = cp;
                    changed = true;
                }
            }

            bool pol = (i >= chargePolarity.Count) || chargePolarity[i];
            if (pol != lastPolarity[i])
            {
                lastPolarity[i] = pol;
                changed = true;
            }
        }

        return changed;
    }

    private void OnValidate()
    {
        // Looks up the id again whenever colorProperty is edited in the inspector.
        colorId = Shader.PropertyToID(colorProperty);
        dirty = true;
    }
}
