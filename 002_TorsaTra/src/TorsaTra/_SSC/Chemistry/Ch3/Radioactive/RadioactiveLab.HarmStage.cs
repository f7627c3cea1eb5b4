/*
 * Builds and drives the radiation-harm scene and the small UI helpers it uses. The scene is a
 * procedural DNA double helix inside a translucent nucleus, with a point source, a lead shield and
 * a pool of hidden ray glows. BuildHarmStage fills the shared _pairs and _rays lists and
 * ClearHarmRefs empties them. ResetHarm calls NewDna to re-randomise the bases and then HarmUI,
 * which reads the sliders into _hD and _hT, computes Dose, moves the source and shield, and
 * updates the meter and the message. Builders set transforms and layout only while _fresh is true,
 * and materials and meshes are requested through Persist under string keys with a factory lambda.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using System.Collections.Generic;

namespace TorsaTra._SSC.Chemistry.Ch3.Radioactive
{
    /// <summary>
    /// তেজস্ক্রিয়তা ল্যাব: তেজস্ক্রিয় আইসোটোপ, ক্ষয় ও অর্ধায়ু, চিকিৎসা ব্যবহার, কৃষিতে ব্যবহার, নিউক্লিয়ার ফিশন, এবং বিকিরণের ঝুঁকি ও নিরাপত্তা।
    /// </summary>
    public partial class RadioactiveLab : MonoBehaviour
    {
        /// <summary>
        /// BuildHarmStage appends to both lists without clearing them first, so this must run
        /// before a rebuild or the pairs and rays would be listed twice.
        /// </summary>
        private void ClearHarmRefs() { _pairs.Clear(); _rays.Clear(); }

        /// <summary>
        /// Builds a strip of seg+1 vertex rows along +Y. The half-width tapers by (1 - (z/len)^3)
        /// and the strip curves toward +Z by bend*z²/len. For example, with len 1, width 0.4 and z
        /// 0.5, the half-width is 0.2 × 0.875 = 0.175, and it reaches zero at the tip.
        /// </summary>
        private static Mesh LeafMesh(float len, float width, float bend, int seg = 16)
        {
            List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
            List<int> t = new List<int>();
            for (int i = 0; i <= seg; i++)
            {
                float z = len * i / seg;
                float hw = width * 0.5f * (1f - Mathf.Pow(z / len, 3f));
                float dx = bend * z * z / len, slope = 2f * bend * z / len;
                // The tangent along the strip is (0, 1, slope), where slope is the derivative
                // 2*bend*z/len of the curve, so (0, -slope, 1) is perpendicular to it. Both
                // vertices in a row share this normal.
                Vector3 nn = new Vector3(0, -slope, 1f).normalized;
                v.Add(new Vector3(-hw, z, dx));
                v.Add(new Vector3(hw, z, dx));
                n.Add(nn);
                n.Add(nn);
            }
            for (int i = 0; i < seg; i++)
            {
                int b = i * 2;
                // Each quad between rows i and i+1 gets two triangles in one winding and the same
                // two again in reverse winding, so the strip shows from both sides whatever the
                // material's culling.
                t.Add(b);
                t.Add(b + 2);
                t.Add(b + 1);
                t.Add(b + 1);
                t.Add(b + 2);
                t.Add(b + 3);
                t.Add(b);
                t.Add(b + 1);
                t.Add(b + 2);
                t.Add(b + 1);
                t.Add(b + 3);
                t.Add(b + 2);
            }
            Mesh m = new Mesh { name = "RadLeaf" };
            m.SetVertices(v);
            m.SetNormals(n);
            m.SetTriangles(t, 0);
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Opaque lit material keyed as "mat_"+key. Setting _Cull to 0 is Unity's CullMode.Off, and
        /// doubleSidedGI lights both faces. Each property write is guarded by HasProperty, so
        /// shaders without that property simply skip it.
        /// </summary>
        private Material TwoSided(string key, Color c, float smooth, Color emission)
        {
            return Persist($"mat_{key}", () =>
            {
                Material m = LitBase();
                m.name = key;
                SetColor(m, c);
                if (m.HasProperty("_Smoothness"))
                    m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Metallic"))
                    m.SetFloat("_Metallic", 0f);
                if (m.HasProperty("_Cull"))
                    m.SetFloat("_Cull", 0f);
                m.doubleSidedGI = true;
                SetEmission(m, emission);
                return m;
            });
        }

        // টেক্সচার সহ স্বচ্ছ উপাদান
        private Material TexGlass(string key, Color c, Texture tex, float smooth)
        {
            // Sets the texture on both _BaseMap and _MainTex, because the shader that LitBase
            // returns may read either name. A null or destroyed texture fails Unity's implicit
            // bool test and leaves the texture unset.
            return Persist($"mat_{key}", () =>
            {
                Material m = LitBase();
                m.name = key;
                MakeTransparent(m, false);
                SetColor(m, c);
                if (tex)
                {
                    if (m.HasProperty("_BaseMap"))
                        m.SetTexture("_BaseMap", tex);
                    if (m.HasProperty("_MainTex"))
                        m.SetTexture("_MainTex", tex);
                }
                if (m.HasProperty("_Smoothness"))
                    m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Metallic"))
                    m.SetFloat("_Metallic", 0f);
                return m;
            });
        }

        private MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos, Vector3 scale, Quaternion rot, bool keep = true)
        {
            // MeshObj gets the object; position, rotation and scale are written only on first
            // build or when keep is false, so a kept object that is reused keeps its existing
            // transform.
            MeshRenderer mr = MeshObj(parent, objName, mesh, mat, scale, keep);
            if (_fresh || !keep)
            {
                mr.transform.localPosition = pos;
                mr.transform.localRotation = rot;
                mr.transform.localScale = scale;
            }
            return mr;
        }

        /// <summary>
        /// Spans a transform from a to b: it centres on the midpoint, turns its up axis toward b -
        /// a and sets the Y scale to the distance. For a=(0,0,0) and b=(0,2,0) this gives position
        /// (0,1,0), no rotation and scale (thick, 2, thick). A near-zero vector falls back to up,
        /// which avoids normalising zero.
        /// </summary>
        private void Rod(Transform t, Vector3 a, Vector3 b, float thick)
        {
            Vector3 d = b - a;
            t.localPosition = (a + b) * 0.5f;
            t.localRotation = Quaternion.FromToRotation(Vector3.up, d.sqrMagnitude > 1e-8f ? d.normalized : Vector3.up);
            t.localScale = new Vector3(thick, d.magnitude, thick);
        }

        /// <summary>
        /// Tone 1 gives a green background and stroke, tone 2 a red one, and any other value the
        /// neutral accent. The background is the parent's Image and the stroke is the parent's
        /// child named "Stroke".
        /// </summary>
        private void ToneNote(TextMeshProUGUI t, int tone)
        {
            if (!t)
                return;
            Image bg = t.transform.parent ? t.transform.parent.GetComponent<Image>() : null;
            if (bg)
                bg.color = tone == 1 ? Hex("17301f", 1f) : tone == 2 ? Hex("3a1c1c", 1f) : CAccentSoft;
            Transform st = t.transform.parent ? t.transform.parent.Find("Stroke") : null;
            if (st)
                st.GetComponent<Image>().color = tone == 1 ? Fade(CGood, 0.7f) : tone == 2 ? Fade(CBad, 0.7f) : CRim;
        }

        private void Note(TextMeshProUGUI t, string s, int tone = 0)
        {
            if (!t)
                return;
            // A null or empty string hides the whole parent container but still writes the text
            // and tone, so a later non-empty call shows the up-to-date content. This needs t to
            // have a parent.
            bool show = !string.IsNullOrEmpty(s);
            t.transform.parent.gameObject.SetActive(show);
            SetText(t, s);
            ToneNote(t, tone);
        }

        // অনুভূমিক ভর্তি বার ও মানের লেবেল
        private Meter MakeMeter(Transform parent, string label, Color fill)
        {
            // One row holds a label fixed at 122 wide, a flexible bar and a value fixed at 54
            // wide. The fill is anchored to stretch across the whole bar, and SetMeter then
            // narrows it through anchorMax.x.
            RectTransform row = HBox(parent, 10, TextAnchor.MiddleLeft, "Meter");
            TextMeshProUGUI lab = Txt(row, label, 15, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh)
            {
                LayoutElement le = Get<LayoutElement>(lab.gameObject);
                le.minWidth = le.preferredWidth = 122;
                lab.textWrappingMode = TextWrappingModes.Normal;
            }
            Image bar = Plain(row, "Bar", new Color(1, 1, 1, 0.12f), 0, 14, 7);
            if (_fresh)
                Flex(bar.gameObject, 1);
            RectTransform fr = UiRect("Fill", bar.transform, true);
            bool fresh = _fresh;
            Image fim = Get<Image>(fr.gameObject);
            if (fresh)
            {
                fr.anchorMin = Vector2.zero;
                fr.anchorMax = new Vector2(1, 1);
                fr.offsetMin = fr.offsetMax = Vector2.zero;
                fim.sprite = Round;
                fim.type = Image.Type.Sliced;
                fim.pixelsPerUnitMultiplier = 32f / 7f;
                fim.color = fill;
                fim.raycastTarget = false;
            }
            TextMeshProUGUI val = Txt(row, "", 15, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh)
            {
                LayoutElement lv = Get<LayoutElement>(val.gameObject);
                lv.minWidth = lv.preferredWidth = 54;
                val.textWrappingMode = TextWrappingModes.NoWrap;
            }
            return new Meter { fill = fr, fillImg = fim, value = val };
        }

        /// <summary>
        /// Returns with no change when the meter or its fill is missing. f is clamped to 0..1 and
        /// becomes the fill's right anchor, so f = 0.42 covers 42% of the bar; the fill is hidden
        /// at 0.005 or below.
        /// </summary>
        private static void SetMeter(Meter m, float f, string text)
        {
            if (m == null || !m.fill)
                return;
            f = Mathf.Clamp01(f);
            m.fill.anchorMax = new Vector2(f, 1f);
            m.fill.gameObject.SetActive(f > 0.005f);
            if (m.value)
                m.value.text = RadioactiveLab.P(text);
        }

        private static string BnPct(float f)
        {
            // Clamps, scales to a percent and rounds before passing the number to Bn.
            // Mathf.RoundToInt rounds halves to even, so 0.125 gives 12%.
            return RadioactiveContent.Bn(Mathf.RoundToInt(Mathf.Clamp01(f) * 100f)) + "%";
        }

        /// <summary>
        /// The label flexes to push the value to the right. The slider is added to parent rather
        /// than to row, so it sits under the header row. The value text is returned and the slider
        /// comes back through the out parameter.
        /// </summary>
        private TextMeshProUGUI SliderRow(Transform parent, string label, out Slider s, float min, float max, Color fill, UnityEngine.Events.UnityAction<float> change)
        {
            RectTransform row = HBox(parent, 8, TextAnchor.MiddleLeft, "Slider Head");
            TextMeshProUGUI lab = Txt(row, label, 16, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh)
                Flex(lab.gameObject, 1);
            TextMeshProUGUI val = Txt(row, "", 18, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh)
                val.textWrappingMode = TextWrappingModes.NoWrap;
            s = MakeSlider(parent, "Slider", min, max, fill, change);
            return val;
        }


        // শিরোনাম নির্ধারিত তথ্য বা মান বিভাগ
        private RectTransform Block(Transform parent, string objName, string title)
        {
            RectTransform row = InfoBlock(parent, objName);
            // With a null or empty title the block has no header.
            if (!string.IsNullOrEmpty(title))
                SectionHeader(row, title, "");
            return row;
        }

        private void ButtonState(Pill p, bool on, bool disabled)
        {
            SetPillOn(p, on);
            SetPillDisabled(p, disabled);
        }

        private void GuideTick()
        {
            // Runs only in play mode once the UI root exists.
            if (!Application.isPlaying || !_uiRoot)
                return;
            // The guide is built once with the steps for the current Part, so steps for a
            // different Part need DropGuide first to clear it.
            _guide ??= new Ch3Guide("Radioactive", Part, _uiRoot, _mid, banglaFont, P, canvasSortingOrder, GuideSteps());
            _guide.Tick();
        }

        private void DropGuide()
        {
            _guide?.Dispose();
            _guide = null;
        }

        private Ch3Guide.Step[] GuideSteps()
        {
            // Each step holds text, a lambda that finds its target rects when it is called, and a
            // third argument that is either null or a predicate on lab state. Parts 0 to 3 have
            // their own steps and any other value gets the risk steps.
            return Part switch
            {
                // রশ্মি
                0 => new[]
                {
                    Ch3Guide.Ui("আলফা, বিটা বা গামা: একটি রশ্মি ছেড়ে দেখুন", () => T(GParent(_rayCards.Count > 0 ? _rayCards[0] : null)), null),
                    Ch3Guide.Ui("পরীক্ষার জন্য একটি রশ্মি বাছুন", () => T(GFlow(_tRayPills)), null),
                    Ch3Guide.Ui("এবার একটি দেয়াল বাছুন", () => T(GFlow(_tWallPills)), null),
                    Ch3Guide.Ui("অনুমান করুন: রশ্মিটি আটকে যাবে না পার হবে?", () => T(GParent(_gStop)), null),
                },
                // চিকিৎসা ব্যবহার
                1 => new[]
                {
                    Ch3Guide.Ui("চিকিৎসার একটি কাজ বেছে নিন", MedCards, null),
                    Ch3Guide.Ui("অনুমান করুন: আইসোটোপটি শরীরের কোথায় জমবে?", () => T(GFlow(_zonePills)), () => !_askOpen),
                    Ch3Guide.Ui("এবার কাজটি চালু করে দেখুন", () => T(GB(_actPill)), null),
                },
                // কৃষি ব্যবহার
                2 => new[]
                {
                    Ch3Guide.Ui("তেজস্ক্রিয় ফসফরাস মেশানো সার দিন", () => T(GB(_fertPill)), () => _hasF),
                    Ch3Guide.Ui("সময় চালিয়ে দেখুন সার গাছে কোথায় যায়", () => T(GB(_timePill)), null),
                    Ch3Guide.Ui("গাছের কোথায় মাপবেন বেছে নিন", () => T(GFlow(_probePills)), null),
                },
                // নিউক্লিয়ার ফিশন
                3 => new[]
                {
                    Ch3Guide.Ui("নিউট্রন ছুড়ে ফিশন দেখুন", () => T(GB(_firePill)), null),
                    Ch3Guide.Ui("এবার চুল্লি চালানোর খেলাটি খেলুন", () => T(GB(_pModeCards.Count > 1 ? _pModeCards[1] : null)), () => _rxOn),
                    Ch3Guide.Ui("চুল্লি চালু করুন", () => T(GB(_rxStartPill)), () => _rxRun),
                    Ch3Guide.Ui("দণ্ড ওঠানামা করে তাপ সবুজ ঘরে রাখুন", () => T(Ch3Guide.Rt(_rodSlider)), null),
                },
                // ঝুঁকি
                _ => new[]
                {
                    Ch3Guide.Ui("৫ সেকেন্ড রশ্মি চালিয়ে DNA-র ক্ষতি দেখুন", () => T(GB(_goPill)), null),
                    Ch3Guide.Ui("উৎস থেকে দূরত্ব বাড়িয়ে দেখুন", () => T(Ch3Guide.Rt(_hdSlider)), null),
                    Ch3Guide.Ui("কাছে থাকার সময় কমিয়ে দেখুন", () => T(Ch3Guide.Rt(_htSlider)), null),
                    Ch3Guide.Ui("সীসার আড়াল দিয়ে দেখুন", () => T(GSwitch(_shSw)), null),
                },
            };
        }

        private RectTransform[] MedCards()
        {
            List<RectTransform> list = new List<RectTransform>();
            // Skips null cards and cards whose background is missing.
            foreach (TabCard c in _medCards)
                if (c != null && c.bg) list.Add((RectTransform)c.bg.transform);
            return list.ToArray();
        }

        /// <summary>
        /// Each lookup returns null when its pill, list or switch is missing. GParent and GFlow
        /// target the container that holds a pill row rather than a single button.
        /// </summary>
        private static RectTransform[] T(params RectTransform[] r) => r;
        private static RectTransform GB(Pill p) => p != null && p.button ? (RectTransform)p.button.transform : null;
        private static RectTransform GParent(Pill p) => p != null && p.button ? p.button.transform.parent as RectTransform : null;
        private static RectTransform GFlow(List<Pill> l) => l != null && l.Count > 0 ? GParent(l[0]) : null;
        private static RectTransform GSwitch(SwitchRow s) => s != null && s.track ? Ch3Guide.Up(s.track.transform, "Switch Row") : null;

        // DNA, কোষের নিউক্লিয়াস, তেজস্ক্রিয় উৎস ও সীসার আড়ালের দৃশ্য
        private void BuildHarmStage()
        {
            _hRoot = Node("Harm Model", _view, true).transform;
            if (_fresh) _hRoot.localPosition = HarmOff;
            _dna = Node("DNA", _hRoot, true).transform;
            if (_fresh) _dna.localPosition = new Vector3(DnaX, 0f, 0f);
            Material back = Lit("dna_backbone", Hex("dee2e6", 1f), 0.78f, 0.4f, Color.black);
            Material b = Lit("dna_base", Color.white, 0.62f, 0.05f, Color.black);
            Transform beads = Node("Backbone Beads", _dna, true).transform;
            Transform baseR = Node("Base Pairs", _dna, true).transform;
            // 26 rungs are placed at 0.55 rad apart, with strand B offset by π so it lies opposite
            // strand A. The height (i-13)*DnaPitch puts the rungs from -13 to +12 pitches around
            // y=0. For i=0, p1 is (DnaRad, -13·DnaPitch, 0).
            Vector3[] s1 = new Vector3[26], s2 = new Vector3[26];
            for (int i = 0; i < 26; i++)
            {
                Vector3 p1 = new Vector3(Mathf.Cos(i * 0.55f) * DnaRad, (i - 13) * DnaPitch, Mathf.Sin(i * 0.55f) * DnaRad);
                Vector3 p2 = new Vector3(Mathf.Cos(i * 0.55f + Mathf.PI) * DnaRad, (i - 13) * DnaPitch, Mathf.Sin(i * 0.55f + Mathf.PI) * DnaRad);
                s1[i] = p1;
                s2[i] = p2;
                MeshRenderer r1 = Ball(beads, "Bead A " + (i + 1).ToString("00"), 0.11f, () => back, true);
                if (_fresh)
                    r1.transform.localPosition = p1;
                MeshRenderer r2 = Ball(beads, "Bead B " + (i + 1).ToString("00"), 0.11f, () => back, true);
                if (_fresh)
                    r2.transform.localPosition = p2;
                // Each rung is split at mid into two halves, so each half can take its own base
                // colour. The home positions are saved after Rod has placed them so that NewDna
                // can put displaced halves back.
                Vector3 mid = (p1 + p2) * 0.5f;
                MeshRenderer h1 = MeshObj(baseR, "Base A " + (i + 1).ToString("00"), CylMesh, b, Vector3.one, true);
                MeshRenderer h2 = MeshObj(baseR, "Base B " + (i + 1).ToString("00"), CylMesh, b, Vector3.one, true);
                Rod(h1.transform, p1, mid, 0.12f);
                Rod(h2.transform, mid, p2, 0.12f);
                _pairs.Add(new BasePair
                {
                    h1 = h1.transform,
                    h2 = h2.transform,
                    r1 = h1,
                    r2 = h2,
                    home1 = h1.transform.localPosition,
                    home2 = h2.transform.localPosition,
                    mid = mid
                });
            }
            // The backbone tubes run through the same point arrays as the beads. Because they are
            // built inside Persist lambdas, s1 and s2 are used only when the factory runs.
            MeshObj(_dna, "Strand A", Persist("mesh_dna_a", () => TubeAlong(s1, 0.045f, 0.045f, 156, 8, false)), back, Vector3.one, true);
            MeshObj(_dna, "Strand B", Persist("mesh_dna_b", () => TubeAlong(s2, 0.045f, 0.045f, 156, 8, false)), back, Vector3.one, true);
            // কোষের নিউক্লিয়াস: স্বচ্ছ আবরণী, ভেতরে DNA
            Solid(_hRoot, "Cell Nucleus", SphereMesh, Glass("cell_membrane", Hex("74c0fc", 0.07f), 0.92f, Hex("0b2340", 1f) * 0.3f),
                new Vector3(DnaX, 0f, 0f), new Vector3(3.3f, 9.4f, 3.3f), Quaternion.identity);
            TextMeshPro cl = Label(_hRoot, "কোষের নিউক্লিয়াস", Hex("a5d8ff", 1f), 2.4f, "Cell Label", true);
            if (_fresh)
                cl.transform.localPosition = new Vector3(DnaX, 4.95f, 0f);
            // উৎস: বিন্দু তেজস্ক্রিয় + আভা
            _src = Node("Radiation Source", _hRoot, true).transform;
            Ball(_src, "Core", 0.22f, () => Lit("source_core", Hex("ffd43b", 1f), 0.6f, 0.1f, Hex("ffd43b", 1f) * 1.2f), true);
            Glow(_src, Hex("ffd43b", 0.8f), 1.4f, "Glow", true);
            TextMeshPro sl = Label(_src, "তেজস্ক্রিয় উৎস", Hex("ffe066", 1f), 2.4f, "Label", true);
            if (_fresh)
                sl.transform.localPosition = new Vector3(0f, 0.7f, 0f);
            // সীসার আড়াল
            _shield = Solid(_hRoot, "Lead Shield", BoxMesh, Lit("lead_shield", Hex("5c6370", 1f), 0.5f, 0.82f, Color.black),
                Vector3.zero, new Vector3(0.35f, 3.4f, 2.4f), Quaternion.identity).transform;
            // The shield label is not positioned here; HarmUI places it 2 units above the shield.
            _shieldLabel = Label(_hRoot, "সীসার আড়াল", Hex("dbe4ff", 1f), 2.4f, "Shield Label", true);
            // রশ্মির কণা
            // এগুলো অস্থায়ী দৃশ্য-তথ্য — স্থায়ী অংশের বাইরে
            Transform holder = Node("Rays", _hRoot, false).transform;
            // Forty ray glows are created inactive and with keep false, and are tracked in _rays.
            // NewDna hides them all again.
            for (int i = 0; i < 40; i++)
            {
                Transform r = Glow(holder, Hex("ffe066", 0.95f), 0.25f, "Ray", false);
                r.gameObject.SetActive(false);
                _rays.Add(new HarmRay { t = r });
            }
        }

        private void ResetHarm()
        {
            // Regenerates the DNA, clears the run timer, re-enables the go button and refreshes
            // the UI.
            NewDna();
            _hRun = 0f;
            SetPillDisabled(_goPill, false);
            HarmUI();
        }

        // DNA নতুন করে সাজানো: রশ্মি লুকানো, এলোমেলো ক্ষার, ক্ষতিগ্রস্ত জোড়া আগের জায়গায় ফেরত
        private void NewDna()
        {
            foreach (HarmRay r in _rays)
            {
                r.on = false;
                if (r.t)
                    r.t.gameObject.SetActive(false);
            }
            foreach (BasePair p in _pairs)
            {
                p.hit = false;
                // Random.Range with ints excludes the maximum, so the base index is 0 to 3. The
                // second half is coloured with PairOf[p.b], and both halves emit at 15% of their
                // own colour.
                p.b = Random.Range(0, 4);
                p.h1.localPosition = p.home1;
                p.h2.localPosition = p.home2;
                Tint(p.r1, BaseCol[p.b], BaseCol[p.b] * 0.15f);
                Tint(p.r2, BaseCol[PairOf[p.b]], BaseCol[PairOf[p.b]] * 0.15f);
            }
            // Resets the hit count and its label together with the bases, so both start again from
            // zero.
            _hits = 0;
            SetText(_hitVal, "০টি");
            ShowTip("সুস্থ DNA। প্রতিটি রঙিন ধাপ একজোড়া ক্ষার। বাম দিকের স্লাইডার ঠিক করে \"রশ্মি চালান\" চাপুন।");
        }

        // exposure = t/10 × (1/d²) × shield
        private float Dose()
        {
            // For example, t=10, d=1 and no shield gives 1.0; d=2 gives 0.25; with the shield it
            // gives 0.025. The value is not clamped here: SetMeter clamps what the meter shows,
            // but HarmUI's thresholds use the raw value.
            return _hT / 10f * (1f / (_hD * _hD)) * (_hSh ? 0.1f : 1f);
        }

        private void HarmUI()
        {
            // Distance is half the slider value, so a slider value of 4 means 2 m. A missing
            // slider keeps the previous value.
            _hD = _hdSlider ? _hdSlider.value * 0.5f : _hD;
            _hT = _htSlider ? _htSlider.value : _hT;
            SetText(_hdVal, RadioactiveContent.Bn(_hD, "0.#") + " মিটার");
            SetText(_htVal, RadioactiveContent.Bn(Mathf.RoundToInt(_hT)) + " মিনিট");
            SetSwitch(_shSw, _hSh);
            float d = Dose();
            SetMeter(_doseMeter, d, BnPct(d));
            // উৎস বাম দিকে এগিয়ে যায় যখন দূরত্ব বাড়ে
            if (_src)
                _src.localPosition = new Vector3(-1.6f - (_hD - 1f) * 0.85f, 0f, 0f);
            // The source x is -1.6 - (d-1)*0.85, so d=1 gives -1.6 and d=3 gives -3.3. The shield
            // moves more slowly: d=3 puts it at -1.5.
            if (_shield)
            {
                _shield.gameObject.SetActive(_hSh);
                _shield.localPosition = new Vector3(-0.9f - (_hD - 1f) * 0.3f, 0f, 0f);
            }
            if (_shieldLabel)
            {
                _shieldLabel.gameObject.SetActive(_hSh);
                if (_shield) _shieldLabel.transform.localPosition = _shield.localPosition + new Vector3(0f, 2.0f, 0f);
            }
            // The thresholds compare the raw dose. For example, t=5, d=2 with the shield gives 0.5
            // × 0.25 × 0.1 = 0.0125, which is the safe tone 1; without the shield it gives 0.125,
            // the middle message.
            if (d <= 0.05f)
                Note(_hMsg, "<b>নিরাপদ!</b> দূরত্ব, সময় আর আড়াল মিলে রশ্মির মাত্রা অনেক কমে গেছে।", 1);
            else if (d < 0.3f)
                Note(_hMsg, "অনেক কমেছে। আরও একটি উপায় যোগ করে দেখুন।", 0);
            else
                Note(_hMsg, "অনেক বেশি রশ্মি! দূরে সরুন, কম সময় থাকুন, বা আড়াল দিন।", 2);
            UpdateBadge();
        }

        private void ToggleShield()
        {
            _hSh = !_hSh;
            HarmUI();
        }

        /// <summary>
        /// A repeat press is ignored while _hRun is positive. The 5 arms a run and disables the go
        /// button, and ResetHarm zeroes _hRun and re-enables the button.
        /// </summary>
        private void HarmGo()
        {
            if (_hRun > 0f)
                return;
            _hRun = 5f;
            SetPillDisabled(_goPill, true);
        }

        // একজোড়া ক্ষারের কেন্দ্রের অবস্থান, Harm Model-এর স্থানীয় স্থানাঙ্কে
        private Vector3 PairLocal(BasePair p)
        {
            // Rotates the rung midpoint from DNA space by the DNA node's local rotation and adds
            // its position, giving a point in Harm Model space. The DNA node's scale is not
            // applied.
            return _dna.localPosition + _dna.localRotation * p.mid;
        }
    }
}
