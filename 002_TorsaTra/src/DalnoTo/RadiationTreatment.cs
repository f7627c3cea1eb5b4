/*
 * Runs a timed treatment animation. Pressing inject starts one coroutine that plays the gamma
 * particle effect, shrinks the tumour transform from its recorded starting scale to zero and
 * drains the optional health bar over treatSeconds, then shows the done message. Awake records the
 * starting scale. OnEnable wires the buttons and resets the scene. ResetScene stops any running
 * coroutine and restores the scale, the bar, the message and the button. The _running handle is
 * shared by these methods and keeps at most one treatment running at a time.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;
using Utilities.UI;

namespace DalnoTo
{
    /// <summary>
    /// মডিউল ৯ - স্টেশন ৪ : ক্যান্সার ও রেডিওআইসোটোপ থেরাপি
    /// ====================================================
    /// উদ্দেশ্য:
    ///   I-131 insert করুন - নীল গামা রশ্মি ক্যান্সার কোষ ধ্বংস করে।
    ///
    /// cancerMass ধীরে ছোট হয়ে শেষে মিলিয়ে যায় (localScale collapse),
    /// গামা burst = ParticleSystem।
    /// </summary>
    public class RadiationTreatment : MonoBehaviour
    {
        [Header("Controls")]
        [SerializeField] private Button injectButton;
        [SerializeField] private Button resetButton;

        [Header("Effects & target")]
        [Tooltip("নীল গামা রশ্মির ParticleSystem")]
        [SerializeField] private ParticleSystem gammaBurst;
        [Tooltip("যে টিউমার/ক্যান্সার mass ছোট হয়ে মিলিয়ে যাবে")]
        [SerializeField] private Transform cancerMass;
        [Tooltip("টিউমারের 'health' bar (Image Type = Filled) — ঐচ্ছিক")]
        [SerializeField] private Image healthFill;
        [SerializeField] private TMP_Text messageText;

        [Header("Timing & copy")]
        [SerializeField] private float treatSeconds = 3.5f;
        [SerializeField, TextArea] private string msgInjecting =
            "I-131 ইনজেক্ট করা হলো — নীল গামা রশ্মি থাইরয়েডের ক্যান্সার কোষ ধ্বংস করছে...";
        [SerializeField, TextArea] private string msgDone =
            "✔ থাইরয়েড ক্যান্সার নিয়ন্ত্রণে! এটাই তেজস্ক্রিয় আইসোটোপের চিকিৎসা-ব্যবহার।";
        [SerializeField, TextArea] private string msgIdle =
            "রোগীর থাইরয়েড ফুলে আছে। I-131 ইনজেক্ট করতে বাটনে চাপ দাও।";

        /// <summary>
        /// Captured once in Awake, before any shrinking, so every reset restores the size set in
        /// the scene; if cancerMass is unassigned it stays Vector3.zero.
        /// </summary>
        private Vector3 _cancerStartScale;
        /// <summary>
        /// Non-null only while TreatRoutine runs; StartTreatment checks it to ignore repeat
        /// presses, and ResetScene uses it to stop the coroutine.
        /// </summary>
        private Coroutine _running;

        private void Awake()
        {
            if (cancerMass != null) _cancerStartScale = cancerMass.localScale;
        }

        private void OnEnable()
        {
            if (injectButton) injectButton.onClick.AddListener(StartTreatment);
            if (resetButton) resetButton.onClick.AddListener(ResetScene);
            // Resetting on each enable clears any leftover _running handle and returns the tumour,
            // bar, message and button to their idle state.
            ResetScene();
        }

        private void OnDisable()
        {
            if (injectButton) injectButton.onClick.RemoveListener(StartTreatment);
            if (resetButton) resetButton.onClick.RemoveListener(ResetScene);
        }

        public void StartTreatment()
        {
            // A press during a running treatment does nothing.
            if (_running != null) return;
            _running = StartCoroutine(TreatRoutine());
        }

        private IEnumerator TreatRoutine()
        {
            // The button stays disabled for the whole treatment; only ResetScene turns it back on.
            if (injectButton) injectButton.interactable = false;
            if (messageText) messageText.text = msgInjecting.Process();
            if (gammaBurst) gammaBurst.Play();
            AudioManager.Whoosh();

            float t = 0f;
            while (t < treatSeconds)
            {
                t += Time.deltaTime;
                // k is the elapsed fraction clamped to 0..1; with treatSeconds 3.5 at t = 1.75, k
                // = 0.5, so the mass is at half its start scale and the bar is half full.
                float k = Mathf.Clamp01(t / treatSeconds);
                if (cancerMass)
                    cancerMass.localScale = Vector3.Lerp(_cancerStartScale, Vector3.zero, k);
                if (healthFill) healthFill.fillAmount = 1f - k;
                yield return null;
            }

            // Setting the final values here also covers treatSeconds of zero or less, where the
            // loop body never runs.
            if (gammaBurst) gammaBurst.Stop();
            if (cancerMass) cancerMass.localScale = Vector3.zero;
            if (healthFill) healthFill.fillAmount = 0f;
            if (messageText) messageText.text = msgDone.Process();

            AudioManager.Success();
            // Clearing the handle lets a later press run again, lerping from the recorded start
            // scale.
            _running = null;
        }

        /// <summary>Reset (এবং 'OnEnable'-এ) tumor full size-এ ফিরে আসে</summary>
        public void ResetScene()
        {
            // The coroutine is stopped first so it cannot overwrite the restored values on its
            // next frame.
            if (_running != null) { StopCoroutine(_running); _running = null; }
            if (gammaBurst) gammaBurst.Stop();
            if (cancerMass) cancerMass.localScale = _cancerStartScale;
            if (healthFill) healthFill.fillAmount = 1f;
            if (messageText) messageText.text = msgIdle.Process();
            if (injectButton) injectButton.interactable = true;
        }
    }
}
