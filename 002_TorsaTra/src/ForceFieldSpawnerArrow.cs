using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Spawns a field of uniformly-spaced arrows around the charges at runtime,
/// where each arrow points along the net electric field at that position.
/// Arrow length and colour follow the field magnitude; arrows inside a
/// charge's exclusion radius are hidden.
/// </summary>
public class ForceFieldSpawnerArrow : MonoBehaviour
{
    public enum FieldPlane
    {
        Horizontal_XZ,
        Vertical_XY
    }

    [System.Serializable]
    public class Charge
    {
        public Transform transform;
        [Tooltip("+ve = positive charge, -ve = negative charge. Magnitude affects the field.")]
        public float value = 1f;
    }

    [Header("Prefab (points along +Z)")]
    [SerializeField] private GameObject arrowPrefab;

    [Header("Grid")]
    [SerializeField] private FieldPlane plane = FieldPlane.Horizontal_XZ;
    [SerializeField] private Vector2 fieldSize = new Vector2(10f, 6f);
    /// <summary>
    /// A minimum of 2 is required because Rebuild divides by resolution minus 1.
    /// </summary>
    [SerializeField, Min(2)] private int resolutionX = 15;
    [SerializeField, Min(2)] private int resolutionY = 9;
    [Tooltip("Grid centre follows the midpoint of the charges.")]
    [SerializeField] private bool centerOnCharges = true;
    [Tooltip("Shift the grid along the plane normal (e.g. slightly below the charges).")]
    [SerializeField] private float planeOffset = 0f;

    [Header("Charges")]
    [SerializeField] private List<Charge> charges = new List<Charge>();

    [Header("Arrow Look")]
    [SerializeField] private float minArrowScale = 0.3f;
    [SerializeField] private float maxArrowScale = 1f;
    [Tooltip("Arrows closer than this to any charge are hidden.")]
    [SerializeField] private float exclusionRadius = 0.6f;
    [SerializeField] private bool colorByStrength = true;
    [SerializeField] private Gradient strengthColor = DefaultGradient();
    [Tooltip("URP: _BaseColor, Built-in: _Color")]
    [SerializeField] private string colorProperty = "_BaseColor";

    // ---- internals ----
    private Transform holder;
    private Transform[] arrows;
    // Rebuilt-state caches — the arrow grid is built once, then updated in place
    private GameObject[] arrowObjects;
    /// <summary>
    /// Holds every renderer under each arrow, so prefabs built from several parts all get tinted.
    /// </summary>
    private Renderer[][] arrowRenderers;
    private bool[] arrowVisible;
    private Vector2[] gridUV;
    // Per-refresh scratch, reused to avoid GC
    private Vector3[] fieldDir;
    private float[] fieldLogMag;
    // Change detection: re-run the heavy field when something actually moved
    private Vector3[] lastChargePos;
    private float[] lastChargeVal;
    private Vector3 lastSelfPos;
    private MaterialPropertyBlock mpb;
    private int colorId;
    private bool dirty = true;
    /// <summary>
    /// Used as both a field-magnitude floor and a squared-distance movement threshold.
    /// </summary>
    private const float Epsilon = 1e-6f;

    #region Unity

    private void Awake()
    {
        mpb = new MaterialPropertyBlock();
        colorId = Shader.PropertyToID(colorProperty);

        holder = new GameObject("ForceFieldArrowHolder").transform;
        holder.SetParent(transform, false);
    }

    private void Start()
    {
        Rebuild();
    }

    // After all transform updates, so no per-move hook is needed
    private void LateUpdate()
    {
        if (arrows == null) return;
        if (dirty || ChargesChanged())
        {
            RefreshField();
            dirty = false;
        }
    }

    private static Gradient DefaultGradient()
    {
        Gradient g = new Gradient();
        g.SetKeys(
            new[]
            {
                new GradientColorKey(new Color(0.1f, 0.35f, 0.4f), 0f),
                new GradientColorKey(new Color(0.2f, 0.85f, 0.8f), 1f)
            },
            new[]
            {
                new GradientAlphaKey(0.6f, 0f),
                new GradientAlphaKey(1f, 1f)
            });
        return g;
    }

    private void OnValidate()
    {
        colorId = Shader.PropertyToID(colorProperty);
        // Marking the field dirty makes inspector edits take effect on the next LateUpdate.
        // Changes to grid size need Rebuild.
        dirty = true;
    }

    #endregion

    #region Public API

    public void SetChargeValue(int index, float value)
    {
        // Out-of-range indices are ignored silently.
        if (index < 0 || index >= charges.Count) return;
        charges[index].value = value;
        dirty = true;
    }

    /// <summary>
    /// Sets the value of the charge whose transform matches the given one.
    /// If that charge doesn't exist yet and there is room (max 2), it is
    /// created and the field rebuilt. Returns false when the charge can't
    /// be assigned (both slots taken by other charges).
    /// </summary>
    public bool SetChargeValue(Transform chargeTransform, float value)
    {
        if (chargeTransform == null)
            return false;

        for (int i = 0; i < charges.Count; i++)
        {
            Transform existing = charges[i].transform;
            // A match on a parent or child transform lets the caller pass either the charge root
            // or a part of it.
            if (existing != null &&
                (existing == chargeTransform ||
                 existing.IsChildOf(chargeTransform) ||
                 chargeTransform.IsChildOf(existing)))
            {
                charges[i].value = value;
                dirty = true;
                return true;
            }
        }

        // At most two charges can be registered this way. A list set in the Inspector may hold
        // more.
        if (charges.Count >= 2)
            return false;

        charges.Add(new Charge { transform = chargeTransform, value = value });
        dirty = true;

        // Spawner may have been empty at Awake — build now it has a valid charge
        if (arrows == null && holder != null && arrowPrefab != null && charges.Count >= 2)
            Rebuild();

        return true;
    }

    public void SetChargePolarity(int index, bool positive)
    {
        if (index < 0 || index >= charges.Count) return;
        float magnitude = Mathf.Abs(charges[index].value);
        // Keeps the magnitude and flips only the sign. A value of zero stays zero.
        charges[index].value = positive ? magnitude : -magnitude;
        dirty = true;
    }

    public void SetPlane(FieldPlane newPlane)
    {
        plane = newPlane;
        dirty = true;
    }

    /// <summary>Destroys and recreates the arrow grid. Call if resolution, size or prefab changes at runtime.</summary>
    public void Rebuild()
    {
        // Without charges the grid is never built. LateUpdate then does nothing until
        // SetChargeValue registers a second charge and triggers Rebuild.
        if (arrowPrefab == null || charges.Count == 0)
        {
            Debug.LogWarning(name + ": Missing arrow prefab or charges!", this);
            return;
        }

        // Clear old arrows
        for (int i = holder.childCount - 1; i >= 0; i--)
        {
            // Destroy is deferred, so the old arrows remain for the rest of this frame.
            Destroy(holder.GetChild(i).gameObject);
        }

        int count = resolutionX * resolutionY;
        arrows = new Transform[count];
        arrowObjects = new GameObject[count];
        arrowRenderers = new Renderer[count][];
        arrowVisible = new bool[count];
        gridUV = new Vector2[count];
        fieldDir = new Vector3[count];
        fieldLogMag = new float[count];

        // Uniform grid over the plane (magnitude affects length, not position)
        Vector2 half = fieldSize * 0.5f;
        int idx = 0;
        for (int row = 0; row < resolutionY; row++)
        {
            // Spans the field edge to edge. With size 6 and 9 rows, the rows sit 0.75 apart from
            // -3 to 3.
            float v = Mathf.Lerp(-half.y, half.y, (float)row / (resolutionY - 1));
            for (int col = 0; col < resolutionX; col++)
            {
                float u = Mathf.Lerp(-half.x, half.x, (float)col / (resolutionX - 1));
                gridUV[idx] = new Vector2(u, v);

                var go = Instantiate(arrowPrefab, holder);
                go.name = string.Format("Arrow_{0}_{1}", col, row);
                arrowObjects[idx] = go;
                arrows[idx] = go.transform;
                arrowRenderers[idx] = go.GetComponentsInChildren<Renderer>();
                arrowVisible[idx] = true;
                idx++;
            }
        }

        // Snapshots the charge state, so the first ChargesChanged check does not report a change
        // that is already being handled.
        CacheChargeState();
        dirty = true;
    }

    #endregion

    #region Logic

    /// <summary>
    /// Heavy pass (charges × arrows): positions the uniform grid on the plane,
    /// points each arrow along the field, scales it by log(|E|) and tints it.
    /// Hides arrows inside the exclusion radius.
    /// </summary>
    private void RefreshField()
    {
        GetAxes(out Vector3 axisU, out Vector3 axisV, out Vector3 normal);
        Vector3 center = GetCenter() + normal * planeOffset;
        float exclusionSqr = exclusionRadius * exclusionRadius;

        // Pass 1: field per position (E ∝ q/r² toward each charge)
        float minLog = float.MaxValue;
        float maxLog = float.MinValue;
        for (int i = 0; i < arrows.Length; i++)
        {
            // Grid positions are rebuilt each refresh, so the grid follows the charge midpoint and
            // the plane choice.
            Vector3 pos = center + axisU * gridUV[i].x + axisV * gridUV[i].y;
            Vector3 e = Vector3.zero;

            bool inside = false;
            for (int c = 0; c < charges.Count; c++)
            {
                Charge charge = charges[c];
                if (charge.transform == null) continue;

                Vector3 toPos = pos - charge.transform.position;
                float distSqr = toPos.sqrMagnitude;
                // Any single nearby charge hides the arrow, and the field from the remaining
                // charges is skipped.
                if (distSqr < exclusionSqr) { inside = true; break; }   // arrow inside the charge
                // toPos/r³ equals the unit direction divided by r², which gives Coulomb's law
                // without a separate normalize.
                e += toPos * (charge.value / (distSqr * Mathf.Sqrt(distSqr)));
            }

            // Project into the arrows' plane so they always lie flat on it
            e -= normal * Vector3.Dot(e, normal);
            float mag = e.magnitude;

            bool visible = !inside && mag > Epsilon;
            SetVisible(i, visible);
            if (visible)
            {
                fieldDir[i] = e / mag;
                // For example, two arrows whose fields differ 100 times differ by only about 4.6
                // in log scale.
                float logMag = Mathf.Log(mag);     // log scale so near-field doesn't dominate
                fieldLogMag[i] = logMag;
                if (logMag < minLog) minLog = logMag;
                if (logMag > maxLog) maxLog = logMag;
            }
        }

        // Pass 2: apply strength (scale + color) with normalisation over this field
        float range = Mathf.Max(maxLog - minLog, Epsilon);
        for (int i = 0; i < arrows.Length; i++)
        {
            if (!arrowVisible[i]) continue;
            float t = (fieldLogMag[i] - minLog) / range;
            Transform arrow = arrows[i];
            arrow.SetPositionAndRotation(
                center + axisU * gridUV[i].x + axisV * gridUV[i].y,
                Quaternion.LookRotation(fieldDir[i], normal));
            arrow.localScale = Vector3.one * Mathf.Lerp(minArrowScale, maxArrowScale, t);

            if (colorByStrength)
                ApplyColor(i, strengthColor.Evaluate(t));
        }
    }

    /// <summary>In-plane axes (u, v) and plane normal (n) for the selected plane.</summary>
    private void GetAxes(out Vector3 u, out Vector3 v, out Vector3 n)
    {
        if (plane == FieldPlane.Horizontal_XZ)
        {
            u = Vector3.right;   // +X
            v = Vector3.forward; // +Z
            n = Vector3.up;
        }
        else
        {
            u = Vector3.right;   // +X
            v = Vector3.up;      // +Y
            n = Vector3.back;   // facing -Z — flipped so Vector3.right points right on screen
        }
    }

    private Vector3 GetCenter()
    {
        if (!centerOnCharges)
            return transform.position;

        Vector3 sum = Vector3.zero;
        int n = 0;
        for (int i = 0; i < charges.Count; i++)
        {
            if (charges[i].transform == null) continue;
            sum += charges[i].transform.position;
            n++;
        }
        // With no live charge transforms, the grid falls back to this object's position.
        return n > 0 ? sum / n : transform.position;
    }

    /// <summary>Toggles the arrow's GameObject only when its visibility actually changes.</summary>
    private void SetVisible(int i, bool visible)
    {
        if (arrowVisible[i] == visible) return;
        arrowVisible[i] = visible;
        arrowObjects[i].SetActive(visible);
    }

    private void ApplyColor(int i, Color color)
    {
        Renderer[] rs = arrowRenderers[i];
        for (int k = 0; k < rs.Length; k++)
        {
            // Reading the block first preserves any other properties already set on the renderer.
            rs[k].GetPropertyBlock(mpb);
            mpb.SetColor(colorId, color);
            rs[k].SetPropertyBlock(mpb);
        }
    }

    // ---- Change detection ----

    /// <summary>True when any charge moved/changed (or the snapshots are stale).</summary>
    private bool ChargesChanged()
    {
        // A change in the charge count, or a missing snapshot, always counts as changed and
        // resyncs the cache.
        if (lastChargePos == null || lastChargePos.Length != charges.Count)
        {
            CacheChargeState();
            return true;
        }

        bool changed = (transform.position - lastSelfPos).sqrMagnitude > Epsilon;
        for (int i = 0; i < charges.Count; i++)
        {
            Transform t = charges[i].transform;
            // Charges with a destroyed transform are skipped in both the comparison and the
            // snapshot.
            if (t == null) continue;
            if ((t.position - lastChargePos[i]).sqrMagnitude > Epsilon ||
                !Mathf.Approximately(charges[i].value, lastChargeVal[i]))
            {
                changed = true;
                break;
            }
        }

        if (changed) CacheChargeState();
        return changed;
    }

    private void CacheChargeState()
    {
        int n = charges.Count;
        if (lastChargePos == null || lastChargePos.Length != n)
        {
            lastChargePos = new Vector3[n];
            lastChargeVal = new float[n];
        }
        for (int i = 0; i < n; i++)
        {
            // A null transform keeps its previous snapshot position.
            if (charges[i].transform != null)
                lastChargePos[i] = charges[i].transform.position;
            lastChargeVal[i] = charges[i].value;
        }
        lastSelfPos = transform.position;
    }

    #endregion
}
