/*
 * Holds this scene's UI groups and panels and exposes them through a static Instance and getter
 * methods, so other scripts reach the controls without their own inspector links. Awake claims
 * Instance only when none is set, so the first controller wins and later ones are reachable only
 * through their own references. OnDestroy releases Instance only if this object holds it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace UIInteractions
{
    public class UIInteractionController : MonoBehaviour
    {
        [Header("MathInfoSection")]
        [Header("Sliders")]
        [SerializeField]
        private UISliders uiSliders;
        [Header("Buttons")]
        [SerializeField]
        private UIButtons uiButtons;
        [Header("TMPTextGUI")]
        [SerializeField]
        private UITMPTextGUIs uiTMPGUIs;
        [Header("Input Fields")]
        [SerializeField]
        private UIInputFields uiInputFields;
        [Header("UI Dropdowns")]
        [SerializeField]
        private UIDropdowns uiDropdowns;
        [Header("Togglers")]
        [SerializeField]
        private UITogglers uiTogglers;
        
        [Space]
        [Header("Section Refs")]
        [SerializeField]
        private GameObject uiContentSections;
        [SerializeField]
        private GameObject rightSection;
        
        [Space]
        [Header("Mid Section Refs")]
        [SerializeField]
        private TextMeshProUGUI sectionTitleOnSubSection;
        [SerializeField]
        private TextMeshProUGUI definitionTextField;
        [SerializeField]
        private Transform subSecButtonParent;
        
        public static UIInteractionController Instance { get; private set; }
        public TextMeshProUGUI SectionTitleOnSubSection => sectionTitleOnSubSection;
        public TextMeshProUGUI DefinitionTextField => definitionTextField;
        public Transform SubsectionButtonParent => subSecButtonParent;

        private void Awake()
        {
            if (Instance == null) 
            {
                Instance = this;
            }
        }

        private void OnDestroy()
        {
            // The identity check keeps a later, unregistered controller from clearing the
            // registered one when it is destroyed.
            if (Instance == this) 
            {
                Instance = null;
            }
        }
        
        /// <summary>
        /// Shows or hides only the right section; with no reference assigned, the call does
        /// nothing.
        /// </summary>
        public void SetUISectionActiveStatus(bool status)
        {
            if (rightSection != null)
            {
                rightSection.SetActive(status);
            }
        }
        
        /// <summary>
        /// Returns the content sections object, not the right section toggled above.
        /// </summary>
        public GameObject GetUISection()
        {
            return uiContentSections;
        }
        
        /// <summary>
        /// Plain accessors for the serialized groups; each returns whatever was assigned in the
        /// inspector, which may be null.
        /// </summary>
        public UISliders GetUISlider()
        {
            return uiSliders;
        }
        public UITMPTextGUIs GetUITMPTextGUI()
        {
            return uiTMPGUIs;
        }
        public UIButtons GetUIButton()
        {
            return uiButtons;
        }
        public UIInputFields GetUIInputField()
        {
            return uiInputFields;
        }
        public UIDropdowns GetUIDropdown()
        {
            return uiDropdowns;
        }
        public UITogglers GetUIToggler()
        {
            return uiTogglers;
        }
    }
}
