/*
 * Drives an interactive mole-concept panel: the dropdown picks a substance and the slider sets an
 * amount in moles, and every change reruns Refresh to recompute mass, particle count, gas volume,
 * a TEXDraw equation and the bar fills. Substance data comes from
 * MoleCountMathController.Substances through the Indices lookup, and all text goes through
 * MoleCountMathController.Set. Start wires the listeners once, and ResetLab restores defaults
 * before refreshing.
 */
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WellaLio.Chemistry.ChapterSix
{
    public class MoleConceptLab : MonoBehaviour
    {
        public TMP_Dropdown substance;
        public Slider amount;
        public TMP_Text amountLabel, explanation, massLabel, countLabel, volumeLabel, feedback;
        public TEXDraw equation;
        public Image[] particles;
        public Image massFill, gasFill;
        public Button reset, compare, equalCount, equalMass;
        public GameObject comparison;
        /// <summary>
        /// Maps each dropdown position to an index in MoleCountMathController.Substances, so the
        /// dropdown may have no more options than this array has entries.
        /// </summary>
        public int[] Indices = { 10, 0, 1, 2, 3, 5 };
        bool bound;

        public double Moles { get { return amount.value; } }
        /// <summary>
        /// Grams from moles times the selected substance's mass field, e.g. 2 mol with mass 32
        /// gives 64.
        /// </summary>
        public double Mass { get { return Moles * MoleCountMathController.Substances[Indices[substance.value]].mass; } }
        public bool Comparing { get; private set; }

        static void Text(TMP_Text t, string s) { MoleCountMathController.Set(t, s); }

        void Start()
        {
            // The bound flag keeps the listeners from being added twice if Start runs again.
            if (bound) return;
            bound = true;
            substance.onValueChanged.AddListener(_ => Refresh());
            amount.onValueChanged.AddListener(_ => Refresh());
            reset.onClick.AddListener(ResetLab);
            compare.onClick.AddListener(() => { Comparing = !Comparing; comparison.SetActive(Comparing); });
            equalCount.onClick.AddListener(() => Text(feedback, "সঠিক! সমান মোল মানে সমান সংখ্যক নির্দিষ্ট কণা।"));
            equalMass.onClick.AddListener(() => Text(feedback,  "আবার ভাবো: এক মোল H2-এর ভর ২ গ্রাম, O2-এর ভর ৩২ গ্রাম।"));
            Refresh();
        }

        public void ResetLab()
        {
            // SetValueWithoutNotify keeps the listeners from firing for each reset value; the
            // single Refresh at the end updates everything once both are restored.
            amount.SetValueWithoutNotify(1);
            substance.SetValueWithoutNotify(0);
            Comparing = false;
            comparison.SetActive(false);
            Text(feedback, "");
            Refresh();
        }

        public void Refresh()
        {
            var s = MoleCountMathController.Substances[Indices[substance.value]];
            double n = Moles;
            string nn = MoleCountMathController.Number(n);
            Text(amountLabel, "পরিমাণ: " + nn + " মোল");
            Text(massLabel, "ভর = " + MoleCountMathController.Number(Mass) + " গ্রাম");
            Text(countLabel, s.entity + " সংখ্যা = " + nn + " × ৬.০২৩ × ১০²³");
            // Only substances flagged as gas get a volume, at 22.4 litres per mole.
            Text(volumeLabel, s.gas ? "প্রমাণ অবস্থায় আয়তন = " + MoleCountMathController.Number(n * 22.4) + " লিটার" : "এটি এখানে গ্যাস নয়; ২২.৪ লিটার/মোল প্রযোজ্য নয়।");
            Text(explanation, "এক ডজন মানে ১২টি; এক মোল মানে ৬.০২৩ × ১০²³টি নির্দিষ্ট কণা।\n" + s.name + "-এর ক্ষেত্রে সেই কণা হলো " + s.entity + "।\nনিচের চিত্রটি অনুপাতের মডেল; প্রতিটি দৃশ্যমান ঘর ০.১ মোল বোঝায়।");
            equation.text = "$n=" + ChapterSixMathEngine.Tex(n) + ",\\quad N=nN_A,\\quad m=nM$";
            for (int i = 0; i < particles.Length; i++)
            {
                // Each cell reuses the reset button's sprite as a horizontally filled bar.
                particles[i].sprite = reset.GetComponent<Image>().sprite;
                particles[i].type = Image.Type.Filled; particles[i].fillMethod = Image.FillMethod.Horizontal; particles[i].fillOrigin = 0;
                // Each cell stands for 0.1 mol: for n = 0.35, n × 10 − i leaves cells 0–2 full,
                // cell 3 half filled and the rest empty.
                particles[i].fillAmount = Mathf.Clamp01((float)(n * 10 - i));
                particles[i].color = new Color(0.1f, 0.85f, .85f);
            }
            // A mass of 175.5 g fills the bar completely.
            massFill.fillAmount = (float)(Mass / 175.5);
            // Hides the gas bar's parent for non-gas substances; a full bar corresponds to 3 mol.
            gasFill.transform.parent.gameObject.SetActive(s.gas);
            gasFill.fillAmount = (float)(n / 3d);
        }
    }
}
