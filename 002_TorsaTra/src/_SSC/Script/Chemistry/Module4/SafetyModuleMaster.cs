/*
 * Switches between a learning phase and a testing phase by toggling their objects, starting in
 * learning. Entering the test always resets it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace _SSC.Script.Chemistry.Module4
{
    public class SafetyModuleMaster : MonoBehaviour
    {
        [Header("--- Sub Modules ---")]
        public GameObject phase1Learning;
        public GameObject phase2Testing;
        public GameObject phase2Core;

        [Header("--- Navigation Buttons ---")]
        public Button btnStartTest;
        public Button btnBackToLearning;

        void Start()
        {
            if (btnStartTest) btnStartTest.onClick.AddListener(ShowTestingPhase);
            if (btnBackToLearning) btnBackToLearning.onClick.AddListener(ShowLearningPhase);

            ShowLearningPhase();
        }

        public void ShowLearningPhase()
        {
            phase1Learning.SetActive(true);
            phase2Testing.SetActive(false);
            phase2Core.SetActive(false);
        }

        public void ShowTestingPhase()
        {
            phase1Learning.SetActive(false);
            phase2Testing.SetActive(true);
            phase2Core.SetActive(true);
            
            // The phases are switched on before the search because FindObjectOfType without
            // arguments skips inactive objects. A controller inside a hidden phase would otherwise
            // not be found.
            var controller = FindObjectOfType<HazardTestController>();
            if (controller) controller.ResetTest();
        }
    }
}
