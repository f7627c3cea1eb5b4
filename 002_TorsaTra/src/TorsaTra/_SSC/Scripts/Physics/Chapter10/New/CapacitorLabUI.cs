/*
 * Drives a Unity lab screen for capacitor and charged-sphere problems. It holds the shared UI
 * (three slider-and-input rows, a medium dropdown, text panels, play and reset buttons) and the 3D
 * scene pieces, and redraws them from the value structs passed to ShowCapacitor and ShowSphere.
 * Awake records each tracked transform's base pose and pre-spawns pooled dots, electrons, arrows
 * and packets. ShowProblem then activates one problem object after clearing every callback and
 * restoring that base layout. Callers register row, medium, play and reset handlers through
 * SetRow, ShowMedium and the public actions, and static Num and Tex format numbers for labels and
 * TeX.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TexDrawLib;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.Chapter10.New
{
    public class CapacitorLabUI : MonoBehaviour
    {
        /// <summary>
        /// The selected dropdown index is used directly as an index into this array, so their order
        /// must match.
        /// </summary>
        [Header("Problems (Dropdown index = list index)")]
        public GameObject[] problems;
        public TMP_Dropdown dropdown;

        [Header("Rows (0 = উপরের, 1 = মাঝের, 2 = নিচের)")]
        public TextMeshProUGUI[] rowLabels = new TextMeshProUGUI[3];
        public TMP_InputField[] rowInputs = new TMP_InputField[3];
        public Slider[] rowSliders = new Slider[3];

        [Header("Medium Dropdown (0 = বায়ু, 1 = কাগজ, 2 = কাচ)")]
        public TMP_Dropdown mediumDropdown;
        public TextMeshProUGUI mediumLabel;

        [Header("Texts")]
        public TextMeshProUGUI questionText;
        public TextMeshProUGUI givenText;
        public TextMeshProUGUI resultText;
        public TEXDraw solutionText;
        public TEXDraw answerText;

        [Header("Graph")]
        public CapacitorGraph graph;

        [Header("Buttons")]
        public Button playButton;
        public Button resetButton;

        [Header("Scene Roots")]
        public GameObject capacitorRoot;
        public GameObject sphereRoot;

        [Header("Capacitor — Plates (Cube: X = পুরুত্ব, Y = উচ্চতা, Z = গভীরতা)")]
        public Transform plateLeft;
        public Transform plateRight;
        public Transform energyBox;
        public Transform dielectric;

        [Header("Capacitor — Circuit")]
        public Transform wireLeft;
        public Transform wireRight;
        public Transform junctionLeft;
        public Transform junctionRight;
        public Transform[] circuitPath;
        public Transform switchLever;
        /// <summary>
        /// Degrees of rotation about the lever's local z axis applied when the switch is fully
        /// open.
        /// </summary>
        public float switchOpenAngle = 35f;
        public GameObject battery;
        public GameObject bulb;
        public Renderer bulbGlass;
        public Light bulbLight;
        public float bulbMaxIntensity = 3f;
        public Transform flowArrow;

        [Header("Sphere")]
        public Transform sphere;
        public Transform chargeSource;
        public Transform gauge;
        public Transform radiusLine;

        [Header("Prefabs")]
        public GameObject electronPrefab;
        public GameObject chargeDotPrefab;
        public GameObject fieldArrowPrefab;
        public GameObject packetPrefab;

        [Header("World Labels")]
        public TMP_Text qLabel;
        public TMP_Text vLabel;
        public TMP_Text cLabel;
        public TMP_Text wLabel;
        public TMP_Text deviceLabel;
        public TMP_Text extraLabel;
        public TMP_Text stateText;
        /// <summary>
        /// Peak height of a packet's sine-shaped hop between the charge source and the sphere.
        /// </summary>
        public float packetArc = 1.1f;
        /// <summary>
        /// Cycles per second at which each packet travels the path, since its phase advances by
        /// Time.time times this value.
        /// </summary>
        public float packetSpeed = 0.65f;

        [Header("Colors")]
        public Color positiveColor = new Color(1f, 0.37f, 0.47f);
        public Color negativeColor = new Color(0.34f, 0.65f, 1f);
        public Color neutralColor = new Color(0.62f, 0.69f, 0.78f);
        public Color fieldColor = new Color(0.25f, 0.84f, 0.77f);
        public Color energyColor = new Color(0.25f, 0.84f, 0.77f, 0.30f);
        public Color gaugeColor = new Color(1f, 0.78f, 0.34f);
        public Color paperColor = new Color(0.92f, 0.86f, 0.72f, 0.45f);
        public Color glassColor = new Color(0.62f, 0.85f, 1f, 0.40f);
        public Color bulbGlowColor = new Color(1f, 0.84f, 0.43f);
        /// <summary>
        /// Both property names are written by Tint, and a literal "_Color" is written as well, so
        /// shaders that use either color name are covered.
        /// </summary>
        public string colorProperty = "_BaseColor";
        public string emissionProperty = "_EmissionColor";

        /// <summary>
        /// Buttons invoke whatever these hold at click time, so reassigning them changes behavior
        /// without re-registering listeners; ShowProblem nulls both.
        /// </summary>
        public Action onPlay;
        public Action onReset;

        /// <summary>
        /// False when the dropdown or the problem list is missing or empty, in which case Awake
        /// adds a CapacitorLab component and disables this one.
        /// </summary>
        public bool IsWired => dropdown && problems != null && problems.Length > 0;

        private const int ElectronCount = 20;
        private const int DotsPerPlate = 20;
        private const int SphereDots = 60;
        private const int PacketCount = 7;
        private const int FieldArrowCount = 6;

        /// <summary>
        /// Per-row change handlers, set by SetRow and cleared by HideRow and ShowProblem; slider
        /// and input listeners forward through these.
        /// </summary>
        private readonly Action<float>[] _rowChanged = new Action<float>[3];
        /// <summary>
        /// Per-row snap step used by OnSlider; zero or negative turns snapping off.
        /// </summary>
        private readonly float[] _rowStep = new float[3];
        /// <summary>
        /// Base pose captured once in Awake and keyed by transform; positions are world space while
        /// scale and rotation are local. ShowCapacitor and ShowSphere read these, so a tracked
        /// object must be present at Awake.
        /// </summary>
        private readonly Dictionary<Transform, Vector3> _baseScale = new Dictionary<Transform, Vector3>();
        private readonly Dictionary<Transform, Vector3> _basePos = new Dictionary<Transform, Vector3>();
        private readonly Dictionary<Transform, Quaternion> _baseRot = new Dictionary<Transform, Quaternion>();
        private readonly List<Transform> _electrons = new List<Transform>();
        private readonly List<Transform> _dotsLeft = new List<Transform>();
        private readonly List<Transform> _dotsRight = new List<Transform>();
        private readonly List<Transform> _sphereDots = new List<Transform>();
        private readonly List<Transform> _packets = new List<Transform>();
        private readonly List<Transform> _fieldArrows = new List<Transform>();
        /// <summary>
        /// Reused list of waypoints for the electron path, rebuilt on each ShowCapacitor call to
        /// avoid per-frame allocation.
        /// </summary>
        private readonly List<Vector3> _path = new List<Vector3>();
        /// <summary>
        /// Scratch list filled by GetComponentsInChildren inside Tint.
        /// </summary>
        private readonly List<Renderer> _renderers = new List<Renderer>();
        private Action<int> _mediumChanged;
        private Vector3 _dotScale = Vector3.one;
        private Vector3 _arrowScale = Vector3.one;
        /// <summary>
        /// Unit-length directions spread over a sphere; ShowSphere scales them by the radius to
        /// place charge dots.
        /// </summary>
        private Vector3[] _fibonacci;
        private float _sphereBaseRadius = 0.5f;
        private float _gaugeFull = 1f;
        /// <summary>
        /// World point at the bottom of the gauge bar, so height changes can keep that end fixed.
        /// </summary>
        private Vector3 _gaugeBottom;
        private MaterialPropertyBlock _mpb;
        private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

        private void Awake()
        {
            // With no problems wired, this component hands off to CapacitorLab and disables
            // itself, which also means Start never runs.
            if (!IsWired)
            {
                if (!GetComponent<CapacitorLab>()) gameObject.AddComponent<CapacitorLab>();
                enabled = false;
                return;
            }

            _mpb = new MaterialPropertyBlock();

            // Only these transforms and the labels added below are restored by ResetLayout; null
            // entries are skipped.
            var tracked = new List<Transform>
            {
                plateLeft, plateRight, energyBox, dielectric, wireLeft, wireRight, switchLever, flowArrow,
                sphere, gauge, radiusLine
            };
            foreach (var label in new[] { qLabel, vLabel, cLabel, wLabel, deviceLabel, extraLabel })
                if (label) tracked.Add(label.transform);

            foreach (var item in tracked)
            {
                if (!item) continue;
                _baseScale[item] = item.localScale;
                _basePos[item] = item.position;
                _baseRot[item] = item.localRotation;
            }
            // The sphere's radius is taken as half of its world x scale and later used to keep its
            // bottom fixed while resizing.
            if (sphere) _sphereBaseRadius = sphere.lossyScale.x * 0.5f;
            if (gauge)
            {
                _gaugeFull = gauge.lossyScale.y;
                // The gauge bottom is its center minus half its world height, which assumes a
                // pivot at the middle of the bar.
                _gaugeBottom = gauge.position - Vector3.up * (_gaugeFull * 0.5f);
            }

            var capParent = capacitorRoot ? capacitorRoot.transform : transform;
            var sphereParent = sphereRoot ? sphereRoot.transform : transform;
            // Pools go under the capacitor or sphere root when present, so toggling a root shows
            // or hides its pooled objects with it; a missing prefab leaves that pool empty.
            Pool(electronPrefab, ElectronCount, capParent, _electrons);
            Pool(chargeDotPrefab, DotsPerPlate, capParent, _dotsLeft);
            Pool(chargeDotPrefab, DotsPerPlate, capParent, _dotsRight);
            Pool(fieldArrowPrefab, FieldArrowCount, capParent, _fieldArrows);
            Pool(chargeDotPrefab, SphereDots, sphereParent, _sphereDots);
            // Packets fall back to the electron prefab when no packet prefab is set.
            Pool(packetPrefab ? packetPrefab : electronPrefab, PacketCount, sphereParent, _packets);
            if (chargeDotPrefab) _dotScale = chargeDotPrefab.transform.localScale;
            if (fieldArrowPrefab) _arrowScale = fieldArrowPrefab.transform.localScale;
            // Pooled colors are set once here; ResetLayout only hides these objects and never
            // re-tints them.
            foreach (var d in _dotsLeft) Tint(d, positiveColor);
            foreach (var d in _dotsRight) Tint(d, negativeColor);
            foreach (var d in _sphereDots) Tint(d, positiveColor);
            foreach (var d in _fieldArrows) Tint(d, fieldColor);

            _fibonacci = new Vector3[SphereDots];
            // y steps evenly from near 1 to near -1, r is the ring radius at that height, and phi
            // advances by a fixed step per point. For i = 0 of 60: y = 1 - 1/60 ≈ 0.983, r ≈
            // 0.182.
            for (int i = 0; i < SphereDots; i++)
            {
                float y = 1f - (2f * (i + 0.5f)) / SphereDots;
                float r = Mathf.Sqrt(1f - y * y);
                float phi = i * 2.39996f;
                _fibonacci[i] = new Vector3(Mathf.Cos(phi) * r, y, Mathf.Sin(phi) * r);
            }

            for (int i = 0; i < 3; i++)
            {
                // The for loop variable is shared across iterations, so each lambda needs its own
                // copy or every row would report index 3.
                int idx = i;
                if (rowSliders[idx]) rowSliders[idx].onValueChanged.AddListener(v => OnSlider(idx, v));
                if (rowInputs[idx]) rowInputs[idx].onEndEdit.AddListener(s => OnInput(idx, s));
            }

            if (playButton) playButton.onClick.AddListener(() => onPlay?.Invoke());
            if (resetButton) resetButton.onClick.AddListener(() => onReset?.Invoke());
            if (dropdown) dropdown.onValueChanged.AddListener(ShowProblem);
            // The dropdown forwards to the current _mediumChanged, so ShowMedium can swap handlers
            // without touching listeners.
            if (mediumDropdown) mediumDropdown.onValueChanged.AddListener(i => _mediumChanged?.Invoke(i));
        }

        private void Start()
        {
            // Starts on the dropdown's current selection so the visible problem matches the UI.
            ShowProblem(dropdown ? dropdown.value : 0);
        }

        /// <summary>
        /// Instantiates count inactive copies under parent and appends them to list; with a null
        /// prefab nothing is added and the list stays short.
        /// </summary>
        private static void Pool(GameObject prefab, int count, Transform parent, List<Transform> list)
        {
            if (!prefab) return;
            for (int i = 0; i < count; i++)
            {
                var t = Instantiate(prefab, parent).transform;
                t.gameObject.SetActive(false);
                list.Add(t);
            }
        }

        /// <summary>
        /// Tears down the previous problem's hooks and scene state first and activates the new
        /// problem last, so any setup that runs on activation sees a clean layout instead of being
        /// wiped. An out-of-range index leaves every problem hidden.
        /// </summary>
        public void ShowProblem(int index)
        {
            foreach (var p in problems)
                if (p) p.SetActive(false);
            onPlay = null;
            onReset = null;
            for (int i = 0; i < 3; i++) _rowChanged[i] = null;
            HideMedium();
            ResetLayout();
            if (index >= 0 && index < problems.Length && problems[index])
                problems[index].SetActive(true);
        }

        /// <summary>
        /// ShowCapacitor treats charge, current, switchOn and plateSize as factors, mostly in 0..1:
        /// V and Q are full values scaled linearly by charge, and W is scaled by charge squared.
        /// moved shifts the electron phase, gapScale multiplies the base plate separation, and
        /// medium 0 means no dielectric slab.
        /// </summary>
        public struct CapacitorView
        {
            public float charge;
            public float current;
            public float moved;
            public float switchOn;
            public bool discharge;
            public bool showRatio;
            public float plateSize;
            public float gapScale;
            public int medium;
            public string mediumName;
            public double C;
            public double V;
            public double Q;
            public double W;
        }

        /// <summary>
        /// ShowSphere scales Q and V by charge; radiusCm sets the drawn size, and vRef is the
        /// voltage that fills the gauge.
        /// </summary>
        public struct SphereView
        {
            public float charge;
            public bool flowing;
            public float radiusCm;
            public double C;
            public double Q;
            public double V;
            public double vRef;
        }

        /// <summary>
        /// Restores only transforms recorded in Awake, hides all pooled objects and optional scene
        /// parts, blanks every world label and clears the graph; it does not change which scene
        /// root is active.
        /// </summary>
        public void ResetLayout()
        {
            foreach (var kv in _basePos)
            {
                if (!kv.Key) continue;
                kv.Key.position = kv.Value;
                kv.Key.localScale = _baseScale[kv.Key];
                kv.Key.localRotation = _baseRot[kv.Key];
            }
            HideAll(_electrons);
            HideAll(_dotsLeft);
            HideAll(_dotsRight);
            HideAll(_sphereDots);
            HideAll(_packets);
            HideAll(_fieldArrows);
            SetActive(flowArrow, false);
            SetActive(dielectric, false);
            SetActive(energyBox, false);
            foreach (var text in new[] { qLabel, vLabel, cLabel, wLabel, deviceLabel, extraLabel, stateText })
                SetText(text, "");
            if (graph) graph.Clear();
        }

        public void UseCapacitorScene()
        {
            if (capacitorRoot) capacitorRoot.SetActive(true);
            if (sphereRoot) sphereRoot.SetActive(false);
        }

        public void UseSphereScene()
        {
            if (capacitorRoot) capacitorRoot.SetActive(false);
            if (sphereRoot) sphereRoot.SetActive(true);
        }

        /// <summary>
        /// The previous handler is dropped first and the new one stored last, and values are pushed
        /// with the no-notify setters, so configuring a row never fires either handler.
        /// </summary>
        public void SetRow(int i, string label, float min, float max, float step, float value, Action<float> onChange)
        {
            SetRowVisible(i, true);
            _rowChanged[i] = null;
            _rowStep[i] = step;
            if (rowLabels[i]) rowLabels[i].text = Utilities.TextRenderSystem.MultiLangText.Process(label);
            if (rowSliders[i])
            {
                // Fractional values are allowed because snapping is done in OnSlider using step.
                rowSliders[i].wholeNumbers = false;
                rowSliders[i].minValue = min;
                rowSliders[i].maxValue = max;
                rowSliders[i].SetValueWithoutNotify(value);
            }
            if (rowInputs[i]) rowInputs[i].SetTextWithoutNotify(InputText(value));
            _rowChanged[i] = onChange;
        }

        public void HideRow(int i)
        {
            _rowChanged[i] = null;
            SetRowVisible(i, false);
        }

        /// <summary>
        /// Input fields and sliders toggle their parent when they have one, so any container around
        /// them hides too.
        /// </summary>
        private void SetRowVisible(int i, bool on)
        {
            if (rowLabels[i]) rowLabels[i].gameObject.SetActive(on);
            if (rowInputs[i]) (rowInputs[i].transform.parent ? rowInputs[i].transform.parent : rowInputs[i].transform).gameObject.SetActive(on);
            if (rowSliders[i]) (rowSliders[i].transform.parent ? rowSliders[i].transform.parent : rowSliders[i].transform).gameObject.SetActive(on);
        }

        private void OnSlider(int i, float v)
        {
            // Snaps to the nearest multiple of the step: with step 0.5, a raw 1.37 becomes
            // Round(2.74) * 0.5 = 1.5. Writing the snapped value back without notify avoids
            // re-entering this handler.
            if (_rowStep[i] > 0f) v = Mathf.Round(v / _rowStep[i]) * _rowStep[i];
            rowSliders[i].SetValueWithoutNotify(v);
            if (rowInputs[i]) rowInputs[i].SetTextWithoutNotify(InputText(v));
            _rowChanged[i]?.Invoke(v);
        }

        private void OnInput(int i, string text)
        {
            // Parsing uses the invariant culture, so only '.' works as the decimal mark;
            // unparseable, zero and negative entries are ignored and the field keeps the typed
            // text.
            if (!float.TryParse(text, NumberStyles.Float, Inv, out var v) || v <= 0f) return;
            if (rowSliders[i])
            {
                // Typed values are clamped to the slider range, then the field is rewritten in
                // normalized form so it shows what was applied.
                v = Mathf.Clamp(v, rowSliders[i].minValue, rowSliders[i].maxValue);
                rowSliders[i].SetValueWithoutNotify(v);
            }
            if (rowInputs[i]) rowInputs[i].SetTextWithoutNotify(InputText(v));
            _rowChanged[i]?.Invoke(v);
        }

        /// <summary>
        /// Stores the handler, shows the label and dropdown, and sets the index without notify so
        /// the handler is not called for the initial value.
        /// </summary>
        public void ShowMedium(string label, int index, Action<int> onChange)
        {
            _mediumChanged = onChange;
            if (mediumLabel)
            {
                mediumLabel.gameObject.SetActive(true);
                mediumLabel.text = Utilities.TextRenderSystem.MultiLangText.Process(label);
            }
            if (mediumDropdown)
            {
                mediumDropdown.gameObject.SetActive(true);
                mediumDropdown.SetValueWithoutNotify(index);
            }
        }

        public void HideMedium()
        {
            _mediumChanged = null;
            if (mediumLabel) mediumLabel.gameObject.SetActive(false);
            if (mediumDropdown) mediumDropdown.gameObject.SetActive(false);
        }

        public void SetTexts(string question, string given, string solutionTex, string answerTex)
        {
            if (questionText) questionText.text = Utilities.TextRenderSystem.MultiLangText.Process(question);
            if (givenText) givenText.text = Utilities.TextRenderSystem.MultiLangText.Process(given);
            // TeX strings are assigned as is, while question and given text go through
            // MultiLangText.Process first.
            if (solutionText) solutionText.text = solutionTex;
            if (answerText) answerText.text = answerTex;
        }

        public void SetResult(string text) { SetText(resultText, text); }

        public void SetText(TMP_Text t, string text)
        {
            if (!t) return;
            string processed = Utilities.TextRenderSystem.MultiLangText.Process(text);
            // Assignment is skipped when the processed text is unchanged, which avoids resetting
            // TextMeshPro text every frame during animation.
            if (t.text != processed) t.text = processed;
        }

        private void PlaceLabel(TMP_Text t, Vector3 pos, string text)
        {
            if (!t) return;
            t.transform.position = pos;
            SetText(t, text);
        }

        /// <summary>
        /// Positions plates symmetrically about their base midpoint, then derives every inner
        /// element from the plates' new world scale and the inner gap d. Example: base separation 2
        /// with gapScale 1.5 gives halfGap 1.5; a plate world thickness of 0.1 gives thick 0.05, so
        /// d = 2 * (1.5 - 0.05) = 2.9. Plates missing at Awake would throw on the base-pose lookup.
        /// </summary>
        public void ShowCapacitor(CapacitorView v)
        {
            if (!plateLeft || !plateRight) return;
            Vector3 baseL = _basePos[plateLeft], baseR = _basePos[plateRight];
            Vector3 axis = (baseR - baseL).normalized;
            Vector3 mid = (baseL + baseR) * 0.5f;
            float halfGap = Vector3.Distance(baseL, baseR) * 0.5f * v.gapScale;
            plateLeft.position = mid - axis * halfGap;
            plateRight.position = mid + axis * halfGap;
            Vector3 bs = _baseScale[plateLeft];
            // plateSize scales the plate face (y and z) but never its thickness along x.
            plateLeft.localScale = new Vector3(bs.x, bs.y * v.plateSize, bs.z * v.plateSize);
            plateRight.localScale = new Vector3(bs.x, bs.y * v.plateSize, bs.z * v.plateSize);

            float thick = plateLeft.lossyScale.x * 0.5f;
            float faceY = plateLeft.lossyScale.y;
            float faceZ = plateLeft.lossyScale.z;
            Vector3 upDir = plateLeft.up;
            Vector3 depthDir = plateLeft.forward;
            Vector3 innerL = plateLeft.position + axis * thick;
            Vector3 innerR = plateRight.position - axis * thick;
            Vector3 outerL = plateLeft.position - axis * thick;
            Vector3 outerR = plateRight.position + axis * thick;
            // d is the clear gap between the inner faces, floored at 0.01 so dot spacing and box
            // sizes never collapse or invert.
            float d = Mathf.Max(0.01f, 2f * (halfGap - thick));
            Tint(plateLeft, Color.Lerp(neutralColor, positiveColor, v.charge));
            Tint(plateRight, Color.Lerp(neutralColor, negativeColor, v.charge));
            if (wireLeft && junctionLeft) Stretch(wireLeft, outerL, junctionLeft.position);
            if (wireRight && junctionRight) Stretch(wireRight, outerR, junctionRight.position);

            // Dots sit on a 5 by 4 grid (gy 0..4, gz 0..3) spanning 80% of the face height and 75%
            // of its depth.
            int litCount = Mathf.RoundToInt(v.charge * DotsPerPlate);
            float dotGap = Mathf.Min(0.08f, d * 0.2f);
            float dotK = Mathf.Clamp(v.plateSize, 0.5f, 1f);
            for (int i = 0; i < _dotsLeft.Count && i < _dotsRight.Count; i++)
            {
                int gy = i / 4, gz = i % 4;
                Vector3 grid = upDir * ((gy / 4f - 0.5f) * faceY * 0.8f) + depthDir * ((gz / 3f - 0.5f) * faceZ * 0.75f);
                // Because 7 and 20 share no factor, i*7 % 20 visits each value 0..19 exactly once,
                // so exactly litCount dots light and they scatter over the grid. At charge 0.5
                // (litCount 10), i = 0, 1, 3 light and i = 2 (value 14) does not.
                bool on = i * 7 % DotsPerPlate < litCount;
                PlaceDot(_dotsLeft[i], on, innerL + axis * dotGap + grid, dotK);
                PlaceDot(_dotsRight[i], on, innerR - axis * dotGap + grid, dotK);
            }
            // Energy grows with charge squared, matching W below; at charge 0.5, t = 0.25 and the
            // alpha factor is 0.15 + 0.85 * 0.25 ≈ 0.36 of energyColor's alpha.
            float t = v.charge * v.charge;
            if (energyBox)
            {
                SetActive(energyBox, true);
                energyBox.position = mid;
                energyBox.rotation = plateLeft.rotation;
                SetWorldScale(energyBox, new Vector3(d * 0.9f, faceY * 0.92f, faceZ * 0.9f));
                Color c = energyColor;
                c.a = energyColor.a * (0.15f + 0.85f * t);
                Tint(energyBox, c);
            }
            if (dielectric)
            {
                // Medium 1 gets the paper tint, and any higher index gets the glass tint.
                SetActive(dielectric, v.medium > 0);
                if (v.medium > 0)
                {
                    dielectric.position = mid;
                    dielectric.rotation = plateLeft.rotation;
                    SetWorldScale(dielectric, new Vector3(d * 0.96f, faceY * 0.96f, faceZ * 0.96f));
                    Tint(dielectric, v.medium == 1 ? paperColor : glassColor);
                }
            }
            float arrowSize = d * 0.4f;
            // Six arrows on a 3 by 2 grid (gx 0..2, gz 0..1), each starting arrowSize before the
            // midpoint and spanning 2 * arrowSize along the plate axis; they hide when charge is
            // at most 0.03.
            for (int i = 0; i < _fieldArrows.Count; i++)
            {
                int gx = i / 2, gz = i % 2;
                Vector3 p = mid - axis * arrowSize + upDir * ((gx - 1) * faceY * 0.3f) + depthDir * ((gz - 0.5f) * faceZ * 0.44f);
                if (v.charge > 0.03f) PointArrow(_fieldArrows[i], p, axis, 2f * arrowSize, _arrowScale);
                else _fieldArrows[i].gameObject.SetActive(false);
            }
            if (switchLever)
                switchLever.localRotation = _baseRot[switchLever] * Quaternion.Euler(0f, 0f, (1f - v.switchOn) * switchOpenAngle);
            if (battery) battery.SetActive(!v.discharge);
            if (bulb) bulb.SetActive(v.discharge);
            // The 0.7 power lifts low currents so the bulb glows visibly early; emission keeps a
            // 0.05 floor so the glass is never fully black.
            float bright = v.discharge ? Mathf.Pow(v.current, 0.7f) : 0f;
            if (bulbGlass)
            {
                bulbGlass.GetPropertyBlock(_mpb);
                _mpb.SetColor(emissionProperty, bulbGlowColor * (0.05f + 3f * bright));
                bulbGlass.SetPropertyBlock(_mpb);
            }
            if (bulbLight) bulbLight.intensity = bulbMaxIntensity * bright;

            bool flowing = v.current > 0.03f;
            if (flowing && _electrons.Count > 0)
            {
                // The path runs from the left plate's outer face through each present circuit
                // waypoint to the right plate's outer face.
                _path.Clear();
                _path.Add(outerL);
                if (circuitPath != null)
                    foreach (var p in circuitPath) if (p) _path.Add(p.position);
                _path.Add(outerR);
                for (int i = 0; i < _electrons.Count; i++)
                {
                    // Electrons are spaced evenly by 1/N and all shift by moved * 3, wrapping at
                    // 1; discharge mirrors u so they travel the path in reverse.
                    float u = Mathf.Repeat(i / (float)_electrons.Count + v.moved * 3f, 1f);
                    if (v.discharge) u = 1f - u;
                    _electrons[i].gameObject.SetActive(true);
                    _electrons[i].position = PathPoint(_path, u);
                }
            }
            else HideAll(_electrons);
            if (flowArrow)
            {
                SetActive(flowArrow, flowing);
                if (flowing)
                {
                    // The arrow's base local up is turned into world space through its parent;
                    // when discharging it is pushed one length along that direction and flipped to
                    // point the other way.
                    Vector3 dir = _baseRot[flowArrow] * Vector3.up;
                    if (flowArrow.parent) dir = flowArrow.parent.rotation * dir;
                    float len = flowArrow.lossyScale.y;
                    flowArrow.position = v.discharge ? _basePos[flowArrow] + dir * len : _basePos[flowArrow];
                    flowArrow.up = v.discharge ? -dir : dir;
                }
            }
            double Vv = v.V * v.charge, Qq = v.Q * v.charge, W = v.W * v.charge * v.charge;
            Vector3 mid3 = mid + upDir * (faceY * 0.5f);
            PlaceLabel(qLabel, mid3 + upDir * 0.35f - axis * (halfGap + 0.6f), "+Q = " + Num(Qq) + " C");
            PlaceLabel(vLabel, mid3 + upDir * 0.8f, "V = " + Num(Vv) + " V");
            SetText(cLabel, v.showRatio && v.charge > 0.02f
                ? "C = Q/V = " + Num(v.C) + " F"
                : "C = " + Num(v.C) + " F");
            // The Bengali prefix differs between the discharge and charge states.
            SetText(wLabel, (v.discharge ? "জমা শক্তি W = " : "সঞ্চিত শক্তি W = ") + Num(W) + " J");
            SetText(deviceLabel, v.discharge
                ? "বাল্ব · সরবরাহ " + Num(v.W - W) + " J"
                : "ব্যাটারি · " + Num(v.V) + " V");
            SetText(extraLabel, v.medium > 0 ? v.mediumName : "");
        }

        private void PlaceDot(Transform d, bool on, Vector3 pos, float k)
        {
            // Activation state changes only when it differs, avoiding redundant SetActive calls
            // per frame.
            if (d.gameObject.activeSelf != on) d.gameObject.SetActive(on);
            if (!on) return;
            d.position = pos;
            d.localScale = _dotScale * k;
        }

        public void ShowSphere(SphereView v)
        {
            if (!sphere) return;
            // Drawn scale grows linearly with radius: 10 cm gives 0.4 and 50 cm gives 1.0 times
            // the base size.
            float scale = 0.25f + 1.5f * v.radiusCm / 100f;
            float radius = _sphereBaseRadius * scale;
            Vector3 baseCenter = _basePos[sphere];
            // Raising the center by the radius change keeps the sphere's bottom at the base
            // bottom, since center - radius always equals baseCenter - base radius.
            Vector3 center = baseCenter + Vector3.up * (radius - _sphereBaseRadius);
            sphere.position = center;
            sphere.localScale = _baseScale[sphere] * scale;
            Tint(sphere, v.charge > 0.01f ? positiveColor : neutralColor);
            int litCount = Mathf.RoundToInt(v.charge * _sphereDots.Count);
            float k = Mathf.Clamp(scale, 0.5f, 1f);
            for (int i = 0; i < _sphereDots.Count; i++)
            {
                // 37 and 60 share no factor, so with a full pool this lights exactly litCount dots
                // spread over the sphere; the dots sit 0.02 outside the surface.
                bool on = i * 37 % _sphereDots.Count < litCount;
                PlaceDot(_sphereDots[i], on, center + _fibonacci[i] * (radius + 0.02f), k);
            }
            if (chargeSource && v.flowing)
            {
                float sourceR = chargeSource.lossyScale.x * 0.5f;
                Vector3 dir = (center - chargeSource.position).normalized;
                Vector3 from = chargeSource.position + dir * sourceR;
                Vector3 to = center - dir * radius;
                for (int i = 0; i < _packets.Count; i++)
                {
                    // Packets are evenly phased and advance with time; the sine term is zero at
                    // both ends and peaks at packetArc halfway, giving a hop from the source's
                    // surface to the sphere's surface.
                    float u = Mathf.Repeat(i / (float)_packets.Count + Time.time * packetSpeed, 1f);
                    _packets[i].gameObject.SetActive(true);
                    _packets[i].position = Vector3.Lerp(from, to, u) + Vector3.up * (Mathf.Sin(Mathf.PI * u) * packetArc);
                }
            }
            else HideAll(_packets);
            double voltage = v.V * v.charge;
            if (gauge)
            {
                // The bar fills as voltage / vRef, clamped to 0.02..1; a non-positive vRef shows
                // the 0.02 minimum rather than dividing by zero.
                float frac = Mathf.Clamp(v.vRef > 0 ? (float)(voltage / v.vRef) : 0f, 0.02f, 1f);
                Vector3 gs = _baseScale[gauge];
                gauge.localScale = new Vector3(gs.x, gs.y * frac, gs.z);
                // Half the scaled height above the stored bottom keeps the bar's lower end fixed
                // as it grows.
                gauge.position = _gaugeBottom + Vector3.up * (_gaugeFull * frac * 0.5f);
                Tint(gauge, gaugeColor);
                PlaceLabel(vLabel, _gaugeBottom + Vector3.up * (_gaugeFull + 0.35f), "V = " + Num(voltage) + " V");
            }
            Vector3 dirRight = sphere.right;
            // The radius line runs horizontally along the sphere's right axis, 0.25 below its
            // lowest point.
            Vector3 start = center - Vector3.up * (radius + 0.25f);
            if (radiusLine) Stretch(radiusLine, start, start + dirRight * radius);
            PlaceLabel(extraLabel, start + dirRight * (radius * 0.5f) - Vector3.up * 0.3f, "r = " + Num(v.radiusCm) + " cm");
            // Charge is shown in nanocoulombs by scaling coulombs by 1e9.
            PlaceLabel(qLabel, center + Vector3.up * (radius + 0.45f), "Q = " + Num(v.Q * v.charge * 1e9) + " nC");
            PlaceLabel(cLabel, center + Vector3.up * (radius + 0.95f), v.charge > 0.001f ? "C = Q/V = " + Num(v.C) + " F" : "C = Q/V");
        }

        public static void SetActive(Transform t, bool on) { if (t && t.gameObject.activeSelf != on) t.gameObject.SetActive(on); }

        private static void HideAll(List<Transform> list) { foreach (var t in list) if (t) t.gameObject.SetActive(false); }

        public void Tint(Transform t, Color c)
        {
            if (!t) return;
            // The list overload includes inactive children and refills _renderers each call.
            t.GetComponentsInChildren(true, _renderers);
            foreach (var r in _renderers)
            {
                // Renderers that carry a TMP_Text are skipped so labels keep their own colors.
                if (r.GetComponent<TMP_Text>()) continue;
                // Property blocks change color per renderer without creating material instances;
                // the existing block is read first so other properties on it are kept.
                r.GetPropertyBlock(_mpb);
                _mpb.SetColor(colorProperty, c);
                _mpb.SetColor("_Color", c);
                r.SetPropertyBlock(_mpb);
            }
        }

        /// <summary>
        /// The arrow is hidden when shorter than 0.02; otherwise its up axis is aligned with dir
        /// and only its y scale is multiplied by length.
        /// </summary>
        private static void PointArrow(Transform arrow, Vector3 from, Vector3 dir, float length, Vector3 baseScale)
        {
            if (length < 0.02f)
            {
                arrow.gameObject.SetActive(false);
                return;
            }
            arrow.gameObject.SetActive(true);
            arrow.position = from;
            arrow.up = dir.normalized;
            arrow.localScale = new Vector3(baseScale.x, baseScale.y * length, baseScale.z);
        }

        /// <summary>
        /// Points the object's up axis from a to b at their midpoint and sets the y scale to half
        /// the distance, so a mesh two units tall at unit scale spans a to b exactly. Distances
        /// under 0.001 hide it instead of dividing by near zero.
        /// </summary>
        private void Stretch(Transform cyl, Vector3 a, Vector3 b)
        {
            float dist = Vector3.Distance(a, b);
            if (dist < 0.001f)
            {
                SetActive(cyl, false);
                return;
            }
            SetActive(cyl, true);
            // Recorded base x/z keep a stretched wire's thickness constant; untracked objects fall
            // back to their current scale.
            Vector3 bs = _baseScale.TryGetValue(cyl, out var scale) ? scale : cyl.localScale;
            cyl.position = (a + b) * 0.5f;
            cyl.up = (b - a) / dist;
            cyl.localScale = new Vector3(bs.x, dist * 0.5f, bs.z);
        }

        /// <summary>
        /// Converts a desired world size to local scale by dividing by the parent's lossy scale,
        /// guarded against zero; parent rotation is not taken into account.
        /// </summary>
        private static void SetWorldScale(Transform t, Vector3 world)
        {
            var p = t.parent ? t.parent.lossyScale : Vector3.one;
            t.localScale = new Vector3(world.x / Mathf.Max(p.x, 1e-6f), world.y / Mathf.Max(p.y, 1e-6f), world.z / Mathf.Max(p.z, 1e-6f));
        }

        /// <summary>
        /// Returns the point a fraction u of the total polyline length from the start. Example:
        /// (0,0,0), (3,0,0), (3,4,0) has length 7; u = 0.5 gives 3.5, which passes the first
        /// segment with 0.5 left and lands at (3,0.5,0).
        /// </summary>
        private static Vector3 PathPoint(List<Vector3> pts, float u)
        {
            if (pts.Count == 0) return Vector3.zero;
            if (pts.Count == 1) return pts[0];
            float total = 0f;
            for (int i = 1; i < pts.Count; i++) total += Vector3.Distance(pts[i - 1], pts[i]);
            float dist = Mathf.Clamp01(u) * total;
            for (int i = 1; i < pts.Count; i++)
            {
                float seg = Vector3.Distance(pts[i - 1], pts[i]);
                // The last-segment check returns the end point when rounding leaves dist slightly
                // beyond the final segment.
                if (dist <= seg || i == pts.Count - 1)
                    return Vector3.Lerp(pts[i - 1], pts[i], seg > 0f ? dist / seg : 0f);
                dist -= seg;
            }
            return pts[pts.Count - 1];
        }

        /// <summary>
        /// Clamps t to 0..1 and applies 3t² - 2t³, so 0.25 maps to 0.15625 and 0.5 stays 0.5.
        /// </summary>
        public static float Smooth(float t) { t = Mathf.Clamp01(t); return t * t * (3f - 2f * t); }

        /// <summary>
        /// Values with exponent -2..3 are rounded to about four significant digits; others become a
        /// two-decimal mantissa with a TextMeshPro superscript, e.g. 4.5e-9 gives "4.5 ×
        /// 10&lt;sup&gt;-9&lt;/sup&gt;".
        /// </summary>
        public static string Num(double v)
        {
            if (v == 0) return "0";
            int e = (int)Math.Floor(Math.Log10(Math.Abs(v)));
            if (e >= -2 && e <= 3) return Math.Round(v, Math.Max(0, 3 - e)).ToString("0.#####", Inv);
            double mantissa = v / Math.Pow(10, e);
            // When rounding the mantissa would show 10, the exponent is bumped: 9.999e-7 becomes
            // mantissa 0.9999, printed as "1 × 10<sup>-6</sup>".
            if (Math.Abs(Math.Round(mantissa, 2)) >= 10)
            {
                e += 1;
                mantissa = v / Math.Pow(10, e);
            }
            return mantissa.ToString("0.##", Inv) + " × 10<sup>" + e + "</sup>";
        }

        /// <summary>
        /// Same rounding and exponent rules as Num, but the output uses TeX syntax for the TEXDraw
        /// fields.
        /// </summary>
        public static string Tex(double v)
        {
            if (v == 0) return "0";
            int e = (int)Math.Floor(Math.Log10(Math.Abs(v)));
            if (e >= -2 && e <= 3) return Math.Round(v, Math.Max(0, 3 - e)).ToString("0.#####", Inv);
            double mantissa = v / Math.Pow(10, e);
            if (Math.Abs(Math.Round(mantissa, 2)) >= 10)
            {
                e += 1;
                mantissa = v / Math.Pow(10, e);
            }
            return mantissa.ToString("0.##", Inv) + " \\times 10^{" + e + "}";
        }

        /// <summary>
        /// Magnitudes from 0.001 up to below 100000 are printed with up to three decimals, and
        /// anything else in exponent form, such as 8.85e-12; invariant culture keeps them parseable
        /// by OnInput.
        /// </summary>
        private static string InputText(float v)
        {
            float a = Mathf.Abs(v);
            if (a == 0f) return "0";
            return a >= 1e-3f && a < 1e5f ? v.ToString("0.###", Inv) : v.ToString("0.###e+0", Inv);
        }
    }
}
