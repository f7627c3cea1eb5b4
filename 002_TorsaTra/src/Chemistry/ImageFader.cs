/*
 * Fades targetImage in, holds it for displayTime seconds, then fades it out, each time
 * OnButtonClick is called. Each click starts a new coroutine, so repeated clicks run fades side by
 * side.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

namespace Chemistry
{
    public class ImageFader : MonoBehaviour
    {
        public Image targetImage;
        public float fadeDuration = 1f;
        public float displayTime = 2f;

        public void OnButtonClick()
        {
            StartCoroutine(FadeImageRoutine());
        }

        IEnumerator FadeImageRoutine()
        {
            // Fade in
            yield return StartCoroutine(FadeImage(0f, 1f));

            // Wait
            yield return new WaitForSeconds(displayTime);

            // Fade out
            yield return StartCoroutine(FadeImage(1f, 0f));
        }

        IEnumerator FadeImage(float startAlpha, float endAlpha)
        {
            float elapsed = 0f;
            // RGB is captured once, so only alpha changes. The loop stops short of endAlpha, so
            // the final line sets it exactly.
            Color color = targetImage.color;

            while (elapsed < fadeDuration)
            {
                // With fadeDuration 1 and elapsed 0.25, fading in gives alpha 0.25.
                float alpha = Mathf.Lerp(startAlpha, endAlpha, elapsed / fadeDuration);
                targetImage.color = new Color(color.r, color.g, color.b, alpha);
                elapsed += Time.deltaTime;
                yield return null;
            }

            targetImage.color = new Color(color.r, color.g, color.b, endAlpha);
        }
    }
}
