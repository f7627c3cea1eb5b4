using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// LineRenderer-based system that draws a line between a start point and a target and curves it
/// with a perpendicular bend. The active arrow head sits at the end of the line and, in
/// FollowTangent mode, points along the curve tangent there.
///
/// Per-bend-point pull. The shape is driven by an array of BendPoints, each with its own position along
/// the chord and its own carve amount, so arcs can be tapered or inverted rather than relying on one
/// flat offset.
///
/// Head mode (2D vs 3D). Same line-drawing logic, but only the active head object is shown.
///
/// [ExecuteAlways] so the line is built in edit mode too.
/// </summary>
[ExecuteAlways]
[RequireComponent(typeof(LineRenderer))]
public class CurvedArrowDynamicSystem : MonoBehaviour
{
    /// <summary>
    /// Which head object is shown. Only one is ever active at a time.
    /// </summary>
    public enum HeadMode { TwoD, ThreeD }

    /// <summary>
    /// How the active head's rotation is driven.
    ///   FollowTangent    — head's forward axis aligns with the curve's tangent at the head end.
    ///   BillboardCamera  — head always faces the main camera (2D sprite look).
    /// </summary>
    public enum HeadOrientation { FollowTangent, BillboardCamera }

    /// <summary>
    /// Where the perpendicular that bends the line points.
    ///   LocalAxis       — the line's own up axis, projected off the chord.
    ///   ReferencePoint  — away from the referenceTransform, measured from the chord midpoint.
    /// </summary>
    public enum CarveReference { LocalAxis, ReferencePoint }

    /// <summary>
    /// A single carve handle along the line. Position is 0..1 along the chord; carve is the amount
    /// this point contributes when the chord is multiplied by Carve Scale.
    /// </summary>
    [System.Serializable]
    public class BendPoint
    {
        [Range(0f, 1f)][Tooltip("Position along the line: 0 = start, 1 = end.")]
        public float position = 0.5f;
        [Range(-2f, 2f)][Tooltip("Carve amount at this point (multiplied by Carve Scale). 0 = on the straight chord.")]
        public float carve = 1f;
    }

    private const int MaxBendPoints = 5;

    // --- References -------------------------------------------------------

    [Header("References")]
    public Transform startPoint;
    [Tooltip("Optional. If set, the line end auto-follows this transform. If null, the end is wherever " +
             "the active arrowhead is manually placed.")]
    public Transform target;

    // --- Head -------------------------------------------------------------

    [Header("Head")]
    public HeadMode headMode = HeadMode.ThreeD;
    [Tooltip("Flat sprite head — always billboards to camera by default.")]
    public Transform arrowHead2D;
    [Tooltip("3D mesh head — orients to the curve tangent by default.")]
    public Transform arrowHead3D;
    public HeadOrientation orientation2D = HeadOrientation.BillboardCamera;
    public HeadOrientation orientation3D = HeadOrientation.FollowTangent;

    // --- Curve ------------------------------------------------------------

    [Header("Curve")]
    public CarveReference carveReference = CarveReference.LocalAxis;
    [Tooltip("Used only when Carve Reference = Reference Point. Bend direction is computed away from " +
             "this transform.")]
    public Transform referenceTransform;
    [Tooltip("World-unit distance a bend point's carve = 1 offsets by.")]
    public float carveScale = 1f;
    [Tooltip("Up to 5 bend points. Each has its own position along the line and its own carve amount — " +
             "shape the arc by tapering these rather than relying on one flat offset.")]
    public List<BendPoint> bendPoints = new List<BendPoint>();
    [Range(2, 64)]
    public int segments = 20;

    // --- Line style -------------------------------------------------------

    [Header("Line Style")]
    [Tooltip("Uniform LineRenderer width. Fixed — does not scale with distance.")]
    public float thickness = 0.02f;

    // --- Internal --------------------------------------------------------

    private LineRenderer _line;
    private Vector3[] _waypoints;
    private Vector3[] _positions;
    private readonly BendPoint[] _sortBuffer = new BendPoint[MaxBendPoints];

    /// <summary>The mode's currently-shown head, or null if that mode has no head wired.</summary>
    private Transform ActiveHead => headMode == HeadMode.ThreeD ? arrowHead3D : arrowHead2D;
    private HeadOrientation ActiveOrientation => headMode == HeadMode.ThreeD ? orientation3D : orientation2D;

    private void OnEnable()
    {
        _line = GetComponent<LineRenderer>();
        // The width is meant in world units, so force world space rather than trust the prefab.
        if (_line != null) _line.useWorldSpace = true;
        RebuildAll();
    }

    private void Update()
    {
        RebuildAll();
    }

    private void RebuildAll()
    {
        // Without a start point nothing is drawn and the last line stays as it was.
        if (_line == null || startPoint == null) return;

        _line.startWidth = thickness;
        _line.endWidth = thickness;

        ApplyHeadMode();

        Transform head = ActiveHead;

        Vector3 start = startPoint.position;
        // The end is the target, or else wherever the active head stands, or else the start, in
        // which case the chord is zero and the line collapses to a point.
        Vector3 end = target != null ? target.position
                    : head != null ? head.position
                    : start;
        Vector3 chord = end - start;

        Vector3 perp = Vector3.zero;
        // A chord shorter than about 0.001 units has no usable direction, so perp stays zero and
        // every bend point falls on the chord.
        if (chord.sqrMagnitude > 1e-6f)
        {
            Vector3 chordDir = chord.normalized;
            Vector3 chordMid = (start + end) * 0.5f;
            perp = ComputePerpendicular(chordDir, GetBendHint(chordMid));
        }

        // Bend points beyond the fifth are ignored, since the sort buffer holds only five.
        int activeBends = Mathf.Min(bendPoints.Count, MaxBendPoints);

        // Sorted-by-position copy to a fixed local array. Avoids Linq, any
        // lambda allocation, and any per-frame heap traffic.
        for (int i = 0; i < activeBends; i++) _sortBuffer[i] = bendPoints[i];
        // Insertion sort by position, so waypoints run from start to end even if the list is
        // edited out of order; with at most five items it costs little.
        for (int i = 1; i < activeBends; i++)
        {
            BendPoint key = _sortBuffer[i];
            int j = i - 1;
            // The strict > keeps equal positions in list order, so the sort is stable.
            while (j >= 0 && _sortBuffer[j].position > key.position)
            {
                _sortBuffer[j + 1] = _sortBuffer[j];
                j--;
            }
            _sortBuffer[j + 1] = key;
        }

        EnsureWaypointBuffer(activeBends);
        int wCount = _waypoints.Length;
        _waypoints[0] = start;
        _waypoints[wCount - 1] = end;

        for (int i = 0; i < activeBends; i++)
        {
            BendPoint bp = _sortBuffer[i];
            Vector3 onChord = Vector3.Lerp(start, end, Mathf.Clamp01(bp.position));
            // Example: position 0.5, carve 1, carveScale 2 puts the waypoint on the chord midpoint
            // pushed 2 world units along perp.
            _waypoints[i + 1] = onChord + perp * (bp.carve * carveScale);
        }

        // The samples cover every waypoint segment end to end.
        EnsurePositionBuffer();
        int sampleCount = _positions.Length;
        for (int i = 0; i < sampleCount; i++)
        {
            // Maps sample i onto 0 .. wCount-1 spline segments; with 20 samples and 3 waypoints,
            // sample 19 lands on t = 2, the end point.
            float plRatio = (float)i / (sampleCount - 1) * (wCount - 1);
            _positions[i] = SampleCentripetalCatmullRom(_waypoints, plRatio);
        }

        _line.positionCount = sampleCount;
        _line.SetPositions(_positions);

        if (head != null)
        {
            head.position = end;
            if (ActiveOrientation == HeadOrientation.FollowTangent)
            {
                Vector3 tangent = sampleCount >= 2
                    ? _positions[sampleCount - 1] - _positions[sampleCount - 2]
                    : chord;
                if (tangent.sqrMagnitude > 1e-6f)
                {
                    // transform.up as the up hint keeps the head rolled with the component; when
                    // the tangent is nearly zero the previous rotation is kept.
                    head.rotation = Quaternion.LookRotation(tangent.normalized, transform.up);
                }
            }
        }
    }

    /// <summary>
    /// Activates only the selected head and hides the other (or leaves both hidden if no head matches it).
    /// </summary>
    private void ApplyHeadMode()
    {
        if (arrowHead2D != null) arrowHead2D.gameObject.SetActive(headMode == HeadMode.TwoD);
        if (arrowHead3D != null) arrowHead3D.gameObject.SetActive(headMode == HeadMode.ThreeD);
    }

    /// <summary>
    /// Bend hint before perpendicularising. LocalAxis hands back the line's own up axis directly.
    /// ReferencePoint hands back the signed offset from the reference to the chord midpoint, after which
    /// ComputePerpendicular projects it off the chord and normalises.
    /// </summary>
    private Vector3 GetBendHint(Vector3 chordMid)
    {
        if (carveReference == CarveReference.ReferencePoint && referenceTransform != null)
        {
            // Pointing from the reference to the midpoint bends the line away from the reference.
            return chordMid - referenceTransform.position;
        }
        return transform.up;
    }

    /// <summary>
    /// Returns a unit perpendicular to <paramref name="chordDir"/>.
    /// Cascade: hint projected on the chord plane first, then world up, then world right, then
    /// Vector3.zero if all three degenerate.
    /// </summary>
    private static Vector3 ComputePerpendicular(Vector3 chordDir, Vector3 hint)
    {
        Vector3 perp = Vector3.ProjectOnPlane(hint, chordDir);
        if (perp.sqrMagnitude > 1e-6f) return perp.normalized;

        // The fallbacks apply when the hint is zero or parallel to the chord, for instance a
        // vertical chord under LocalAxis with an upright transform.
        perp = Vector3.ProjectOnPlane(Vector3.up, chordDir);
        if (perp.sqrMagnitude > 1e-6f) return perp.normalized;

        perp = Vector3.ProjectOnPlane(Vector3.right, chordDir);
        return perp.sqrMagnitude > 1e-6f ? perp.normalized : Vector3.zero;
    }

    /// <summary>
    /// Waypoint spline evaluator: the integer part of t picks the segment, the fraction the point on it.
    /// </summary>
    private static Vector3 SampleCentripetalCatmullRom(Vector3[] pts, float t)
    {
        int n = pts.Length;
        // Clamping keeps t = wCount-1 in the last segment at u = 1 instead of reading past the
        // array.
        int seg = Mathf.Clamp(Mathf.FloorToInt(t), 0, n - 2);
        float u = t - seg;

        // At either end the missing neighbour is the end point itself.
        Vector3 winG = seg - 1 >= 0 ? pts[seg - 1] : pts[seg];
        Vector3 winP = pts[seg];
        Vector3 winN = pts[seg + 1];
        Vector3 winM = seg + 2 < n ? pts[seg + 2] : pts[seg + 1];

        return CentripetalSegment(winG, winP, winN, winM, u);
    }

    /// <summary>
    /// Centripetal Catmull-Rom (alpha = 0.5). Standard formula: knot spacing is the *square root* of the
    /// distance between points. Zero spacings are nudged apart so coincident points do not divide by zero.
    /// </summary>
    private static Vector3 CentripetalSegment(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float u)
    {
        const float A = 0.5f;
        float t0 = 0f;
        float t1 = t0 + Mathf.Pow(Vector3.Distance(p0, p1), A);
        // Coincident points would give equal knots and divide by zero below, so each knot is kept
        // at least 0.0001 past the previous.
        if (t1 <= t0) t1 = t0 + 1e-4f;
        float t2 = t1 + Mathf.Pow(Vector3.Distance(p1, p2), A);
        if (t2 <= t1) t2 = t1 + 1e-4f;
        float t3 = t2 + Mathf.Pow(Vector3.Distance(p2, p3), A);
        if (t3 <= t2) t3 = t2 + 1e-4f;

        // The curve is evaluated only between p1 and p2; p0 and p3 only shape it.
        float t = Mathf.Lerp(t1, t2, u);

        Vector3 a1 = p0 * ((t1 - t) / (t1 - t0)) + p1 * ((t - t0) / (t1 - t0));
        Vector3 a2 = p1 * ((t2 - t) / (t2 - t1)) + p2 * ((t - t1) / (t2 - t1));
        Vector3 a3 = p2 * ((t3 - t) / (t3 - t2)) + p3 * ((t - t2) / (t3 - t2));
        Vector3 b1 = a1 * ((t2 - t) / (t2 - t0)) + a2 * ((t - t0) / (t2 - t0));
        Vector3 b2 = a2 * ((t3 - t) / (t3 - t1)) + a3 * ((t - t1) / (t3 - t1));
        return b1 * ((t2 - t) / (t2 - t1)) + b2 * ((t - t1) / (t2 - t1));
    }

    /// <summary>
    /// Lazy allocator. Reallocated only when the effective waypoint count actually changes — which
    /// requires a Bend Points list add/remove — so rebuilds do not churn the heap.
    /// </summary>
    private void EnsureWaypointBuffer(int interiorCount)
    {
        // Start and end plus one slot per active bend point; with no bend points the two waypoints
        // give a straight line.
        int needed = interiorCount + 2;
        if (_waypoints == null || _waypoints.Length != needed) _waypoints = new Vector3[needed];
    }

    private void EnsurePositionBuffer()
    {
        // At least two samples, so the division by sampleCount - 1 never hits zero.
        int needed = Mathf.Max(2, segments);
        if (_positions == null || _positions.Length != needed) _positions = new Vector3[needed];
    }
}
