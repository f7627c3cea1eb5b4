using System;
using System.Text;
using PhysicsLab;
using PhysicsSim.Perf;
using Script.Audio;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PhysicsLab
{
    /// <summary>
    /// "Momentum & Collision" — TWO 3D bodies placed manually in the Scene (NO Rigidbody used anywhere).
    /// They are just plain Sphere <see cref="UnityEngine.Transform"/>s; their position is advanced
    /// analytically each Update() (position += velocity * dt) and a manual distance test detects the
    /// impact. The elastic / inelastic resolution is derived here.
    ///
    /// Controls simulation + derivation + comparison logic only. No gameplay/economy hooks.
    ///
    /// Every parameter row is a [System.Serializable] field of this component:
    /// the Inspector draws each one as its own Slider + InputField row (see ParameterControl below).
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("Physics Lab/Momentum Collision Lab")]
    public sealed class MomentumCollisionLab : MonoBehaviour
    {
        [SerializeField, Range(0f, 5f), Tooltip("Songhorshor por koto second cholbe. 0 = sathe sathe thambe")]
        private float stopAfterSeconds = 1.5f;

        private float _stopTimer;

        // ------------------------------------------------------------------ Inspector: refs

        [Header("3D Bodies (plain Spheres — NO Rigidbody)")]
        [SerializeField] private Transform ball1;
        [SerializeField] private Transform ball2;

        [Header("Derivation Panel")]
        [SerializeField] private TEXDraw derivationText;

        [Header("Momentum Comparison Panel")]
        [SerializeField] private TMP_Text compareText;

        [Header("Buttons")]
        [SerializeField] private Button playButton;
        [SerializeField] private Button resetButton;

        [SerializeField] private GameObject textObject;
        [SerializeField] private GameObject banglaText;
        
        // ------------------------------------------------------------------ Inspector: parameters

        [Header("Parameters (drag each row's Slider + InputField)")]
        [SerializeField] private ParameterControl m1 =
            new ParameterControl { min = 0.5f, max = 10f, defaultValue = 2f, decimals = 1 };
        [SerializeField] private ParameterControl v01 =
            new ParameterControl { min = -5f,  max = 8f,  defaultValue = 2f, decimals = 1 };
        [SerializeField] private ParameterControl m2 =
            new ParameterControl { min = 0.5f, max = 10f, defaultValue = 3f, decimals = 1 };
        [SerializeField] private ParameterControl v02 =
            new ParameterControl { min = -5f,  max = 8f,  defaultValue = 5f, decimals = 1 };
        [SerializeField] private ParameterControl e =
            new ParameterControl { min = 0f,   max = 1f,  defaultValue = 1f, decimals = 2 };

        [SerializeField, Min(10f)] private float barMaxHeight = 160f;

        [Header("Simulation")]
        [SerializeField] private float startX1 = 3f;
        [SerializeField] private float startX2 = -4f;
        [SerializeField, Min(0.05f)] private float ballRadius = 0.5f;
        [SerializeField, Min(5f)] private float worldLimit = 25f;   // |x| beyond this -> stop
        [SerializeField] private bool scaleBallsByMass = true;

        // ------------------------------------------------------------------ simulation state
        private float _x1, _x2, _v1, _v2;
        private bool _running, _collided;

        // Reused StringBuilder for the derivation panel content.
        private readonly StringBuilder _sb = new StringBuilder(512);

        // LaTeX: neutral white/dim vs gold hype (stat style); green for ok data.
        private const string ColDim = "#ffffff";
        private const string ColLit = "#FFD166";
        private const string ColOk  = "#9AE6A0";

        // ------------------------------------------------------------------ lifecycle

        private const float Epsilon = 0.01f;

        private void Awake()
        {
            if (!ValidateReferences())
            {
                enabled = false;
                return;
            }

            m1.Initialize();
            v01.Initialize();
            m2.Initialize();
            v02.Initialize();
            e.Initialize();

            m1.Changed += ResetSimulation;
            v01.Changed += ResetSimulation;
            m2.Changed += ResetSimulation;
            v02.Changed += ResetSimulation;
            e.Changed += ResetSimulation;

            playButton.onClick.AddListener(Play);
            resetButton.onClick.AddListener(ResetSimulation);
        }

        private void Start()
        {
            ResetSimulation();
        }

        private void OnEnable()
        {
            ResetSimulation();
        }

        private void Update()
        {
            if (!_running) return;

            // Capped step: at most 0.05 s of motion per frame, so a long hitch cannot jump the
            // balls through each other.
            float dt = Mathf.Min(Time.deltaTime, 0.05f);

            _x1 += _v1 * dt;
            _x2 += _v2 * dt;

            // Only resolve once, and only when they're actually closing in on each other.
            if (!_collided && (_x1 - _x2) <= ContactDistance() && _v2 > _v1)
                ResolveCollision();

            // Stops only when both balls are beyond the limit. A ball at rest inside the limit
            // keeps the simulation running indefinitely.
            if (Mathf.Abs(_x1) > worldLimit && Mathf.Abs(_x2) > worldLimit)
            {
                _running = false;
            }

            SyncBallTransforms();
        }

        private void OnDestroy()
        {
            m1.Dispose();
            v01.Dispose();
            m2.Dispose();
            v02.Dispose();
            e.Dispose();
            if (playButton != null) playButton.onClick.RemoveListener(Play);
            if (resetButton != null) resetButton.onClick.RemoveListener(ResetSimulation);
        }

        // ------------------------------------------------------------------ actions

        public void Play()
        {
            // One collision per run; _collided never clears except on reset, so Play after an
            // impact restarts from the initial positions.
            if (_collided) ResetSimulation();   // can't replay after the hit, so restart cleanly instead
            _running = true;
        }

        [ContextMenu("Reset Simulation")]
        public void ResetSimulation()
        {
            _running = false;
            _collided = false;

            _v1 = v01.Value;
            _v2 = v02.Value;

            _x1 = startX1;
            _x2 = startX2;

            SyncBallTransforms();
            RefreshPanels();

            // When v02 ≤ v01 the balls never close, so the explanatory text is shown and the
            // comparison panel hidden. The early return applies only when compareText exists.
            if (v02.Value <= v01.Value)
            {
                if (banglaText != null)
                    banglaText.SetActive(true);
                if (compareText != null)
                {
                    compareText.gameObject.SetActive(false);
                    return;
                }
            }
            else
            {
                if (banglaText != null)
                    banglaText.SetActive(false);
                if (compareText != null)
                    compareText.gameObject.SetActive(true);
            }
        }

        // ------------------------------------------------------------------ updates

        /// <summary>
        /// Eq. 4.13 (2 marks): v1 = [(m1·v01 + m2·v02) + m2·e·(v2 − v1)] / (m1 + m2)
        ///                     v2 = [(m1·v01 + m2·v02) + m1·e·(v1 − v2)] / (m1 + m2)
        /// </summary>
        private void ResolveCollision()
        {
            float M1 = m1.Value, M2 = m2.Value;
            float e = this.e.Value;

            float v1o = _v1, v2o = _v2;      // velocities AT the moment of contact

            float inv = 1f / (M1 + M2);
            // With defaults m1 = 2, v01 = 2, m2 = 3, v02 = 5, e = 1: total momentum is 19, so v1 =
            // (19 + 9)/5 = 5.6 and v2 = (19 - 6)/5 = 2.6. Momentum after is 2·5.6 + 3·2.6 = 19,
            // which is conserved for any e.
            _v1 = ((M1 * v1o + M2 * v2o) + M2 * e * (v2o - v1o)) * inv;
            _v2 = ((M1 * v1o + M2 * v2o) + M1 * e * (v1o - v2o)) * inv;

            _collided = true;
            RefreshPanels();

            // Impact volume grows with closing speed, saturating at 10 m/s, and is softened for
            // low e. For example, a closing speed of 3 with e = 1 gives 0.545.
            float rel     = Mathf.Abs(v2o - v1o);
            float relN    = Mathf.Clamp01(rel / 10f);
            Sfx.Play(SoundType.Collision, Mathf.Lerp(0.35f, 1f, relN) * Mathf.Lerp(0.6f, 1f, e));
        }

        /// <summary>Distance between the two centres at which they "touch" = sum of their radii.</summary>
        private float ContactDistance()
        {
            // Radius scales with mass, the same as the visual scale in SyncBallTransforms. With
            // mass 2 the scale is 0.82; masses 2 and 3 give 0.5 × (0.82 + 0.88) = 0.85.
            float r1 = BallScale(m1.Value), r2 = BallScale(m2.Value);
            return ballRadius * (r1 + r2);
        }

        private float BallScale(float mass) => scaleBallsByMass ? 0.7f + 0.06f * mass : 1f;

        private void SyncBallTransforms()
        {
            ball1.localScale = Vector3.one * BallScale(m1.Value);
            ball2.localScale = Vector3.one * BallScale(m2.Value);

            Vector3 p1 = ball1.position; p1.x = _x1; ball1.position = p1;
            Vector3 p2 = ball2.position; p2.x = _x2; ball2.position = p2;
        }

        private void RefreshPanels()
        {
            float M1 = m1.Value, M2 = m2.Value;
            float u1 = v01.Value, u2 = v02.Value;

            float pBefore = M1 * u1 + M2 * u2;
            // Before impact, "after" mirrors "before", so the comparison reads equal until the
            // collision replaces it with the resolved values.
            float pAfter  = _collided ? M1 * _v1 + M2 * _v2 : pBefore;

            RefreshDerivation(M1, M2, u1, u2, pBefore, pAfter);
            RefreshComparison(pBefore, pAfter);
        }

        private void RefreshDerivation(float M1, float M2, float u1, float u2, float pBefore, float pAfter)
        {
            _sb.Clear();

            // mathbf + gold: attract eyes to the momentum lines → final conservation (stat hype).
            _sb.Append("{\\color{").Append(ColDim).Append("}")
               .Append(@"F_1 = -F_2 \\ ")
               .Append(@"\Rightarrow m_1 a_1 = - m_2 a_2 \quad [\because F = ma] \\ ")
               .Append(@"\Rightarrow \frac{m_1(v_1 - v_{01})}{t} = - \frac{m_2(v_2 - v_{02})}{t} } \\ \\ ");

            // Highlighting moves from the before-momentum line to the after and conclusion lines
            // once the collision happens.
            AppendLatexLine(
                _collided ? ColDim : ColLit,
                !_collided,
                $"m_1 v_{{01}} + m_2 v_{{02}} \\\\ = {M1:0.#} \\times {u1:0.#} + {M2:0.#} \\times {u2:0.#} = {pBefore:0.##}");

            AppendLatexLine(
                _collided ? ColLit : ColDim,
                _collided,
                _collided
                    ? $"m_1 v_1 + m_2 v_2 \\\\ = {M1:0.#} \\times {_v1:0.##} + {M2:0.#} \\times {_v2:0.##} = {pAfter:0.##}"
                    : $"m_1 v_1 + m_2 v_2 =");
            
            AppendLatexLine(
                _collided ? ColLit : ColDim,
                _collided,
                _collided
                    ? $"\\therefore m_1 v_{{01}} + m_2 v_{{02}} = m_1 v_1 + m_2 v_2 \\quad \\text{{✓}}"
                    : $"\\therefore m_1 v_{{01}} + m_2 v_{{02}} = m_1 v_1 + m_2 v_2",
                trailingBreak: false);

            SimUi.SetTex(derivationText, _sb.ToString());

            if (textObject != null)
            {
                // Shown only while no collision has happened; SetActive is called only when the
                // state actually changes.
                if (textObject.activeSelf == _collided) 
                {
                    textObject.SetActive(!_collided);
                }
            }
        }

        private void AppendLatexLine(string color, bool bold, string body, bool trailingBreak = true)
        {
            _sb.Append("{\\color{").Append(color).Append("}");
            if (bold)
            {
                // mathbf{} wraps each segment so the whole line reads heavier (stat-style emphasis).
                string[] parts = body.Split(new[] { @"\\" }, StringSplitOptions.None);
                for (int i = 0; i < parts.Length; i++)
                {
                    _sb.Append(@"\mathbf{").Append(parts[i].Trim()).Append('}');
                    if (i < parts.Length - 1)
                        _sb.Append(@" \\ ");
                }
            }
            else
            {
                _sb.Append(body);
            }
            _sb.Append("}");
            if (trailingBreak)
                _sb.Append(@" \\ \\ ");
        }

        private void RefreshComparison(float pBefore, float pAfter)
        {
            SimUi.SetText(compareText, $"Before: <b>{pBefore:0.##}</b> = After: <b>{pAfter:0.##}</b>");
        }

        // Validation

        private bool ValidateReferences()   // Bool diye check korche. true mane sob gula thik ache
        {
            bool ok = true;
            ok &= Require(ball1, nameof(ball1));
            ok &= Require(ball2, nameof(ball2));
            ok &= Require(derivationText, nameof(derivationText));
            ok &= Require(compareText, nameof(compareText));
            ok &= Require(playButton, nameof(playButton));
            ok &= Require(resetButton, nameof(resetButton));
            ok &= Require(m1.slider, "m1.slider");
            ok &= Require(v01.slider, "v01.slider");
            ok &= Require(m2.slider, "m2.slider");
            ok &= Require(v02.slider, "v02.slider");
            ok &= Require(e.slider, "e.slider");
            return ok;
        }

        private bool Require(UnityEngine.Object obj, string field) // Basically kuno obj missing thakle console e error dey
        {
            if (obj != null) return true;
            Debug.LogError(
                $"[MomentumCollisionLab] Inspector reference missing: <b>{field}</b>. " +
                "Drag the object into the Inspector and press Play again.", // console e error message dibe
                this);
            return false;
        }

        // ==================================================================
        //  ParameterControl — one Slider + InputField pair drawn as a "row".
        // ==================================================================

        /// <summary>
        /// A single, fully generic parameter row serialized on <see cref="MomentumCollisionLab"/>.
        ///
        /// Adding a brand-new parameter when the formula changes means:
        ///   1) add ONE more <c>ParameterControl</c> field next to the others (it already has its own
        ///      Inspector row — no separate component, no second script, no second Inspector panel),
        ///   2) wire its Slider + InputField in the Inspector,
        ///   3) read its <see cref="Value"/> anywhere in the simulation.
        ///
        /// The InputField and Slider always stay in sync, and an out-of-range typed value is
        /// clamped back into <c>[min, max]</c> automatically.
        /// </summary>
        [Serializable]
        public sealed class ParameterControl
        {
            [Tooltip("Row-er Slider")]
            public Slider slider;

            [Tooltip("Row-er TMP InputField (optional)")]
            public TMP_InputField inputField;

            public float min;
            public float max = 10f;
            public float defaultValue = 1f;

            [Range(0, 3), Tooltip("")]
            public int decimals = 2;

            /// <summary>Current clamped value. Read-only outside this class — use <see cref="Set"/>.</summary>
            public float Value { get; private set; }

            /// <summary>Fires (after clamping) whenever the user changes the slider or typed value.</summary>
            public event Action Changed;

            // Re-entrancy guard: while WE push a value back into the InputField / Slider we must not
            // feed that change back into ourselves as if the user typed it.
            private bool _suppress;

            /// <summary>Wires up the UI and applies the default value. Safe to call once from Awake.</summary>
            public void Initialize()
            {
                if (slider != null)
                {
                    slider.minValue = min;
                    slider.maxValue = max;
                    slider.onValueChanged.AddListener(OnSliderChanged);
                }

                if (inputField != null)
                    inputField.onEndEdit.AddListener(OnInputSubmitted);

                Set(defaultValue, notify: false);
            }

            /// <summary>Removes UI listeners. Safe to call more than once.</summary>
            public void Dispose()
            {
                if (slider != null) slider.onValueChanged.RemoveListener(OnSliderChanged);
                if (inputField != null) inputField.onEndEdit.RemoveListener(OnInputSubmitted);
                Changed = null;
            }

            /// <summary>
            /// Programmatically set the row (clamps + syncs both controls + raises <see cref="Changed"/>).
            /// Use this to retarget the whole simulation to a new value at runtime.
            /// </summary>
            public void Set(float value, bool notify = true)
            {
                Value = Mathf.Clamp(value, min, max);

                _suppress = true;
                if (slider != null) slider.SetValueWithoutNotify(Value);
                if (inputField != null) inputField.SetTextWithoutNotify(Value.ToString("F" + decimals));
                _suppress = false;

                if (notify) Changed?.Invoke();
            }

            private void OnSliderChanged(float v)
            {
                if (_suppress) return;
                Set(v);
            }

            private void OnInputSubmitted(string text)
            {
                if (_suppress) return;
                // Text that cannot be parsed keeps the current value and rewrites the field to
                // show it.
                Set(float.TryParse(text, out var parsed) ? parsed : Value);
            }
        }
    }
}
