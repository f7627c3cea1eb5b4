using System;
using System.Text;
using PhysicsLab;
using PhysicsSim.Perf;
using Script.Audio;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace PhysicsLab
{
    /// <summary>
    /// "Gun Recoil Lab" — TWO 3D bodies placed manually in the Scene (NO Rigidbody used anywhere).
    /// They never "fall" or touch:
    ///
    ///   1) V = -(m · v) / M
    ///   2) Because there is no real physics engine, the bullet is advanced analytically
    ///      in Update() by its speed v, xBullet += v·dt.
    ///      The gun is advanced analytically by V, xGun += V·dt.
    ///   3) A derivation panel shows the recoil law; a velocity label shows V = ... m/s live.
    ///
    /// Controls simulation + derivation logic only. No gameplay/economy hooks.
    ///
    /// Every parameter row is a [System.Serializable] field of this component:
    /// the Inspector draws each one as its own Slider + InputField row (see ParameterControl below).
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("Physics Lab/Gun Recoil Lab")]
    public sealed class GunRecoilLab : MonoBehaviour
    {
        // ------------------------------------------------------------------ animation & SFX data

        [FormerlySerializedAs("_anim"), SerializeField]
        private Animator anim;
        
        [SerializeField][Tooltip("Muzzle flash Particle System (gun-er muzzle-e boshano)")]
        private ParticleSystem muzzleFlashParticle;

        // ------------------------------------------------------------------ Inspector: refs

        [Header("3D Bodies (NO Rigidbody — analytic physics)")]
        [SerializeField] private Transform gunRoot;
        [SerializeField] private Transform bullet;

        [Header("Derivation Panel")]
        [SerializeField] private TEXDraw derivationText;
        [SerializeField] private TextMeshProUGUI velocityText;

        [Header("Buttons")]
        [SerializeField] private Button fireButton;
        [SerializeField] private Button resetButton;

        [Header("Effects (optional)")]
        [SerializeField] private Light muzzleFlash;

        // ------------------------------------------------------------------ Inspector: parameters

        [Header("Parameters (drag each row's Slider + InputField)")]
        [SerializeField]
        private ParameterControl mBullet = new ParameterControl
        { min = 0.01f, max = 0.5f,  defaultValue = 0.05f, decimals = 2 };
        [SerializeField]
        private ParameterControl MGun = new ParameterControl
        { min = 1f,    max = 15f,   defaultValue = 4f,    decimals = 1 };
        [SerializeField]
        private ParameterControl vBullet = new ParameterControl
        { min = 50f,   max = 500f,  defaultValue = 200f,  decimals = 0 };

        [SerializeField, Min(0f)] private float flashIntensity = 6f;
        [SerializeField, Min(1f)] private float flashFadeSpeed = 30f;

        [SerializeField] private float bulletMuzzleOffset = 2.9f;

        [SerializeField, Min(1f)] private float bulletDisplayDivisor = 25f;
        [SerializeField, Min(0.1f)] private float recoilDisplayDivisor = 2f;

        [Header("Simulation")]
        [SerializeField] private float gunStartX = 0f;

        [SerializeField, Min(5f)] private float worldLimit = 30f;

        [SerializeField, Range(0f, 5f)]
        private float stopAfterSeconds = 0.5f;

        [Header("Velocity Readout")]
        [SerializeField][Tooltip("Readout-e unit suffix (khali rakhle sudhu number dekhabe)")]
        private string velocitySuffix = "";

        [SerializeField][Tooltip("Chalu thakle stop-delay ta o ramp-er moddhe dhora hobe")]
        private bool includeStopDelayInRamp = true;

        // Reused StringBuilder for the derivation panel content.
        private readonly StringBuilder _sb = new StringBuilder(512);

        // ------------------------------------------------------------------ simulation state

        private float _xGun;
        private float _xBullet;

        private float _V;
        private float _vB;

        private bool _running;
        private bool _fired;
        private float _stopTimer;
        private float _displayV;      // velocity shown in the readout (ramps to _V while fired)
        private float _simElapsed;    // seconds of visible play since Fire / Reset
        private float _simDuration;   // estimated bullet-travel duration (drives V readout ramp)

        // LaTeX: neutral white/dim vs gold hype (stat style).
        private const string ColDim = "ffffff";
        private const string ColLit = "#FFD166";

        [Header("Animation & Timing")]
        [SerializeField] private float fireDelay = 0.15f;
        [Header("Animation & Timing")]
        [SerializeField] private string fireStateName = "Gun";
        [SerializeField, Min(0.1f)] private float eventTimeout = 2f;

        private bool _isPreparingToFire;

        private Coroutine _fireCoroutine;
        private Coroutine _timeoutCoroutine;

        // ------------------------------------------------------------------ lifecycle

        private void Awake()
        {
            if (!ValidateReferences())
            {
                enabled = false;
                return;
            }

            mBullet.Initialize();
            MGun.Initialize();
            vBullet.Initialize();

            mBullet.Changed += ResetSimulation;
            MGun.Changed += ResetSimulation;
            vBullet.Changed += ResetSimulation;

            fireButton.onClick.AddListener(Fire);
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
            if (muzzleFlash != null && muzzleFlash.intensity > 0f)
                muzzleFlash.intensity = Mathf.Max(0f, muzzleFlash.intensity - flashFadeSpeed * Time.deltaTime);

            if (!_running)
                return;

            // Frame time is capped at 0.05 s so a hitch or a resumed pause moves the bodies at
            // most one capped step instead of teleporting them past worldLimit.
            float dt = Mathf.Min(Time.deltaTime, 0.05f);

            _simElapsed += dt;

            // Readout ramp fraction: with elapsed 0.5 s of an estimated 2 s, t is 0.25 and the
            // label shows a quarter of V. A zero duration jumps straight to the full value.
            float t = _simDuration > 0.0001f
                ? Mathf.Clamp01(_simElapsed / _simDuration)
                : 1f;

            // The label ramps from zero toward the final recoil speed while the bullet flies; _V
            // itself is fixed at fire time and never ramps.
            _displayV = Mathf.Lerp(0f, _V, t);
            UpdateVelocityLabel();

            // Both bodies move at their physical speeds scaled down for display, and by different
            // divisors. With defaults the bullet moves 200/25 = 8 units/s and the gun -2.5/2 =
            // -1.25 units/s.
            _xBullet += (_vB / bulletDisplayDivisor) * dt;
            _xGun    += (_V / recoilDisplayDivisor) * dt;

            // Once the bullet passes worldLimit, the gun keeps recoiling for stopAfterSeconds
            // before motion stops. The readout is then snapped to the exact V, in case the ramp
            // had not reached 1.
            if (_xBullet > worldLimit)
            {
                _stopTimer -= dt;
                if (_stopTimer <= 0f)
                {
                    _running = false;
                    _displayV = _V;
                    UpdateVelocityLabel();
                }
            }

            SyncTransforms();
        }

        private void OnDestroy()
        {
            mBullet.Dispose();
            MGun.Dispose();
            vBullet.Dispose();
            if (fireButton != null) fireButton.onClick.RemoveListener(Fire);
            if (resetButton != null) resetButton.onClick.RemoveListener(ResetSimulation);
        }

        // ------------------------------------------------------------------ actions

        public void Fire()
        {
            // Fire only resets and starts the animation. The velocities are set in FireNow, which
            // this file never calls, so motion starts only when something else calls FireNow.
            ResetSimulation();

            if (anim != null) 
            {
                anim.Play(fireStateName, 0, 0f);
            }
        }

        /// <summary>
        /// Public so it can be driven from outside this class, such as an animation event. Clear
        /// before Play restarts the flash from the beginning on every shot.
        /// </summary>
        public void PlayFireEffects()
        {
            if (muzzleFlashParticle != null)
            {
                if (!muzzleFlashParticle.gameObject.activeSelf)
                    muzzleFlashParticle.gameObject.SetActive(true);

                muzzleFlashParticle.Clear(true);
                muzzleFlashParticle.Play(true);
            }
        }
        
        public void GunSound()
        {
            Sfx.Play(SoundType.Shoot, 1f);
        }

        /// <summary>
        /// Recoil from momentum conservation with both bodies starting at rest: 0 = m·v + M·V. With
        /// defaults, V = -(0.05 × 200) / 4 = -2.5 m/s.
        /// </summary>
        public void FireNow()
        {
            _vB = vBullet.Value;
            _V = -(mBullet.Value * _vB) / MGun.Value;

            _fired = true;
            _running = true;
            _stopTimer = stopAfterSeconds;
            _displayV = 0f;
            _simElapsed = 0f;
            // This runs after _xBullet is set, so the estimate measures from the bullet's current
            // position at fire time.
            _simDuration = EstimateSimDuration();
            UpdateVelocityLabel();

            if (muzzleFlash != null)
                muzzleFlash.intensity = flashIntensity;

            RefreshPanels();
        }

        // [ContextMenu] (Unity only) lets you trigger this from the gear menu in the Inspector.
        [ContextMenu("Reset Simulation")]
        public void ResetSimulation()
        {
            // Resetting clears _fired, so the derivation's final line goes back to the dim,
            // non-bold style.
            _running = false;
            _fired = false;
            _V = 0f;
            _vB = 0f;
            _stopTimer = 0f;
            _displayV = 0f;
            _simElapsed = 0f;
            _simDuration = 0f;
            UpdateVelocityLabel();

            _xGun = gunStartX;
            // The bullet starts at the muzzle, bulletMuzzleOffset ahead of the gun. The flash
            // light in SyncTransforms uses the same offset.
            _xBullet = gunStartX + bulletMuzzleOffset;

            if (muzzleFlash != null)
                muzzleFlash.intensity = 0f;

            SyncTransforms();
            RefreshPanels();
        }

        // ------------------------------------------------------------------ updates

        /// <summary>
        /// Rough on-screen travel time for the bullet segment (m) to worldLimit,
        /// at the current vB. Drives V readout ramp while shooting.
        /// </summary>
        private float EstimateSimDuration()
        {
            // Uses the same display scaling as Update so the ramp lines up with what is on screen.
            // The Max guard keeps a zero divisor from dividing by zero.
            float movePerSec = _vB / Mathf.Max(bulletDisplayDivisor, 0.0001f);
            if (movePerSec <= 0.0001f)
                return 0f;

            // A bullet already past worldLimit gives zero distance, not a negative time.
            float distance = Mathf.Max(0f, worldLimit - _xBullet);
            float moveTime = distance / movePerSec;
            // With defaults, moving 30 - 2.9 = 27.1 units at 8 units/s takes about 3.39 s; the 0.5
            // s stop delay makes it about 3.89 s.
            return includeStopDelayInRamp ? moveTime + stopAfterSeconds : moveTime;
        }

        /// <summary>
        /// Only x is written; y and z keep whatever the Scene placed, so the bodies can be
        /// positioned freely on the other axes.
        /// </summary>
        private void SyncTransforms()
        {
            Vector3 gp = gunRoot.position;
            gp.x = _xGun;
            gunRoot.position = gp;

            Vector3 bp = bullet.position;
            bp.x = _xBullet;
            bullet.position = bp;

            if (muzzleFlash)
            {
                Vector3 fp = muzzleFlash.transform.position;
                fp.x = _xGun + bulletMuzzleOffset;
                muzzleFlash.transform.position = fp;
            }
        }

        private void UpdateVelocityLabel()
        {
            if (!velocityText)
                return;

            // Three-section format: positive, negative, zero. The zero section starts with a
            // figure space, U+2007, and the monospace tag keeps digit widths fixed, so the label
            // does not shift as the value ramps.
            const string fmt = "0.00;-0.00;\u20070.00";
            string num = _displayV.ToString(fmt);
            SimUi.SetText(velocityText, $"V = <mspace=0.55em>{num}</mspace>{velocitySuffix} ms<sup>-1</sup>");
        }

        private void RefreshPanels()
        {
            // V is recomputed from the current slider values rather than read from _V, so the
            // panel shows a valid formula even before firing, when _V is still 0.
            float m = mBullet.Value;
            float M = MGun.Value;
            float v = vBullet.Value;
            float V = -(m * v) / M;

            RefreshDerivation(m, M, v, V);
        }

        private void RefreshDerivation(float m, float M, float v, float V)
        {
            _sb.Clear();

            // ---------- derivation: V = -(m.v) / M — mathbf bold hype ----------
            _sb.Append("{\\color{").Append(ColDim).Append("}")
               .Append(@"v_{01} = v_{02} = 0 \\ ")
               .Append(@"\Rightarrow m_1 v_{01} + m_2 v_{02} = m_1 v_1 + m_2 v_2 \\ ")
               .Append(@"\Rightarrow m \times 0 + M \times 0 = mv + MV} \\ \\ ");

            // Final line: bold in gold — use the actual runtime numbers, not _V (which is still 0 before fire).
            AppendLatexLine(
                _fired ? ColLit : ColDim,
                _fired,
                $"\\Rightarrow V = \\frac{{-mv}}{{M}}\\\\\r\n                       \\Rightarrow V = \\frac{{-({m:0.##} \\times {v:0})}}{{{M:0.#}}} \\\\\r\n                       \\therefore V= {V:0.##}\\ \\text{{ms}}^{{-1}}",
                trailingBreak: true);

            SimUi.SetTex(derivationText, _sb.ToString());
        }

        private void AppendLatexLine(string color, bool bold, string body, bool trailingBreak = true)
        {
            _sb.Append("{\\color{").Append(color).Append("}");
            if (bold)
            {
                // Each line split on \\ is bolded separately, since a \mathbf group wrapping a
                // line break would not carry across lines.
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

        // ------------------------------------------------------------------ validation

        private bool ValidateReferences()
        {
            // Uses &= instead of short-circuiting, so every missing reference is logged in a
            // single run rather than one at a time.
            bool ok = true;
            ok &= Require(gunRoot, nameof(gunRoot));
            ok &= Require(bullet, nameof(bullet));
            ok &= Require(derivationText, nameof(derivationText));
            ok &= Require(fireButton, nameof(fireButton));
            ok &= Require(resetButton, nameof(resetButton));
            ok &= Require(mBullet.slider, "mBullet.slider");
            ok &= Require(MGun.slider, "MGun.slider");
            ok &= Require(vBullet.slider, "vBullet.slider");
            return ok;
        }

        private bool Require(UnityEngine.Object obj, string field)
        {
            if (obj != null) return true;
            Debug.LogError(
                $"[GunRecoilLab] Inspector reference missing: <b>{field}</b>. " +
                "Drag the object into the Inspector and press Play again.",
                this);
            return false;
        }

        // ==================================================================
        //  ParameterControl — one Slider + InputField pair drawn as a "row".
        // ==================================================================

        /// <summary>
        /// A single, fully generic parameter row serialized on <see cref="GunRecoilLab"/>.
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

            [Range(0, 3)]
            public int decimals = 2;

            /// <summary>Current clamped value.</summary>
            public float Value { get; private set; }

            /// <summary>Fires (after clamping) whenever the user changes the slider or typed value.</summary>
            public event Action Changed;

            /// <summary>
            /// Guards against re-entry while Set pushes a value back into its own controls.
            /// </summary>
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

                // The first value is applied without notify, so Changed handlers do not fire
                // before their owner has subscribed.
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
                // Typed or programmatic values outside the range are clamped here. For example,
                // 900 on a 50–500 row becomes 500.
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
                // Unparseable text restores the current value, which also rewrites the field with
                // it. Parsing follows the current culture's number format.
                Set(float.TryParse(text, out var parsed) ? parsed : Value);
            }
        }
    }
}
