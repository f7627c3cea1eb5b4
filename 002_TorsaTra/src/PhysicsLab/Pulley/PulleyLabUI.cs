using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using PhysicsSim.Perf;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PhysicsLab.Pulley
{
    /// <summary>
    /// The pulley demo's UI: a plain list of parameter rows, a preset
    /// dropdown, and a handful of read-only live values.
    ///
    /// ==================================================================
    ///  HOW TO WIRE THE UI UP
    ///  ------------------------------------------------------------------
    ///  Add each row to the "Rows" list below, with an id of
    ///  m0 / m1 / m2 / mu / g / speed. Missing rows are just skipped,
    ///  nothing else breaks.
    ///  ==================================================================
    ///
    /// The speed row is the only one that doesn't change the physics, it
    /// only scales how fast the motion is played back.
    ///
    ///   One dropdown ("Presets") lists the ready-made cases:
    ///       0  placeholder ("Custom"), never selected automatically
    ///       1  m0 = 1 kg, m1 = 20 kg, m2 = 40 kg, mu = 0.2
    ///       2  same masses, mu = 0
    ///       3  m0 set to 0 kg
    ///       4  m1 set to 0 kg
    ///       5  m1 set to 0 kg, mu = 0
    ///   Selecting one fills all values in at once by calling
    ///   PulleyLab.ApplyPreset. Touching any slider instead switches the
    ///   dropdown back to 0 ("Custom"), so the dropdown never lies about
    ///   what is actually on screen.
    ///
    ///   Every parameter row (mass of m0, m1, m2, friction, g, time scale)
    ///   holds a Slider and/or a TMP_InputField. They stay mutually in sync:
    ///   dragging the slider re-formats the number, and typing a number
    ///   moves the slider.
    ///   Leave applySliderRanges on to have the ranges below stamped onto
    ///   every slider on Awake, or turn it off and set each
    ///   Slider.minValue / maxValue yourself in the Inspector.
    ///
    ///   Every live readout is a TMP_Text on a GameObject you own: this
    ///   script never creates, renames or deletes any of them, and each one
    ///   is optional.
    ///
    ///   Play/Reset are regular buttons firing
    ///   PulleyLab.TogglePlay / ResetMotion.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed partial class PulleyLabUI : MonoBehaviour
    {
        // ------------------------------------------------------------------
        // Inspector wiring
        // ------------------------------------------------------------------

        [Header("Wiring")]
        [SerializeField] PulleyLab lab;

        // The six parameter rows. Every one is optional, an unused id is
        // simply skipped, and a row with no Root just can't be hidden via
        // ShowRow. A row needs at least a Slider or an Input.
        // The speed row doesn't touch the physics, it only rewrites the
        // playback speed.
        [Header("Rows")]
        [SerializeField] Row[] rows;

        [Header("Presets")]
        [SerializeField] TMP_Dropdown presetDropdown;

        // Live readouts. Everything below is optional: each field is null-
        // checked before it is written, and this script never creates,
        // renames or deletes any of them.
        [Header("Readouts — masses (all optional)")]
        [SerializeField] TMP_Text massM0Text;
        [SerializeField] TMP_Text massM1Text;
        [SerializeField] TMP_Text massM2Text;

        [Header("Readouts — results (all optional)")]
        [SerializeField] TMP_Text accelerationText;
        [SerializeField] TMP_Text tension1Text;
        [SerializeField] TMP_Text tension2Text;
        [SerializeField] TMP_Text frictionText;

        // TEXDraw boxes for the state and the worked solution. Optional.
        [SerializeField] TexDrawLib.TEXDraw stateText;
        [SerializeField] TexDrawLib.TEXDraw workingText;

        // Optional buttons. Each one just calls the matching PulleyLab
        // method.
        [Header("Buttons")]
        [SerializeField] Button playButton;
        [SerializeField] Button resetButton;

        [Tooltip("Untick if you prefer to set every slider's min/max in the inspector.")]
        [SerializeField] bool applySliderRanges = true;

        [Tooltip("Option selected and applied on start. 1 = Case 1, because option 0 is the placeholder.")]
        [SerializeField] int startOption = 1;

        [Tooltip("Untick to print bare numbers with no kg / N / m/s² after them.")]
        [SerializeField] bool showUnits = true;

        [Tooltip("On for TEXDraw: line breaks become \\\\ and symbols become TeX. Off for plain text.")]
        [SerializeField] bool useTexMarkup = true;

        // ------------------------------------------------------------------
        // Runtime state
        // ------------------------------------------------------------------

        readonly StringBuilder _sb = new StringBuilder(384);
        readonly List<Binding> _bindings = new List<Binding>(6);
        readonly Dictionary<string, Binding> _byId = new Dictionary<string, Binding>(8);

        // True while this script writes widgets itself, so their change
        // events don't loop back into Commit.
        bool _syncing;

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// One row = one GameObject in the hierarchy. Keeping the GameObject
        /// around is what makes ShowRow possible, nothing here ever
        /// activates or deactivates anything on its own.
        /// </summary>
        [Serializable]
        public class Row
        {
            [Tooltip("m0 | m1 | m2 | mu | g | speed")]
            public string id;
            [Tooltip("Optional. The whole row object, only needed for ShowRow().")]
            public GameObject root;
            public Slider slider;
            public TMP_InputField input;
        }

        // ------------------------------------------------------------------
        // Unity
        // ------------------------------------------------------------------

        void Awake()
        {
            // The scene search is only a fallback. If it finds nothing, the component disables
            // itself so that no later callback touches a null lab.
            if (lab == null) lab = FindObjectOfType<PulleyLab>();
            if (lab == null)
            {
                enabled = false;
                Debug.LogError("PulleyLabUI: no PulleyLab in the scene.");
                return;
            }

            BuildBindings();

            // Buttons just relay a click to the lab.
            if (playButton != null) playButton.onClick.AddListener(lab.TogglePlay);
            if (resetButton != null) resetButton.onClick.AddListener(lab.ResetMotion);
        }

        void Start()
        {
            if (lab == null) return;

            // This runs in Start rather than Awake, so the lab's Awake and OnEnable have already
            // run and the preset applies to a ready lab.
            InitDropdown();
        }

        void OnEnable()
        {
            if (lab == null) return;
            // Subscription follows enablement, which keeps a disabled UI from receiving refreshes
            // and keeps handlers from stacking up.
            lab.SolutionChanged += Refresh;

            // Push the lab's current state back out immediately so a hot
            // reload or an object re-enable doesn't leave the rows stale.
            PushAll();
            Refresh();
        }

        void OnDisable()
        {
            if (lab == null) return;
            lab.SolutionChanged -= Refresh;
        }

        /// <summary>
        /// Wires every populated row. Rows with a missing, unknown or
        /// duplicate id are logged and skipped, so partially authored
        /// setups never throw.
        /// </summary>
        void BuildBindings()
        {
            if (rows == null) return;

            for (int i = 0; i < rows.Length; i++)
            {
                var row = rows[i];
                if (row == null || String.IsNullOrEmpty(row.id)) continue;

                // Ids are matched after trimming and lower-casing, so " M1 " binds the same as
                // "m1".
                string key = Normalise(row.id);
                if (!IsKnown(key))
                {
                    Debug.LogWarning($"PulleyLabUI: unknown row id '{row.id}' — expected m0, m1, m2, mu, g or speed.", this);
                    continue;
                }
                if (_byId.ContainsKey(key))
                {
                    Debug.LogWarning($"PulleyLabUI: row id '{key}' is wired twice, the second one is ignored.", this);
                    continue;
                }
                if (row.slider == null && row.input == null)
                {
                    Debug.LogWarning($"PulleyLabUI: row '{key}' has neither a slider nor an input field.", this);
                    continue;
                }

                var binding = new Binding(key, row, RangeOf(key));
                _bindings.Add(binding);
                _byId.Add(key, binding);

                Wire(binding);
            }
        }

        void Wire(Binding b)
        {
            if (b.Slider != null)
            {
                if (applySliderRanges)
                {
                    // wholeNumbers is turned off first. Otherwise the fractional ranges, such as
                    // mu from 0 to 1.5, would be rounded.
                    b.Slider.wholeNumbers = false;
                    b.Slider.minValue = b.Range.Min;
                    b.Slider.maxValue = b.Range.Max;
                }
                b.Slider.onValueChanged.AddListener(v =>
                {
                    if (_syncing) return;
                    // A slider change only rewrites the input field, because writing the slider
                    // back would re-enter this handler.
                    Commit(b, v, false, true);
                });
            }

            if (b.Input != null)
            {
                // Decimal numbers only.
                b.Input.contentType = TMP_InputField.ContentType.DecimalNumber;

                b.Input.onValueChanged.AddListener(t =>
                {
                    if (_syncing) return;
                    // Partial strings typed on the way to a number are ignored so the value does
                    // not jump to 0 while someone is still typing.
                    if (string.IsNullOrEmpty(t) || t == "-" || t == "." || t == "-.") return;
                    if (!float.TryParse(t, NumberStyles.Float, Inv, out float v)) return;
                    // The slider is updated but the input is not, so the text being typed is never
                    // reformatted under the cursor.
                    Commit(b, v, true, false);
                });
                // When editing ends, the input is reformatted from the lab's actual value, which
                // clears any leftover partial or out-of-range text.
                b.Input.onEndEdit.AddListener(_ => Push(b));
            }

            // A binding created in Awake shows the lab's current values straight away.
            Push(b);
        }

        static string Normalise(string id) => id.Trim().ToLowerInvariant();

        static bool IsKnown(string key) =>
            key == "m0" || key == "m1" || key == "m2" ||
            key == "mu" || key == "g" || key == "speed";

        static PulleyLab.ParamId ToParam(string key)
        {
            switch (key)
            {
                case "m0": return PulleyLab.ParamId.M0;
                case "m1": return PulleyLab.ParamId.M1;
                case "m2": return PulleyLab.ParamId.M2;
                case "mu": return PulleyLab.ParamId.Mu;
                // Unknown keys fall through to G, so speed also maps to G. Callers must check
                // IsSpeed before using Param.
                default:   return PulleyLab.ParamId.G;
            }
        }

        /// <summary>
        /// Slider bounds per row. Anything that isn't a physics key is the
        /// speed row, which matches the lab's TimeScale clamp.
        /// </summary>
        static Range RangeOf(string key)
        {
            switch (key)
            {
                case "m0": return new Range(0f, 6f,   0.1f, 2);
                case "m1": return new Range(0f, 60f,  0.5f, 2);
                case "m2": return new Range(0f, 60f,  0.5f, 2);
                case "mu": return new Range(0f, 1.5f, 0.01f, 2);
                // The lower bound for g stays above 0 so the slider can never switch gravity off.
                case "g":  return new Range(0.5f, 24.8f, 0.1f, 2);
                // This matches the 0.05 to 1 clamp in PulleyLab.TimeScale, so snapping and
                // clamping agree.
                default:   return new Range(0.05f, 1f, 0.05f, 2);
            }
        }

        // ------------------------------------------------------------------
        // Slider / input field sync
        // ------------------------------------------------------------------

        float Read(Binding b)
        {
            if (!b.IsSpeed) return lab.GetParam(b.Param);
            return lab.TimeScale;
        }

        void Commit(Binding b, float value, bool writeSlider = true, bool writeInput = true)
        {
            // Snapping happens before the value is written, so typed input lands on the slider's
            // step. For example, 20.3 with a step of 0.5 becomes 20.5.
            value = b.Range.Snap(value);

            if (b.IsSpeed) lab.TimeScale = value;
            else lab.SetParam(b.Param, value);

            // Converge on the readback, the lab may have clamped the value.
            // Both widgets hold the same value.
            float actual = Read(b);

            // While _syncing is true, the widget writes below do not fire Commit again.
            _syncing = true;
            // Values that are already approximately equal are skipped, so a slider drag does not
            // get nudged by float rounding.
            if (writeSlider && b.Slider != null && !Mathf.Approximately(b.Slider.value, actual))
                b.Slider.value = actual;
            if (writeInput && b.Input != null)
                SimUi.SetInput(b.Input, b.Range.Format(actual));
            _syncing = false;

            // Setting a value by hand means the situation is now custom,
            // whether it was a preset before or not.
            MarkCustom();
        }

        void Push(Binding b)
        {
            if (b == null) return;

            float actual = Read(b);
            _syncing = true;
            if (b.Slider != null) b.Slider.value = actual;
            if (b.Input != null) SimUi.SetInput(b.Input, b.Range.Format(actual));
            _syncing = false;
        }

        void PushAll()
        {
            for (int i = 0; i < _bindings.Count; i++) Push(_bindings[i]);
        }

        /// <summary>Show or hide one whole row (slider + input) at runtime.</summary>
        public void ShowRow(string id, bool visible)
        {
            if (!_byId.TryGetValue(Normalise(id), out var b)) return;
            if (b.Root != null && b.Root.activeSelf != visible) b.Root.SetActive(visible);
        }

        // ------------------------------------------------------------------
        // Presets dropdown
        // ------------------------------------------------------------------

        void InitDropdown()
        {
            if (presetDropdown == null) return;

            presetDropdown.onValueChanged.AddListener(OnDropdownChanged);

            // Land on the configured case instead of the placeholder and
            // fill all values in straight away.
            int idx = Mathf.Max(1, startOption);
            // Option 0 is skipped even if startOption is set below 1, because 0 is the
            // placeholder. A value past the last preset is shown in the dropdown but not applied.
            presetDropdown.SetValueWithoutNotify(idx);
            presetDropdown.RefreshShownValue();
            ApplyOption(idx);
        }

        void OnDropdownChanged(int index)
        {
            ApplyOption(index);
        }

        /// <summary>
        /// Fills all values in with one PulleyLab.ApplyPreset call.
        /// Never writes the dropdown back, the change already came from
        /// it, so there is nothing to mark custom here.
        /// </summary>
        void ApplyOption(int index)
        {
            // Option 0 is the placeholder sitting before the real presets.
            int i = index - 1;
            // The placeholder and out-of-range options change nothing in the lab.
            if (i < 0 || i >= Preset.All.Length) return;

            lab.ApplyPreset(i);
            // PulleyLab only fires SolutionChanged, so the rows have to be pushed here to follow
            // the new parameters.
            PushAll();
        }

        /// <summary>
        /// Flips the dropdown back to the placeholder without firing its
        /// event handler, so touching a single field never reapplies a
        /// preset it no longer matches.
        /// </summary>
        void MarkCustom()
        {
            // Returns early when already on Custom, so repeated slider drags do not redraw the
            // dropdown each time.
            if (presetDropdown == null || presetDropdown.value == 0) return;
            presetDropdown.SetValueWithoutNotify(0);
            presetDropdown.RefreshShownValue();
        }

        // ------------------------------------------------------------------
        // Readouts
        // ------------------------------------------------------------------

        void Write(TMP_Text field, float value, string format, string unit)
        {
            if (field == null) return;

            SimUi.SetText(field, showUnits
                ? value.ToString(format, Inv) + unit
                : value.ToString(format, Inv));
        }

        // ------------------------------------------------------------------
        // Types
        // ------------------------------------------------------------------

        readonly struct Range
        {
            public readonly float Min;
            public readonly float Max;
            public readonly float Step;
            readonly int Decimals;

            public Range(float min, float max, float step, int decimals)
            {
                Min = min;
                Max = max;
                Step = step;
                Decimals = decimals;
            }

            public float Snap(float value)
            {
                // A step of zero or less skips snapping. The clamp to the range still applies.
                if (Step > 0f) value = Mathf.Round(value / Step) * Step;
                return Mathf.Clamp(value, Min, Max);
            }

            public string Format(float value) =>
                value.ToString("0." + new string('#', Mathf.Clamp(Decimals, 0, 4)), Inv);
        }

        /// <summary>
        /// Everything a row touches, resolved once in Awake so the per-
        /// slider callbacks after that run the same straight, allocation-
        /// free path no matter how many rows a given scene ended up using.
        /// </summary>
        sealed class Binding
        {
            public readonly string Key;
            public readonly Range Range;
            public readonly Slider Slider;
            public readonly TMP_InputField Input;
            public readonly GameObject Root;
            public readonly bool IsSpeed;
            public readonly PulleyLab.ParamId Param;

            public Binding(string key, Row row, Range range)
            {
                Key = key;
                Range = range;
                Slider = row.slider;
                Input = row.input;
                Root = row.root;
                IsSpeed = key == "speed";
                // This is resolved once here, so per-callback code never parses the id string
                // again.
                Param = ToParam(key);
            }
        }
    }
}
