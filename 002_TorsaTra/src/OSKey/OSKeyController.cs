/*
 * Drives an on-screen keyboard built from the DeckKey components under this object, and registers
 * itself as the click listener of each one. Every on-screen press goes through one dispatcher that
 * plays feedback, raises events, updates the shift and caps state, and then either edits text or
 * moves the caret. Typed glyphs go only to the last focused TMP input field when focus following
 * is on and such a field has been seen; otherwise they go to every assigned output. Each frame it
 * also watches the physical keys and flashes the matching on-screen key, and it must fill the key
 * registry in Awake before building the control cache that is indexed in parallel with it.
 */
using OSKey;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace OSKey
{
    public class OSKeyController : MonoBehaviour, IKeyClickListener
    {
        [Header("Feedback")]
        [SerializeField] private AudioSource feedbackSource;
        [SerializeField] private bool enableKeySound = true;
        [SerializeField] private bool enableHighlightFlash = true;
        [SerializeField] private Color flashTint = new Color(0.25f, 0.65f, 1f);
        [SerializeField] private float flashOpacity = 0.85f;
        [SerializeField] private float flashDuration = 0.35f;

        [Header("Text Output (assign any combination, or follow UI focus)")]
        [SerializeField] private UnityEngine.UI.Text legacyTextOutput;
        [SerializeField] private TMP_Text richTextOutput;
        [SerializeField] private TMP_InputField liveInputField;
        [SerializeField] private bool followFocusedField = true;
        /// <summary>
        /// Stays set after focus moves to a key button, so later clicks still type into this field.
        /// It is never cleared back to null.
        /// </summary>
        private TMP_InputField lastFocusedField;

        [Header("Shift / CapsLock")]
        [SerializeField] private Color shiftTint = new Color(0.25f, 0.65f, 1f);
        [SerializeField] private Color lockedTint = new Color(1f, 0.7f, 0.2f);
        /// <summary>
        /// Each shift tap cycles this value Off, Once, Locked and back to Off.
        /// </summary>
        private ShiftState shiftState = ShiftState.Off;
        /// <summary>
        /// Toggled by the Caps Lock key, it only changes which glyph letters use.
        /// </summary>
        private bool isCapsLockOn;

        [Header("Physical Key Mirroring")]
        [SerializeField] private bool mirrorPhysicalKeyPresses = true;
        /// <summary>
        /// Starts empty so that Update and the lookups loop zero times before Awake runs. Entry i
        /// here matches entry i of cachedKeyControls.
        /// </summary>
        private DeckKey[] keyRegistry = System.Array.Empty<DeckKey>();
        // Cached on Awake to avoid a FindControls lookup on every frame for every key
        private KeyControl[] cachedKeyControls;

        /// <summary>
        /// Raised for every non-null press before the modifiers are handled, so shift, caps,
        /// backspace and navigation keys fire it too.
        /// </summary>
        public event System.Action<DeckKey> KeyActivated;
        /// <summary>
        /// Raised only after a nonzero glyph has been appended.
        /// </summary>
        public event System.Action<char> GlyphProduced;

        /// <summary>
        /// TapShift advances this enum by arithmetic, so the declaration order Off, Once, Locked is
        /// required.
        /// </summary>
        private enum ShiftState { Off, Once, Locked }

        private void Awake()
        {
            // Passing true includes inactive children, so hidden keys also get the listener and
            // take part in mirroring and lookups.
            keyRegistry = GetComponentsInChildren<DeckKey>(true);
            foreach (var key in keyRegistry)
            {
                key.AssignListener(this);
            }
            // Must run after the registry is filled, because the cache array is sized and indexed
            // from it.
            CacheInputSystemControls();
        }

        private void Update()
        {
            // Focus is tracked even when physical mirroring is off, because output routing depends
            // on it.
            if (followFocusedField)
            {
                TrackFocusedField();
            }
            if (!mirrorPhysicalKeyPresses)
            {
                return;
            }
            for (int i = 0; i < keyRegistry.Length; i++)
            {
                var key = keyRegistry[i];
                bool pressedThisFrame = false;
                // The legacy check is tried first and the Input System control only when it does
                // not fire, so a key with both bindings is mirrored at most once per frame.
                if (key.LegacyKeyCode != KeyCode.None && Input.GetKeyDown(key.LegacyKeyCode))
                {
                    pressedThisFrame = true;
                }
                else if (cachedKeyControls != null && cachedKeyControls[i] != null && cachedKeyControls[i].wasPressedThisFrame)
                {
                    pressedThisFrame = true;
                }
                if (pressedThisFrame)
                {
                    // A mirrored press only flashes the key and does not call HandleKeyPressed, so
                    // it types no text, changes no modifier and raises no events.
                    MirrorPhysicalPress(key);
                }
            }
        }

        // ---------------- Dispatch ----------------

        // Single entry point for every key press, on-screen or physical.
        public void HandleKeyPressed(DeckKey key)
        {
            // A null key is ignored before any feedback is played.
            if (key == null)
            {
                return;
            }
            // Sound and flash run for every key, modifiers included, before the dispatch below.
            if (enableKeySound && feedbackSource != null)
            {
                feedbackSource.Play();
            }
            if (enableHighlightFlash)
            {
                key.FlashHighlight(flashTint, flashOpacity, flashDuration);
            }
            KeyActivated?.Invoke(key);

            // The checks run in this order: shift, Caps Lock, backspace, navigation, and only then
            // glyph output. Each of the first four returns early.
            if (IsShiftKey(key))
            {
                TapShift();
                return;
            }
            if (key.LegacyKeyCode == KeyCode.CapsLock)
            {
                isCapsLockOn = !isCapsLockOn;
                RefreshModifierVisuals();
                return;
            }
            if (key.LegacyKeyCode == KeyCode.Backspace)
            {
                EraseTrailingGlyph();
                return;
            }
            // Navigation keys are consumed only when a target field exists; without one they fall
            // through to the glyph lookup like any other key.
            if (TryHandleNavigationKey(key))
            {
                return;
            }

            // Worked case: with shift set to Once and Caps Lock on, a letter gets shifted = true,
            // and true != true is false, so the plain glyph is used.
            char glyph = UsesShiftedGlyph(key) ? key.ShiftedGlyph : key.PlainGlyph;
            // A zero glyph means the key has no text. Returning here also leaves a one-shot shift
            // unconsumed.
            if (glyph == '\0')
            {
                return;
            }
            AppendGlyph(glyph);
            GlyphProduced?.Invoke(glyph);

            // One-shot shift is consumed by the first glyph after it
            if (shiftState == ShiftState.Once)
            {
                shiftState = ShiftState.Off;
                RefreshModifierVisuals();
            }
        }

        // ---------------- Output ----------------

        public void BindTextOutputs(UnityEngine.UI.Text legacyOutput = null,
                                    TMP_Text richOutput = null,
                                    TMP_InputField inputField = null)
        {
            // Replaces all three outputs. Arguments that are left out become null and clear
            // earlier assignments, while lastFocusedField is untouched and still takes precedence.
            legacyTextOutput = legacyOutput;
            richTextOutput = richOutput;
            liveInputField = inputField;
        }

        public DeckKey FindKeyByChar(char glyph)
        {
            // Returns the first key in registry order whose plain or shifted glyph matches, or
            // null if none does.
            foreach (var key in keyRegistry)
            {
                if (key.PlainGlyph == glyph || key.ShiftedGlyph == glyph)
                {
                    return key;
                }
            }
            return null;
        }

        // Binding lookup compares BindingPath, which covers non-alphanumeric
        // controls (arrows/modifiers) that the char registry cannot index.
        public DeckKey FindKeyByBinding(string controlPath)
        {
            if (string.IsNullOrEmpty(controlPath))
            {
                return null;
            }
            // The using block disposes the control list that FindControls returns.
            using (var matches = InputSystem.FindControls(controlPath))
            {
                if (matches.Count == 0)
                {
                    return null;
                }
                // Only the first matched control is compared, even when the path matches controls
                // on several devices.
                var control = matches[0];
                foreach (var key in keyRegistry)
                {
                    // Keys without a binding path are skipped, and each remaining path is tested
                    // against the resolved control.
                    if (!string.IsNullOrEmpty(key.BindingPath)
                        && InputControlPath.Matches(key.BindingPath, control))
                    {
                        return key;
                    }
                }
            }
            return null;
        }

        private void MirrorPhysicalPress(DeckKey key)
        {
            // Shift and Caps Lock keys are skipped here; their highlight is set by
            // RefreshModifierVisuals to show modifier state.
            if (!enableHighlightFlash || IsShiftKey(key) || key.LegacyKeyCode == KeyCode.CapsLock)
            {
                return;
            }
            key.FlashHighlight(flashTint, flashOpacity, flashDuration);
        }

        private static bool IsShiftKey(DeckKey key)
        {
            // Only the legacy KeyCode is checked, so a key that has only a binding path is never
            // treated as shift.
            return key.LegacyKeyCode == KeyCode.LeftShift || key.LegacyKeyCode == KeyCode.RightShift;
        }

        private void TapShift()
        {
            // Enum arithmetic does the stepping: Off (0) + 1 gives Once, Once + 1 gives Locked,
            // and Locked wraps to Off.
            shiftState = shiftState == ShiftState.Locked ? ShiftState.Off : shiftState + 1;
            RefreshModifierVisuals();
        }

        private bool UsesShiftedGlyph(DeckKey key)
        {
            // Shift and Caps Lock both select the upper glyph; Caps Lock only affects letters
            bool shifted = shiftState != ShiftState.Off;
            // Keys whose plain glyph is not a letter, such as digits and punctuation, follow shift
            // alone.
            if (!char.IsLetter(key.PlainGlyph))
            {
                return shifted;
            }
            // For letters, Caps Lock inverts shift: either one alone gives the shifted glyph, and
            // both together give the plain one.
            return shifted != isCapsLockOn;
        }

        private void RefreshModifierVisuals()
        {
            // Runs after every modifier change. Shift keys use lockedTint when locked and
            // shiftTint otherwise, Caps Lock uses lockedTint, and every other key switches its
            // face to match UsesShiftedGlyph.
            foreach (var key in keyRegistry)
            {
                if (IsShiftKey(key))
                {
                    key.SetHighlighted(shiftState != ShiftState.Off,
                                       shiftState == ShiftState.Locked ? lockedTint : shiftTint);
                }
                else if (key.LegacyKeyCode == KeyCode.CapsLock)
                {
                    key.SetHighlighted(isCapsLockOn, lockedTint);
                }
                else
                {
                    key.ShowShiftedFace(UsesShiftedGlyph(key));
                }
            }
        }

        private void TrackFocusedField()
        {
            // A missing EventSystem is treated the same as having nothing selected.
            var selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            if (selected == null)
            {
                return;
            }
            // Only remember real text fields; clicking a key button must not clear focus memory
            var focused = selected.GetComponent<TMP_InputField>();
            // Any other selected object leaves the remembered field unchanged.
            if (focused != null)
            {
                lastFocusedField = focused;
            }
        }

        private void AppendGlyph(char glyph)
        {
            // When the focused field is used, the assigned outputs get nothing.
            if (followFocusedField && lastFocusedField != null)
            {
                InsertAtCaret(lastFocusedField, glyph);
                // Reactivates the field so that it keeps input focus after an on-screen key was
                // clicked.
                lastFocusedField.ActivateInputField();
                return;
            }
            // Legacy and rich text outputs always append at the end and ignore any caret, while
            // the live field inserts at its selection.
            if (legacyTextOutput != null)
            {
                legacyTextOutput.text += glyph;
            }
            if (richTextOutput != null)
            {
                richTextOutput.text += glyph;
            }
            if (liveInputField != null)
            {
                InsertAtCaret(liveInputField, glyph);
            }
        }

        private void EraseTrailingGlyph()
        {
            if (followFocusedField && lastFocusedField != null)
            {
                DeleteBeforeCaret(lastFocusedField);
                lastFocusedField.ActivateInputField();
                return;
            }
            // The length checks stop Substring from getting a negative length on empty text.
            if (legacyTextOutput != null && legacyTextOutput.text.Length > 0)
            {
                legacyTextOutput.text = legacyTextOutput.text.Substring(0, legacyTextOutput.text.Length - 1);
            }
            if (richTextOutput != null && richTextOutput.text.Length > 0)
            {
                richTextOutput.text = richTextOutput.text.Substring(0, richTextOutput.text.Length - 1);
            }
            if (liveInputField != null)
            {
                DeleteBeforeCaret(liveInputField);
            }
        }

        private static void InsertAtCaret(TMP_InputField field, char glyph)
        {
            string text = field.text;
            // Clamping keeps a stale anchor or focus past the text end in range. With text "abc",
            // anchor 3 and focus 1, start is 1 and end is 3, so inserting 'x' gives "ax" with the
            // caret at 2.
            int start = Mathf.Clamp(Mathf.Min(field.selectionAnchorPosition, field.selectionFocusPosition), 0, text.Length);
            int end = Mathf.Clamp(Mathf.Max(field.selectionAnchorPosition, field.selectionFocusPosition), 0, text.Length);
            field.text = text.Substring(0, start) + glyph + text.Substring(end);
            field.caretPosition = start + 1;
        }

        private static void DeleteBeforeCaret(TMP_InputField field)
        {
            string text = field.text;
            int start = Mathf.Clamp(Mathf.Min(field.selectionAnchorPosition, field.selectionFocusPosition), 0, text.Length);
            int end = Mathf.Clamp(Mathf.Max(field.selectionAnchorPosition, field.selectionFocusPosition), 0, text.Length);
            // With no selection, one character before the caret is removed: "abc" with the caret
            // at 2 becomes "ac" with the caret at 1. At position 0 nothing happens.
            if (start == end)
            {
                if (start == 0)
                {
                    return;
                }
                start--;
            }
            field.text = text.Substring(0, start) + text.Substring(end);
            field.caretPosition = start;
        }

        private bool TryHandleNavigationKey(DeckKey key)
        {
            // Prefer the remembered field, fall back to the assigned one
            TMP_InputField field = followFocusedField && lastFocusedField != null
                ? lastFocusedField
                : liveInputField;
            // Returning false makes HandleKeyPressed treat the key as a glyph key.
            if (field == null)
            {
                return false;
            }
            switch (key.LegacyKeyCode)
            {
                case KeyCode.Home:
                    field.caretPosition = 0;
                    break;
                case KeyCode.End:
                    field.caretPosition = field.text.Length;
                    break;
                case KeyCode.Delete:
                    DeleteAfterCaret(field);
                    break;
                case KeyCode.LeftArrow:
                    MoveCaret(field, -1);
                    break;
                case KeyCode.RightArrow:
                    MoveCaret(field, 1);
                    break;
                default:
                    return false;
            }
            // Reached only for handled keys; the default case returns before it.
            field.ActivateInputField();
            return true;
        }

        private static void DeleteAfterCaret(TMP_InputField field)
        {
            string text = field.text;
            int start = Mathf.Clamp(Mathf.Min(field.selectionAnchorPosition, field.selectionFocusPosition), 0, text.Length);
            int end = Mathf.Clamp(Mathf.Max(field.selectionAnchorPosition, field.selectionFocusPosition), 0, text.Length);
            if (start == end)
            {
                // With no selection, the character after the caret is removed: "abc" with the
                // caret at 1 becomes "ac" with the caret at 1. At the end of the text nothing
                // happens.
                if (end >= text.Length)
                {
                    return;
                }
                end++;
            }
            field.text = text.Substring(0, start) + text.Substring(end);
            field.caretPosition = start;
        }

        private static void MoveCaret(TMP_InputField field, int direction)
        {
            // Low and high are not clamped. Only the collapsed-selection step is clamped, so a
            // left step at 0 stays at 0.
            int low = Mathf.Min(field.selectionAnchorPosition, field.selectionFocusPosition);
            int high = Mathf.Max(field.selectionAnchorPosition, field.selectionFocusPosition);
            // A collapsed selection steps one glyph, a live range collapses to its edge
            int target = low == high
                ? Mathf.Clamp(field.caretPosition + direction, 0, field.text.Length)
                : (direction < 0 ? low : high);
            // For a range from 2 to 5, right moves the caret to 5 and left moves it to 2.
            field.caretPosition = target;
        }

        // ---------------- Cache ----------------

        private void CacheInputSystemControls()
        {
            // Same length as the registry so Update can index by i. An entry stays null when the
            // path is empty or its first match is not a KeyControl.
            cachedKeyControls = new KeyControl[keyRegistry.Length];
            for (int i = 0; i < keyRegistry.Length; i++)
            {
                string path = keyRegistry[i].BindingPath;
                if (string.IsNullOrEmpty(path))
                {
                    continue;
                }
                using (var matches = InputSystem.FindControls(path))
                {
                    if (matches.Count > 0 && matches[0] is KeyControl keyControl)
                    {
                        cachedKeyControls[i] = keyControl;
                    }
                }
            }
        }
    }
}
