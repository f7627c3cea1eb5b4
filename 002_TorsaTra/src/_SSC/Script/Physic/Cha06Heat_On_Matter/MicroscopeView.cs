/*
 * Tweens two microscope fill images toward fill amounts set by where dl sits in the slider's
 * range, and tints both images with the given color. The mapping matches
 * LinearExpansionLab.UpdateMicroscopeView. Earlier tweens are killed first, so rapid calls never
 * leave two tweens driving the same image.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace _SSC.Script.Physic.Cha06Heat_On_Matter
{
    public class MicroscopeView : MonoBehaviour
    {
        [Header("UI References")]
        [SerializeField] private Image microscopeView;
        [SerializeField] private Image microscopeview1;
        [SerializeField] private float tweenTime = 0.35f;

        private Tween _tween1;
        private Tween _tween2;

        public void UpdateZoomView(Slider l2Slider, float dl, Color color)
        {
            // Nothing happens when either image is unassigned.
            if (!microscopeView || !microscopeview1) return;

            float min = l2Slider.minValue;
            float max = l2Slider.maxValue;

            // Widens equal bounds, since InverseLerp over an empty range cannot place dl.
            if (Mathf.Approximately(max, min))
                max += 0.1f;

            float ratio = Mathf.InverseLerp(min, max, dl);
            float fillValue1 = 0.5f + 0.5f * ratio;
            float fillValue2 = 0.506f + 0.494f * ratio;

            microscopeView.color = color;
            microscopeview1.color = color;

            _tween1?.Kill();
            _tween2?.Kill();

            _tween1 = microscopeView.DOFillAmount(fillValue1, tweenTime).SetEase(Ease.OutSine);
            _tween2 = microscopeview1.DOFillAmount(fillValue2, tweenTime).SetEase(Ease.OutSine);
        }
    }
}
