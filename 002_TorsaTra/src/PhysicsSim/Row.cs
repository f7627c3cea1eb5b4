/*
 * Keeps one numeric input in step between an optional slider and an optional text field, and
 * reports each accepted change through the callback given to Bind. Bind must run first, because it
 * reads the range and default from the slider, and Set, ResetToDefault and the handlers clamp
 * against those. The _syncing flag stops an update made from one control from coming back through
 * the other control's change event.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace PhysicsSim
{
    // ==========================================================
    // Row.cs — একটি ইনপুট সারির স্লাইডার + টেক্সটবক্স স্বয়ংক্রিয় বাইন্ডিং
    // ==========================================================
    // কিভাবে কাজ করে
    // ----------------
    // প্রতিটি ইনপুট = "লেবেল [স্লাইডার] [টেক্সটবক্স]"।
    // Row ক্লাস এই জোড়া নিজে বাইন্ড করে:
    //   • স্লাইডার টানলে টেক্সটবক্স আপডেট হয়
    //   • টেক্সটবক্সে টাইপ করলে স্লাইডার চলে
    //   • শূন্যস্থান / অবৈধ সংখ্যা আসলে ডিফল্ট ভ্যালু ফেরত আসে (abort না করে fallback)
    //   • স্লাইডারের সীমা (Min/Max/Default) ইন্সপেক্টর থেকে পড়ে — কোডে নয়
    // ==========================================================
    [Serializable]
    public class Row
    {
        /// <summary>
        /// This is a bitmask that Apply tests against the current shape's flag. Any shared bit
        /// makes the row visible.
        /// </summary>
        public ShapeFlag showFor = ShapeFlag.Always;

        // ---------- ইনস্পেক্টর রেফারেন্স ----------
        public string id;
        public GameObject root;
        public Slider slider;
        public TMP_InputField input;

        // ---------- অভ্যন্তরীণ অবস্থা ----------
        int    _decimals = 2;
        /// <summary>
        /// This is true while one control is being updated from the other, so that control's change
        /// handler returns early.
        /// </summary>
        bool   _syncing;
        bool   _visible = true;
        /// <summary>
        /// This stays false until the first Apply, so the first call always sets visibility even if
        /// it matches the default.
        /// </summary>
        bool   _applied;
        Action _changed;

        // ---------- ইনস্পেক্টর থেকে পড়া সীমা ----------
        public float Value   { get; private set; }
        public float Min     { get; private set; }
        public float Max     { get; private set; }
        public float Default { get; private set; }

        public void Bind(Action onChanged)
        {
            _changed = onChanged;

            // These are the values used when no slider is assigned. A slider replaces them with
            // its inspector range and its starting value.
            Min = 0.01f; Max = 100f; Default = 1f;
            if (slider != null)
            {
                Min     = slider.minValue;
                Max     = slider.maxValue;
                Default = Mathf.Clamp(slider.value, Min, Max);
                // Ranges of 10 or less show two decimals and wider ranges show one. For example,
                // 0–5 shows 2.50 and 0–500 shows 250.0.
                _decimals = (Max - Min) <= 10f ? 2 : 1;
                slider.onValueChanged.AddListener(OnSlider);
            }

            Value = Default;
            if (input != null)
            {
                input.contentType = TMP_InputField.ContentType.DecimalNumber;
                input.SetTextWithoutNotify(Format(Value));
                input.onValueChanged.AddListener(OnTyped);
                input.onEndEdit.AddListener(OnEndEdit);
            }
        }

        public void Apply(ShapeFlag current)
        {
            bool shouldShow = (showFor & current) != 0;
            // A call that would not change visibility returns early, so repeated recalculations do
            // not toggle GameObjects.
            if (_applied && shouldShow == _visible) return;
            _applied = true;
            _visible = shouldShow;

            // When a root is given, it hides the whole row. Otherwise only the slider and the text
            // field are hidden.
            if (root != null) root.SetActive(shouldShow);
            else
            {
                if (slider != null) slider.gameObject.SetActive(shouldShow);
                if (input != null)  input.gameObject.SetActive(shouldShow);
            }
        }

        /// <summary>
        /// This writes both controls without notification and does not invoke the change callback.
        /// The caller must recalculate itself.
        /// </summary>
        public void Set(float v)
        {
            v = Mathf.Clamp(v, Min, Max);
            _syncing = true;
            Value    = v;
            if (slider != null) slider.SetValueWithoutNotify(v);
            if (input  != null) input.SetTextWithoutNotify(Format(v));
            _syncing = false;
        }

        public void ResetToDefault() => Set(Default);

        /// <summary>
        /// The invariant culture always uses a dot as the decimal point, matching how the text is
        /// parsed.
        /// </summary>
        string Format(float v) => v.ToString("F" + _decimals, CultureInfo.InvariantCulture);

        void OnSlider(float v)
        {
            if (_syncing) return;
            _syncing = true;
            Value    = v;
            if (input != null) input.SetTextWithoutNotify(Format(v));
            _syncing = false;
            _changed?.Invoke();
        }

        /// <summary>
        /// Unparsable or non-positive partial text is ignored, so typing "0." or "-" keeps the last
        /// value. A typed value may exceed the slider range. For example, 250 on a 0–100 slider
        /// sets Value to 250 while the slider shows 100, until editing ends.
        /// </summary>
        void OnTyped(string s)
        {
            if (_syncing) return;
            if (!float.TryParse(s,
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out float v)) return;
            if (v <= 0f) return;

            _syncing = true;
            Value    = v;
            if (slider != null) slider.SetValueWithoutNotify(Mathf.Clamp(v, Min, Max));
            _syncing = false;
            _changed?.Invoke();
        }

        /// <summary>
        /// Empty, invalid or non-positive text falls back to Default. Set then clamps the value to
        /// the range, so the typed 250 becomes 100 here. The callback fires even if the value did
        /// not change.
        /// </summary>
        void OnEndEdit(string s)
        {
            if (!float.TryParse(s,
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out float v) || v <= 0f)
                v = Default;

            Set(v);
            _changed?.Invoke();
        }
    }
}
