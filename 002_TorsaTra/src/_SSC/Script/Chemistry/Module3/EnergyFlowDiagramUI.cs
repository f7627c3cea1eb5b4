/*
 * Switches a three-node heat-flow diagram between endothermic and exothermic display through one
 * call, SetReactionType. That call picks one colour for the environment icons and both arrows, and
 * mirrors the arrows for exothermic. It then fills the labels from one of two sets of Inspector
 * strings, passing each through MultiLangText.Process before assigning it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Utilities.TextRenderSystem;

namespace _SSC.Script.Chemistry.Module3
{
    public class EnergyFlowDiagramUI : MonoBehaviour
    {
        [Header("নোড আইকন")]
        [SerializeField] private Image environmentLeftIcon;
        [SerializeField] private Image reactionIcon;
        [SerializeField] private Image environmentRightIcon;

        [Header("তীর (arrows) — ডিফল্টে ভেতরের দিকে (এন্ডোথার্মিক পোজ)")]
        [SerializeField] private Image arrowLeft;
        [SerializeField] private Image arrowRight;

        [Header("লেবেল")]
        [SerializeField] private TMP_Text leftNodeLabel;
        [SerializeField] private TMP_Text reactionNodeLabel;
        [SerializeField] private TMP_Text rightNodeLabel;
        [SerializeField] private TMP_Text arrowLeftLabel;
        [SerializeField] private TMP_Text arrowRightLabel;

        [Header("রঙ")]
        [SerializeField] private Color endoColor = new Color(0.35f, 0.75f, 1f);
        [SerializeField] private Color exoColor = new Color(1f, 0.55f, 0.25f);

        [Header("কপি (বাংলা) — এন্ডোথার্মিক")]
        [SerializeField] private string endoLeftNode = "পরিবেশ\n(বায়ু, পাত্র, যন্ত্রপাতি)";
        [SerializeField] private string endoRightNode = "পরিবেশ ঠান্ডা হচ্ছে";
        [SerializeField] private string endoArrowLabel = "তাপ শোষিত হচ্ছে";

        [Header("কপি (বাংলা) — এক্সোথার্মিক")]
        [SerializeField] private string exoLeftNode = "পরিবেশ\n(বায়ু, পাত্র, যন্ত্রপাতি)";
        [SerializeField] private string exoRightNode = "পরিবেশ গরম হচ্ছে";
        [SerializeField] private string exoArrowLabel = "তাপ নির্গত হচ্ছে";

        /// <summary>
        /// Every UI reference is checked before use, so any of them may be left unassigned without
        /// an error.
        /// </summary>
        public void SetReactionType(bool isEndothermic, string reactionFormulaLabel)
        {
            Color c = isEndothermic ? endoColor : exoColor;

            if (environmentLeftIcon) environmentLeftIcon.color = c;
            if (environmentRightIcon) environmentRightIcon.color = c;
            if (arrowLeft) arrowLeft.color = c;
            if (arrowRight) arrowRight.color = c;

            // An x scale of -1 mirrors the arrow image horizontally. The scale is set absolutely,
            // not multiplied, so repeated calls with the same flag keep the same direction.
            if (arrowLeft) arrowLeft.rectTransform.localScale = new Vector3(isEndothermic ? 1f : -1f, 1f, 1f);
            if (arrowRight) arrowRight.rectTransform.localScale = new Vector3(isEndothermic ? 1f : -1f, 1f, 1f);

            if (leftNodeLabel) leftNodeLabel.text = MultiLangText.Process(isEndothermic ? endoLeftNode : exoLeftNode);
            if (rightNodeLabel) rightNodeLabel.text = MultiLangText.Process(isEndothermic ? endoRightNode : exoRightNode);
            if (arrowLeftLabel) arrowLeftLabel.text = MultiLangText.Process(isEndothermic ? endoArrowLabel : exoArrowLabel);
            if (arrowRightLabel) arrowRightLabel.text = MultiLangText.Process(isEndothermic ? endoArrowLabel : exoArrowLabel);

            // The formula is wrapped in parentheses on a second line under a fixed title. A null
            // formula leaves empty parentheses, since string concatenation treats null as empty.
            if (reactionNodeLabel)
                reactionNodeLabel.text = MultiLangText.Process("রাসায়নিক প্রতিক্রিয়া\n(" + reactionFormulaLabel + ")");
        }
    }
}
