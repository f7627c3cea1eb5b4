/*
 * Switches a course menu between a main panel and SSC or HSC subject lists, showing one at a time.
 * Start puts the sprites from CourseSelectionData on the course buttons, restores the last chosen
 * view, then binds the SSC, HSC and back buttons; Escape returns to the main panel. The chosen
 * view lives in a static field, so it survives a scene reload within the same run.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Script.MenuSceneLoad
{
    public class CourseSelectionController : MonoBehaviour
    {
        private enum UIState { Panel, SSC, HSC }

        [SerializeField] private Button[] sscBtns;
        [SerializeField] private Button[] hscBtns;
        [SerializeField] private Button[] exitBtn;
        [SerializeField] private Transform sscSubjectListTransform;
        [SerializeField] private Transform hscSubjectListTransform;
        [SerializeField] private Transform panel;
        
        [Tooltip("Add courses visual and text (if added) data")]
        [SerializeField] private CourseSelectionData CourseSelectionData;
        /// <summary>
        /// Static so the choice outlives this component; a reloaded menu scene reopens the list
        /// last picked. Starts as Panel on a fresh run.
        /// </summary>
        private static UIState _lastState = UIState.Panel;

        private void Start()
        {
            // Apply visual data
            foreach (var sscBtn in sscBtns)
            {
                // Buttons with no Image component keep whatever look they already have.
                var image = sscBtn.GetComponent<Image>();
                if (image != null)
                {
                    image.sprite = CourseSelectionData.sscCourseSprite;
                }
            }

            foreach (var hscBtn in hscBtns)
            {
                var image = hscBtn.GetComponent<Image>();
                if (image != null)
                {
                    image.sprite = CourseSelectionData.hscCourseSprite;
                }
            }
            // Restore UI state after scene load
            ApplyState(_lastState);
        
            foreach (var sscBtn in sscBtns)
            {
                // Removes listeners added from script, so rerunning Start never stacks duplicate
                // handlers; persistent calls set in the inspector are not removed by
                // RemoveAllListeners.
                sscBtn.onClick.RemoveAllListeners();
                sscBtn.onClick.AddListener(() => SetState(UIState.SSC));

            }

            foreach (var hscBtn in hscBtns)
            {
                hscBtn.onClick.RemoveAllListeners();
                hscBtn.onClick.AddListener(() => SetState(UIState.HSC));

            }

            foreach (var backBtn in exitBtn)
            {
                backBtn.onClick.RemoveAllListeners();
                backBtn.onClick.AddListener(() => SetState(UIState.Panel));
            }
        }

        private void Update()
        {
            // Keyboard.current is null when no keyboard device exists, so the check must come
            // before reading Escape.
            if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
            {
                SetState(UIState.Panel);
            }
        }

        private void SetState(UIState state)
        {
            // Recording before applying keeps the static state matching what is on screen.
            _lastState = state;
            ApplyState(state);
        }

        private void ApplyState(UIState state)
        {
            // Hides all three first, so exactly one is active afterwards whatever was shown
            // before.
            panel.gameObject.SetActive(false);
            sscSubjectListTransform.gameObject.SetActive(false);
            hscSubjectListTransform.gameObject.SetActive(false);

            switch (state)
            {
                case UIState.Panel:
                    panel.gameObject.SetActive(true);
                    break;
                case UIState.SSC:
                    sscSubjectListTransform.gameObject.SetActive(true);
                    break;
                case UIState.HSC:
                    hscSubjectListTransform.gameObject.SetActive(true);
                    break;
            }
        }
    }
}
