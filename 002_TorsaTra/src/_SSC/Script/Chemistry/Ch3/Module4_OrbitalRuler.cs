/*
 * Runs an electron-filling exercise: the learner picks an element, then clicks orbital boxes one
 * electron at a time. Only the first box in array order that still has room accepts an electron.
 * Each accepted electron updates that box's counter and bar, rebuilds the notation and the
 * remaining count, and plays a sound. When the last electron lands, the chromium and copper cases
 * are rewritten into their real configurations. SetElement clears all state, so changing element
 * or pressing reset starts again from empty boxes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace _SSC.Script.Chemistry.Ch3 {
    public class Module4_OrbitalRuler : MonoBehaviour {
        [System.Serializable]
        public class OrbitalBox {
            public string name;
            public int capacity; // s=2, p=6, d=10
            public int filled = 0;
            public Button btnClick;
            public Image imgFillBar;
            public TextMeshProUGUI txtCount;
        }

        public MatterMaster master;

        [Header("--- Orbital Data ---")]
        public OrbitalBox[] orbitalBoxes; // 0:1s, 1:2s, 2:2p, 3:3s, 4:3p, 5:4s, 6:3d

        [Header("--- UI References ---")]
        public TextMeshProUGUI txtNotation;
        [Header("--- UI References ---")]
        public TextMeshProUGUI txtMsg;
        [Header("--- UI References ---")]
        public TextMeshProUGUI txtRemainingE;
        public Button btnPotassium, btnCalcium, btnChromium, btnCopper, btnReset;

        /// <summary>
        /// targetZ is the atomic number being built and placedE is the count of electrons accepted
        /// so far. TryPlaceElectron keeps placedE from passing targetZ.
        /// </summary>
        private int targetZ = 19;
        private int placedE = 0;

        void Start() {
            // Button events for each orbital box
            for (int i = 0; i < orbitalBoxes.Length; i++) {
                // The copy gives each listener its own index. Capturing i directly would make
                // every closure read the one shared loop variable, which ends at
                // orbitalBoxes.Length.
                int index = i;
                orbitalBoxes[i].btnClick.onClick.AddListener(() => TryPlaceElectron(index));
            }

            // Element select buttons
            btnPotassium.onClick.AddListener(() => SetElement(19));
            btnCalcium.onClick.AddListener(() => SetElement(20));
            btnChromium.onClick.AddListener(() => SetElement(24));
            btnCopper.onClick.AddListener(() => SetElement(29));
            // The lambda reads targetZ at click time, so reset restarts whichever element is
            // selected now.
            btnReset.onClick.AddListener(() => SetElement(targetZ));

            SetElement(19); // Default: Potassium
        }

        // The core Aufbau logic
        void TryPlaceElectron(int boxIndex) {
            if (placedE >= targetZ) {
                ShowMsg("সব ইলেকট্রন বসানো হয়ে গেছে!", Color.yellow);
                return;
            }

            // Find the lowest-energy unfilled orbital (Aufbau)
            int lowestUnfilled = -1;
            // Array order stands for energy order. For potassium (Z=19), the first 18 electrons
            // fill 1s through 3p, and the 19th can only go into 4s.
            for (int i = 0; i < orbitalBoxes.Length; i++) {
                if (orbitalBoxes[i].filled < orbitalBoxes[i].capacity) {
                    lowestUnfilled = i;
                    break;
                }
            }

            // A click on any other box changes nothing. Clicking 3d while 4s still has room gets
            // its own message; every other wrong box gets the general one.
            if (boxIndex == lowestUnfilled) {
                // Correct Aufbau order
                orbitalBoxes[boxIndex].filled++;
                placedE++;
                UpdateBoxVisuals(boxIndex);
                GenerateNotation();
                master.PlaySFX(master.sfxPop);

                // Only the final electron runs the exception check, which plays the success sound
                // instead of the pop message.
                if (placedE == targetZ) {
                    CheckExceptions();
                } else {
                    ShowMsg($"👍 {orbitalBoxes[boxIndex].name} এ বসলো।", Color.green);
                }
            } else {
                // Wrong order — show Aufbau lesson
                if (orbitalBoxes[boxIndex].name == "3d" && orbitalBoxes[lowestUnfilled].name == "4s") {
                    ShowMsg("থামো! 4s এর শক্তি 3d এর চেয়ে কম (n+l রুল)। আগে 4s পূরণ করো!", Color.red);
                } else {
                    ShowMsg("Aufbau নীতি: আগে নিচের (কম শক্তির) অরবিটাল পূরণ করো!", Color.red);
                }
                master.PlaySFX(master.sfxError);
            }
        }

        // Exception check after all electrons placed
        void CheckExceptions() {
            // Placement is forced in order, so chromium (Z=24) ends as 18 core electrons plus 4s2
            // 3d4, and copper (Z=29) as 18 plus 4s2 3d9. One 4s electron then moves to 3d, and
            // placedE stays the same.
            if (targetZ == 24 && orbitalBoxes[5].filled == 2 && orbitalBoxes[6].filled == 4) {
                // Cr: 4s²3d⁴ → 4s¹3d⁵ (promoted for half-filled stability)
                orbitalBoxes[5].filled = 1; orbitalBoxes[6].filled = 5;
                ShowMsg("ব্যতিক্রম! অর্ধপূর্ণ 3d⁵ বেশি স্থিতিশীল। তাই 4s থেকে ১টি 3d তে গেল!", new Color(0.7f, 0.4f, 1f));
            } else if (targetZ == 29 && orbitalBoxes[5].filled == 2 && orbitalBoxes[6].filled == 9) {
                // Cu: 4s²3d⁹ → 4s¹3d¹⁰ (promoted for full-filled stability)
                orbitalBoxes[5].filled = 1; orbitalBoxes[6].filled = 10;
                ShowMsg("ব্যতিক্রম! সম্পূর্ণ পূর্ণ 3d¹⁰ বেশি স্থিতিশীল। তাই 4s থেকে ১টি 3d তে গেল!", new Color(0.7f, 0.4f, 1f));
            } else {
                ShowMsg("✔ বিন্যাস সম্পূর্ণ!", Color.green);
            }
            // Only boxes 5 and 6 can change here, so only they are redrawn.
            UpdateBoxVisuals(5); UpdateBoxVisuals(6);
            GenerateNotation();
            master.PlaySFX(master.sfxSuccess);
        }

        // Generate electronic configuration string
        void GenerateNotation() {
            string notation = "";
            foreach (var box in orbitalBoxes) {
                // Boxes are listed in array order, with TextMeshPro sup tags for the counts.
                // Potassium, for example, ends with 4s<sup>1</sup>.
                if (box.filled > 0) notation += $"{box.name}<sup>{box.filled}</sup>  ";
            }
            txtNotation.text = string.IsNullOrEmpty(notation) ? "—" : notation;
            txtRemainingE.text = (targetZ - placedE).ToString();
        }

        void UpdateBoxVisuals(int i) {
            orbitalBoxes[i].txtCount.text = orbitalBoxes[i].filled.ToString();
            // The float cast avoids integer division, which would show 0 until a box was full.
            // Three electrons in a p box of 6 give 0.5.
            orbitalBoxes[i].imgFillBar.fillAmount = (float)orbitalBoxes[i].filled / orbitalBoxes[i].capacity;
        }

        void SetElement(int z) {
            targetZ = z;
            placedE = 0;
            foreach (var box in orbitalBoxes) box.filled = 0;
            for (int i = 0; i < orbitalBoxes.Length; i++) UpdateBoxVisuals(i);
            GenerateNotation();
            ShowMsg($"নিচ থেকে শুরু করো — {z} টি ইলেকট্রন বসাও।", Color.gray);
        }

        void ShowMsg(string t, Color c) { txtMsg.text = t; txtMsg.color = c; }
    }
}
