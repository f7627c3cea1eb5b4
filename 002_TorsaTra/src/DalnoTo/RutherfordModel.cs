/*
 * Animates a 2D UI electron spiralling into a nucleus and crashing. Play starts a single
 * coroutine, tracked in _running. Each frame the coroutine shrinks the radius linearly toward zero
 * while the angular speed grows, and places the electron around orbitCenter. At the end it hides
 * the electron, plays the explosion and shows the crash text. ResetScene stops any run and
 * restores the starting orbit. OnEnable wires the buttons and resets, and OnDisable unwires them.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DalnoTo
{
    /// <summary>
    /// Scene 3: Rutherford model with Maxwell's correction.
    ///  - Play: the electron spirals INWARD (because, per Maxwell, a spinning charge radiates
    ///    energy and must collapse in), then into the nucleus it crashes and blasts out.
    ///  - Reset: put it back in a stable orbit.
    /// </summary>
    public class RutherfordModel : MonoBehaviour
    {
        [Header("Actors")]
        [SerializeField] private RectTransform electron;     // orange dot
        [SerializeField] private RectTransform orbitCenter;  // nucleus (anchored position = origin)
        [SerializeField] private ParticleSystem explosion;   // burst at the centre on crash
        [SerializeField] private ElectronVisual electronVisual;

        [Header("Spiral tuning")]
        [SerializeField] private float startRadius = 220f;
        [SerializeField] private float spiralSeconds = 4f;
        [Tooltip("ঘূর্ণনের গতি — spiral যত ভেতরে যায় তত দ্রুত")]
        [SerializeField] private float baseAngularSpeed = 120f;
        [SerializeField] private float speedUpAsItFalls = 3f;

        [Header("Controls")]
        [SerializeField] private Button playButton;
        [SerializeField] private Button resetButton;
        [SerializeField] private TMP_Text messageText;

        [Header("Copy (বাংলা)")]
        [SerializeField, TextArea] private string msgIdle = "রাদারফোর্ড মডেল: ইলেকট্রন নিউক্লিয়াসকে ঘিরে ঘোরে। 'Play Time' চাপো।";
        [SerializeField, TextArea] private string msgSpiral = "ম্যাক্সওয়েলের তত্ত্ব: ঘূর্ণায়মান ইলেকট্রন শক্তি বিকিরণ করে হারাচ্ছে...";
        [SerializeField, TextArea] private string msgCrash = "💥 ইলেকট্রন spiral করে নিউক্লিয়াসে আছড়ে পড়লো! তাই রাদারফোর্ড মডেল টেকেনি।";

        private float _angleDeg;
        private Coroutine _running;

        private void OnEnable()
        {
            // Listeners are removed again in OnDisable, so toggling the object does not stack
            // duplicate handlers.
            if (playButton) playButton.onClick.AddListener(Play);
            if (resetButton) resetButton.onClick.AddListener(ResetScene);
            // Every enable starts from the stable orbit, even if a crash was showing before.
            ResetScene();
        }

        private void OnDisable()
        {
            if (playButton) playButton.onClick.RemoveListener(Play);
            if (resetButton) resetButton.onClick.RemoveListener(ResetScene);
        }

        public void Play()
        {
            // A second Play while the spiral runs is ignored instead of starting a parallel
            // coroutine.
            if (_running != null) return;
            _running = StartCoroutine(SpiralRoutine());
        }

        private IEnumerator SpiralRoutine()
        {
            // The button stays disabled after the crash too; only ResetScene turns it back on.
            if (playButton) playButton.interactable = false;
            if (messageText) messageText.text = Utilities.TextRenderSystem.MultiLangText.Process(msgSpiral);
            if (electronVisual) electronVisual.SetTrailEnabled(true);

            float t = 0f;
            while (t < spiralSeconds)
            {
                t += Time.deltaTime;
                float k = Mathf.Clamp01(t / spiralSeconds);                 // 0→1
                // With the defaults, at t=2s k is 0.5, so r = 110 of 220.
                float r = Mathf.Lerp(startRadius, 0f, k);                   // closing in
                // With the defaults this climbs from 120°/s at the start to 120×(1+3) = 480°/s at
                // the end.
                float speed = baseAngularSpeed * (1f + speedUpAsItFalls * k);
                // The angle is accumulated per frame rather than taken from t, so it stays
                // continuous while the speed changes.
                _angleDeg += speed * Time.deltaTime;

                PlaceElectron(r, _angleDeg);
                yield return null;
            }

            // crashed
            PlaceElectron(0f, _angleDeg);
            // The electron is snapped to the centre first, then hidden, so it disappears at the
            // nucleus.
            if (electron) electron.gameObject.SetActive(false);
            if (explosion) explosion.Play();
            AudioManager.Error();
            if (messageText) messageText.text = Utilities.TextRenderSystem.MultiLangText.Process(msgCrash);

            // Cleared so that ResetScene has no coroutine to stop and a new Play is accepted.
            _running = null;
        }

        private void PlaceElectron(float radius, float angleDeg)
        {
            if (electron == null || orbitCenter == null) return;
            float rad = angleDeg * Mathf.Deg2Rad;
            // Degrees become radians for Cos/Sin; angle 0 puts the electron straight to the right
            // of the centre at the given radius.
            Vector2 offset = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)) * radius;
            // The offset is added directly to the nucleus's anchored position.
            electron.anchoredPosition = orbitCenter.anchoredPosition + offset;
        }

        public void ResetScene()
        {
            // The running spiral is stopped first so that it cannot move or hide the electron
            // after the reset.
            if (_running != null) { StopCoroutine(_running); _running = null; }
            _angleDeg = 0f;
            // Re-shows the electron, which a crash left inactive.
            if (electron) electron.gameObject.SetActive(true);
            if (electronVisual) electronVisual.ClearTrail();
            // Restarts at angle 0 on the full start radius, matching _angleDeg being zeroed above.
            PlaceElectron(startRadius, 0f);
            if (explosion) explosion.Stop();
            if (playButton) playButton.interactable = true;
            if (messageText) messageText.text = Utilities.TextRenderSystem.MultiLangText.Process(msgIdle);
        }
    }
}
