/*
 * Drives the heating experiment, where the slider value (25 to 900 °C) is fed to OnHeatChanged.
 * That handler resizes the flame, flattens the wax sample and shows its liquid from 60 °C, and
 * switches the salt label at 801 °C. Between those two heats it pushes an explanation to the
 * master notebook. Start must run before any slider change, because it records the wax's starting
 * scale that every later flatten step lerps from.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace _SSC.Script.Chemistry.Ch5_BondProperties
{
    public class Station1_MeltingTest : MonoBehaviour
    {
        public BondPropertiesMaster master;

        [Header("--- Heat Controls ---")]
        public Slider heatSlider;
        public TextMeshProUGUI txtTemperature;
        public ParticleSystem flameVFX;

        [Header("--- 3D Beakers ---")]
        [Tooltip("Covalent sample that melts early (Wax / Glucose)")]
        public Transform waxSolidMesh;
        public Transform waxLiquidMesh;
        public TextMeshPro txtWaxStatus;

        [Tooltip("Ionic sample with high melting point (NaCl)")]
        public Transform saltSolidMesh;
        public TextMeshPro txtSaltStatus;

        private float currentTemp = 25f;
        private Vector3 waxStartScale;

        private void Start()
        {
            // The starting scale is captured once so the wax can be restored exactly when the
            // temperature drops back below 60.
            waxStartScale = waxSolidMesh.localScale;
            heatSlider.minValue = 25f;
            heatSlider.maxValue = 900f;
            heatSlider.value = 25f;
            heatSlider.onValueChanged.AddListener(OnHeatChanged);

            // Calling the handler directly draws the 25 °C state without waiting for a slider
            // event.
            OnHeatChanged(25f);
        }

        private void OnHeatChanged(float temp)
        {
            currentTemp = temp;
            txtTemperature.text = Utilities.TextRenderSystem.MultiLangText.Process($"তাপমাত্রা: {temp:F0} °C");

            // ফ্লেম ভিএফএক্স আপডেট
            if (flameVFX)
            {
                var main = flameVFX.main;
                // Flame size scales linearly with temperature. At 450 °C, 450/900 = 0.5 gives 0.2
                // + 0.6 × 0.5 = 0.5.
                main.startSize = Mathf.Lerp(0.2f, 0.8f, temp / 900f);
            }

            // ১. মোমের গলনাঙ্ক: ৫৪-৬২°C
            if (temp >= 60f)
            {
                // Melting spans 80 degrees. At 100 °C, meltPercent is 40/80 = 0.5, so the wax
                // height sits halfway between its start and 0.05. From 140 °C on it stays fully
                // flattened.
                float meltPercent = Mathf.Clamp01((temp - 60f) / 80f);
                waxSolidMesh.localScale = Vector3.Lerp(waxStartScale, new Vector3(waxStartScale.x, 0.05f, waxStartScale.z), meltPercent);
                waxLiquidMesh.gameObject.SetActive(true);
                txtWaxStatus.text = Utilities.TextRenderSystem.MultiLangText.Process("মোম: গলে গেছে! (গলনাঙ্ক মাত্র ৫৪-৬২°C)");
                txtWaxStatus.color = Color.yellow;
            }
            else
            {
                waxSolidMesh.localScale = waxStartScale;
                waxLiquidMesh.gameObject.SetActive(false);
                txtWaxStatus.text = Utilities.TextRenderSystem.MultiLangText.Process("মোম: কঠিন");
                txtWaxStatus.color = Color.white;
            }

            // ২. লবণের গলনাঙ্ক: 801°C
            if (temp >= 801f)
            {
                txtSaltStatus.text = Utilities.TextRenderSystem.MultiLangText.Process("লবণ: গলতে শুরু করেছে! (৮০১°C)");
                txtSaltStatus.color = Color.green;
            }
            else
            {
                txtSaltStatus.text = Utilities.TextRenderSystem.MultiLangText.Process("লবণ: কঠিন (৮০১°C এর নিচে গলবে না)");
                txtSaltStatus.color = Color.white;
            }

            // নোটবুক ডায়নামিক আপডেট
            if (temp > 150f && temp < 800f)
            {
                master.SetNotebookCustomText("পর্যবেক্ষণ", "মোম অল্প তাপেই গলে গেছে কারণ এর অণুগুলোর মধ্যে দুর্বল ভ্যান ডার ওয়ালস বল কাজ করে। কিন্তু লবণের ধনাত্মক ও ঋণাত্মক আয়নগুলো প্রচণ্ড শক্তিতে আবদ্ধ, তাই এত তাপেও গলছে না!");
            }
        }
    }
}
