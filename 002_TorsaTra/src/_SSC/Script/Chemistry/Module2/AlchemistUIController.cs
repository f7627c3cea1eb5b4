/*
 * Runs the UI version of the alloy puzzle. Each AddMetal call fills one of two slot icons, and the
 * second call starts CombineRoutine. That routine slides both icons to a center point over one
 * second, hides them, then shows either the success or the failure panel. Success needs both
 * configured metals in either order, and it also turns the unknown-metal slot into bronze.
 * ResetForge hides the panels and icons, moves the icons back and restores the instruction text,
 * but keeps the bronze unlock.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace _SSC.Script.Chemistry.Module2
{
    public class AlchemistUIController : MonoBehaviour
    {
        [Header("--- Metal Ingredients ---")]
        public string correctMetal1 = "Copper";
        public string correctMetal2 = "Tin";
        /// <summary>
        /// Holds at most two names, because AddMetal ignores calls once two are stored.
        /// </summary>
        private List<string> addedMetals = new List<string>();

        [Header("--- Drop Zone UI (Dashed Box) ---")]
        public TextMeshProUGUI txtInstruction;
        public Image slot1Image;
        public Image slot2Image;
        public RectTransform combineAnimCenter; 

        [Header("--- Panels ---")]
        public GameObject successPanel; 
        public GameObject failurePanel; 

        [Header("--- Unlockable Slot ---")]
        [Tooltip("The 'Unknown Metal' button that turns into Bronze")]
        public DraggableMetalUI unknownMetalSlot; 
        public Sprite bronzeSprite; 

        [Header("--- Audio & VFX ---")]
        public AudioSource audioSource;
        public AudioClip sfxDrop;
        public AudioClip sfxCombine;
        public AudioClip sfxBlast;
        public AudioClip sfxSuccess;
        public ParticleSystem pfxBlast;
        public ParticleSystem pfxMagic;

        [Header("--- Controls ---")]
        public Button btnReset;

        /// <summary>
        /// Set when combining starts and cleared only in ResetForge, so after a result no metal is
        /// accepted until a reset.
        /// </summary>
        private bool isProcessing = false;
        private Vector2 slot1StartPos;
        private Vector2 slot2StartPos;

        void Start()
        {
            if (btnReset) btnReset.onClick.AddListener(ResetForge);
            // The icon positions are read before ResetForge runs, because ResetForge writes them
            // back. In the reverse order, both icons would first be moved to the zero position and
            // that position would be stored.
            if (slot1Image) slot1StartPos = slot1Image.rectTransform.anchoredPosition;
            if (slot2Image) slot2StartPos = slot2Image.rectTransform.anchoredPosition;
            
            // Physically lock the Unknown Metal so it can't be dragged to add
            if (unknownMetalSlot != null) unknownMetalSlot.SetLocked(true); 

            ResetForge();
        }

        void OnDisable() { ResetForge(); }

        public void AddMetal(string metalName, Sprite metalSprite)
        {
            if (isProcessing || addedMetals.Count >= 2) return;

            addedMetals.Add(metalName);
            if (audioSource && sfxDrop) audioSource.PlayOneShot(sfxDrop);

            // Update Slots
            if (addedMetals.Count == 1)
            {
                slot1Image.sprite = metalSprite;
                slot1Image.gameObject.SetActive(true);
                txtInstruction.text = "+";
            }
            else if (addedMetals.Count == 2)
            {
                slot2Image.sprite = metalSprite;
                slot2Image.gameObject.SetActive(true);
                txtInstruction.text = ""; 
                // Only the second metal starts the combination. The first one only shows its icon
                // and a plus sign.
                StartCoroutine(CombineRoutine());
            }
        }

        IEnumerator CombineRoutine()
        {
            isProcessing = true;
            if (audioSource && sfxCombine) audioSource.PlayOneShot(sfxCombine);

            // Move icons to center
            float elapsed = 0f;
            float duration = 1f;
            // The center's anchoredPosition is copied unchanged, so the icons meet on it only when
            // they share its parent and anchors.
            Vector2 targetPos = combineAnimCenter.anchoredPosition;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                // On the last frame t can go above 1, but Vector2.Lerp clamps it, so both icons
                // stop exactly on the target.
                float t = elapsed / duration;
                slot1Image.rectTransform.anchoredPosition = Vector2.Lerp(slot1StartPos, targetPos, t);
                slot2Image.rectTransform.anchoredPosition = Vector2.Lerp(slot2StartPos, targetPos, t);
                yield return null;
            }

            slot1Image.gameObject.SetActive(false);
            slot2Image.gameObject.SetActive(false);

            bool hasCopper = addedMetals.Contains(correctMetal1);
            bool hasTin = addedMetals.Contains(correctMetal2);

            // Order doesn't matter here. Because only two names are kept, copper plus copper fails
            // for lack of tin.
            if (hasCopper && hasTin)
            {
                // SUCCESS! Play Magic
                if (pfxMagic) pfxMagic.Play();
                if (audioSource && sfxSuccess) audioSource.PlayOneShot(sfxSuccess);
                
                if (successPanel) successPanel.SetActive(true);
                
                // Turn the "Unknown Metal" slot into Bronze
                if (unknownMetalSlot != null && unknownMetalSlot.metalName != "Bronze")
                {
                    unknownMetalSlot.UnlockAs("Bronze", bronzeSprite);
                }
            }
            else
            {
                // FAILURE
                if (pfxBlast) pfxBlast.Play();
                if (audioSource && sfxBlast) audioSource.PlayOneShot(sfxBlast);
                if (failurePanel) failurePanel.SetActive(true);
            }
        }

        public void ResetForge()
        {
            isProcessing = false;
            addedMetals.Clear();
            
            // The unknownMetalSlot is not reset here so the unlock state is kept
            
            if (successPanel) successPanel.SetActive(false);
            if (failurePanel) failurePanel.SetActive(false);

            if (slot1Image) {
                slot1Image.gameObject.SetActive(false);
                slot1Image.rectTransform.anchoredPosition = slot1StartPos;
            }
            if (slot2Image) {
                slot2Image.gameObject.SetActive(false);
                slot2Image.rectTransform.anchoredPosition = slot2StartPos;
            }
            if (txtInstruction) txtInstruction.text = "GLv‡b †gŠj¸‡jv †U‡b Avbyb|";
        }
    }
}
