/*
 * Draws a mirror-optics scene each frame using pooled LineRenderer and TextMeshPro objects
 * parented under this component. A caller runs BeginFrame, which rewinds three pool cursors and
 * draws the principal axis and mirror outline from the model, then issues DrawRay, DrawMeasure and
 * DrawLabel calls, then EndFrame, which deactivates every non-null pooled object past each cursor
 * so leftovers from a busier earlier frame disappear. Solid lines, dash segments and labels each
 * keep their own list and cursor, and the Get methods hand out the next entry, creating one when
 * the list is too short or the slot was destroyed. Materials fall back from a specific slot to
 * defaultLineMaterial and then to one shared Sprites/Default material.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace MirrorSim
{
    [DisallowMultipleComponent]
    public sealed class MirrorRenderer : MonoBehaviour
    {
        [Header("References")]
        public MirrorModel model;

        [Header("Materials (Optional)")]
        [Tooltip("Fallback material used when no specific material is set. If null, a shared Sprites/Default will be created.")]
        public Material defaultLineMaterial;

        [Tooltip("Material used for the mirror arc/line. Leave null to use Default Line Material.")]
        public Material mirrorLineMaterial;

        [Tooltip("Material used for the principal axis. Leave null to use Default Line Material.")]
        public Material axisLineMaterial;

        [Tooltip("Material used for solid real rays. Leave null to use Default Line Material.")]
        public Material rayLineMaterial;

        [Tooltip("Material used for dashed virtual rays (dash segments). Leave null to use Default Line Material.")]
        public Material virtualRayLineMaterial;

        [Tooltip("Material used for construction rays. Leave null to use Default Line Material.")]
        public Material constructionRayMaterial;

        [Tooltip("Material used for measurement dashed lines. Leave null to use Default Line Material.")]
        public Material measurementLineMaterial;

        [Tooltip("Material used for arrowheads. Leave null to use the same material as the ray/segment being drawn.")]
        public Material arrowMaterial;

        public TMP_FontAsset font;

        [Header("Line Style")]
        [Min(0.001f)] public float rayWidth = 0.02f;
        [Min(0.001f)] public float axisWidth = 0.015f;

        [Header("Dash Style")]
        [Min(0.01f)] public float dashLength = 0.25f;
        [Min(0.01f)] public float dashGap = 0.15f;

        [Header("Colors")]
        public Color mirrorColor = new Color(1f, 1f, 0.2f);
        public Color axisColor = new Color(1f, 1f, 1f, 0.5f);
        public Color rayRealColor = new Color(1f, 0.2f, 0.2f, 1f);
        public Color rayVirtualColor = new Color(0.3f, 0.6f, 1f, 1f);
        public Color rayConstructionColor = new Color(1f, 0.55f, 0.15f, 1f);
        public Color measureColor = new Color(1f, 1f, 1f, 0.7f);

        [Header("Arrowheads")]
        public bool showArrowheads = true;
        public bool showArrowheadsOnVirtual = true;
        public bool showArrowheadsOnConstruction = true;
        [Min(0.01f)] public float arrowLength = 0.25f;
        [Range(10f, 70f)] public float arrowAngleDeg = 25f;
        [Min(0.1f)] public float arrowWidthMultiplier = 0.85f;

        [Header("Labels")]
        public bool showLabels = true;
        [Min(0.05f)] public float labelSize = 0.25f;
        public Color labelColor = Color.white;
        public Vector3 labelBillboardAxis = Vector3.up;

        [Header("Options")]
        public bool showPrincipalAxis = true;
        public bool showMirrorArc = true;

        /// <summary>
        /// Pools are only grown and reused here; entries past the cursor are deactivated, never
        /// destroyed.
        /// </summary>
        private readonly List<LineRenderer> _solidLines = new List<LineRenderer>();
        private readonly List<LineRenderer> _dashSegments = new List<LineRenderer>();
        private readonly List<TextMeshPro> _labels = new List<TextMeshPro>();

        /// <summary>
        /// Each cursor is both the count handed out this frame and the index of the next entry to
        /// reuse.
        /// </summary>
        private int _solidUsed, _dashUsed, _labelUsed;
        /// <summary>
        /// Static, so one fallback material is shared by every MirrorRenderer and created only on
        /// first need while defaultLineMaterial is null.
        /// </summary>
        private static Material _sharedFallback;

        /// <summary>
        /// Unity editor callback on add or reset: binds the MirrorModel on the same GameObject.
        /// </summary>
        private void Reset()
        {
            model = GetComponent<MirrorModel>();
        }

        /// <summary>
        /// Yields null when Sprites/Default cannot be found, and that null then reaches the
        /// renderer's sharedMaterial.
        /// </summary>
        private Material GetFallbackMaterial()
        {
            if (defaultLineMaterial != null) return defaultLineMaterial;
            if (_sharedFallback == null)
            {
                var shader = Shader.Find("Sprites/Default");
                _sharedFallback = shader != null ? new Material(shader) : null;
            }
            return _sharedFallback;
        }

        private Material Resolve(Material preferred)
        {
            if (preferred != null) return preferred;
            return GetFallbackMaterial();
        }

        /// <summary>
        /// Must precede each frame's draw calls; without it the cursors keep rising and the pools
        /// grow every frame. Cursors reset before the null-model return so EndFrame still hides
        /// everything.
        /// </summary>
        public void BeginFrame()
        {
            _solidUsed = 0;
            _dashUsed = 0;
            _labelUsed = 0;

            if (model == null) return;

            if (showPrincipalAxis)
            {
                // The axis is a fixed 20-unit segment along local x, from -10 to 10, regardless of
                // the mirror's size.
                DrawLine(model.Local2DToWorld(new Vector2(-10f, 0f)), model.Local2DToWorld(new Vector2(10f, 0f)), axisColor, axisWidth, axisLineMaterial);
            }

            if (showMirrorArc)
            {
                DrawMirrorArc();
            }
        }

        public void EndFrame()
        {
            for (int i = _solidUsed; i < _solidLines.Count; i++)
                if (_solidLines[i] != null) _solidLines[i].gameObject.SetActive(false);

            for (int i = _dashUsed; i < _dashSegments.Count; i++)
                if (_dashSegments[i] != null) _dashSegments[i].gameObject.SetActive(false);

            for (int i = _labelUsed; i < _labels.Count; i++)
                if (_labels[i] != null) _labels[i].gameObject.SetActive(false);
        }

        private void DrawMirrorArc()
        {
            if (model == null) return;

            // A plane mirror is a straight segment at local x = 0 of height 2 × HalfAperture,
            // labelled only with P.
            if (model.IsPlane)
            {
                var a = model.Local2DToWorld(new Vector2(0f, -model.HalfAperture));
                var b = model.Local2DToWorld(new Vector2(0f, model.HalfAperture));
                DrawLine(a, b, mirrorColor, axisWidth * 1.5f, mirrorLineMaterial);
                if (showLabels) DrawLabel("P", model.PoleWorld, mirrorColor);
                return;
            }

            // Only the magnitude of the radius is used here; which side the arc bulges toward
            // comes from CenterXLocal.
            float R = Mathf.Abs(model.radius);
            float centerX = model.CenterXLocal;
            int segments = 48;

            var pts = new Vector3[segments + 1];

            // Arc angle spans [-halfAngle, +halfAngle] around the polar direction
            // from C toward P.
            float polarAngle = Mathf.Atan2(0f, 0f - centerX);
            // Capping the aperture at 0.999R keeps the Asin argument below 1. Example:
            // HalfAperture 1, R 2 gives asin(0.5) = 30°, so the arc spans ±30°.
            float halfAngle = Mathf.Asin(Mathf.Min(model.HalfAperture, R * 0.999f) / R);

            for (int i = 0; i <= segments; i++)
            {
                // With segments = 48 this samples 49 points, including both ends of the arc.
                float t = i / (float)segments;
                float ang = Mathf.Lerp(-halfAngle, halfAngle, t);
                float x = centerX + R * Mathf.Cos(polarAngle + ang);
                float y = R * Mathf.Sin(polarAngle + ang);
                pts[i] = model.Local2DToWorld(new Vector2(x, y));
            }

            DrawPolyline(pts, mirrorColor, axisWidth * 1.6f, mirrorLineMaterial);

            if (showLabels)
            {
                DrawLabel("P", model.PoleWorld, mirrorColor);
                // F and C are labelled only when the focal length is finite.
                if (!float.IsInfinity(model.FocalLength))
                {
                    DrawLabel("F", model.FocusWorld, mirrorColor);
                    DrawLabel("C", model.CenterWorld, mirrorColor);
                }
            }
        }

        public void DrawRay(Vector3 from, Vector3 to, bool isVirtual, bool isConstruction)
        {
            DrawRay(from, to, isVirtual, isConstruction, drawArrow: true);
        }

        public void DrawRay(Vector3 from, Vector3 to, bool isVirtual, bool isConstruction, bool drawArrow)
        {
            // The virtual flag wins over construction for both colour and material, so a ray
            // flagged as both is drawn dashed in the virtual colour. A null material here is
            // resolved to the fallback later.
            Color col = isVirtual ? rayVirtualColor : (isConstruction ? rayConstructionColor : rayRealColor);
            float w = rayWidth;
            Material mat = isVirtual
                ? (virtualRayLineMaterial != null ? virtualRayLineMaterial : rayLineMaterial)
                : (isConstruction
                    ? (constructionRayMaterial != null ? constructionRayMaterial : rayLineMaterial)
                    : rayLineMaterial);

            if (isVirtual)
            {
                DrawDashed(from, to, col, w, mat);
            }
            else
            {
                DrawLine(from, to, col, w, mat);
            }

            // The arrowhead is skipped if the caller or the global switch disables it, or if the
            // per-kind switch disables it for virtual or construction rays.
            if (!drawArrow || !showArrowheads) return;
            if (isVirtual && !showArrowheadsOnVirtual) return;
            if (isConstruction && !showArrowheadsOnConstruction) return;

            Vector3 dir = (to - from);
            float segLen = dir.magnitude;
            // Zero-length rays have no direction, so no arrowhead is drawn.
            if (segLen < 1e-5f) return;
            Vector3 forward = dir / segLen;

            // The head is 35% of the ray, clamped to [0.01, arrowLength]. Example: a 0.4 ray gives
            // 0.14, while a 2.0 ray gives 0.25 with the default arrowLength.
            float headLen = Mathf.Clamp(segLen * 0.35f, 0.01f, arrowLength);
            float headWidth = Mathf.Max(0.001f, w * arrowWidthMultiplier);
            Material arrowMat = arrowMaterial != null ? arrowMaterial : mat;
            DrawArrowHead(to, forward, col, headWidth, headLen, arrowMat);
        }

        /// <summary>
        /// Measurements reuse the dash pool and are drawn at axis width.
        /// </summary>
        public void DrawMeasure(Vector3 from, Vector3 to)
        {
            DrawDashed(from, to, measureColor, axisWidth, measurementLineMaterial);
        }

        /// <summary>
        /// When labels are hidden this returns before taking a pooled label. A null color selects
        /// labelColor.
        /// </summary>
        public void DrawLabel(string text, Vector3 position, System.Nullable<Color> color = null)
        {
            if (!showLabels) return;

            var tmp = GetLabel();
            tmp.text = text;
            tmp.color = color ?? labelColor;
            tmp.transform.position = position;

            var cam = Camera.main;
            if (cam != null)
            {
                // The label's forward is the camera-to-label direction, so the label turns to face
                // the camera from wherever it sits, with labelBillboardAxis as its up hint.
                Vector3 toCam = (position - cam.transform.position).normalized;
                tmp.transform.rotation = Quaternion.LookRotation(toCam, labelBillboardAxis);
            }
            else
            {
                tmp.transform.rotation = Quaternion.identity;
            }
        }

        /// <summary>
        /// Each call consumes one pooled solid line, and all of its settings are overwritten, so
        /// nothing carries over from earlier use.
        /// </summary>
        private void DrawLine(Vector3 a, Vector3 b, Color color, float width, Material materialOverride)
        {
            var lr = GetSolidLine();
            lr.positionCount = 2;
            lr.SetPosition(0, a);
            lr.SetPosition(1, b);
            lr.startWidth = lr.endWidth = width;
            lr.startColor = lr.endColor = color;
            lr.sharedMaterial = Resolve(materialOverride);
        }

        private void DrawPolyline(Vector3[] pts, Color color, float width, Material materialOverride)
        {
            var lr = GetSolidLine();
            lr.positionCount = pts.Length;
            lr.SetPositions(pts);
            lr.startWidth = lr.endWidth = width;
            lr.startColor = lr.endColor = color;
            lr.sharedMaterial = Resolve(materialOverride);
        }

        /// <summary>
        /// Dashes start at multiples of dashLength + dashGap, and the last dash is clipped to the
        /// segment. Example: with step 0.4, dash 0.25 and length 1.0, count is 3, giving 0–0.25,
        /// 0.4–0.65 and 0.8–1.0. t then reaches 1.2 and the loop ends.
        /// </summary>
        private void DrawDashed(Vector3 a, Vector3 b, Color color, float width, Material materialOverride)
        {
            Vector3 full = b - a;
            float segLen = full.magnitude;
            if (segLen < 1e-5f) return;

            Vector3 dir = full / segLen;
            float step = dashLength + dashGap;
            // Max keeps at least one dash for segments shorter than one step.
            int count = Mathf.Max(1, Mathf.FloorToInt(segLen / step) + 1);
            float t = 0f;

            for (int i = 0; i < count; i++)
            {
                float segStart = t;
                float segEnd = Mathf.Min(t + dashLength, segLen);
                Vector3 p0 = a + dir * segStart;
                Vector3 p1 = a + dir * segEnd;
                var lr = GetDashSegment();
                lr.positionCount = 2;
                lr.SetPosition(0, p0);
                lr.SetPosition(1, p1);
                lr.startWidth = lr.endWidth = width;
                lr.startColor = lr.endColor = color;
                lr.sharedMaterial = Resolve(materialOverride);
                t += step;
                if (t > segLen) break;
            }
        }

        /// <summary>
        /// Draws two barbs from the tip, each consuming one solid line, by rotating the backward
        /// direction ±arrowAngleDeg.
        /// </summary>
        private void DrawArrowHead(Vector3 tip, Vector3 forward, Color color, float width, float len, Material materialOverride)
        {
            if (forward.sqrMagnitude < 1e-10f) return;
            Vector3 back = -forward.normalized;

            // Rotate back-direction about the view-direction axis (z here)
            Quaternion qPos = Quaternion.AngleAxis(arrowAngleDeg, Vector3.forward);
            Quaternion qNeg = Quaternion.AngleAxis(-arrowAngleDeg, Vector3.forward);

            Vector3 leftDir = qPos * back;
            Vector3 rightDir = qNeg * back;

            Vector3 left = tip + leftDir.normalized * len;
            Vector3 right = tip + rightDir.normalized * len;

            DrawLine(tip, left, color, width, materialOverride);
            DrawLine(tip, right, color, width, materialOverride);
        }

        private LineRenderer GetSolidLine()
        {
            // A pooled entry destroyed from outside leaves a null slot; the slot at the cursor is
            // refilled in place with a new renderer, and the pool only grows past its end.
            while (_solidUsed >= _solidLines.Count || _solidLines[_solidUsed] == null)
            {
                if (_solidUsed < _solidLines.Count) _solidLines[_solidUsed] = CreateLineRenderer("Line_Solid_" + _solidUsed);
                else _solidLines.Add(CreateLineRenderer("Line_Solid_" + _solidLines.Count));
            }
            var lr = _solidLines[_solidUsed++];
            lr.gameObject.SetActive(true);
            return lr;
        }

        private LineRenderer GetDashSegment()
        {
            // Same refill-or-append scheme as GetSolidLine, for the dash pool.
            while (_dashUsed >= _dashSegments.Count || _dashSegments[_dashUsed] == null)
            {
                if (_dashUsed < _dashSegments.Count) _dashSegments[_dashUsed] = CreateLineRenderer("Line_Dash_" + _dashUsed);
                else _dashSegments.Add(CreateLineRenderer("Line_Dash_" + _dashSegments.Count));
            }
            var lr = _dashSegments[_dashUsed++];
            lr.gameObject.SetActive(true);
            return lr;
        }

        private TextMeshPro GetLabel()
        {
            // Same refill-or-append scheme, for the label pool.
            while (_labelUsed >= _labels.Count || _labels[_labelUsed] == null)
            {
                if (_labelUsed < _labels.Count) _labels[_labelUsed] = CreateLabel("Label_" + _labelUsed);
                else _labels.Add(CreateLabel("Label_" + _labels.Count));
            }
            var tmp = _labels[_labelUsed++];
            tmp.gameObject.SetActive(true);
            return tmp;
        }

        private LineRenderer CreateLineRenderer(string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            var lr = go.AddComponent<LineRenderer>();
            // World-space positions keep the points from being moved by this component's
            // transform. The material set here is replaced by every draw call.
            lr.useWorldSpace = true;
            lr.sharedMaterial = Resolve(defaultLineMaterial);
            lr.numCapVertices = 4;
            lr.numCornerVertices = 4;
            lr.textureMode = LineTextureMode.Stretch;
            return lr;
        }

        private TextMeshPro CreateLabel(string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            var tmp = go.AddComponent<TextMeshPro>();
            // Font, size and labelSize scale are read only when a label is created, so later
            // inspector changes leave existing pooled labels unchanged.
            tmp.font = font;
            tmp.fontSize = 10f;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.enableAutoSizing = false;
            tmp.color = labelColor;
            go.transform.localScale = Vector3.one * labelSize;
            return tmp;
        }
    }
}
