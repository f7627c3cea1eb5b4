/*
 * Acts as the shared hub for the chapter's four modules. On Start it wires four tab buttons so
 * that each one shows only its matching panel and recolours the tabs. It also holds one
 * AudioSource and the sound clips, which the module scripts play through PlaySFX using their
 * master reference.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace _SSC.Script.Chemistry.Ch3
{
    public class MatterMaster : MonoBehaviour
    {
        [Header("--- Fonts & Language ---")]
        public TMP_FontAsset bengaliFont;
        public TMP_FontAsset defaultFont;
        public string currentLang = "bn"; // Default to Bengali

        [Header("--- Navigation Tabs ---")]
        public Button tabM1, tabM2, tabM3, tabM4;
        public GameObject panelM1, panelM2, panelM3, panelM4;

        [Header("--- Global Audio ---")]
        public AudioSource sfxSource;
        public AudioClip sfxPop;     // For adding proton/neutron
        public AudioClip sfxPlace;   // For adding electron
        public AudioClip sfxWhoosh;  // For fast time-travel laser
        public AudioClip sfxSuccess; // For discovery achievements
        public AudioClip sfxError;   // For failure/error

        /// <summary>
        /// SwitchTab(1) runs after the listeners are wired, so the first panel is already visible
        /// and tinted before any click. Each lambda captures a literal index, not a loop variable.
        /// </summary>
        private void Start()
        {
            // Setup Tab Navigation
            tabM1.onClick.AddListener(() => SwitchTab(1));
            tabM2.onClick.AddListener(() => SwitchTab(2));
            tabM3.onClick.AddListener(() => SwitchTab(3));
            tabM4.onClick.AddListener(() => SwitchTab(4));

            SwitchTab(1); // Default to Module 1
        }

        /// <summary>
        /// Each panel is active only when its index matches, so an index outside 1–4 hides all four
        /// panels and dims all four tabs.
        /// </summary>
        private void SwitchTab(int tabIndex)
        {
            panelM1.SetActive(tabIndex == 1);
            panelM2.SetActive(tabIndex == 2);
            panelM3.SetActive(tabIndex == 3);
            panelM4.SetActive(tabIndex == 4);

            // Visual feedback: highlight active tab (White/Shiny)
            TintTab(tabM1, tabIndex == 1);
            TintTab(tabM2, tabIndex == 2);
            TintTab(tabM3, tabIndex == 3);
            TintTab(tabM4, tabIndex == 4);
        }

        /// <summary>
        /// Null buttons are skipped. A button is expected to carry an Image, whose colour becomes a
        /// brighter blue when active and a dark blue otherwise.
        /// </summary>
        private void TintTab(Button b, bool active)
        {
            if (!b) return;
            // Simple color change logic
            b.GetComponent<Image>().color = active ? new Color(0.2f, 0.4f, 0.8f) : new Color(0.1f, 0.15f, 0.25f);
        }

        /// <summary>
        /// Does nothing when the source or the clip is missing. PlayOneShot lets clips overlap
        /// instead of replacing each other, so quick repeated clicks each make a sound.
        /// </summary>
        public void PlaySFX(AudioClip clip)
        {
            if (sfxSource && clip)
                sfxSource.PlayOneShot(clip);
        }
    }
}
