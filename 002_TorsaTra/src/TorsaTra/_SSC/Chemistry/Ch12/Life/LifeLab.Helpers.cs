/*
 * Procedural geometry, cached materials and sprites, small UI builders and an on-screen guide that
 * points the user at controls for LifeLab. The mesh builders produce tubes bent along a spline and
 * curved, tapering leaves. Materials, sprites and shared meshes go through Persist, which caches
 * them by key in _assets, marks them DontSave and records them in _owned. UI helpers build meters,
 * slider rows and notes, and mirror a note's text to a 3D result label. The guide keeps its
 * highlighted state in _gOn, _gTargets, _gHalos and _gFront: BuildGuideTag must create the tag
 * first, Hint replaces the current highlights, and StepGuide animates them and moves the tag above
 * them.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Chemistry.Ch12.Life
{
    public partial class LifeLab : MonoBehaviour
    {
        /// <summary>
        /// Builds seg+1 rings of sides+1 vertices along the spline, with the radius running from r0
        /// to r1. Each ring's side axis is the previous one projected onto the plane facing the new
        /// tangent, which keeps the tube from twisting. For example, seg=2 and sides=4 give 3 rings
        /// of 5 vertices, 15 in all, and 16 triangles; the last vertex of each ring repeats the
        /// first so the seam closes.
        /// </summary>
        static Mesh TubeAlong(IList<Vector3> pts, float r0, float r1, int seg, int sides, bool closed = false)
        {
            var verts = new List<Vector3>();
            var normals = new List<Vector3>();
            var tri = new List<int>();
            var prev = Vector3.up;
            for (int i = 0; i <= seg; i++)
            {
                float u = i / (float)seg;
                var p = Spline(pts, u, closed);
                // The tangent is a central difference. For open curves the sample points are
                // clamped to [0,1], so the ends use one-sided differences.
                var t = (Spline(pts, Mathf.Min(1f, u + 0.01f), closed) - Spline(pts, Mathf.Max(0f, u - 0.01f), closed));
                // For closed curves the clamp is dropped, so the samples at u=0 and u=1 reach
                // across the seam.
                if (closed) t = Spline(pts, u + 0.01f, true) - Spline(pts, u - 0.01f, true);
                var fwd = t.sqrMagnitude > 1e-10f ? t.normalized : Vector3.up;
                var side = Vector3.Cross(fwd, Vector3.Cross(prev, fwd));
                // If the tangent is parallel to the previous side axis, the projection collapses
                // to zero. A fresh axis is then crossed from up, or from right when the tangent is
                // nearly vertical.
                if (side.sqrMagnitude < 1e-6f) side = Vector3.Cross(fwd, Mathf.Abs(fwd.y) < 0.9f ? Vector3.up : Vector3.right);
                side.Normalize();
                prev = side;
                var bin = Vector3.Cross(fwd, side);
                float r = Mathf.Lerp(r0, r1, u);
                for (int j = 0; j <= sides; j++)
                {
                    float a = j / (float)sides * Mathf.PI * 2f;
                    var dir = side * Mathf.Cos(a) + bin * Mathf.Sin(a);
                    verts.Add(p + dir * r);
                    normals.Add(dir);
                }
            }
            for (int i = 0; i < seg; i++)
                for (int j = 0; j < sides; j++)
                {
                    // Ring i starts at index i*(sides+1), and b is the same vertex one ring later.
                    // With sides=4, i=1 and j=0, a=5 and b=10.
                    int a = i * (sides + 1) + j, b = a + sides + 1;
                    tri.Add(a); tri.Add(b); tri.Add(a + 1);
                    tri.Add(a + 1); tri.Add(b); tri.Add(b + 1);
                }
            // 32-bit indices allow more than 65535 vertices. For example, seg=400 and sides=200
            // give 401*201 = 80601.
            var mesh = new Mesh { name = "RadTube", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            mesh.SetVertices(verts);
            mesh.SetNormals(normals);
            mesh.SetTriangles(tri, 0);
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Builds a strip of seg+1 vertex pairs along +y. The half-width tapers by 1-(t/len)^3 to
        /// zero at the tip, and the strip curves into z along z = bend*t²/len. With len=1 and
        /// width=0.4, the point at t=0.5 has taper 0.875, half-width 0.175 and z = 0.25*bend.
        /// </summary>
        static Mesh LeafMesh(float len, float width, float bend, int seg)
        {
            var verts = new List<Vector3>();
            var normals = new List<Vector3>();
            var tri = new List<int>();
            for (int i = 0; i <= seg; i++)
            {
                float t = len * i / seg;
                float taper = 1f - Mathf.Pow(t / len, 3f);
                float w = width * 0.5f * taper;
                float z = bend * t * t / len;
                float dz = 2f * bend * t / len;
                // The strip's tangent along its length is (0,1,dz). (0,-dz,1) is perpendicular to
                // it, so it serves as the normal.
                var n = new Vector3(0f, -dz, 1f).normalized;
                verts.Add(new Vector3(-w, t, z)); normals.Add(n);
                verts.Add(new Vector3(w, t, z)); normals.Add(n);
            }
            for (int i = 0; i < seg; i++)
            {
                int v = i * 2;
                // Each quad is added twice with opposite winding, so the leaf shows from both
                // faces even under back-face culling. Both faces share one normal.
                tri.Add(v); tri.Add(v + 2); tri.Add(v + 1);
                tri.Add(v + 1); tri.Add(v + 2); tri.Add(v + 3);
                tri.Add(v); tri.Add(v + 1); tri.Add(v + 2);
                tri.Add(v + 1); tri.Add(v + 3); tri.Add(v + 2);
            }
            var mesh = new Mesh { name = "RadLeaf" };
            mesh.SetVertices(verts);
            mesh.SetNormals(normals);
            mesh.SetTriangles(tri, 0);
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Cached under "mat_"+key, so later calls with the same key return the first material and
        /// ignore new colour, smoothness or emission values. TexGlass uses the same prefix, so the
        /// two share one key space.
        /// </summary>
        Material TwoSided(string key, Color c, float smooth, Color emission) => Persist("mat_" + key, () =>
        {
            var m = LitBase();
            m.name = key;
            SetColor(m, c);
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
            // A _Cull value of 0 is CullMode.Off, so both faces render.
            if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0f);
            m.doubleSidedGI = true;
            SetEmission(m, emission);
            return m;
        });

        /// <summary>
        /// Builds a transparent lit material. The texture goes to whichever of _BaseMap and
        /// _MainTex the shader has. Only the first call for a key creates the material.
        /// </summary>
        Material TexGlass(string key, Color c, Texture tex, float smooth) => Persist("mat_" + key, () =>
        {
            var m = LitBase();
            m.name = key;
            MakeTransparent(m, false);
            SetColor(m, c);
            if (tex)
            {
                if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
                if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex);
            }
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
            return m;
        });

        /// <summary>
        /// The transform is applied only while _fresh is set or when keep is false. Otherwise an
        /// existing object keeps its current placement.
        /// </summary>
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos, Vector3 scale, Quaternion rot, bool keep = true)
        {
            var mr = MeshObj(parent, objName, mesh, mat, scale, keep);
            if (_fresh || !keep)
            {
                mr.transform.localPosition = pos;
                mr.transform.localRotation = rot;
                mr.transform.localScale = scale;
            }
            return mr;
        }

        // Cylinder with scale.y = 1 runs from y=-0.5 to y=0.5
        void Rod(Transform t, Vector3 a, Vector3 b, float thick)
        {
            // The cylinder's height equals the distance between the points. For a=(0,0,0) and
            // b=(0,2,0) the rod sits at (0,1,0) with scale.y 2.
            var d = b - a;
            t.localPosition = (a + b) * 0.5f;
            // When a and b coincide, the direction falls back to up so that FromToRotation gets a
            // valid vector.
            t.localRotation = Quaternion.FromToRotation(Vector3.up, d.sqrMagnitude > 1e-8f ? d.normalized : Vector3.up);
            t.localScale = new Vector3(thick, d.magnitude, thick);
        }

        // 0 = idle, 1 = correct, 2 = wrong
        void ToneNote(TextMeshProUGUI t, int tone)
        {
            if (!t) return;
            // The note's background is the Image on its parent, and a "Stroke" child holds the
            // outline. Any tone other than 1 or 2 is styled as idle.
            var img = t.transform.parent ? t.transform.parent.GetComponent<Image>() : null;
            if (img) img.color = tone == 2 ? Hex("3a1c1c") : (tone == 1 ? Hex("17301f") : CAccentSoft);
            var st = t.transform.parent ? t.transform.parent.Find("Stroke") : null;
            if (st) st.GetComponent<Image>().color = tone == 2 ? Fade(CBad, 0.7f) : (tone == 1 ? Fade(CGood, 0.7f) : CRim);
        }

        void Note(TextMeshProUGUI t, string s, int tone = 0)
        {
            if (!t) return;
            // Empty text hides the whole note container. Text only reaches the 3D label when the
            // tone is 1 or 2; otherwise the 3D label is cleared.
            bool has = !string.IsNullOrEmpty(s);
            t.transform.parent.gameObject.SetActive(has);
            SetText(t, s);
            ToneNote(t, tone);
            ResultTo3D(has && tone != 0 ? s : "", tone);
        }

        TextMeshPro ResultLabel(Transform parent, float y, float width)
        {
            // Starts hidden, with wrapping inside a width-by-1.2 box.
            var t = Label(parent, "", CGood, 2.3f, "Result Label", false);
            t.transform.localPosition = new Vector3(0f, y, 0f);
            t.textWrappingMode = TextWrappingModes.Normal;
            t.rectTransform.sizeDelta = new Vector2(width, 1.2f);
            t.alignment = TextAlignmentOptions.Center;
            t.gameObject.SetActive(false);
            return t;
        }

        void ResultTo3D(string s, int tone)
        {
            if (!_result3D) return;
            var text = s;
            // Keeps the text up to and including the second "।". For example, "A। B। C" becomes
            // "A। B।"; text with fewer marks is kept whole.
            int first = text.IndexOf("।");
            int second = first >= 0 ? text.IndexOf("।", first + 1) : -1;
            if (second > 0) text = text.Substring(0, second + 1);
            // Empty input clears the label and keeps its colour.
            if (string.IsNullOrEmpty(text)) { _result3D.text = ""; return; }
            _result3D.text = P(text);
            // Tone 1 takes one colour; every other tone, including 0, takes the other.
            _result3D.color = tone == 1 ? Hex("8ce99a") : Hex("ff8a80");
        }

        /// <summary>
        /// The fill's anchorMax.x holds the shown fraction of the bar.
        /// </summary>
        class Meter { public RectTransform fill; public Image fillImg; public TextMeshProUGUI value; }
        Meter MakeMeter(Transform parent, string label, Color fill)
        {
            var row = HBox(parent, 10f, TextAnchor.MiddleLeft, "Meter");
            var l = Txt(row, label, 15f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            // Layout sizes and the fill's anchors and sprite are set only while _fresh is set.
            // Reused objects keep what they have.
            if (_fresh)
            {
                var lle = Get<LayoutElement>(l.gameObject);
                lle.minWidth = lle.preferredWidth = 122f;
                l.textWrappingMode = TextWrappingModes.Normal;
            }
            var bar = Plain(row, "Bar", new Color(1f, 1f, 1f, 0.12f), 0f, 14f, 7f);
            if (_fresh) Flex(bar.gameObject, 1f);
            var fill2 = UiRect("Fill", bar.transform, true);
            var img = Get<Image>(fill2.gameObject);
            if (_fresh)
            {
                fill2.anchorMin = Vector2.zero; fill2.anchorMax = new Vector2(1f, 1f);
                fill2.offsetMin = fill2.offsetMax = Vector2.zero;
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 64f / 14f;
                img.color = fill; img.raycastTarget = false;
            }
            var v = Txt(row, "", 15f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh)
            {
                var lle = Get<LayoutElement>(v.gameObject);
                lle.minWidth = lle.preferredWidth = 54f;
                v.textWrappingMode = TextWrappingModes.NoWrap;
            }
            return new Meter { fill = fill2, fillImg = img, value = v };
        }
        static void SetMeter(Meter m, float f, string text)
        {
            // f is clamped to [0,1], and the fill spans that share of the bar; f=0.4 fills 40%. At
            // 0.005 or below the fill is switched off, so an empty meter shows no fill.
            if (m == null || !m.fill) return;
            f = Mathf.Clamp01(f);
            m.fill.anchorMax = new Vector2(f, 1f);
            m.fill.gameObject.SetActive(f > 0.005f);
            if (m.value) m.value.text = P(text);
        }
        /// <summary>
        /// Rounds to a whole percent: 0.456 becomes 46, passed through LifeContent.Bn with "%"
        /// appended.
        /// </summary>
        static string BnPct(float f) => LifeContent.Bn(Mathf.RoundToInt(Mathf.Clamp01(f) * 100f)) + "%";

        // Title plus a number on the right, the slider under it
        TextMeshProUGUI SliderRow(Transform parent, string label, out Slider s, float min, float max, Color fill, UnityEngine.Events.UnityAction<float> change)
        {
            var row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Slider Head");
            var l = Txt(row, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(l.gameObject, 1f);
            var val = Txt(row, "", 18f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) val.textWrappingMode = TextWrappingModes.NoWrap;
            // The slider is added to parent, not to the row, so it sits under the label and value.
            // The value text is returned for the caller to update.
            s = MakeSlider(parent, "Slider", min, max, fill, change);
            return val;
        }

        RectTransform Block(Transform parent, string objName, string title)
        {
            var b = InfoBlock(parent, objName);
            // A header is added only when title is not empty.
            if (!string.IsNullOrEmpty(title)) SectionHeader(b, title, "");
            return b;
        }

        void ButtonState(Pill p, bool on, bool disabled)
        {
            SetPillOn(p, on);
            SetPillDisabled(p, disabled);
        }

        void ClearGuideRefs()
        {
            // Only forgets references. Scales, halos and sorting overrides are left as they are,
            // and _gDone is kept.
            _gOn.Clear(); _gTargets.Clear(); _gHalos.Clear(); _gFront.Clear();
            _gTag = null; _gTagText = null;
        }

        static RectTransform FlowOf(List<Pill> pills)
        {
            // Returns the parent of the first pill's button, or null when the list is empty or
            // that button is missing.
            return pills != null && pills.Count > 0 && pills[0].button ? pills[0].button.transform.parent as RectTransform : null;
        }

        static RectTransform RowOf(Stepper s)
        {
            return s != null && s.minus != null && s.minus.button ? s.minus.button.transform.parent as RectTransform : null;
        }

        /// <summary>
        /// The tag's pivot is at its bottom centre, so StepGuide can place it just above the
        /// targets. Its sortingOrder of +31 is one above the +30 given to highlighted targets, so
        /// it draws over them. It starts hidden.
        /// </summary>
        void BuildGuideTag()
        {
            _gTag = UiRect("Guide Tag", _uiRoot, false);
            var img = Get<Image>(_gTag.gameObject);
            img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 64f / 28f;
            img.color = CGold; img.raycastTarget = false;
            _gTag.pivot = new Vector2(0.5f, 0f);
            _gTag.anchorMin = _gTag.anchorMax = new Vector2(0.5f, 0f);
            var hl = Get<HorizontalLayoutGroup>(_gTag.gameObject);
            hl.padding = new RectOffset(12, 12, 2, 4);
            hl.childControlWidth = true; hl.childControlHeight = false;
            hl.childForceExpandWidth = hl.childForceExpandHeight = false;
            hl.childAlignment = TextAnchor.MiddleCenter;
            var fit = Get<ContentSizeFitter>(_gTag.gameObject);
            fit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fit.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
            _gTag.sizeDelta = new Vector2(_gTag.sizeDelta.x, 30f);
            _gTagText = Txt(_gTag, "এখানে চাপুন", 15f, Hex("2b1d00"), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            _gTagText.textWrappingMode = TextWrappingModes.NoWrap;
            _gTagText.lineSpacing = 0f;
            _gTagText.margin = Vector4.zero;
            _gTagText.alignment = TextAlignmentOptions.Midline;
            _gTagText.rectTransform.sizeDelta = new Vector2(_gTagText.rectTransform.sizeDelta.x, 30f);
            var cv = Get<Canvas>(_gTag.gameObject);
            cv.overrideSorting = true;
            cv.sortingOrder = canvasSortingOrder + 31;
            _gTag.gameObject.SetActive(false);
        }

        void Done(string key)
        {
            // Records the key, then rebuilds the guide so that any Hint with this key shows
            // nothing.
            _gDone.Add(key);
            RefreshGuide();
        }

        void RefreshGuide()
        {
            // Does nothing until BuildGuideTag has created the tag.
            if (!_gTag) return;
            TopicGuide();
        }

        void Hint(string key, Pill[] pills = null, params RectTransform[] rects)
        {
            // First undoes the previous hint: pills off and back to unit scale, halos hidden, and
            // sorting overrides released.
            foreach (var p in _gOn) if (p != null && p.button) { SetPillOn(p, false); p.button.transform.localScale = Vector3.one; }
            _gOn.Clear();
            foreach (var t in _gTargets)
                if (t)
                {
                    if (t.GetComponent<Button>()) t.localScale = Vector3.one;
                    Image halo;
                    if (_gHalos.TryGetValue(t, out halo) && halo) halo.gameObject.SetActive(false);
                    Canvas front;
                    if (_gFront.TryGetValue(t, out front) && front) front.overrideSorting = false;
                }
            _gTargets.Clear();
            // A finished key, or running outside play mode, leaves nothing highlighted and hides
            // the tag.
            if (_gDone.Contains(key) || !Application.isPlaying)
            {
                if (_gTag) _gTag.gameObject.SetActive(false);
                return;
            }
            // Only pills and rects active in the hierarchy become targets.
            if (pills != null)
                foreach (var p in pills)
                    if (p != null && p.button && p.button.gameObject.activeInHierarchy)
                    {
                        SetPillOn(p, true);
                        _gOn.Add(p);
                        AddTarget(p.button.transform as RectTransform);
                    }
            if (rects != null)
                foreach (var r in rects)
                    if (r && r.gameObject.activeInHierarchy) AddTarget(r);
            if (!_gTag) return;
            _gTag.gameObject.SetActive(_gTargets.Count > 0);
            _gTag.SetAsLastSibling();
            if (_gTargets.Count > 0) ScrollIntoView(_gTargets[0]);
            // The multi-target wording is used when there are several targets, or when only rects
            // were passed and the key does not end in "*". Hint("x", null, r) gets it even with
            // one rect; Hint("x*", null, r) does not.
            bool choice = _gTargets.Count > 1 || (rects != null && rects.Length != 0 && pills == null && !key.EndsWith("*"));
            if (_gTagText) SetText(_gTagText, choice ? "এগুলোর একটি চাপুন" : "এখানে চাপুন");
        }

        /// <summary>
        /// Each target gets one halo, created once and cached in _gHalos. It extends 7 units past
        /// every edge and is ignored by layout groups.
        /// </summary>
        void AddTarget(RectTransform t)
        {
            _gTargets.Add(t);
            Image halo;
            if (!_gHalos.TryGetValue(t, out halo) || !halo)
            {
                var glow = UiRect("Guide Halo", t, false);
                halo = Get<Image>(glow.gameObject);
                glow.anchorMin = Vector2.zero; glow.anchorMax = Vector2.one;
                glow.pivot = new Vector2(0.5f, 0.5f);
                glow.offsetMin = new Vector2(-7f, -7f); glow.offsetMax = new Vector2(7f, 7f);
                Get<LayoutElement>(glow.gameObject).ignoreLayout = true;
                halo.sprite = StrokeSprite(4f); halo.type = Image.Type.Sliced; halo.pixelsPerUnitMultiplier = 2f;
                halo.color = CHalo; halo.raycastTarget = false;
                _gHalos[t] = halo;
            }
            halo.gameObject.SetActive(true);
            // Moving the halo last makes it draw over the target's other children.
            halo.transform.SetAsLastSibling();
            Canvas cv;
            if (!_gFront.TryGetValue(t, out cv) || !cv)
            {
                cv = t.GetComponent<Canvas>();
                // A nested Canvas needs its own GraphicRaycaster, or the raised target stops
                // receiving clicks.
                if (!cv) { cv = t.gameObject.AddComponent<Canvas>(); t.gameObject.AddComponent<GraphicRaycaster>(); }
                _gFront[t] = cv;
            }
            cv.overrideSorting = true;
            cv.sortingOrder = canvasSortingOrder + 30;
        }

        /// <summary>
        /// World corners run bottom-left, top-left, top-right, bottom-right. The target is kept a
        /// 46-unit margin, scaled by the root's scale, inside the viewport.
        /// </summary>
        void ScrollIntoView(RectTransform t)
        {
            var sr = t.GetComponentInParent<ScrollRect>();
            if (!sr || !sr.viewport || !sr.content) return;
            Canvas.ForceUpdateCanvases();
            sr.viewport.GetWorldCorners(_gc1);
            t.GetWorldCorners(_gc2);
            float pad = 46f * (_uiRoot ? _uiRoot.lossyScale.y : 1f);
            float diff = 0f;
            // If the target's top plus the margin is above the viewport top, diff is negative and
            // the content moves down. For example, viewport top 100 and target top 80 with margin
            // 46 give diff -26. The bottom case mirrors this.
            if (_gc2[1].y + pad > _gc1[1].y) diff = _gc1[1].y - (_gc2[1].y + pad);
            else if (_gc2[0].y - pad < _gc1[0].y) diff = _gc1[0].y - (_gc2[0].y - pad);
            if (Mathf.Approximately(diff, 0f)) return;
            sr.StopMovement();
            var pos = sr.content.position;
            sr.content.position = new Vector3(pos.x, pos.y + diff, pos.z);
            // Moving the content directly can push the normalized position outside [0,1], so it is
            // clamped back.
            sr.verticalNormalizedPosition = Mathf.Clamp01(sr.verticalNormalizedPosition);
        }

        void StepGuide()
        {
            if (_gTargets.Count == 0) return;
            // k swings between 0 and 1 at 5.5 radians per second of unscaled time. Halo alpha
            // follows it from 0.7 to 1.0, and pill scale from 1 to 1.05.
            float k = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 5.5f);
            foreach (var t in _gTargets)
            {
                Image halo;
                if (t && _gHalos.TryGetValue(t, out halo) && halo) halo.color = new Color(CHalo.r, CHalo.g, CHalo.b, 0.7f + 0.3f * k);
            }
            foreach (var p in _gOn)
                if (p != null && p.button) p.button.transform.localScale = Vector3.one * (1f + 0.05f * k);
            if (!_gTag) return;
            var first = _gTargets[0];
            // The tag follows the first target and hides while that target is inactive.
            if (!first || !first.gameObject.activeInHierarchy)
            {
                _gTag.gameObject.SetActive(false);
                return;
            }
            if (!_gTag.gameObject.activeSelf) _gTag.gameObject.SetActive(true);
            var last = _gTargets[_gTargets.Count - 1] ? _gTargets[_gTargets.Count - 1] : first;
            first.GetWorldCorners(_gc1);
            last.GetWorldCorners(_gc2);
            // The tag is centred between the first target's left edge and the last target's right
            // edge, resting on the first target's top. It bobs between 6 and 11 units above it,
            // scaled by the root.
            var center = new Vector3((_gc1[1].x + _gc2[2].x) * 0.5f, _gc1[1].y, 0f);
            float ppu = _uiRoot ? _uiRoot.lossyScale.y : 1f;
            _gTag.position = center + Vector3.up * ((6f + 5f * k) * ppu);
        }

        T Own<T>(T obj) where T : Object
        {
            if (!obj) return obj;
            // DontSave keeps the object out of saved scenes. It is also recorded in _owned.
            obj.hideFlags = HideFlags.DontSave;
            _owned.Add(obj);
            return obj;
        }

        static Color Hex(string h, float a = 1f)
        {
            ColorUtility.TryParseHtmlString("#" + h, out var c);
            // The given alpha replaces any alpha in the hex string.
            c.a = a;
            return c;
        }

        static Color Fade(Color c, float a)
        {
            // Multiplies rather than sets the alpha: 0.8 faded by 0.7 gives 0.56.
            c.a *= a;
            return c;
        }

        static string Key(Color c) => ColorUtility.ToHtmlStringRGBA(c);

        static string P(string s) => MultiLangText.Process(s);

        T Persist<T>(string key, System.Func<T> make) where T : Object
        {
            // Returns the cached object only if it is of type T and not destroyed. Otherwise it is
            // rebuilt, owned and stored under the same key.
            if (_assets.TryGetValue(key, out var got) && got as T is T same && same)
                return same;
            var made = Own(make());
            _assets[key] = made;
            return made;
        }

        Sprite PersistSprite(string key, System.Func<Texture2D> makeTex, float border)
        {
            if (_assets.TryGetValue(key, out var got) && got as Sprite is { } same && same)
                return same;
            var tex = makeTex();
            // Sprite over the whole texture, with its pivot at the centre, 100 pixels per unit,
            // and an equal border on every side for slicing. The texture is owned as well, though
            // it is not cached under a key.
            var spr = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f),
                100f, 0, SpriteMeshType.FullRect, new Vector4(border, border, border, border));
            spr.name = key;
            Own(tex);
            _assets[key] = Own(spr);
            return spr;
        }

        /// <summary>
        /// Each shared mesh is built on first access and then reused through Persist. The sphere
        /// and the dome differ in resolution and in the last flag passed to BuildSphere.
        /// </summary>
        Mesh SphereMesh => Persist("mesh_sphere", () => BuildSphere(64, 40, false));
        Mesh DomeMesh => Persist("mesh_dome", () => BuildSphere(48, 24, true));
        Mesh QuadMesh => Persist("mesh_quad", BuildQuad);
        Mesh ConeMesh => Persist("mesh_cone", BuildCone);
        Mesh BoxMesh => Persist("mesh_glassbox", () => RoundBox(1f, 1f, 1f, 0.12f));
    }
}
