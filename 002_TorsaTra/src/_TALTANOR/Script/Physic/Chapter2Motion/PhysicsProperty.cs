/*
 * Binds one numeric quantity to a slider and a text field so that `value`, the slider position and
 * the field text stay in step, with edits from either side forwarded to a callback. Initialize
 * wires both listeners. ResetTo, SetCalculatedValue and SetInteractable then push values in from
 * code.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace _TALTANOR.Script.Physic.Chapter2Motion
{
    [System.Serializable]
    public class PhysicsProperty
    {
        public TMP_InputField input;
        public Slider slider;
        [HideInInspector] public float value;

        public void Initialize(float initialValue, float min, float max, System.Action<float> onValueChanged)
        {
            // If either widget is missing, nothing is wired and value stays unchanged.
            if (slider == null || input == null) return;
            slider.minValue = min; slider.maxValue = max;
            SetInternal(initialValue);
            // Clearing the listeners first means repeated Initialize calls replace handlers
            // instead of stacking them.
            slider.onValueChanged.RemoveAllListeners();
            slider.onValueChanged.AddListener((val) =>
            {
                value = val; onValueChanged?.Invoke(val);
                // Skipping a focused field avoids overwriting text the user is still typing.
                if (!input.isFocused) input.text = val.ToString("F2");
            });
            input.onEndEdit.RemoveAllListeners();
            input.onEndEdit.AddListener((text) =>
            {
                if (float.TryParse(text, out float parsed))
                {
                    // Typed values outside the range widen it instead of being clamped; for
                    // example, with a range of 0–10, typing 25 makes 25 the new maximum.
                    if (parsed > slider.maxValue) slider.maxValue = parsed;
                    if (parsed < slider.minValue) slider.minValue = parsed;
                    slider.value = parsed; value = parsed; onValueChanged?.Invoke(parsed);
                }
                // Text that does not parse is left as typed; text that parses is rewritten with
                // two decimals.
                if (float.TryParse(text, out float result)) input.text = result.ToString("F2");
            });
        }

        public void ResetTo(float resetValue) => SetInternal(resetValue);

        public void SetCalculatedValue(float result) => SetInternal(result);

        public void SetInteractable(bool state, string overrideText = null)
        {
            if (input) input.interactable = state;
            if (slider) slider.interactable = state;
            if (!string.IsNullOrEmpty(overrideText)) { if (input) input.text = overrideText; }
            else if (state && input) input.text = value.ToString("F2");
        }

        private void SetInternal(float val)
        {
            value = val;
            if (slider)
            {
                // Widening the range before assigning keeps the Slider's own clamping from
                // changing val.
                if (val > slider.maxValue) slider.maxValue = val;
                if (val < slider.minValue) slider.minValue = val;
                slider.value = val;
            }
            if (input) input.text = val.ToString("F2");
        }
    }
}
