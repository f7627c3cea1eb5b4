/*
 * Runs an interactive transformer calculator in which two of three quantity groups (voltage,
 * turns, current) are active at a time. The active pair picks one of three strategies, which
 * decides which variables are shown and which one can be solved for. The user picks the unknown in
 * a dropdown and edits the others with sliders or input fields. Each edit is stored in
 * TransformerData, the strategy's Calculate runs on that data, its log is shown under the formula,
 * and all values are pushed back to the UI before OnValuesChanged is raised for listeners such as
 * the flow animations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using _SSC.Script.Physic.Chapter12;

namespace _TALTANOR.Script.Physic.Chapter12
{
    /// <summary>
    /// Manages the UI, state (toggles), and execution of transformer calculations.
    /// </summary>
    public class TransformerManager : MonoBehaviour
    {
        [Header("Buttons")]
        public Button btnV;
        public Button btnN;
        public Button btnI;
        public TextMeshProUGUI txtV;
        public TextMeshProUGUI txtN;
        public TextMeshProUGUI txtI;

        [Header("UI Dropdown")]
        public TMP_Dropdown targetDropdown;

        [Header("Input Groups")]
        public GameObject boxVp;
        public GameObject boxVs;
        public GameObject boxNp;
        public GameObject boxNs;
        public GameObject boxIp;
        public GameObject boxIs;

        [Header("Sliders")]
        public Slider sliderVp;
        public Slider sliderVs;
        public Slider sliderNp;
        public Slider sliderNs;
        public Slider sliderIp;
        public Slider sliderIs;

        [Header("Input Fields")]
        public TMP_InputField inputVp;
        public TMP_InputField inputVs;
        public TMP_InputField inputNp;
        public TMP_InputField inputNs;
        public TMP_InputField inputIp;
        public TMP_InputField inputIs;
        public TEXDraw mathStepsText;

        [Header("Show Value")]
        public TextMeshProUGUI ipValue;
        public TextMeshProUGUI isValue;
        public TextMeshProUGUI npValue;
        public TextMeshProUGUI nsValue;
        public TextMeshProUGUI vpValue;
        public TextMeshProUGUI vsValue;
        /// <summary>
        /// Raised at the end of every SyncUIValues, after the data and the controls agree, so
        /// subscribers read final values through the getters.
        /// </summary>
        public event Action OnValuesChanged;

        // Core State
        private TransformerData _data;
        private Dictionary<VarKey, VarUI> _varUI;
        private Dictionary<GroupType, GroupUI> _groupUI;

        // Selection Logic
        private List<GroupType> _activeGroups;
        /// <summary>
        /// The variable being solved for; its slider and input are made non-interactive. It starts
        /// as Is and is replaced by the strategy's last supported variable when a mode change
        /// leaves it unsupported.
        /// </summary>
        private VarKey _currentTarget;

        // Strategies
        private ITransformerStrategy _currentStrategy;
        /// <summary>
        /// Keyed by the mode strings that UpdateStrategyAndUI looks up.
        /// </summary>
        private readonly Dictionary<string, ITransformerStrategy> _strategies;

        private readonly List<string> _dropdownOptions;

        // Color Constants
        private static readonly Color32 ActiveBtnColor = new Color32(0, 179, 200, 255);
        private static readonly Color InactiveBtnColor = new Color(0.2f, 0.2f, 0.2f, 1f);

        public TransformerManager()
        {
            _currentTarget = VarKey.Is;

            _strategies = new Dictionary<string, ITransformerStrategy>
            {
                { "V_n", new VnStrategy() },
                { "V_I", new VIStrategy() },
                { "n_I", new nIStrategy() }
            };

            _dropdownOptions = new List<string>(4);
        }

        // --- Unity Lifecycle ---

        private void Awake()
        {
            _data = new TransformerData();
            _activeGroups = new List<GroupType> { GroupType.V, GroupType.I };

            // The containers must exist before BindEvents, which looks up the buttons and controls
            // in them.
            InitializeUIContainers();
            BindEvents();
        }

        private void Start()
        {
            // The first strategy choice, dropdown build and calculation happen here, after every
            // Awake has run and the data exists.
            UpdateStrategyAndUI();
        }

        // --- Initialization ---

        private void InitializeUIContainers()
        {
            _groupUI = new Dictionary<GroupType, GroupUI>
            {
                { GroupType.V, new GroupUI { Btn = btnV, Img = btnV.GetComponent<Image>(), Txt = txtV } },
                { GroupType.N, new GroupUI { Btn = btnN, Img = btnN.GetComponent<Image>(), Txt = txtN } },
                { GroupType.I, new GroupUI { Btn = btnI, Img = btnI.GetComponent<Image>(), Txt = txtI } }
            };

            _varUI = new Dictionary<VarKey, VarUI>
            {
                {
                    VarKey.Vp, new VarUI
                    {
                        Box = boxVp, Slider = sliderVp, Input = inputVp, Label = "Vp (Primary Voltage)",
                        DisplayText = vpValue, Unit = " V"
                    }
                },
                {
                    VarKey.Vs, new VarUI
                    {
                        Box = boxVs, Slider = sliderVs, Input = inputVs, Label = "Vs (Secondary Voltage)",
                        DisplayText = vsValue, Unit = " V"
                    }
                },
                {
                    VarKey.Np, new VarUI
                    {
                        Box = boxNp, Slider = sliderNp, Input = inputNp, Label = "np (Primary Turns)",
                        DisplayText = npValue, Unit = ""
                    }
                },
                {
                    VarKey.Ns, new VarUI
                    {
                        Box = boxNs, Slider = sliderNs, Input = inputNs, Label = "ns (Secondary Turns)",
                        DisplayText = nsValue, Unit = ""
                    }
                },
                {
                    VarKey.Ip, new VarUI
                    {
                        Box = boxIp, Slider = sliderIp, Input = inputIp, Label = "Ip (Primary Current)",
                        DisplayText = ipValue, Unit = " A"
                    }
                },
                {
                    VarKey.Is, new VarUI
                    {
                        Box = boxIs, Slider = sliderIs, Input = inputIs, Label = "Is (Secondary Current)",
                        DisplayText = isValue, Unit = " A"
                    }
                }
            };
        }

        private void BindEvents()
        {
            _groupUI[GroupType.V].Btn.onClick.AddListener(() => ToggleGroup(GroupType.V));
            _groupUI[GroupType.N].Btn.onClick.AddListener(() => ToggleGroup(GroupType.N));
            _groupUI[GroupType.I].Btn.onClick.AddListener(() => ToggleGroup(GroupType.I));

            // RefreshTargetSelection reads the selected index back from the dropdown itself, so
            // the argument is ignored.
            targetDropdown.onValueChanged.AddListener(_ => OnDropdownChanged());

            foreach (var binding in _varUI)
            {
                var key = binding.Key;
                var ui = binding.Value;

                // key and ui are copied per entry, so each lambda writes to its own variable.
                ui.Slider.onValueChanged.AddListener(val => OnInputValueChanged(key, val));

                // Text that does not parse, such as an empty or half-typed field, is ignored, and
                // the stored value keeps its last state.
                ui.Input.onValueChanged.AddListener(val =>
                {
                    if (float.TryParse(val, out var num))
                    {
                        OnInputValueChanged(key, num);
                    }
                });

                // When editing ends, the field is rewritten with the stored, normalized value; for
                // example, typing 149.6 for a turn count becomes 150.
                ui.Input.onEndEdit.AddListener(_ => ui.Input.SetTextWithoutNotify(FormatValue(key, _data.Get(key))));
            }
        }

        // --- Logic & State ---

        private void ToggleGroup(GroupType group)
        {
            // Clicking an already active group does nothing; otherwise the oldest group is dropped
            // and the new one appended. From [V, I], clicking N gives [I, N] (n_I), and clicking V
            // then gives [N, V] (V_n).
            if (_activeGroups.Contains(group)) return;

            _activeGroups.RemoveAt(0);
            _activeGroups.Add(group);

            UpdateStrategyAndUI();
        }

        private void UpdateStrategyAndUI()
        {
            var isV = _activeGroups.Contains(GroupType.V);
            var isN = _activeGroups.Contains(GroupType.N);
            var isI = _activeGroups.Contains(GroupType.I);

            _currentStrategy = (isV, isN, isI) switch
            {
                (true, true, _) => _strategies["V_n"],
                (true, _, true) => _strategies["V_I"],
                _ => _strategies["n_I"]
            };

            // The user's chosen unknown is kept across a mode change when the new strategy also
            // supports it.
            if (!_currentStrategy.SupportedVariables.Contains(_currentTarget))
            {
                _currentTarget = _currentStrategy.SupportedVariables.Last();
            }

            UpdateGroupButtonsVisuals();
            SetupEnvironment();
        }

        private void UpdateGroupButtonsVisuals()
        {
            foreach (var binding in _groupUI)
            {
                var isActive = _activeGroups.Contains(binding.Key);
                binding.Value.Img.color = isActive ? ActiveBtnColor : InactiveBtnColor;
                binding.Value.Txt.color = isActive ? Color.black : Color.white;
            }
        }

        private void SetupEnvironment()
        {
            foreach (var ui in _varUI.Values)
            {
                // All six groups are hidden first and then only the strategy's variables are
                // shown, so each mode exposes just its own inputs.
                ui.Box.SetActive(false);
            }

            targetDropdown.ClearOptions();
            var options = new List<string>();

            var supported = _currentStrategy.SupportedVariables;
            foreach (var variable in supported)
            {
                _varUI[variable].Box.SetActive(true);
                // Option order follows SupportedVariables, which lets a dropdown index map
                // straight back to a VarKey.
                options.Add(_varUI[variable].Label);
            }

            targetDropdown.AddOptions(options);
            // IndexOf returns -1 for a missing target, and Max turns that into 0. The value is set
            // without notify because RefreshTargetSelection is called directly next.
            var targetIndex = Mathf.Max(0, Array.IndexOf(supported, _currentTarget));
            targetDropdown.SetValueWithoutNotify(targetIndex);

            RefreshTargetSelection();
        }

        private void OnDropdownChanged()
        {
            RefreshTargetSelection();
        }

        private void RefreshTargetSelection()
        {
            var supported = _currentStrategy.SupportedVariables;
            // The clamp keeps the dropdown index inside the supported array.
            var idx = Mathf.Clamp(targetDropdown.value, 0, supported.Length - 1);
            _currentTarget = supported[idx];

            foreach (var ui in _varUI.Values)
            {
                // Every control is re-enabled before the target's controls are locked, so a
                // previous target becomes editable again.
                ui.Slider.interactable = true;
                ui.Input.interactable = true;
            }

            _varUI[_currentTarget].Slider.interactable = false;
            _varUI[_currentTarget].Input.interactable = false;

            ExecuteCalculations();
        }

        private void OnInputValueChanged(VarKey key, float value)
        {
            // Set normalizes the value before the calculation reads it.
            _data.Set(key, value);
            ExecuteCalculations();
        }

        private void ExecuteCalculations()
        {
            // Returns early until UpdateStrategyAndUI has chosen a strategy, for example if an
            // input event fires before Start.
            if (_currentStrategy == null)
            {
                return;
            }

            var calculationLog = _currentStrategy.Calculate(_data, _currentTarget);

            mathStepsText.text = $"{_currentStrategy.Formula}\n{calculationLog}";

            SyncUIValues();
        }

        private void SyncUIValues()
        {
            foreach (var binding in _varUI)
            {
                var key = binding.Key;
                var ui = binding.Value;

                var val = _data.Get(key);
                var formattedString = FormatValue(key, val);

                // SetValueWithoutNotify keeps the slider from calling OnInputValueChanged again
                // and looping.
                ui.Slider.SetValueWithoutNotify(val);

                // A focused field is left alone so the text being typed is not overwritten
                // mid-edit; onEndEdit rewrites it afterwards.
                if (!ui.Input.isFocused)
                {
                    ui.Input.SetTextWithoutNotify(formattedString);
                }

                if (ui.DisplayText != null)
                {
                    ui.DisplayText.text = formattedString + ui.Unit;
                }
            }

            OnValuesChanged?.Invoke();
        }

        /// <summary>
        /// Turn counts show no decimals and other quantities show two, so 100 becomes "100" and 2.5
        /// becomes "2.50".
        /// </summary>
        private static string FormatValue(VarKey key, float value)
        {
            return key switch
            {
                VarKey.Np or VarKey.Ns => value.ToString("0"),
                _ => value.ToString("F2")
            };
        }

        // --- Public API ---

        public float GetVp() => _data.Get(VarKey.Vp);
        public float GetVs() => _data.Get(VarKey.Vs);
        public float GetNp() => _data.Get(VarKey.Np);
        public float GetNs() => _data.Get(VarKey.Ns);
        public float GetIp() => _data.Get(VarKey.Ip);
        public float GetIs() => _data.Get(VarKey.Is);
        /// <summary>
        /// Reports "V_I" while no strategy has been chosen yet.
        /// </summary>
        public string GetMode() => _currentStrategy?.ModeId ?? "V_I";

        // --- Internal Helper Classes ---

        private class VarUI
        {
            public GameObject Box;
            public Slider Slider;
            public TMP_InputField Input;
            /// <summary>
            /// Label is the dropdown option text, and Unit is appended only to DisplayText.
            /// </summary>
            public string Label;
            public TextMeshProUGUI DisplayText;
            public string Unit;
        }

        private class GroupUI
        {
            public Button Btn;
            public Image Img;
            public TextMeshProUGUI Txt;
        }
    }
}
