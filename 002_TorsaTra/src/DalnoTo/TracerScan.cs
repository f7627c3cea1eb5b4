/*
 * Runs a one-way scan animation in three steps: apply, then scan, then optionally reset.
 * ApplyFertiliser sets _applied and makes the scan button usable. StartScan runs ScanRoutine,
 * which over scanSeconds fills tracerPath from 0 to 1 and moves scannerSweep up by sweepTravel
 * from its resting position. ResetScene stops any running scan and returns every visual and button
 * to the idle state. _applied and _running are the shared state that decide when a scan may start.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace DalnoTo
{
    /// <summary>
    /// TracerScan — ট্রেসার থিয়োরি গেম। ⭐
    ///
    /// শিক্ষা-উদ্দেশ্য (উদাহরণ লতা গাছ):
    ///   • রেডিওআইসোটোপ P-32 শিকড়ে প্রয়োগ করা হয়।
    ///   • এখন স্ক্যানের সময় দেখো — তেজস্ক্রিয় P-32 শিকড়
    ///     থেকে কাণ্ড বেয়ে পাতায় উঠছে।
    ///   • স্ক্যাননোট: ট্রেসার চিহ্নিত পদার্থ (radioisotope) ব্যবহার করে
    ///     কোনো অণুর গতিপথ অনুসরণ করার পদ্ধতি = Tracer Technique।
    ///
    /// ভিজ্যুয়াল:
    ///   • "scanner" লাইন নিচের দিক থেকে উপরে যায়।
    ///   • scanner যত উপরে ওঠে, tracerPath (Image Filled) তত পূর্ণ হয়
    ///     — তেজস্ক্রিয়তার কল্পনা।
    /// </summary>
    public class TracerScan : MonoBehaviour
    {
        [Header("Controls")]
        [SerializeField] private Button applyButton;   // P-32 সার প্রয়োগ করো
        [SerializeField] private Button scanButton;    // স্ক্যান শুরু করো
        [SerializeField] private Button resetButton;   // রিসেট

        [Header("Visuals")]
        [SerializeField] private GameObject rootGlow;       // সার প্রয়োগের পর শিকড় জ্বল-জ্বল
        [SerializeField, Tooltip("গাছের কাণ্ড বরাবর tracer path (Image Type = Filled)")] private Image tracerPath;
        [SerializeField, Tooltip("উপরে উঠতে থাকা scan line (ঐচ্ছিক)")] private RectTransform scannerSweep;
        [SerializeField] private float sweepTravel = 300f;        // পিক্সেলে উপরে যাওয়ার দূরত্ব
        [SerializeField] private TMP_Text messageText;

        [Header("Timing & copy")]
        [SerializeField] private float scanSeconds = 2.5f;
        [SerializeField, TextArea] private string msgIdle      = "জমিতে পোকা/পুষ্টির সমস্যা। শিকড়ে P-32 যুক্ত সার প্রয়োগ করো।";
        [SerializeField, TextArea] private string msgApplied   = "P-32 সার প্রয়োগ হয়েছে। এবার স্ক্যান করে দেখো ফসফরাস কোথায় যাচ্ছে।";
        [SerializeField, TextArea] private string msgScanning  = "স্ক্যানিং... তেজস্ক্রিয় P-32 শিকড় থেকে পাতা পর্যন্ত উঠছে (ট্রেসার)।";
        [SerializeField, TextArea] private string msgDone      = "✔ দেখা গেল গাছ কীভাবে ফসফরাস শোষণ করে — এটাই ট্রেসার টেকনিক!";

        private bool      _applied;
        private Coroutine _running;
        /// <summary>
        /// Resting position of the sweep, read once in Awake; every sweep position is this plus a
        /// vertical offset, so ResetScene can put the sweep back exactly.
        /// </summary>
        private Vector2   _sweepStart;

        private void Awake()
        {
            // Awake runs before OnEnable, so the first ResetScene call already has the real start
            // position.
            if (scannerSweep != null) _sweepStart = scannerSweep.anchoredPosition;
        }

        private void OnEnable()
        {
            // The same method groups are removed in OnDisable, so disabling and re-enabling the
            // component does not add duplicate handlers.
            if (applyButton) applyButton.onClick.AddListener(ApplyFertiliser);
            if (scanButton)  scanButton.onClick.AddListener(StartScan);
            if (resetButton) resetButton.onClick.AddListener(ResetScene);
            ResetScene();
        }

        private void OnDisable()
        {
            if (applyButton) applyButton.onClick.RemoveListener(ApplyFertiliser);
            if (scanButton)  scanButton.onClick.RemoveListener(StartScan);
            if (resetButton) resetButton.onClick.RemoveListener(ResetScene);
        }

        public void ApplyFertiliser()
        {
            // This is the only place _applied becomes true; only ResetScene clears it.
            _applied = true;
            if (rootGlow) rootGlow.SetActive(true);
            if (scanButton) scanButton.interactable = true;
            if (applyButton) applyButton.interactable = false;
            if (messageText) messageText.text = msgApplied;
            AudioManager.Pop();
        }

        public void StartScan()
        {
            // Blocks a scan before fertiliser is applied and blocks a second coroutine while one
            // is still running.
            if (!_applied || _running != null) return;
            _running = StartCoroutine(ScanRoutine());
        }

        private IEnumerator ScanRoutine()
        {
            if (scanButton) scanButton.interactable = false;
            if (messageText) messageText.text = msgScanning;
            AudioManager.Whoosh();

            float t = 0f;
            while (t < scanSeconds)
            {
                t += Time.deltaTime;
                // The last frame's deltaTime can push t past scanSeconds, so the fraction is
                // clamped. For example, with scanSeconds 2.5 and sweepTravel 300, t = 1.25 gives f
                // = 0.5: the path is half filled and the sweep sits 150 px above its start.
                float f = Mathf.Clamp01(t / scanSeconds);
                if (tracerPath)   tracerPath.fillAmount = f;
                if (scannerSweep) scannerSweep.anchoredPosition = _sweepStart + new Vector2(0f, sweepTravel * f);
                yield return null;
            }
            // If scanSeconds is 0 or less the loop never runs, so this line still shows a full
            // path.
            if (tracerPath) tracerPath.fillAmount = 1f;

            if (messageText) messageText.text = msgDone;
            AudioManager.Success();
            // Clearing the handle lets StartScan's guard pass again; the scan button stays
            // non-interactable until ResetScene.
            _running = null;
        }

        public void ResetScene()
        {
            // Stopping the stored coroutine halts a scan partway through, and clearing the handle
            // lets the next scan start.
            if (_running != null) { StopCoroutine(_running); _running = null; }
            _applied = false;
            if (rootGlow) rootGlow.SetActive(false);
            if (tracerPath) tracerPath.fillAmount = 0f;
            if (scannerSweep) scannerSweep.anchoredPosition = _sweepStart;
            if (applyButton) applyButton.interactable = true;
            // The scan button stays disabled until ApplyFertiliser turns it back on.
            if (scanButton)  scanButton.interactable = false;
            if (messageText) messageText.text = msgIdle;
        }
    }
}
