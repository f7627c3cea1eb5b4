using UnityEngine;
using System.Collections.Generic;

namespace _TALTANOR.Script.Chemistry.Module3
{
    /// <summary>
    /// তীরগুলোর উপর একটা আলোকিত "তাপ স্রোত" চালায়। রঙ তাপীয় ফ্লো-এর দিক দেখায়
    /// (নীল=শোষণ, কমলা=মুক্তি), আর opacity ধীরে ধীরে লক্ষ্য মানের দিকে fade in/out হয়।
    /// </summary>
    public class EnergyFlowSideFX : MonoBehaviour
    {
        /// <summary>
        /// Property IDs are resolved once per class so the per-frame updates below don't hash
        /// shader property names again.
        /// </summary>
        private static readonly int FlowColorId = Shader.PropertyToID("_FlowColor");
        private static readonly int CoreColorId = Shader.PropertyToID("_CoreColor");
        private static readonly int FlowSpeedId = Shader.PropertyToID("_FlowSpeed");
        private static readonly int OpacityId = Shader.PropertyToID("_Opacity");

        /// <summary>
        /// একটা তীর → একটা LineRenderer + সেই নির্দিষ্ট তীরের জন্য আলাদা একটা বেস গতি।
        /// </summary>
        [System.Serializable]
        public class FlowArrow
        {
            [Tooltip("এই তীরের LineRenderer — পয়েন্টগুলো বাইরের প্রান্ত থেকে বিকারের প্রান্তের দিকে আঁকো")]
            public LineRenderer line;
            [Tooltip("এই তীরের নিজস্ব বেস গতি — বড় মান = দ্রুত ছুটে চলা বিন্দু")]
            public float baseSpeed = 1.2f;
        }

        [Header("তীরসমূহ")]
        [SerializeField] private List<FlowArrow> arrows = new List<FlowArrow>();

        [Header("রঙ")]
        [SerializeField] private Color endoColor = new Color(0.35f, 0.75f, 1f, 1f);
        [SerializeField] private Color exoColor  = new Color(1f, 0.55f, 0.25f, 1f);
        [SerializeField] private Color coreColor = new Color(1f, 0.96f, 0.8f, 1f);

        [Header("ফেড ইন/আউট")]
        [Tooltip("প্রতি সেকেন্ডে opacity কতটা বদলাবে — বড় মান = দ্রুত fade")]
        [SerializeField] private float fadeSpeed = 2.5f;

        private float _targetOpacity;
        private float _currentOpacity;
        private bool _isEndothermic;
        private MaterialPropertyBlock _mpb;

        private void Awake()
        {
            // One block is reused for every arrow; each arrow first reads its own block into it,
            // so the block carries no values from one arrow to the next.
            _mpb = new MaterialPropertyBlock();
        }

        private void Start()
        {
            // Pushes the starting state at once, so the streams begin at zero opacity instead of
            // showing the material's own values until the first Update.
            ApplyToAllArrows();
        }

        /// <summary>
        /// তাপ শোষণ (তাপগ্রাহী) নাকি মুক্তি ঘটছে, আর স্রোত কতটা দৃশ্যমান হবে (0..1) তা ঠিক করে।
        /// </summary>
        public void SetFlowState(bool isEndothermic, float intensity01)
        {
            _isEndothermic = isEndothermic;
            // Only the target changes here; Update eases the visible opacity toward it, so
            // switching direction recolours at once while brightness fades.
            _targetOpacity = Mathf.Clamp01(intensity01);
        }

        /// <summary>
        /// স্রোতটাকে ধীরে ধীরে fade out করে।
        /// </summary>
        public void Hide()
        {
            _targetOpacity = 0f;
        }

        private void Update()
        {
            // With no arrows the fade is not advanced either, so opacity stays where it was until
            // arrows are added.
            if (arrows.Count == 0) return;
            // With fadeSpeed 2.5, going from 0 to 1 takes 0.4 seconds, and the value never
            // overshoots the target.
            _currentOpacity = Mathf.MoveTowards(_currentOpacity, _targetOpacity, fadeSpeed * Time.deltaTime);
            ApplyToAllArrows();
        }

        private void ApplyToAllArrows()
        {
            Color flowColor = _isEndothermic ? endoColor : exoColor;
            // The sign flips the speed fed to the shader, so absorbed heat runs one way along the
            // line and released heat runs the other way.
            float dirSign = _isEndothermic ? 1f : -1f;
            for (int i = 0; i < arrows.Count; i++)
            {
                LineRenderer lr = arrows[i].line;
                // Empty slots in the list are skipped, so one unassigned arrow does not stop the
                // others from updating.
                if (lr == null) continue;
                lr.GetPropertyBlock(_mpb);
                _mpb.SetColor(FlowColorId, flowColor);
                _mpb.SetColor(CoreColorId, coreColor);
                _mpb.SetFloat(FlowSpeedId, arrows[i].baseSpeed * dirSign);
                _mpb.SetFloat(OpacityId, _currentOpacity);
                lr.SetPropertyBlock(_mpb);
            }
        }
    }
}
