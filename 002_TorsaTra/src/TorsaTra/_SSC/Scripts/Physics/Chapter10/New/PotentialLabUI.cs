/*
 * Drives a physics lab panel and its 3D scene. Problem objects are chosen by a dropdown; callers
 * fill the texts, input rows and play/reset actions, and this component provides the placement,
 * tinting and formatting helpers. Awake records every scene transform's world position and local
 * scale, computes the gauge tops, pools the electrons and hooks the row, button and dropdown
 * listeners. Start then shows the selected problem. ShowProblem clears all callbacks and calls
 * ResetLayout, which restores the recorded state. SetGauge and SetWire read the recorded scales
 * directly, so they rely on Awake having seen their transforms.
 */
using System;
using System.Collections.Generic;
using Utilities.TextRenderSystem;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.Chapter10.New
{
    /// <summary>
    /// Interactive panel and scene driver for the "বিভব পার্থক্য ও বিভব" problems.
    ///
    /// The panel shows the problem text, the givens, the TeX solution and answer, plus up to three
    /// input rows (label, number box, slider). The scene holds the spheres, the connecting wire with
    /// its electrons, the potential gauges, the arrows and the neutral-point markers.
    ///
    /// With the scene references unset the component adds an <c>ElectricPotentialLab</c> instead
    /// and disables itself.
    /// </summary>
    public class PotentialLabUI : MonoBehaviour
    {
        /// <summary>
        /// The index in this array matches the dropdown option; ShowProblem activates only the
        /// entry at the selected index.
        /// </summary>
        [Header("Problems (Dropdown index = list index)")]
        public GameObject[] problems;
        public TMP_Dropdown dropdown;

        [Header("Texts")]
        public TextMeshProUGUI questionText;
        public TextMeshProUGUI givenText;
        public TextMeshProUGUI resultText;
        public TEXDraw solutionText;
        public TEXDraw answerText;

        [Header("Graph")]
        public PotentialGraph graph;

        [Header("Rows (0 = উপরের, 1 = মাঝের, 2 = নিচের)")]
        public TextMeshProUGUI[] rowLabels  = new TextMeshProUGUI[3];
        public TMP_InputField[]  rowInputs  = new TMP_InputField[3];
        public Slider[]          rowSliders = new Slider[3];

        [Header("Buttons")]
        public Button playButton;
        public Button resetButton;

        [Header("Scene — Spheres")]
        public Transform sphereA;
        public Transform sphereB;
        public Transform sphereC;

        [Header("Scene — Wire & Electrons")]
        public Transform wire;
        public GameObject electronPrefab;

        [Header("Scene — Potential Gauges (fill bar, pivot center)")]
        public Transform gaugeA;
        public Transform gaugeB;

        [Header("Scene — Arrows (+Y model, pivot at base)")]
        public Transform arrow1;
        public Transform arrow2;
        public Transform arrow3;

        [Header("Scene — Neutral Point Markers")]
        public Transform markerA;
        public Transform markerA2;

        [Header("Scene — World Labels")]
        public TMP_Text  labelA;
        public TMP_Text  labelB;
        public TMP_Text  labelC;
        public TMP_Text  labelVA;
        public TMP_Text  labelVB;
        public TMP_Text  stateText;

        [Header("Colors")]
        public Color positiveColor  = new Color(1.00f, 0.37f, 0.47f);
        public Color negativeColor  = new Color(0.34f, 0.65f, 1.00f);
        public Color neutralColor   = new Color(0.56f, 0.64f, 0.76f);
        public Color forceColor     = new Color(1.00f, 0.78f, 0.34f);
        public Color fieldColor     = new Color(0.25f, 0.84f, 0.77f);
        public Color electronColor  = new Color(0.50f, 0.85f, 1.00f);
        public Color currentColor   = new Color(1.00f, 0.62f, 0.42f);
        /// <summary>
        /// Read once in Awake to size the electron pool; changing it later does not resize the
        /// pool.
        /// </summary>
        public int   electronCount  = 12;
        public float electronSpeed  = 0.35f;
        /// <summary>
        /// Tint sets this shader color and also "_Color" on every tinted renderer.
        /// </summary>
        public string colorProperty = "_BaseColor";

        /// <summary>
        /// The button listeners read these at click time, so replacing them later needs no
        /// re-registration. ShowProblem clears both on every problem switch.
        /// </summary>
        public Action onPlay;
        public Action onReset;

        // ------------------------------------------------------------------ scene roles

        private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>
        /// Per-row callback, kept null while a row is hidden or being configured so that its slider
        /// and input events reach nobody.
        /// </summary>
        private readonly Action<float>[]   _rowChanged = new Action<float>[3];
        /// <summary>
        /// Snap step used by OnSlider; zero or less turns snapping off.
        /// </summary>
        private readonly float[]           _rowStep    = new float[3];

        /// <summary>
        /// Local scales captured in Awake, the reference that size factors, arrow lengths, gauge
        /// fills and wire lengths multiply.
        /// </summary>
        private readonly Dictionary<Transform, Vector3> _baseScale = new Dictionary<Transform, Vector3>();
        /// <summary>
        /// World positions captured in Awake; its keys are the only transforms ResetLayout moves
        /// back.
        /// </summary>
        private readonly Dictionary<Transform, Vector3> _basePos   = new Dictionary<Transform, Vector3>();
        /// <summary>
        /// World-space top edge of each gauge bar at Awake. SetGauge anchors the bar's foot one
        /// full height below this point, so the top of a full bar stays here.
        /// </summary>
        private Vector3 _gaugeTopA, _gaugeTopB;

        // Home positions of the spheres, recorded in Awake.
        public Vector3 HomeA => _basePos.TryGetValue(sphereA, out Vector3 p) ? p : sphereA.position;
        /// <summary>
        /// Falls back to the live position when Awake recorded nothing for the sphere.
        /// </summary>
        public Vector3 HomeB => _basePos.TryGetValue(sphereB, out Vector3 p) ? p : sphereB.position;
        /// <summary>
        /// Unit direction from home A to home B. It is the zero vector if both homes coincide.
        /// </summary>
        public Vector3 Axis  => (HomeB - HomeA).normalized;

        /// <summary>Point at parameter <paramref name="t"/> along home(A)→home(B).</summary>
        public Vector3 OnLine(float t) => Vector3.LerpUnclamped(HomeA, HomeB, t);

        /// <summary>
        /// Electron pool filled once in Awake; SetElectrons only moves and toggles these objects.
        /// </summary>
        private readonly List<Transform> _electrons = new List<Transform>();
        /// <summary>
        /// Created in Awake and reused by every Tint call.
        /// </summary>
        private MaterialPropertyBlock _mpb;

        /// <summary>The spheres, the dropdown and at least one problem are assigned.</summary>
        public bool IsWired =>
            sphereA && sphereB && dropdown && problems != null && problems.Length > 0;

        // ------------------------------------------------------------------ unity

        private void Awake()
        {
            // When not wired, this falls back to ElectricPotentialLab. Disabling the component
            // here also keeps Start from running.
            if (!IsWired)
            {
                // The existing component is reused rather than adding a second one.
                if (!GetComponent<ElectricPotentialLab>())
                    gameObject.AddComponent<ElectricPotentialLab>();
                enabled = false;
                return;
            }

            _mpb = new MaterialPropertyBlock();

            // Unassigned entries are skipped, so they never appear in the dictionaries. Positions
            // are recorded in world space.
            foreach (Transform t in new[] { sphereA, sphereB, sphereC, wire, gaugeA, gaugeB,
                                            arrow1, arrow2, arrow3,
                                            markerA, markerA2 })
                if (t)
                {
                    _baseScale[t] = t.localScale;
                    _basePos[t] = t.position;
                }

            // This relies on the center pivot: half the world height above the center is the top.
            // Example: a center at y = 1 with lossyScale.y = 2 gives a top at y = 2.
            if (gaugeA) _gaugeTopA = gaugeA.position + Vector3.up * (gaugeA.lossyScale.y * 0.5f);
            if (gaugeB) _gaugeTopB = gaugeB.position + Vector3.up * (gaugeB.lossyScale.y * 0.5f);

            if (electronPrefab)
                for (int i = 0; i < electronCount; i++)
                {
                    // Each electron is parented to this object and stays hidden until SetElectrons
                    // shows it.
                    Transform e = Instantiate(electronPrefab, transform).transform;
                    e.gameObject.SetActive(false);
                    _electrons.Add(e);
                }

            for (int i = 0; i < 3; i++)
            {
                // A per-iteration copy, so each lambda keeps its own row index instead of the
                // shared loop variable, which would be 3 after the loop.
                int k = i;
                if (rowSliders[k])
                    rowSliders[k].onValueChanged.AddListener(v => OnSlider(k, v));
                if (rowInputs[k])
                    rowInputs[k].onEndEdit.AddListener(s => OnInput(k, s));
            }

            playButton?.onClick.AddListener(() => onPlay?.Invoke());
            resetButton?.onClick.AddListener(() => onReset?.Invoke());
            dropdown?.onValueChanged.AddListener(ShowProblem);
        }

        private void Start()
        {
            // This shows the current dropdown option, or the first problem without a dropdown.
            ShowProblem(dropdown ? dropdown.value : 0);
        }

        /// <summary>Clears the panel and shows the problem at index <paramref name="index"/>.</summary>
        public void ShowProblem(int index)
        {
            // Every problem is deactivated first, so at most one is active afterwards.
            foreach (GameObject g in problems)
                if (g) g.SetActive(false);
            // Callbacks from the previous problem are dropped before the new one is activated, so
            // stale handlers cannot fire.
            onPlay = null;
            onReset = null;
            for (int i = 0; i < 3; i++) _rowChanged[i] = null;

            ResetLayout();

            // An out-of-range index or a null entry leaves every problem hidden, with the scene
            // still reset.
            if (index >= 0 && index < problems.Length && problems[index])
                problems[index].SetActive(true);
        }

        /// <summary>Back to the resting state: only the two free spheres at their homes.</summary>
        public void ResetLayout()
        {
            // This restores every recorded transform, sphereC included, which is then hidden
            // below.
            foreach (KeyValuePair<Transform, Vector3> p in _basePos)
                if (p.Key)
                {
                    p.Key.position = p.Value;
                    // _baseScale has the same keys as _basePos, so this lookup always succeeds.
                    p.Key.localScale = _baseScale[p.Key];
                }

            SetActive(sphereA, true);
            SetActive(sphereB, true);
            SetActive(sphereC, false);

            SetActive(wire, false);
            SetActive(markerA, false);
            SetActive(markerA2, false);

            SetGaugesVisible(false);
            HideArrows();
            HideElectrons();

            // labelA and labelB keep their text; only labelC and the status line are cleared.
            SetText(labelC, "");
            SetText(stateText, "");
            if (graph) graph.Clear();
        }

        /// <summary>Activates input row <paramref name="i"/> and connects it to an amount.</summary>
        public void SetRow(int i, string label, float min, float max, float step, float value, Action<float> onChange)
        {
            // The callback stays null until the controls hold the new range and value, then the
            // new one is installed at the end.
            SetRowVisible(i, true);
            _rowChanged[i] = null;
            _rowStep[i] = step;

            if (rowLabels[i]) rowLabels[i].text = MultiLangText.Process(label);

            if (rowSliders[i])
            {
                // Fractional values are allowed here; snapping to the step happens in OnSlider.
                rowSliders[i].wholeNumbers = false;
                rowSliders[i].minValue = min;
                rowSliders[i].maxValue = max;
                // The slider clamps the value to min–max, while the input box below shows the
                // unclamped value.
                rowSliders[i].SetValueWithoutNotify(value);
            }
            if (rowInputs[i])
                rowInputs[i].SetTextWithoutNotify(InputText(value));
            _rowChanged[i] = onChange;
        }

        /// <summary>Hides row <paramref name="i"/> without firing its callback.</summary>
        public void HideRow(int i)
        {
            _rowChanged[i] = null;
            SetRowVisible(i, false);
        }

        private void SetRowVisible(int i, bool on)
        {
            if (rowLabels[i])  rowLabels[i].gameObject.SetActive(on);
            // The input's parent (its row container) is toggled when there is one, otherwise the
            // field itself.
            if (rowInputs[i])  (rowInputs[i].transform.parent ? rowInputs[i].transform.parent : rowInputs[i].transform).gameObject.SetActive(on);
            if (rowSliders[i]) (rowSliders[i].transform.parent ? rowSliders[i].transform.parent : rowSliders[i].transform).gameObject.SetActive(on);
        }

        private void OnSlider(int i, float v)
        {
            // Snapping example: with step 0.5, v = 1.37 gives Round(2.74) = 3, so v becomes 1.5.
            if (_rowStep[i] > 0) v = Mathf.Round(v / _rowStep[i]) * _rowStep[i];
            // The snapped value is written back without notify, so this handler does not fire
            // again.
            rowSliders[i].SetValueWithoutNotify(v);
            if (rowInputs[i]) rowInputs[i].SetTextWithoutNotify(InputText(v));
            _rowChanged[i]?.Invoke(v);
        }

        private void OnInput(int i, string text)
        {
            // Parsing uses the invariant culture with no thousands separators, so "1,5" is
            // rejected. Unparsable text is ignored and no callback runs.
            if (!float.TryParse(text, System.Globalization.NumberStyles.Float, Inv, out float v))
                return;
            // The typed value is passed to the callback unsnapped, even when it lies outside the
            // slider's range.
            if (rowSliders[i]) rowSliders[i].SetValueWithoutNotify(v);
            _rowChanged[i]?.Invoke(v);
        }

        // ------------------------------------------------------------------ text & visuals

        /// <summary>Fills all four text fields at once (question, given, solution, answer).</summary>
        public void SetTexts(string question, string given, string solutionTex, string answerTex)
        {
            // Only the TMP fields go through MultiLangText.Process; the TeX strings are assigned
            // unchanged.
            if (questionText) questionText.text = MultiLangText.Process(question);
            if (givenText)    givenText.text    = MultiLangText.Process(given);
            if (solutionText) solutionText.text = solutionTex;
            if (answerText)   answerText.text   = answerTex;
        }

        public void SetResult(string text) => SetText(resultText, text);

        public void SetText(TMP_Text t, string text)
        {
            if (!t) return;
            // The assignment is skipped when the processed text is unchanged, so per-frame calls
            // do not re-set identical text.
            string v = MultiLangText.Process(text);
            if (t.text != v) t.text = v;
        }

        public static void SetActive(Transform t, bool on)
        {
            // Comparing with activeSelf skips SetActive calls that would change nothing.
            if (t && t.gameObject.activeSelf != on) t.gameObject.SetActive(on);
        }

        /// <summary>Positions a sphere at <paramref name="pos"/>, scaled by the factor on its prefab scale.</summary>
        public void PlaceSphere(Transform s, Vector3 pos, float sizeFactor, double charge)
        {
            if (!s) return;
            SetActive(s, true);
            s.position = pos;
            // The size factor applies to the recorded scale; a transform with no record keeps its
            // current scale.
            if (_baseScale.TryGetValue(s, out Vector3 b)) s.localScale = b * sizeFactor;
            // Only the sign of the charge matters: positive, negative, or zero for neutral.
            Tint(s, charge > 0 ? positiveColor : charge < 0 ? negativeColor : neutralColor);
        }

        /// <summary>Recolors a mesh via a property block (keeps the shader's instancing).</summary>
        public void Tint(Transform t, Color c)
        {
            if (!t) return;
            foreach (Renderer r in t.GetComponentsInChildren<Renderer>())
            {
                // Renderers that carry a TMP_Text component are skipped, so world labels keep
                // their colors.
                if (r.GetComponent<TMP_Text>()) continue; // leave text renderers alone
                // The block is first filled with the renderer's current overrides, so overrides
                // other than color survive.
                r.GetPropertyBlock(_mpb);
                _mpb.SetColor(colorProperty, c);
                _mpb.SetColor("_Color", c);
                r.SetPropertyBlock(_mpb);
            }
        }

        /// <summary>Points a unit-Y arrow from <paramref name="from"/> along <paramref name="dir"/>,
        /// stretched to <paramref name="length"/>. Hides it when the length is negligible.</summary>
        public void PointArrow(Transform arrow, Vector3 from, Vector3 dir, float length, Color color)
        {
            if (!arrow) return;
            // Arrows shorter than 0.02 or with a near-zero direction are hidden instead of drawn.
            if (length < 0.02f || dir.sqrMagnitude < 1e-6f)
            {
                SetActive(arrow, false);
                return;
            }
            Vector3 b = _baseScale.TryGetValue(arrow, out Vector3 s) ? s : arrow.localScale;
            SetActive(arrow, true);
            arrow.position = from;
            // This aligns the model's +Y with the direction, so the base sits at from.
            arrow.up = dir.normalized;
            // Only Y is stretched. Example: a recorded y of 0.5 with length 2 gives a y scale of
            // 1.
            arrow.localScale = new Vector3(b.x, b.y * length, b.z);
            Tint(arrow, color);
        }

        /// <summary>Hides all three arrows.</summary>
        public void HideArrows()
        {
            SetActive(arrow1, false);
            SetActive(arrow2, false);
            SetActive(arrow3, false);
        }

        public void SetGaugesVisible(bool on)
        {
            SetActive(gaugeA, on);
            SetActive(gaugeB, on);
            if (labelVA) labelVA.gameObject.SetActive(on);
            if (labelVB) labelVB.gameObject.SetActive(on);
        }

        /// <summary>Sets one gauge to a fill fraction of its own prefab height, growing up from
        /// below <paramref name="top"/>, and puts its label just above the top.</summary>
        public void SetGauge(Transform gauge, TMP_Text label, Vector3 top, float fraction, Color color, string text)
        {
            if (!gauge) return;
            SetActive(gauge, true);

            // The direct lookup requires this gauge to have been recorded in Awake.
            Vector3 b = _baseScale[gauge];
            // lossy/local gives the parent's world Y scale, and times b.y this is the world height
            // of a full bar. Example: parent scale 2, b.y = 1.5 and local 0.75 give lossy 1.5, a
            // ratio of 2 and a unit of 3.
            float unit = gauge.lossyScale.y / Mathf.Max(gauge.localScale.y, 1e-6f) * b.y; // world height at localScale.y = b.y
            // The lower limit of 0.02 keeps a zero potential visible as a thin sliver.
            float f = Mathf.Clamp(fraction, 0.02f, 1f);
            gauge.localScale = new Vector3(b.x, b.y * f, b.z);
            // The foot is fixed one full height below top; the center sits half the filled height
            // above it. Example: unit 3 and f = 0.5 put the center 0.75 above the foot, so the bar
            // spans from the foot up to 1.5 above it.
            Vector3 foot = top - Vector3.up * unit;
            gauge.position = foot + Vector3.up * (unit * f * 0.5f);
            Tint(gauge, color);

            if (label)
            {
                label.gameObject.SetActive(true);
                // The label sits at a fixed height over the full bar top, whatever the fill.
                label.transform.position = top + Vector3.up * 0.35f;
                SetText(label, text);
            }
        }

        /// <summary>Both gauges, scaled relative to the larger potential (never divided by 0).</summary>
        public void ShowGauges(double va, double vb, Color colA, Color colB, string textA, string textB)
        {
            // Both bars are normalized by the larger magnitude; the sign shows only through color.
            // Example: va = 6 and vb = −3 give fills of 1 and 0.5.
            double m = Math.Max(Math.Abs(va), Math.Abs(vb));
            // When both potentials are zero, m = 1, so both bars drop to the 0.02 minimum.
            if (m <= 0) m = 1;
            SetGauge(gaugeA, labelVA, _gaugeTopA, (float)(Math.Abs(va) / m), colA, textA);
            SetGauge(gaugeB, labelVB, _gaugeTopB, (float)(Math.Abs(vb) / m), colB, textB);
        }

        /// <summary>Stretches the wire from <paramref name="from"/> toward <paramref name="to"/> by
        /// <paramref name="k"/>; <paramref name="k"/> ≈ 0 hides the wire.</summary>
        public void SetWire(Vector3 from, Vector3 to, float k)
        {
            if (!wire) return;
            // A k of 0.001 or less hides the wire instead of drawing a zero-length one.
            if (k <= 0.001f)
            {
                SetActive(wire, false);
                return;
            }
            SetActive(wire, true);
            // Lerp clamps k to 0–1, so the wire never extends past to.
            Vector3 end = Vector3.Lerp(from, to, k);
            float len = Vector3.Distance(from, end);
            Vector3 b = _baseScale[wire];
            wire.position = (from + end) * 0.5f;
            // The wire is always oriented along the full from→to line, even while partly grown.
            wire.up = (to - from).normalized;
            // Example: an end 3 m from from gives a Y scale of 1.5.
            wire.localScale = new Vector3(b.x, len * 0.5f, b.z); // prefab wire is 2 m long
        }

        /// <summary>Electrons between <paramref name="from"/> and <paramref name="to"/>, moving in
        /// direction <paramref name="dir"/>. Hidden when <paramref name="dir"/> is 0 or <paramref name="on"/> is false.</summary>
        public void SetElectrons(Vector3 from, Vector3 to, int dir, bool on)
        {
            for (int i = 0; i < _electrons.Count; i++)
            {
                Transform e = _electrons[i];
                if (!on || dir == 0)
                {
                    e.gameObject.SetActive(false);
                    continue;
                }
                // The phase is time × speed × dir plus i/count, wrapped into [0, 1). This spaces
                // the electrons evenly; dir = −1 runs them from to back toward from. Example: with
                // 12 electrons, number 3 is offset by 0.25.
                float f = Mathf.Repeat(Time.time * electronSpeed * dir + (float)i / _electrons.Count, 1f);
                e.gameObject.SetActive(true);
                e.position = Vector3.Lerp(from, to, f);
            }
        }

        public void HideElectrons()
        {
            foreach (Transform e in _electrons) e.gameObject.SetActive(false);
        }

        public void SetMarker(Transform marker, Vector3 pos, bool on)
        {
            if (!marker) return;
            SetActive(marker, on);
            // The position is only updated while the marker is shown.
            if (on) marker.position = pos;
        }

        /// <summary>
        /// Half the world X scale, which treats the mesh as unit diameter; a null sphere yields
        /// 0.5.
        /// </summary>
        public float SphereRadius(Transform s) => s ? s.lossyScale.x * 0.5f : 0.5f;

        /// <summary>Touching flow: wire A–B, <paramref name="t"/> in 0–1 through the flow phase, gauges
        /// ending at the shared potential once <paramref name="playing"/>.</summary>
        public void ShowFlow(double va, double vb, float t, bool playing,
                             string nameA = "A", string nameB = "B")
        {
            // These are the spheres' live positions, while Axis comes from their home positions.
            Vector3 pa = sphereA.position, pb = sphereB.position;
            // The wire runs between the facing surface points rather than the centers.
            Vector3 p = pa + Axis * SphereRadius(sphereA);
            Vector3 q = pb - Axis * SphereRadius(sphereB);

            // The wire grows during the first quarter of t. Example: t = 0.125 gives Smooth(0.5) =
            // 0.5. When not playing, the wire is full and flowK is 0, so the gauges show the
            // original potentials.
            float wireK = playing ? Smooth(t / 0.25f) : 1f;
            // Equalization starts at t = 0.3 and completes at t = 1. Example: t = 0.65 gives
            // Smooth(0.5) = 0.5.
            float flowK = playing ? Smooth((t - 0.3f) / 0.7f) : 0f;

            // dir = +1 when A is lower, so electrons travel from p toward q.
            int dir = va < vb ? 1 : va > vb ? -1 : 0;
            SetWire(p, q, wireK);

            // Electrons move only once the wire is complete and the potentials differ; while
            // playing they stop near the end of equalization.
            bool flowing = wireK >= 1f && dir != 0 && (!playing || flowK < 0.97f);
            SetElectrons(p, q, dir, flowing);

            Vector3 mid = (p + q) * 0.5f;
            // Electron flow (blue) runs from the lower potential to the higher; the conventional
            // current (orange) runs the other way.
            if (flowing)
            {
                // Each arrow's base is shifted back 1 along its own direction, so the 2-unit
                // arrows are centered on the wire's midpoint, one above it and one below.
                PointArrow(arrow1, mid + Vector3.up * 0.8f - Axis * dir * 1.0f,  Axis * dir, 2f, electronColor);
                PointArrow(arrow2, mid - Vector3.up * 0.8f + Axis * dir * 1.0f, -Axis * dir, 2f, currentColor);
            }
            else HideArrows();

            // Both gauges move linearly toward the arithmetic mean. Example: va = 10 and vb = 4
            // give a mean of 7; at flowK = 0.5, ga = 8.5 and gb = 5.5.
            double mean = (va + vb) / 2;
            double ga = va + (mean - va) * flowK, gb = vb + (mean - vb) * flowK;
            // The lower potential is drawn in negativeColor and the higher in positiveColor; equal
            // potentials both get positiveColor.
            ShowGauges(ga, gb,
                va < vb ? negativeColor : positiveColor,
                vb < va ? negativeColor : positiveColor,
                "V = " + Num(ga) + " V", "V = " + Num(gb) + " V");

            // The third bar shows the mean only after equalization has begun during play,
            // otherwise 0. The bars are scaled by the larger original magnitude, and the flag
            // tells whether either potential is negative.
            if (graph)
                graph.ShowBars("বিভব তুলনা: যুক্ত করলে বিভব সমান হয়",
                    new[] { nameA, nameB, "সাধারণ" },
                    new[] { ga, gb, playing && flowK > 0 ? mean : 0 },
                    new[] { va < vb ? negativeColor : positiveColor,
                            vb < va ? negativeColor : positiveColor, neutralColor },
                    Math.Max(Math.Abs(va), Math.Abs(vb)), va < 0 || vb < 0,
                    "V (ভোল্ট)", double.NaN, null, null, -1);

            // There are three status texts: equal potentials, finished flow, or flow in progress.
            SetText(stateText, dir == 0
                ? "বিভব সমান: কোনো প্রবাহ নেই"
                : playing && flowK >= 0.97f
                    ? "বিভব সমান হলে প্রবাহ থামে"
                    : "ইলেকট্রন প্রবাহ (নীল) → নিম্ন থেকে উচ্চ বিভবে · প্রচলিত তড়িৎ প্রবাহ (কমলা) উল্টো দিকে");
        }

        public static string FlowAnswer(double va, double vb, string nameA, string nameB)
        {
            // This uses a relative tolerance with an absolute floor of 1e-12. Example: va = 5 and
            // vb = 5 + 1e-12 differ by less than 5e-12, so they count as equal.
            if (Math.Abs(va - vb) < 1e-12 * Math.Max(Math.Abs(va), 1.0))
                return "বিভব সমান, তাই কোনো ইলেকট্রন প্রবাহ হবে না।";
            // Electrons go from the lower potential toward the higher, matching dir in ShowFlow.
            return va < vb
                ? "ইলেকট্রন " + nameA + " থেকে " + nameB + "-এর দিকে যাবে।"
                : "ইলেকট্রন " + nameB + " থেকে " + nameA + "-এর দিকে যাবে।";
        }

        /// <summary>
        /// Smoothstep on a clamped input: it is 0 and 1 at the ends with zero slope there, and
        /// Smooth(0.5) = 0.5.
        /// </summary>
        public static float Smooth(float t) { t = Mathf.Clamp01(t); return t * t * (3 - 2 * t); }

        /// <summary>Rich-text number: scientific notation outside 0.01–99999, plain otherwise.</summary>
        public static string Num(double v)
        {
            if (v == 0) return "0";
            // Decimal exponent of v. Example: 0.0034 gives log10 ≈ −2.47 and e = −3, so the output
            // is "3.4 × 10<sup>-3</sup>". 12345 gives e = 4, so it stays plain; 123456 gives e =
            // 5, so the output is "1.235 × 10<sup>5</sup>".
            int e = (int)Math.Floor(Math.Log10(Math.Abs(v)));
            if (e >= -2 && e <= 4) return v.ToString("0.####", Inv);
            return (v / Math.Pow(10, e)).ToString("0.###", Inv) + " × 10<sup>" + e + "</sup>";
        }

        /// <summary>TexDraw number: <c>3 \times 10^{-6}</c> for small/large, plain for 0.01–99999.</summary>
        public static string Tex(double v)
        {
            // This uses the same ranges and rounding as Num; only the exponent markup differs.
            if (v == 0) return "0";
            int e = (int)Math.Floor(Math.Log10(Math.Abs(v)));
            if (e >= -2 && e <= 4) return v.ToString("0.####", Inv);
            return (v / Math.Pow(10, e)).ToString("0.###", Inv) + " \\times 10^{" + e + "}";
        }

        /// <summary>
        /// A plus sign is added only for positive values; Num supplies the minus sign, and zero
        /// stays "0".
        /// </summary>
        public static string Signed(double v) => (v > 0 ? "+" : "") + Num(v);

        /// <summary>Input shows up to three decimals, scientific notation outside 0.001–99999.</summary>
        private static string InputText(float v)
        {
            // The ranges differ from Num: plain from 0.001 up to below 100000. Example: 0.0005
            // becomes "5e-4" and 123456 becomes "1.235e+5".
            float m = Mathf.Abs(v);
            if (m == 0f) return "0";
            if (m >= 1e-3f && m < 1e5f) return v.ToString("0.###", Inv);
            return v.ToString("0.###e+0", Inv);
        }
    }
}
