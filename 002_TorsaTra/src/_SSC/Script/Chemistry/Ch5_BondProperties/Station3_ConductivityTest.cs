/*
 * Runs the conductivity experiment. Each sample button starts RunTest with a flag for whether that
 * sample conducts. RunTest lowers the electrode group, waits half a second, then lights the bulb
 * and plays the ion particles only for a conducting sample. It then writes a verdict header and
 * explanation to the master notebook. SetBulb keeps the light, glass material and particles in
 * step.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace _SSC.Script.Chemistry.Ch5_BondProperties
{
    public class Station3_ConductivityTest : MonoBehaviour
    {
        public BondPropertiesMaster master;

        [Header("--- Beaker Selection ---")]
        public Button btnTestDistilledWater;
        public Button btnTestSugarSolution;
        public Button btnTestSaltSolution;

        [Header("--- Circuit 3D Objects ---")]
        public Transform electrodesGroup; // তারগুলো নিচে নামে
        public Light bulbLight;
        public Renderer bulbGlassRenderer;
        public Material bulbOffMat;
        public Material bulbOnMat;

        [Header("--- Moving Ions VFX ---")]
        public ParticleSystem migratingIonsVFX;

        private Vector3 electrodeUpPos;
        private Vector3 electrodeDownPos;

        private void Start()
        {
            electrodeUpPos = electrodesGroup.localPosition;
            // The lowered position is 0.6 units below wherever the electrodes start in the scene.
            electrodeDownPos = electrodeUpPos + new Vector3(0, -0.6f, 0);

            btnTestDistilledWater.onClick.AddListener(() => StartCoroutine(RunTest(false, "বিশুদ্ধ পানি", "বিশুদ্ধ পানিতে কোনো মুক্ত আয়ন নেই, তাই বিদ্যুৎ চলে না।")));
            btnTestSugarSolution.onClick.AddListener(() => StartCoroutine(RunTest(false, "চিনির দ্রবণ", "চিনি অণু আকারে থাকে, কোনো ধনাত্মক বা ঋণাত্মক আয়ন তৈরি করে না। তাই বাল্ব জ্বলেনি।")));
            btnTestSaltSolution.onClick.AddListener(() => StartCoroutine(RunTest(true, "লবণের দ্রবণ ($NaCl$)", "লবণ পানিতে ভেঙে $Na^+$ ও $Cl^-$ আয়ন তৈরি করেছে। এই মুক্ত আয়নগুলোই চার্জ পরিবহন করে বাল্বটি জ্বালিয়েছে!")));
        
            SetBulb(false);
        }

        private IEnumerator RunTest(bool conducts, string sampleName, string resultText)
        {
            // Turning the bulb off first clears the result of any earlier test before the new
            // descent.
            SetBulb(false);
            
            // ইলেক্ট্রোড নামানো
            float t = 0f;
            while (t < 1.0f)
            {
                // At twice the frame time, the descent takes about half a second. t can pass 1 on
                // the last frame, which Vector3.Lerp clamps.
                t += Time.deltaTime * 2f;
                electrodesGroup.localPosition = Vector3.Lerp(electrodeUpPos, electrodeDownPos, t);
                yield return null;
            }

            yield return new WaitForSeconds(0.5f);

            SetBulb(conducts);
            if (conducts && migratingIonsVFX)
            {
                migratingIonsVFX.Play();
            }

            // The header adds a symbol and picks the conducting or non-conducting phrase using the
            // same flag that drove the bulb.
            string resultHeader = conducts ? $"💡 {sampleName}: বিদ্যুৎ পরিবাহী!" : $"❌ {sampleName}: বিদ্যুৎ অপরিবাহী!";
            master.SetNotebookCustomText(resultHeader, resultText);
        }

        private void SetBulb(bool on)
        {
            bulbLight.enabled = on;
            bulbGlassRenderer.material = on ? bulbOnMat : bulbOffMat;

            // Particles are only stopped here. Starting them is left to RunTest, which checks the
            // flag before calling Play.
            if (!on && migratingIonsVFX)
            {
                migratingIonsVFX.Stop();
            }
        }
    }
}
