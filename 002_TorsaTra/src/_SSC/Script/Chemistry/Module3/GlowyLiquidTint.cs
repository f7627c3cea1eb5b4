using UnityEngine;

namespace _SSC.Script.Chemistry.Module3
{
    // ------------------------------------------------------------
    // ভিজ্যুয়াল স্তরবিন্যাস (layered/glowing look):
    //   ১) গ্লোয়িং বেস রঙ  <- আপনি এই রঙটিই ইনস্পেক্টরে সেট করবেন
    //   ২) সেই একই রঙের গাঢ় টোন -> নিচে/কিনারে ছায়াময় আভা
    //   ৩) উজ্জ্বল টোন -> উপরের মাঝবরাবর উজ্জ্বল আভা
    //   ৪–৬) মেনিস্কাস, ফ্রেজেল, স্ট্রিক → বেস রঙ থেকে তৈরি, সাদার দিকে ঝোঁকা হাইলাইট
    // ------------------------------------------------------------
    [ExecuteAlways]
    [RequireComponent(typeof(Renderer))]
    public class GlowyLiquidTint : MonoBehaviour
    {
        [Header("বেস রঙ থেকে বাকি সব রঙ তৈরি হয়")]
        [SerializeField] private Color baseColor = new Color(0.10f, 0.35f, 0.95f, 0.92f); // নীল

        [Header("প্রতিটি স্তর কতটা উজ্জ্বল/গাঢ় হবে")]
        [Range(0f, 1f)] [SerializeField] private float bottomDarken = 0.55f;  // নিচের অংশ
        [Range(1f, 3f)] [SerializeField] private float glowBrighten = 1.6f;    // গ্লোয়িং আভা
        /// <summary>
        /// Fraction of the blend from the base color toward white, from 0 to 1; a value of 1 turns
        /// the meniscus fully white.
        /// </summary>
        [Range(0f, 1f)] [SerializeField] private float meniscusWhiten = 0.55f; // বাঁকা কিনারা
        [Range(1f, 3f)] [SerializeField] private float fresnelBrighten = 1.4f; // পাশের কিনারা
        [SerializeField] private bool applyOnValidate = true;

        private Renderer _renderer;
        private Material _instance;

        private static readonly int LiquidColorId = Shader.PropertyToID("_LiquidColor");
        private static readonly int BottomColorId = Shader.PropertyToID("_BottomColor");
        private static readonly int GlowColorId = Shader.PropertyToID("_GlowColor");
        private static readonly int MeniscusColorId = Shader.PropertyToID("_MeniscusColor");
        private static readonly int FresnelColorId = Shader.PropertyToID("_FresnelColor");
        private static readonly int StreakColorId = Shader.PropertyToID("_StreakColor");

        private void OnEnable()
        {
            EnsureInstance();
            SetColor(baseColor);
        }

        /// <summary>
        /// Caches the renderer and a material copy once; returns with _instance still null if there
        /// is no renderer or material, which SetColor then treats as a no-op.
        /// </summary>
        private void EnsureInstance()
        {
            if (_renderer == null)
                _renderer = GetComponent<Renderer>();

            if (_renderer == null)
                return;

            if (_instance != null)
                return;

            // In play mode renderer.material already returns a per-renderer copy; in edit mode the
            // shared material is cloned so editing colors never touches the asset.
            Material sharedMat = Application.isPlaying
                ? _renderer.material
                : _renderer.sharedMaterial;

            if (sharedMat == null)
                return;

            _instance = Application.isPlaying
                ? _renderer.material
                : new Material(sharedMat);

            // Assigning the clone back as sharedMaterial keeps the edit-mode preview on the copy,
            // so later calls reuse it through the _instance check above.
            if (!Application.isPlaying)
                _renderer.sharedMaterial = _instance;
        }

        /// <summary>
        /// Stores the new base color even when no material is available yet, so the next OnEnable
        /// applies it.
        /// </summary>
        public void SetColor(Color newBaseColor)
        {
            baseColor = newBaseColor;

            EnsureInstance();

            if (_instance == null)
                return;

            // Alpha is dropped for the HSV split, so only hue, saturation and value drive the
            // derived layers; base alpha is handled separately below.
            Color.RGBToHSV(
                new Color(baseColor.r, baseColor.g, baseColor.b),
                out float h,
                out float s,
                out float v
            );

            // প্রতিটি স্তর সরাসরি আপনার বেস রঙ থেকেই —
            // কোনো নির্দিষ্ট নীল/রূপালী রঙ হার্ডকোড করা নেই
            Color bottom = Color.HSVToRGB(
                h,
                Mathf.Clamp01(s * 1.05f),
                v * (1f - bottomDarken)
            );

            // Example: v = 0.95 and glowBrighten = 1.6 gives 1.52, clamped to 1, so bright bases
            // saturate the glow at full value.
            Color glow = Color.HSVToRGB(
                h,
                Mathf.Clamp01(s * 0.85f),
                Mathf.Clamp01(v * glowBrighten)
            );

            // মেনিস্কাস: বেস রঙকে meniscusWhiten অনুপাতে সাদার দিকে টানা
            Color meniscus = Color.Lerp(baseColor, Color.white, meniscusWhiten);

            Color fresnel = Color.HSVToRGB(
                h,
                Mathf.Clamp01(s * 0.7f),
                Mathf.Clamp01(v * fresnelBrighten)
            );

            // Bottom is drawn slightly more opaque than the base: 0.92 + 0.03 = 0.95; a base alpha
            // above 0.97 pushes this past 1.
            bottom.a = baseColor.a + 0.03f;
            glow.a = 1f;
            meniscus.a = 1f;
            fresnel.a = 1f;

            // স্ট্রিকের রঙ: মেনিস্কাস রঙ আর সাদার মাঝামাঝি
            Color streak = Color.Lerp(meniscus, Color.white, 0.5f);

            // These property names must exist in the liquid shader; a missing name is ignored and
            // that layer keeps its old color.
            _instance.SetColor(LiquidColorId, baseColor);
            _instance.SetColor(BottomColorId, bottom);
            _instance.SetColor(GlowColorId, glow);
            _instance.SetColor(MeniscusColorId, meniscus);
            _instance.SetColor(FresnelColorId, fresnel);
            _instance.SetColor(StreakColorId, streak);
        }
    }
}
