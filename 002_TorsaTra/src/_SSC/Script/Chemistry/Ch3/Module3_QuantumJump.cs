/*
 * Animates one electron around a nucleus for two atom models. Update advances a shared angle and
 * places the electron on a circle of the current radius. The Rutherford button resets the
 * simulation and then sets a flag that shrinks the radius until the crash message shows. The Bohr
 * buttons step a level between 1 and 4 and set the matching radius. Start wires the buttons and
 * calls ResetSim to set the first state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace _SSC.Script.Chemistry.Ch3
{
    public class Module3_QuantumJump : MonoBehaviour
    {
        public MatterMaster master;

        [Header("--- UI Elements ---")]
        public RectTransform electronUI;
        public Button btnRutherfordPlay;
        public Button btnBohrLaser;
        public Button btnBohrEmit;
        public Button btnReset;
        public TextMeshProUGUI txtMsg;
        public TextMeshProUGUI txtLevel;

        // Quantum Jump Settings
        private int currentLevel = 1;
        private float radius = 100f;
        private bool isRutherfordCrashing = false;
        private float angle = 0f;

        private void Start()
        {
            btnRutherfordPlay.onClick.AddListener(PlayRutherfordCrash);
            btnBohrLaser.onClick.AddListener(() => JumpBohr(1));  // Absorption (1 -> 2 -> 3)
            btnBohrEmit.onClick.AddListener(() => JumpBohr(-1));  // Emission (2 -> 1)
            btnReset.onClick.AddListener(ResetSim);

            ResetSim();
        }

        private void Update()
        {
            // Rotate electron orbitally at a smooth speed
            angle += 3f * Time.deltaTime;

            if (isRutherfordCrashing)
            {
                radius -= 25f * Time.deltaTime; // Spiral inward
                // Starting from the reset radius of 80, shrinking 25 units per second reaches 10
                // after 2.8 seconds. The flag is then cleared so the message and error sound
                // happen only once, and the electron keeps circling at that small radius.
                if (radius <= 10f)
                {
                    isRutherfordCrashing = false;
                    txtMsg.text = "💥 ইলেকট্রন নিউক্লিয়াসে আছড়ে পড়লো! রাদারফোর্ড মডেল ব্যর্থ।";
                    txtMsg.color = Color.red;
                    master.PlaySFX(master.sfxError);
                }
            }

            electronUI.anchoredPosition = new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
        }

        private void PlayRutherfordCrash()
        {
            ResetSim();
            isRutherfordCrashing = true;
        }

        private void JumpBohr(int direction)
        {
            // Clamping to 1–4 and returning when the level is unchanged means pressing up at level
            // 4, or down at level 1, does nothing: no message and no sound.
            int nextLevel = Mathf.Clamp(currentLevel + direction, 1, 4);
            if (nextLevel == currentLevel) return;

            currentLevel = nextLevel;
            // Level 1 gives a radius of 80, matching ResetSim, and level 4 gives 200.
            radius = 40f + currentLevel * 40f; // Visual orbital levels n=1..4
            txtLevel.text = currentLevel.ToString();

            if (direction > 0)
            {
                txtMsg.text = "শক্তি শোষণ (Absorption)! ইলেকট্রন উপরে লাফ দিলো।";
                txtMsg.color = Color.cyan;
            }
            else
            {
                txtMsg.text = "ফোটন নির্গমন (Emission)! রঙিন আলো — এটাই বর্ণালি।";
                txtMsg.color = new Color(0.7f, 0.4f, 1f);
            }

            master.PlaySFX(master.sfxWhoosh);
        }

        /// <summary>
        /// Does not reset angle, so the electron carries on from its current position.
        /// </summary>
        private void ResetSim()
        {
            isRutherfordCrashing = false;
            currentLevel = 1;
            radius = 80f;
            txtMsg.text = "মোড নির্বাচন করো।";
            txtMsg.color = Color.gray;
        }
    }
}
