using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using _SSC.Script.Chemistry.Module1;

namespace _TALTANOR.Script.Chemistry.Module1
{
    /// <summary>
    /// Drives one antacid reaction: Acidic goes to Reacting goes to Calm, and only SetAcidicState
    /// returns it to Acidic. Every visual reference is optional and null-checked.
    /// </summary>
    public class StomachController : MonoBehaviour
    {
        public enum State
        {
            Acidic,
            Reacting,
            Calm
        }

        [Header("--- Visual References ---")]
        public Renderer waterRenderer;
        public Transform stomachTransform;

        [Header("--- Specific Spawn Points ---")]
        public Transform surfaceSpawnPoint;   // Boiling-এর জন্য (উপরে থাকবে)
        public Transform reactionSpawnPoint;  // Dissolving & Magic-এর জন্য (একই জায়গায় হবে)

        [Header("--- Particle Systems (3 Types) ---")]
        public ParticleSystem boilingParticles;    // বুদবুদ (Surface)
        public ParticleSystem dissolvingParticles; // গুঁড়ো গুঁড়ো (Smoke)
        public ParticleSystem magicParticles;      // নতুন অণু তৈরি (Existing)

        [Header("--- Colors (Liquid) ---")]
        public Color acidicColor = new Color(0.8f, 0.2f, 0.1f, 0.8f);
        public Color calmColor = new Color(0.2f, 0.8f, 0.8f, 0.8f);

        [Header("--- Audio ---")]
        public AudioSource audioSource;
        public AudioClip fizzSound;
        public AudioClip burpSound;

        // Fizz সাউন্ড শুরু হওয়ার কত সেকেন্ড পরে Burp বাজবে
        [Tooltip("🚨 NEW — ট্যাবলেট ড্রপ করে fizz সাউন্ড বাজার কত সেকেন্ড পরে burp সাউন্ড বাজবে। ভিজ্যুয়াল reactionDuration-এর সাথে এর কোনো সম্পর্ক নেই — সম্পূর্ণ independent, নিজে থেকেই টাইমিং ঠিক রাখে।")]
        public float burpDelay = 3f;

        [Header("--- Animation Settings ---")]
        public float reactionDuration = 3f;
        public float wobbleIntensity = 0.15f;
        public float wobbleSpeed = 25f;

        [Header("--- 🚨 NEW: pH ও অবস্থা ব্যাজ (ঐচ্ছিক, সব null-safe) ---")]
        [Tooltip("'উচ্চ অম্লতা (pH 1.5)' — এই টেক্সট")]
        public TMP_Text currentStateText;
        [Tooltip("DANGER/SAFE ব্যাজের ব্যাকগ্রাউন্ড Image — রং বদলায়")]
        public Image stateBadgeBackground;
        [Tooltip("ব্যাজের ভেতরের 'DANGER'/'SAFE' লেখা")]
        public TMP_Text stateBadgeText;
        [Tooltip("০-১৪ এর pH বার — RectTransform")]
        public RectTransform phScaleBar;
        [Tooltip("বার-এর উপর চলমান indicator — অবশ্যই phScaleBar-এর CHILD হতে হবে")]
        public RectTransform phIndicator;

        [Header("--- 🚨 NEW: pH সেটিংস ---")]
        public float phMin;
        public float phMax = 14f;
        [Tooltip("শুরুর বিপজ্জনক pH")]
        public float acidicPH = 1.5f;
        [Tooltip("TriggerNeutralization() প্যারামিটার ছাড়া কল করলে এই pH-এ পৌঁছাবে")]
        public float calmPH = 4.5f;
        public Color dangerBadgeColor = new Color(0.82f, 0.16f, 0.16f);
        public Color safeBadgeColor = new Color(0.16f, 0.68f, 0.36f);
        public string dangerBadgeWord = "DANGER";
        public string safeBadgeWord = "SAFE";
        [Tooltip("{0} = pH ভ্যালু")]
        public string dangerStateFormat = "উচ্চ অম্লতা (pH {0:F1})";
        public string safeStateFormat = "স্বাভাবিক অম্লতা (pH {0:F1})";

        [Header("--- 🚨 NEW: মাইক্রোস্কোপিক বিক্রিয়া ভিউ (ঐচ্ছিক) ---")]
        [Tooltip("অ্যাসাইন করা থাকলে, কোন নির্দিষ্ট অ্যান্টাসিড ব্যবহার হয়েছে জানার সাথে সাথেই এটার PlayReaction(type) কল হবে — নিজে থেকেই সেই অ্যান্টাসিডের নিজস্ব আণবিক-স্তরের বিক্রিয়া অ্যানিমেট করবে।")]
        public MicroscopicReactionView microscopicView;

        /// <summary>
        /// Only an Acidic state accepts a new tablet, so drops made while Reacting or Calm are
        /// ignored until a reset.
        /// </summary>
        public State currentState { get; private set; }

        private Vector3 baseScale;
        private Coroutine reactionCoroutine;
        private Coroutine burpCoroutine;
        /// <summary>
        /// Holds the last pH shown, so a reaction starts from whatever pH the visuals last
        /// displayed.
        /// </summary>
        private float _currentPH;

        /// <summary>
        /// Caching the property ID avoids a string lookup every frame. _BaseColor is the URP Lit
        /// colour property.
        /// </summary>
        private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");

        /// <summary>
        /// Captures the resting scale before any wobble, because every later scale write is an
        /// offset from it.
        /// </summary>
        void Start()
        {
            if (stomachTransform)
                baseScale = stomachTransform.localScale;

            if (boilingParticles && surfaceSpawnPoint)
                boilingParticles.transform.position = surfaceSpawnPoint.position;

            if (dissolvingParticles && reactionSpawnPoint)
                dissolvingParticles.transform.position = reactionSpawnPoint.position;

            if (magicParticles && reactionSpawnPoint)
                magicParticles.transform.position = reactionSpawnPoint.position;

            // Start also paints the initial acidic visuals, so the scene opens in the danger
            // state.
            SetAcidicState();
        }

        // Drag & Drop থেকে ডাকার ইন্টারফেস (default = calmPH)
        public void TriggerNeutralization()
        {
            TriggerNeutralization(calmPH);
        }

        /// <summary>
        /// 🚨 NEW: কোন নির্দিষ্ট pH-এ পৌঁছাবেন নির্ধারণ করে দিন। বর্তমান pH থেকে এই টার্গেট পর্যন্ত
        /// LERP করে pH বদলাবে — চেম্বারের ভিজ্যুয়াল নিউট্রালাইজেশনও একই অনুপাত ফলো করবে।
        /// </summary>
        public void TriggerNeutralization(float targetPH)
        {
            // Returning early here also ignores a second drop made mid-reaction, so the running
            // coroutine is never restarted.
            if (currentState != State.Acidic) return;

            if (reactionCoroutine != null) StopCoroutine(reactionCoroutine);
            reactionCoroutine = StartCoroutine(ReactionRoutine(targetPH));
        }

        // 🚨 NEW — সাধারণ নিউট্রালাইজেশন চালায়, তারপর নির্দিষ্ট অ্যান্টাসিডের মাইক্রোস্কোপিক বিক্রিয়া দেখায়।
        public void TriggerNeutralization(AntacidType type)
        {
            // The microscopic view plays even when the guard above ignored the drop, for example
            // during a reaction.
            TriggerNeutralization(calmPH);

            if (microscopicView != null)
                microscopicView.PlayReaction(type);
        }

        /// <summary>
        /// Colour, wobble and pH share one t from 0 to 1 over reactionDuration. A zero duration
        /// skips the loop and jumps straight to the final state.
        /// </summary>
        IEnumerator ReactionRoutine(float targetPH)
        {
            currentState = State.Reacting;

            // 1. Turn off Boiling
            if (boilingParticles) boilingParticles.Stop();

            // 2. Turn on Dissolving & Magic particles
            if (dissolvingParticles) dissolvingParticles.Play();
            if (magicParticles) magicParticles.Play();

            // 3. Play fizz sound immediately (ট্যাবলেট পড়ার সাথে সাথেই)
            if (audioSource && fizzSound) audioSource.PlayOneShot(fizzSound);

            // 4. Play burp sound after a set delay (burpDelay tooltip দেখুন) — independent of animation
            if (burpCoroutine != null) StopCoroutine(burpCoroutine);
            // Burp timing runs on its own coroutine, so it can fire after the visual reaction
            // ends. Only a reset cancels it.
            burpCoroutine = StartCoroutine(PlayBurpAfterDelay(burpDelay));

            float elapsed = 0f;
            float startPH = _currentPH;

            while (elapsed < reactionDuration)
            {
                elapsed += Time.deltaTime;
                // The final frame can push t slightly past 1. Color.Lerp and Mathf.Lerp clamp, and
                // the cleanup below writes exact end values anyway.
                float t = elapsed / reactionDuration;

                SetLiquidColor(Color.Lerp(acidicColor, calmColor, t));

                if (stomachTransform)
                {
                    // The wobble amplitude fades linearly to zero. With intensity 0.15 at t = 0.5,
                    // each axis swings at most ±0.075.
                    float currentWobble = 1.0f - t;
                    float shakeX = Mathf.Sin(Time.time * wobbleSpeed) * wobbleIntensity * currentWobble;
                    float shakeZ = Mathf.Cos(Time.time * wobbleSpeed) * wobbleIntensity * currentWobble;
                    // Y moves opposite to X and Z, so the stomach squashes instead of growing
                    // uniformly.
                    stomachTransform.localScale = new Vector3(baseScale.x + shakeX, baseScale.y - shakeZ, baseScale.z + shakeX);
                }

                // 🚨 NEW — একই t দিয়ে pH-ও শুরুর pH থেকে targetPH পর্যন্ত চলে,
                // সাথে ব্যাজ/indicator/রং WHILE reacting।
                ApplyPHVisuals(Mathf.Lerp(startPH, targetPH, t), t);

                yield return null;
            }

            // 5. Cleanup
            if (stomachTransform) stomachTransform.localScale = baseScale;
            // Setting calmColor directly removes any rounding left from the last lerp frame.
            SetLiquidColor(calmColor);

            if (dissolvingParticles) dissolvingParticles.Stop();
            if (magicParticles) magicParticles.Stop();

            // boilingParticles already stays stopped (never re-started after neutralisation)

            // 🚨 NEW — settled state reports the requested target pH
            ApplyPHVisuals(targetPH, 1f);

            // Calm is set last, so the state stays Reacting for the whole animation.
            currentState = State.Calm;
        }

        IEnumerator PlayBurpAfterDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            if (audioSource && burpSound) audioSource.PlayOneShot(burpSound);
            // Clearing the handle lets SetAcidicState skip stopping a coroutine that has already
            // finished.
            burpCoroutine = null;
        }

        /// <summary>
        /// Resets the scene to its starting look. It is safe to call at any time, including
        /// mid-reaction, and each stopped coroutine is also cleared.
        /// </summary>
        public void SetAcidicState()
        {
            if (reactionCoroutine != null) StopCoroutine(reactionCoroutine);
            if (burpCoroutine != null)
            {
                StopCoroutine(burpCoroutine);
                burpCoroutine = null;
            }
            currentState = State.Acidic;

            if (stomachTransform) stomachTransform.localScale = baseScale;
            SetLiquidColor(acidicColor);

            // Reset Particles state
            if (boilingParticles && !boilingParticles.isPlaying) boilingParticles.Play();
            if (dissolvingParticles && dissolvingParticles.isPlaying) dissolvingParticles.Stop();
            if (magicParticles && magicParticles.isPlaying) magicParticles.Stop();

            // 🚨 NEW — initial danger state (acidic pH, full red ratio)
            ApplyPHVisuals(acidicPH, 0f);
        }

        // 🚨 NEW — একসাথে pH-টা, ব্যাজের অবস্থা (লাল ↔ সবুজ), ভেতরের লেখা, টেক্সট, indicator সব
        // আপডেট করে — বিক্রিয়ার সময় এবং settled state-এ দুই জায়গা থেকেই ডাকা হয়।
        private void ApplyPHVisuals(float ph, float colorBlend)
        {
            // The pH is stored even without UI, so the next reaction starts from the value last
            // applied.
            _currentPH = ph;
            SetPHIndicatorPosition(ph);

            // 🚨 NEW — colorBlend 1 means truly calm (neutralised)
            bool calm = colorBlend >= 1f;
            if (stateBadgeBackground)
                stateBadgeBackground.color = Color.Lerp(dangerBadgeColor, safeBadgeColor, colorBlend);
            if (stateBadgeText)
                stateBadgeText.text = calm ? safeBadgeWord : dangerBadgeWord;
            if (currentStateText)
                currentStateText.text = Utilities.TextRenderSystem.MultiLangText.Process(string.Format(calm ? safeStateFormat : dangerStateFormat, ph));
        }

        private void SetLiquidColor(Color color)
        {
            if (waterRenderer)
                waterRenderer.material.SetColor(BaseColorId, color);
        }

        // 🚨 NEW — চলমান indicator-এর X অবস্থান pH-এর সাথে লাইনে লাইনে (phScaleBar-এর নিজস্ব
        // RectTransform-এর rect.xMin/xMax-এর ভেতর)। যেকোনো একটি null হলে কিছুই করে না।
        private void SetPHIndicatorPosition(float ph)
        {
            if (phScaleBar == null || phIndicator == null) return;
            // InverseLerp clamps, so a pH outside the range from phMin to phMax pins the indicator
            // to an end of the bar. For example, with 0 to 14, pH 7 sits at the middle.
            float t = Mathf.InverseLerp(phMin, phMax, ph);
            Rect r = phScaleBar.rect;
            Vector2 anchored = phIndicator.anchoredPosition;
            // This works because the indicator is a child of the bar and therefore shares its
            // local space with rect.xMin and xMax.
            anchored.x = Mathf.Lerp(r.xMin, r.xMax, t);
            phIndicator.anchoredPosition = anchored;
        }
    }
}
