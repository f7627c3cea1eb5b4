/*
 * Relays edits from several TMP input fields as float values. Each binding pairs a field with a
 * float UnityEvent: listeners are added in OnEnable and removed in OnDisable, and every edit is
 * parsed before its binding's event fires. Text that will not parse logs a warning and fires
 * nothing.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Bind multiple TMP_InputFields and forward their value as <b>float</b> via UnityEvents.
/// - Wire each binding's TMP_InputField in the Inspector.
/// - Assign a public method to onFloatChanged for each binding.
/// - On enable: starts listening (no initial callback). On disable: stops listening.
/// </summary>
public class InputFieldDataChangeController : MonoBehaviour
{
    [System.Serializable] public class FloatEvent : UnityEvent<float> { }

    [System.Serializable]
    public class FieldBinding
    {
        public TMP_InputField field;
        public FloatEvent onFloatChanged;
    }

    [SerializeField] private FieldBinding[] inputFieldBindings;

    void OnEnable() => SubscribeAll();
    void OnDisable() => UnsubscribeAll();

    void SubscribeAll()
    {
        if (inputFieldBindings == null) return;
        for (int i = 0; i < inputFieldBindings.Length; i++)
        {
            var b = inputFieldBindings[i];
            if (b?.field == null) continue;
            // The copy is needed because the lambda captures the variable, and a for loop's i is
            // one variable shared by all iterations. Without it, every listener would see the
            // final count.
            int index = i;
            b.field.onValueChanged.AddListener(newText => HandleChanged(index, newText));
        }
    }

    void UnsubscribeAll()
    {
        if (inputFieldBindings == null) return;
        for (int i = 0; i < inputFieldBindings.Length; i++)
        {
            var b = inputFieldBindings[i];
            if (b?.field == null) continue;
            // The lambdas are not stored, so they cannot be removed one by one. This removes every
            // runtime listener on the field, including any added by other code, while
            // Inspector-set persistent listeners stay.
            b.field.onValueChanged.RemoveAllListeners();
        }
    }

    void HandleChanged(int index, string newText)
    {
        if (index < 0 || index >= inputFieldBindings.Length) return;

        if (!TryParseFloat(newText, out float f))
        {
            Debug.LogWarning($"Input[{index}] could not parse float from '{newText}'");
            return;
        }
        inputFieldBindings[index].onFloatChanged?.Invoke(f);
    }

    static bool TryParseFloat(string s, out float result)
    {
        s = (s ?? "").Trim();
        if (float.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out result)) return true;
        if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result)) return true;
        // For example, "2,5" under a culture whose decimal mark is '.' fails both earlier tries,
        // because NumberStyles.Float allows no group separator. It then becomes "2.5" and yields
        // 2.5.
        s = s.Replace(',', '.');
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
    }
}
