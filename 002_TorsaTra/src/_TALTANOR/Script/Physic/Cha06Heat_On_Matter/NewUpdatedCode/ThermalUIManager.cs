/*
 * Connects Unity UI controls to the simulator. Each slider and input-field pair is bound to a
 * string id, user edits are raised through OnInputValueChanged as (id, value), and dropdown
 * changes are raised through OnModeChanged. Values pushed back from ThermalData are written while
 * a flag is set, so the controls' change events do not return as user input. The class also sets
 * which inputs are editable and which formula objects and panels are visible, as the active
 * strategy directs.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace _TALTANOR.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode
{
    public class ThermalUIManager : MonoBehaviour
    {
        /// <summary>
        /// Raised with the ids l1, l2, dl, t1, t2, dt, alpha_coeff and alpha_exp, which the
        /// controller matches as exact strings.
        /// </summary>
        public event UnityAction<string, float> OnInputValueChanged;
        public event UnityAction<int> OnModeChanged;

        [Header("Inputs")]
        public Slider slider_L1;
        public TMP_InputField input_L1;
        public Slider slider_L2;
        public TMP_InputField input_L2;
        public Slider slider_dL;
        public TMP_InputField input_dL;
        public Slider slider_T1;
        public TMP_InputField input_T1;
        public Slider slider_T2;
        public TMP_InputField input_T2;
        public Slider slider_dT;
        public TMP_InputField input_dT;
        [Header("Scientific Notation Inputs")]
        public TMP_InputField input_coefficient;
        public TMP_InputField input_exponent;

        [Header("Config")]
        public TMP_Dropdown modeDropdown;

        /// <summary>
        /// objects holds items hidden per mode by index; formulas holds panels of which at most one
        /// is active.
        /// </summary>
        [SerializeField] private GameObject[] objects;
        [SerializeField] private GameObject[] formulas;
        
        /// <summary>
        /// True only while UpdateDisplayValues writes into the controls, so the listeners drop the
        /// change events those writes trigger.
        /// </summary>
        private bool _isUpdatingInternally = false;

        /// <summary>
        /// Call once before the controls are used; calling it again adds a second set of listeners,
        /// and every event is then raised twice.
        /// </summary>
        public void Initialize()
        {
            BindInput("l1", slider_L1, input_L1);
            BindInput("l2", slider_L2, input_L2);
            BindInput("dl", slider_dL, input_dL);
            BindInput("t1", slider_T1, input_T1);
            BindInput("t2", slider_T2, input_T2);
            BindInput("dt", slider_dT, input_dT);
    
            // The coefficient and exponent have no slider, so a value is reported only when
            // editing ends in their fields.
            BindFieldOnly("alpha_coeff", input_coefficient);
            BindFieldOnly("alpha_exp", input_exponent);

            modeDropdown.onValueChanged.AddListener(val => OnModeChanged?.Invoke(val));
        }

        private void BindFieldOnly(string id, TMP_InputField input)
        {
            input.onEndEdit.AddListener(valStr => {
                if (_isUpdatingInternally)
                {
                    return;
                }
                // float.TryParse uses the current culture. Text that fails to parse raises
                // nothing, so the data keeps its previous value.
                if (float.TryParse(valStr, out float f))
                {
                    OnInputValueChanged?.Invoke(id, f);
                }
            });
        }
        private void BindInput(string id, Slider s, TMP_InputField i)
        {
            // Sliders report every value change, including each step of a drag, while fields
            // report only when editing ends.
            s.onValueChanged.AddListener(val => {
                if (_isUpdatingInternally)
                {
                    return;
                }
                OnInputValueChanged?.Invoke(id, val);
            });
            i.onEndEdit.AddListener(valStr => {
                if (_isUpdatingInternally)
                {
                    return;
                }
                if (float.TryParse(valStr, out float f)) OnInputValueChanged?.Invoke(id, f);
            });
        }

        public void UpdateDisplayValues(ThermalData data)
        {
            // Setting slider values and field text fires their change events, which this flag
            // suppresses. It must be cleared at the end so real user edits get through again.
            _isUpdatingInternally = true;
    
            SetPair(slider_L1, input_L1, data.L1, "F4");
            SetPair(slider_L2, input_L2, data.L2, "F4");
            // ΔL is shown with five decimals, lengths with four and temperatures with two, so a ΔL
            // of 0.3906 appears as 0.39060.
            SetPair(slider_dL, input_dL, data.DL, "F5");
            SetPair(slider_T1, input_T1, data.T1, "F2");
            SetPair(slider_T2, input_T2, data.T2, "F2");
            SetPair(slider_dT, input_dT, data.DT, "F2");
            if (input_coefficient)
            {
                input_coefficient.text = data.AlphaCoefficient.ToString("F3");
            }
            if (input_exponent)
            {
                input_exponent.text = data.AlphaExponent.ToString();
            }
            _isUpdatingInternally = false;
        }

        private void SetPair(Slider s, TMP_InputField i, float val, string format)
        {
            // A Slider clamps the assigned value to its range, so the slider may rest at a bound
            // while the field text shows the exact value.
            s.value = val;
            i.text = val.ToString(format);
        }

        /// <summary>
        /// Every parameter defaults to true, so a caller that passes only some names leaves the
        /// rest editable.
        /// </summary>
        public void SetInteractable(bool l1 = true, bool l2 = true, bool dl = true, 
            bool t1 = true, bool t2 = true, bool dt = true)
        {
            Toggle(slider_L1, input_L1, l1);
            Toggle(slider_L2, input_L2, l2);
            Toggle(slider_dL, input_dL, dl);
            Toggle(slider_T1, input_T1, t1);
            Toggle(slider_T2, input_T2, t2);
            Toggle(slider_dT, input_dT, dt);
        }

        private void Toggle(Slider s, TMP_InputField i, bool state)
        {
            s.interactable = state;
            i.interactable = state;
        }
        
        public void SetFormulaObjectsActive(int idx1, int idx2, int idx3, bool state)
        {
            SetSpecificActive(idx1, state);
            SetSpecificActive(idx2, state);
            SetSpecificActive(idx3, state);
        }
        private void SetSpecificActive(int index, bool state)
        {
            // Negative, out-of-range or null entries are skipped without error.
            if (objects != null && index >= 0 && index < objects.Length && objects[index] != null)
            {
                objects[index].SetActive(state);
            }
        }
        
        /// <summary>
        /// Turns every non-null object back on; the controller calls this before a strategy hides
        /// its own set.
        /// </summary>
        public void ResetFormulaObjects()
        {
            if (objects == null)
            {
                return;
            }
            foreach (GameObject t in objects)
            {
                if (t)
                {
                    t.SetActive(true);
                }
            }
        }
        
        public void SetActiveFormulaIndex(int index)
        {
            if (formulas == null)
            {
                return;
            }

            for (int i = 0; i < formulas.Length; i++)
            {
                if (formulas[i])
                {
                    // Only the panel at the given index stays active; an index outside the array
                    // leaves every panel inactive.
                    formulas[i].SetActive(i == index);
                }
            }
        }
    }
}
