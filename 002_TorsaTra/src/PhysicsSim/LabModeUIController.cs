/*
 * Drives the lab UI from one mode value. ApplyMode takes the id list for the mode and enables or
 * dims each slider row by whether its id is in that list. It then swaps readout texts, toggles the
 * two scene object sets, forwards the mode to the lab manager and raises the matching UnityEvent.
 * Start wires both mode buttons to ApplyMode and opens in force mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

namespace PhysicsSim
{
    /// <summary>Switches the lab UI between force and gravity mode.</summary>
    public class LabModeUIController : MonoBehaviour
    {
        public enum LabMode { Force, Gravity }

        [Serializable]
        public class Row
        {
            /// <summary>
            /// Matched against forceActiveIds and gravityActiveIds; a row whose id is in neither
            /// list is inactive in both modes.
            /// </summary>
            public string id;
            public GameObject root;
            public Slider slider;
            public TMP_InputField input;

            /// <summary>
            /// Looked up or added on the first dimming and reused afterwards.
            /// </summary>
            private CanvasGroup _cg;

            public void Apply(bool on, DeactiveStyle style, float inactiveAlpha)
            {
                if (root == null)
                {
                    return;
                }

                // Hide style only toggles the whole row; slider and input interactivity are left
                // as they were.
                if (style == DeactiveStyle.Hide)
                {
                    root.SetActive(on);
                    return;
                }

                if (_cg == null)
                {
                    _cg = root.GetComponent<CanvasGroup>();
                    if (_cg == null)
                    {
                        _cg = root.AddComponent<CanvasGroup>();
                    }
                }

                // Dim keeps the row visible but faded, non-interactive and ignored by raycasts.
                root.SetActive(true);
                _cg.alpha = on ? 1f : inactiveAlpha;
                _cg.interactable = on;
                _cg.blocksRaycasts = on;

                if (slider != null)
                {
                    slider.interactable = on;
                }

                if (input != null)
                {
                    input.interactable = on;
                }
            }
        }

        [Serializable]
        public class ReadoutLabel
        {
            public TMP_Text text;
            [TextArea] public string textForce = "";
            [TextArea] public string textGravity = "";
            public bool hideWhenEmpty = true;

            public void Apply(LabMode mode)
            {
                if (text == null)
                {
                    return;
                }

                string t = mode == LabMode.Force ? textForce : textGravity;
                // Null and empty text for the mode both count as empty.
                bool empty = string.IsNullOrEmpty(t);
                if (hideWhenEmpty)
                {
                    text.gameObject.SetActive(!empty);
                }

                // An empty string never overwrites, so with hideWhenEmpty off the previous text
                // stays shown.
                if (!empty)
                {
                    text.text = t;
                }
            }
        }

        public LabMode CurrentMode { get; private set; }

        private void Start()
        {
            if (forceModeBtn)
            {
                forceModeBtn.onClick.AddListener(SetModeForce);
            }

            if (gravityModeBtn)
            {
                gravityModeBtn.onClick.AddListener(SetModeGravity);
            }

            // Each run opens in force mode, so buttons and rows start consistent with CurrentMode.
            ApplyMode(LabMode.Force);
        }
        public List<Row> rows = new List<Row>();

        /// <summary>
        /// Default ids, compared with exact, case-sensitive string equality against Row.id.
        /// </summary>
        public List<string> forceActiveIds = new List<string> { "m1", "m2", "d" };
        public List<string> gravityActiveIds = new List<string> { "M", "R", "h" };

        public DeactiveStyle deactiveStyle = DeactiveStyle.Dim;
        /// <summary>
        /// Alpha given to inactive rows when the style is Dim.
        /// </summary>
        [Range(0f, 1f)] public float inactiveAlpha = 0.25f;

        public List<ReadoutLabel> readoutLabels = new List<ReadoutLabel>();

        public List<GameObject> forceSceneObjects = new List<GameObject>();
        public List<GameObject> gravitySceneObjects = new List<GameObject>();

        public Button forceModeBtn;
        public Button gravityModeBtn;

        public Color activeBtnColor      = new Color(0.18f, 0.83f, 0.75f);
        public Color inactiveBtnColor    = new Color(1f, 1f, 1f, 0.06f);
        public Color activeBtnTextColor  = new Color(0.02f, 0.07f, 0.10f);
        public Color inactiveBtnTextColor= new Color(0.56f, 0.63f, 0.76f);

        public GravityLabManager lab;

        public UnityEvent onForceMode;
        public UnityEvent onGravityMode;
        public enum DeactiveStyle { Dim, Hide }

        public void SetModeForce() => ApplyMode(LabMode.Force);
        public void SetModeGravity() => ApplyMode(LabMode.Gravity);

        public void ApplyMode(LabMode mode)
        {
            CurrentMode = mode;

            var activeSet = mode == LabMode.Force ? forceActiveIds : gravityActiveIds;

            foreach (var r in rows)
                r.Apply(activeSet.Contains(r.id), deactiveStyle, inactiveAlpha);

            foreach (var rl in readoutLabels)
                rl.Apply(mode);

            bool forceMode = mode == LabMode.Force;
            // The other mode's scene objects are deactivated; null entries are skipped.
            foreach (var go in forceSceneObjects)
                if (go) go.SetActive(forceMode);
            foreach (var go in gravitySceneObjects)
                if (go) go.SetActive(!forceMode);

            if (lab) lab.SetMode(forceMode
                ? GravityLabManager.LabMode.Force
                : GravityLabManager.LabMode.Gravity);

            // The events fire last, after the UI and the lab manager are already in the new mode.
            if (forceMode) onForceMode?.Invoke();
            else onGravityMode?.Invoke();
        }

        /// <summary>
        /// Returns the first row with this id, or null when none matches.
        /// </summary>
        public Row GetRow(string id) => rows.Find(r => r.id == id);
    }
}
