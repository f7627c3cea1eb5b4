/*
 * Draws field lines for a set of charges in the XY plane. For each charge, linesPerCharge
 * LineRenderers start at evenly spaced angles and step through the field summed over all charges,
 * each with two arrow markers placed by path length. The lines are built once in Start and
 * retraced only when the shared drag event fires and some charge has moved since the last
 * snapshot. Each line's point array is reused between traces. The public field-magnitude and
 * potential queries use the same per-charge sums.
 */
using System.Collections.Generic;
using UnityEngine;
using Utilities;

/// <summary>
/// One traced line: its source charge, polarity, initial direction, buffer length, LineRenderer and
/// two arrow objects.
/// </summary>
[System.Serializable]
public class FieldLine
{
    public Transform sourceCharge;
    public bool isPositive;
    public Vector3 startDir;
    public int resolution;
    public LineRenderer lr;
    public List<GameObject> arrows;
}


public class ForceFieldLineSpawner : MonoBehaviour
{
    [Header("Charge References")]
    public List<Transform> charges;
    public List<bool> chargePolarity;

    [Header("Field Line Settings")]
    public GameObject linePrefab;
    public GameObject arrowPrefab;
    public int linesPerCharge = 12;
    public int defaultLineResolution = 50;

    [Header("Physics Settings")]
    public float startDistance = 0.2f;
    public float stepSize = 0.1f;
    public float fieldStrengthScale = 1f;
    public float influenceCutoff = 0.01f;

    [Header("Arrow Settings")]
    public float arrowT1 = 0.25f;
    public float arrowT2 = 0.75f;
    public Vector3 arrowLocalEulerPositive;
    public Vector3 arrowLocalEulerNegative;
    public Color arrowColorPositive = Color.red;
    public Color arrowColorNegative = Color.blue;
    public float arrowScale = 0.05f;

    [Header("Visual Settings")]
    public Gradient positiveGradient;
    public Gradient negativeGradient;

    private List<FieldLine> fieldLines = new List<FieldLine>();

    /// <summary>
    /// Reuses each line's point array between traces, keyed by the FieldLine object.
    /// </summary>
    private readonly Dictionary<FieldLine, Vector3[]> cachedPositions = new();
    /// <summary>
    /// Charge positions at the last trace, compared in ChargesMoved to skip redundant work.
    /// </summary>
    private Vector3[] lastChargePositions;

    void Start()
    {
        if (charges == null || charges.Count == 0)
        {
            Debug.LogWarning("No charges assigned to ForceFieldLineSpawner.");
            return;
        }

        GenerateFieldLines();
        CacheChargePositions();
    }

    /// <summary>
    /// Subscribes to the shared drag event, which FieldForceMotionController also raises while its
    /// object moves.
    /// </summary>
    void OnEnable(){
        ObjectDragController.OnDragging += TryUpdateFieldLines;
    }

    void OnDisable(){
         ObjectDragController.OnDragging -= TryUpdateFieldLines;
    }

    private void GenerateFieldLines()
    {
        fieldLines.Clear();

        for (int c = 0; c < charges.Count; c++)
        {
            Transform chargeTransform = charges[c];
            if (chargeTransform == null) continue;

            // Missing polarity entries default to positive, here and in the field sums.
            bool isPositive = chargePolarity.Count > c ? chargePolarity[c] : true;

            for (int i = 0; i < linesPerCharge; i++)
            {
                // Evenly spaced start directions around the Z axis: 12 lines give 30 degree steps.
                float angle = 360f / linesPerCharge * i;
                Vector3 startDirection = Quaternion.Euler(0f, 0f, angle) * Vector3.right;

                GameObject lineObj = Instantiate(linePrefab, transform);
                var lr = lineObj.GetComponent<LineRenderer>();
                lr.positionCount = defaultLineResolution;
                lr.colorGradient = isPositive ? positiveGradient : negativeGradient;

                FieldLine fl = new FieldLine
                {
                    sourceCharge = chargeTransform,
                    isPositive = isPositive,
                    startDir = startDirection,
                    resolution = defaultLineResolution,
                    lr = lr,
                    arrows = new List<GameObject>()
                };

                for (int j = 0; j < 2; j++) // Always create 2 arrows per line
                {
                    // UpdateArrowMarkers places these and skips any line that does not have
                    // exactly two.
                    GameObject arrow = Instantiate(arrowPrefab, transform);
                    arrow.transform.localScale = Vector3.one * arrowScale;
                    fl.arrows.Add(arrow);
                }

                fieldLines.Add(fl);
            }
        }

        UpdateFieldLines(); // One-time generation
    }

    private void TryUpdateFieldLines()
    {
        // Moves under 0.01 units are ignored, so lines are retraced only when some charge actually
        // moved.
        if (!ChargesMoved()) 
            return;

        UpdateFieldLines();
        CacheChargePositions();
    }

    private bool ChargesMoved()
    {
        // A missing or resized snapshot counts as movement.
        if (lastChargePositions == null || lastChargePositions.Length != charges.Count)
            return true;

        for (int i = 0; i < charges.Count; i++)
        {
            if (charges[i] == null) continue;

            // Small threshold to avoid float jitter
            if ((charges[i].position - lastChargePositions[i]).sqrMagnitude > 0.0001f)
                return true;
        }

        return false;
    }

    private void CacheChargePositions()
    {
        // Null charges are stored as zero and are skipped in the comparison.
        lastChargePositions = new Vector3[charges.Count];
        for (int i = 0; i < charges.Count; i++)
            lastChargePositions[i] = charges[i] ? charges[i].position : Vector3.zero;
    }

    private void UpdateFieldLines()
    {
        foreach (var fl in fieldLines)
        {
            if (fl.sourceCharge == null) continue;

            Vector3[] path = cachedPositions.ContainsKey(fl)
        ? cachedPositions[fl]
        : new Vector3[fl.resolution];
            // The tracer fills only the first actualPoints slots, and positionCount is set to that
            // count so the drawn line ends where tracing stopped.
            int actualPoints = TraceFieldLine(fl.sourceCharge.position, fl.startDir, fl.isPositive, path);
            fl.lr.positionCount = actualPoints;
            fl.lr.SetPositions(path);
            cachedPositions[fl] = path;

            fl.lr.colorGradient = fl.isPositive ? positiveGradient : negativeGradient;
            UpdateArrowMarkers(fl, path, actualPoints);
        }
    }

    private int TraceFieldLine(Vector3 startPos, Vector3 dir, bool isPositive, Vector3[] buffer)
    {
        // Starts startDistance out from the charge so the first sample is not taken on the charge
        // itself.
        Vector3 currentPos = startPos + dir * startDistance;
        int count = 0;

        for (int i = 0; i < buffer.Length; i++)
        {
            // The point is stored before the cutoff test, so at least one point is returned and at
            // most buffer.Length. With 50 points and stepSize 0.1, a line spans at most 4.9 units.
            buffer[count++] = currentPos;

            Vector3 field = ComputeFieldAt(currentPos);
            field.z = 0f;

            if (field.magnitude < influenceCutoff)
                break;

            // Positive lines follow the field and negative lines go against it, so both lead away
            // from their own charge.
            Vector3 offset = isPositive ? field.normalized : -field.normalized;
            currentPos += offset * stepSize;
        }

        return count;
    }

    private Vector3 ComputeFieldAt(Vector3 point)
    {
        Vector3 total = Vector3.zero;

        for (int i = 0; i < charges.Count; i++)
        {
            if (charges[i] == null) continue;

            Vector3 diff = point - charges[i].position;
            diff.z = 0f;

            // The 0.0001 added to the squared distance keeps the sum finite near a charge.
            // Example: a lone positive charge 2 units away contributes 0.25·fieldStrengthScale,
            // pointing away from it.
            float distSqr = diff.sqrMagnitude + 0.0001f;
            float sign = (chargePolarity.Count > i ? chargePolarity[i] : true) ? 1f : -1f;

            total += (diff.normalized * sign / distSqr) * fieldStrengthScale;
        }

        return total;
    }

    private void UpdateArrowMarkers(FieldLine fl, Vector3[] path, int count)
    {
        if (fl.arrows == null || fl.arrows.Count != 2 || count < 2) return;

        float[] distances = new float[count];
        float total = 0f;

        // distances[i] holds the path length up to point i, with distances[0] left at 0.
        for (int i = 1; i < count; i++)
        {
            total += Vector3.Distance(path[i - 1], path[i]);
            distances[i] = total;
        }

        float[] tValues = new float[] { arrowT1, arrowT2 };

        for (int i = 0; i < 2; i++)
        {
            float targetDist = tValues[i] * total;
            int j = 1;

            // Finds the first point whose running length reaches the target, then interpolates
            // inside the segment ending there. Example: four 0.1 segments total 0.4, and arrowT1
            // 0.25 targets 0.1; the search stops at j = 1 with segmentT 1, so the arrow sits on
            // path[1].
            while (j < count && distances[j] < targetDist)
                j++;

            if (j >= count) j = count - 1;

            float segmentT = (targetDist - distances[j - 1]) / (distances[j] - distances[j - 1]);
            Vector3 pos = Vector3.Lerp(path[j - 1], path[j], segmentT);
            Vector3 forward = (path[j] - path[j - 1]).normalized;

            Transform arrow = fl.arrows[i].transform;
            arrow.position = pos;

            Quaternion baseRot = Quaternion.LookRotation(forward);
            Vector3 localEuler = fl.isPositive ? arrowLocalEulerPositive : arrowLocalEulerNegative;
            // The per-polarity Euler offset is applied in the arrow's local frame after the arrow
            // is aimed along the path.
            arrow.rotation = baseRot * Quaternion.Euler(localEuler);

            var sr = arrow.GetComponentInChildren<SpriteRenderer>();
            if (sr) sr.color = fl.isPositive ? arrowColorPositive : arrowColorNegative;
        }
    }

    /// <summary>
    /// Compute electric field magnitude at a world point, using the same linear superposition.
    /// </summary>
    public float ComputeElectricFieldMagnitudeAt(Vector3 point)
    {
        Vector3 field = ComputeFieldAt(point); // already includes fieldStrengthScale
        return field.magnitude;
    }

    /// <summary>
    /// Compute electric potential at a world point (sum over charges).
    /// q=+1 for charges flagged true, -1 for charges flagged false.
    /// k = fieldStrengthScale (so V ~ fieldStrengthScale * q / r).
    /// </summary>
    public float ComputeElectricPotentialAt(Vector3 point)
    {
        float V = 0f;
        for (int i = 0; i < charges.Count; i++)
        {
            if (charges[i] == null) continue;
            Vector3 diff = point - charges[i].position;
            diff.z = 0f;
            // Potential falls as 1/r rather than 1/r², with 0.0001 added to r. Example: a positive
            // charge 2 away and a negative one 1 away give fieldStrengthScale·(0.5 − 1) =
            // −0.5·fieldStrengthScale.
            float r = diff.magnitude + 0.0001f;

            float q = (chargePolarity.Count > i ? chargePolarity[i] : true) ? 1f : -1f;
            V += q * (fieldStrengthScale / r);
        }
        return V;
    }
}
