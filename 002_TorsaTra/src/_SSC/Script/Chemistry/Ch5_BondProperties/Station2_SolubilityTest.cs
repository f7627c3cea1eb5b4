/*
 * Runs the solubility experiment, where three buttons each clear the beaker with ResetStation and
 * then show one outcome. Salt and sugar go through DissolveRoutine, which shows crystals for one
 * second before swapping them for a dissolved tint and the micro-view explanation. Oil shows a
 * floating layer at once. Each result is written to the master notebook.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace _SSC.Script.Chemistry.Ch5_BondProperties
{
    public class Station2_SolubilityTest : MonoBehaviour
    {
        public BondPropertiesMaster master;

        [Header("--- Action Buttons ---")]
        public Button btnAddSalt;
        public Button btnAddOil;
        public Button btnAddSugar;
        public Button btnReset;

        [Header("--- Visual Layers inside Water Beaker ---")]
        public GameObject saltCrystalsInWater;
        public GameObject oilFloatingLayer;
        public GameObject dissolvedWaterTint;

        [Header("--- Micro-View Overlay ---")]
        public GameObject microPolarityWindow;
        public TextMeshProUGUI txtMicroExplanation;

        private void Start()
        {
            btnAddSalt.onClick.AddListener(TestSalt);
            btnAddOil.onClick.AddListener(TestOil);
            btnAddSugar.onClick.AddListener(TestSugar);
            btnReset.onClick.AddListener(ResetStation);

            // Starting from the reset state hides all four visual layers before any test is
            // chosen.
            ResetStation();
        }

        private void TestSalt()
        {
            // Resetting first clears layers left by an earlier test, so only this result is
            // visible.
            ResetStation();
            StartCoroutine(DissolveRoutine(true, 
                "আয়নিক লবণ ($NaCl$) পানিতে সম্পূর্ণ দ্রবীভূত হয়েছে!",
                "পানির ঋণাত্মক অক্সিজেন প্রান্ত লবণের $Na^+$ কে এবং ধনাত্মক হাইড্রোজেন প্রান্ত $Cl^-$ কে চারদিক থেকে ঘিরে ফেলে টেনে বের করে নেয়!"
            ));
        }

        private void TestOil()
        {
            ResetStation();
            oilFloatingLayer.SetActive(true);
            master.SetNotebookCustomText("তেল দ্রবীভূত হয়নি!", "তেল অপোলার সমযোজী যৌগ। পানিতে কোনো ডাইপোল দিয়ে তেলের অণুকে আকর্ষণ করতে পারে না, তাই তেল উপরে ভেসে থাকে।");
        }

        private void TestSugar()
        {
            ResetStation();
            StartCoroutine(DissolveRoutine(false,
                "চিনি সমযোজী হওয়া সত্ত্বেও পানিতে দ্রবীভূত হয়েছে!",
                "চিনি ($C_{12}H_{22}O_{11}$) সমযোজী হলেও এতে $-OH$ মূলক থাকায় এটি পোলার সমযোজী যৌগ। ফলে এটি পানির সাথে হাইড্রোজেন বন্ধন তৈরি করে গলে যায়।"
            ));
        }

        private IEnumerator DissolveRoutine(bool isIonic, string title, string explanation)
        {
            saltCrystalsInWater.SetActive(true);
            // The one-second pause is the visible dissolve: the crystals show during it and are
            // hidden after it.
            yield return new WaitForSeconds(1.0f);
            saltCrystalsInWater.SetActive(false);
            dissolvedWaterTint.SetActive(true);

            microPolarityWindow.SetActive(true);
            txtMicroExplanation.text = Utilities.TextRenderSystem.MultiLangText.Process(explanation);
            // The same explanation string serves as both the micro-view caption and the notebook
            // body.
            master.SetNotebookCustomText(title, explanation);
        }

        public void ResetStation()
        {
            // This hides the visual layers only; the notebook keeps its last text.
            saltCrystalsInWater.SetActive(false);
            oilFloatingLayer.SetActive(false);
            dissolvedWaterTint.SetActive(false);
            microPolarityWindow.SetActive(false);
        }
    }
}
