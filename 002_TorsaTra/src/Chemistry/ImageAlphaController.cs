/*
 * Keeps targetImage's alpha in step with alphaSlider, applying it once at Start and again on every
 * change.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Chemistry
{
    public class ImageAlphaController : MonoBehaviour
    {
        public Slider alphaSlider;
        public Image targetImage;

        void Start()
        {
            alphaSlider.onValueChanged.AddListener(UpdateAlpha);
            UpdateAlpha(alphaSlider.value);
        }

        void UpdateAlpha(float value)
        {
            float midpoint = alphaSlider.maxValue / 2f;
            // Alpha reaches 1 at half the slider's maximum and stays there; with a maximum of 10,
            // a value of 2.5 gives 0.5.
            float alpha = value <= midpoint ? value / midpoint : 1f;

            Color color = targetImage.color;
            color.a = alpha;
            targetImage.color = color;
        }
    }
}
