/*
 * Flashes a full-screen tinted overlay by animating a CanvasGroup's alpha: a fast rise to a peak,
 * a short hold, then a fade to zero. Flash sets the image color at full alpha so that only the
 * group controls visibility. It stops any running flash before starting a new one, so overlapping
 * calls restart the flash instead of stacking.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalnoTo
{
    /// <summary>
    /// ফুলস্ক্রিন flash pass — canvas-র উপর একটা transparent Image overlay, quick-in,
    /// hold, fade-out। color call-site থেকে আসে, এখানে hardcode নয়।
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class ScreenFlashUI : MonoBehaviour
    {
        [SerializeField] private Image image;
        [SerializeField] private CanvasGroup group;

        private Coroutine _running;

        private void Awake()
        {
            if (group == null)
            {
                group = GetComponent<CanvasGroup>();
            }

            if (image == null)
            {
                image = GetComponent<Image>();
            }

            if (group != null)
            {
                // Starts hidden so the overlay appears only during a flash.
                group.alpha = 0f;
            }
        }

        /// <summary>স্ক্রিনে একটা flash দেখাও — rapid in → brief hold → slow out, তারপর হারিয়ে যাও।</summary>
        public void Flash(Color color, float peakAlpha = 0.85f, float inTime = 0.04f, float holdTime = 0.05f, float outTime = 0.35f)
        {
            if (image != null)
            {
                image.color = new Color(color.r, color.g, color.b, 1f);
            }

            if (_running != null)
            {
                StopCoroutine(_running);
            }

            _running = StartCoroutine(FlashRoutine(peakAlpha, inTime, holdTime, outTime));
        }

        private System.Collections.IEnumerator FlashRoutine(float peak, float inTime, float hold, float outTime)
        {
            if (group == null)
            {
                yield break;
            }

            float t = 0f;
            while (t < inTime)
            {
                t += Time.deltaTime;
                // Each frame lerps from the current alpha rather than a fixed start, so a flash
                // interrupted mid-fade rises from where it was.
                group.alpha = Mathf.Lerp(group.alpha, peak, inTime <= 0f ? 1f : t / inTime);
                yield return null;
            }

            // When inTime is zero or less the loop never runs, and this line sets the peak
            // directly.
            group.alpha = peak;

            yield return new WaitForSeconds(hold);

            t = 0f;
            float start = group.alpha;
            while (t < outTime)
            {
                t += Time.deltaTime;
                // With the default outTime of 0.35, after 0.175 s the alpha is half its start
                // value, for example 0.425 from a 0.85 peak.
                group.alpha = Mathf.Lerp(start, 0f, outTime <= 0f ? 1f : t / outTime);
                yield return null;
            }

            group.alpha = 0f;
            // Clearing the handle stops Flash from trying to stop a coroutine that has already
            // ended.
            _running = null;
        }
    }
}
