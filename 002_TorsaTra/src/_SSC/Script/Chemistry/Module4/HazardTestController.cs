/*
 * Counts the correct sign placements reported by DraggableSign. Once the count reaches
 * totalBottles, it plays a completion sound and shows the success panel half a second later.
 * ResetTest sets the count back to zero and restores every sign.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace _SSC.Script.Chemistry.Module4
{
    public class HazardTestController : MonoBehaviour
    {
        [Header("--- Test Settings ---")]
        public int totalBottles = 3; 
        
        [Header("--- Visuals & Audio ---")]
        public GameObject successPanel;
        public AudioSource audioSource;
        public AudioClip matchSound;       
        public AudioClip allCompleteSound; 

        private int matchedCount = 0;

        void Start()
        {
            if (successPanel) successPanel.SetActive(false);
        }

        public void OnSignMatched()
        {
            matchedCount++;
            
            if (audioSource && matchSound) 
                audioSource.PlayOneShot(matchSound);

            // With the default of 3, the third match starts the routine, and each later match call
            // starts it again.
            if (matchedCount >= totalBottles)
            {
                StartCoroutine(ShowSuccessRoutine());
            }
        }

        IEnumerator ShowSuccessRoutine()
        {
            yield return new WaitForSeconds(0.5f); 

            if (audioSource && allCompleteSound) 
                audioSource.PlayOneShot(allCompleteSound);

            if (successPanel) successPanel.SetActive(true);
        }
        
        public void ResetTest()
        {
            matchedCount = 0;
            if (successPanel) successPanel.SetActive(false);
            
            // The true argument includes inactive signs, and matched signs are inactive because
            // they deactivate themselves.
            DraggableSign[] signs = FindObjectsOfType<DraggableSign>(true);
            foreach (var sign in signs)
            {
                sign.ResetSign();
            }
        }
    }
}
