/*
 * Draws a vector as a main LineRenderer stroke, two short barb lines at its tip, and an optional
 * text label beside its middle. Set runs Ensure on every call to build any missing pieces, then
 * places the stem, barbs and label. Hide collapses every part without destroying it. The barbs are
 * child LineRenderers that copy the main line's material, widths and colours when they are
 * created.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Line + chalk arrowhead rotated along the main stem (reads correctly for
/// vertical / horizontal / diagonal vectors).
/// LineRenderer owns the full stroke: Alignment = View,
/// TextureMode = Stretch, NumCapVertices=6.
/// </summary>
[DisallowMultipleComponent]
public class LineArrowWithLabel : MonoBehaviour
{
    [Header("Main line (assign or auto)")]
    public LineRenderer main;

    [Header("Arrowhead")]
    public float headLength = 0.15f;
    public float headAngleDeg = 25f;

    [Header("Label")]
    public bool showLabel = true;
    public float labelOffset = 0.12f;
    public float labelFontSize = 0.5f;

    LineRenderer _headA, _headB;
    TextMeshPro _label;
    Camera _cam;

    public void Ensure()
    {
        if (!main) main = GetComponent<LineRenderer>();
        if (!main) return;
        // The camera is looked up once and cached. Set tries again if no main camera existed at
        // that point.
        _cam = _cam ? _cam : Camera.main;

        if (!_headA) _headA = CreateChildLine("HeadA");
        if (!_headB) _headB = CreateChildLine("HeadB");

        // The label is created only if showLabel is true when Ensure runs. Turning it on later
        // creates the label on the next Set.
        if (_label == null && showLabel)
        {
            var go = new GameObject("ArrowLabel");
            go.transform.SetParent(transform, false);
            _label = go.AddComponent<TextMeshPro>();
            _label.alignment = TextAlignmentOptions.Center;
            _label.fontSize = labelFontSize;
            _label.enableAutoSizing = false;
            _label.color = new Color(1f, 0f, 0.1f, 1f);
        }

        main.textureMode = LineTextureMode.Stretch;
        main.alignment = LineAlignment.View;
        main.numCapVertices = 6;
    }

    LineRenderer CreateChildLine(string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(transform, false);
        var lr = go.AddComponent<LineRenderer>();
        // Style is copied only here, so later changes to the main line's width or colour do not
        // reach the barbs.
        CopyStyle(main, lr);
        lr.positionCount = 0;
        // Barb points are written in world coordinates, matching the start and end points Set
        // receives.
        lr.useWorldSpace = true;
        lr.textureMode = LineTextureMode.Stretch;
        lr.alignment = LineAlignment.View;
        lr.numCapVertices = 6;
        return lr;
    }

    void CopyStyle(LineRenderer src, LineRenderer dst)
    {
        if (!src || !dst) return;
        dst.sharedMaterial = src.sharedMaterial;
        dst.widthMultiplier = src.widthMultiplier;
        dst.startWidth = src.startWidth;
        dst.endWidth = src.endWidth;
        dst.startColor = src.startColor;
        dst.endColor = src.endColor;
        dst.numCornerVertices = src.numCornerVertices;
        dst.numCapVertices = src.numCapVertices;
    }

    public void Hide()
    {
        if (main) main.positionCount = 0;
        if (_headA) _headA.positionCount = 0;
        if (_headB) _headB.positionCount = 0;
        if (_label) _label.gameObject.SetActive(false);
    }

    public void Set(Vector3 start, Vector3 end, string labelText)
    {
        Ensure();
        if (!main) return;

        Vector3 delta = end - start;
        float len = delta.magnitude;
        // A near-zero length has no direction, so the arrow is hidden instead of dividing by that
        // length.
        if (len < 0.00001f) { Hide(); return; }
        Vector3 dir = delta / len;

        main.positionCount = 2;
        main.SetPosition(0, start);
        main.SetPosition(1, end);

        // Head length is capped at 35% of the stem so short arrows keep a visible shaft. A
        // 0.2-long arrow gets 0.07 barbs instead of 0.15.
        float head = Mathf.Min(headLength, len * 0.35f);
        // Barbs rotate the reversed stem in the XY plane, which
        // keeps horizontal/vertical arrows well-defined.
        Vector3 back = -dir;
        Vector3 barbL = Quaternion.AngleAxis(headAngleDeg, Vector3.forward) * back;
        Vector3 barbR = Quaternion.AngleAxis(-headAngleDeg, Vector3.forward) * back;

        _headA.positionCount = 2;
        _headA.SetPosition(0, end);
        _headA.SetPosition(1, end + barbL * head);

        _headB.positionCount = 2;
        _headB.SetPosition(0, end);
        _headB.SetPosition(1, end + barbR * head);

        if (_label && showLabel)
        {
            _label.gameObject.SetActive(true);
            _label.text = labelText ?? "";
            Vector3 mid = (start + end) * 0.5f;
            // Perpendicular to the direction in the XY plane. For an arrow along Z it is zero, so
            // the label falls back to sitting above the midpoint.
            Vector3 normal = new Vector3(-dir.y, dir.x, 0f);
            if (normal.sqrMagnitude < 1e-6f) normal = Vector3.up;
            _label.transform.position = mid + normal.normalized * labelOffset;
            _cam = _cam ? _cam : Camera.main;
            // Points the label's forward axis away from the camera so the text faces that camera.
            if (_cam) _label.transform.rotation =
                Quaternion.LookRotation(_label.transform.position - _cam.transform.position);
        }
    }
}
