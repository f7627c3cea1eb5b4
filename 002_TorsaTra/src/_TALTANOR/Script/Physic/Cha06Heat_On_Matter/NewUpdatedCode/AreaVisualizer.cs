/*
 * Animates an area object's scale so its width follows L1 and its depth follows L2, while its
 * height stays fixed at 0.1.
 */
using DG.Tweening;
using UnityEngine;
using _SSC.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode;

namespace _TALTANOR.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode
{
    public class AreaVisualizer : MonoBehaviour, IVisualizer
    {
        public Transform areaObject;

        [SerializeField] private float scaleFactor = 0.03f;
        [SerializeField] private float tweenTime = 0.4f;

        private Tween _scaleTween;

        public void Apply(ThermalData data)
        {
            if (!areaObject)
            {
                return;
            }
            // Both axes use the same factor, so L1 = 50 and L2 = 50.39 give a target of about
            // (1.5, 0.1, 1.512).
            Vector3 target = new Vector3(data.L1 * scaleFactor, 0.1f, data.L2 * scaleFactor);
            // Killing the running tween first stops an older scale animation from competing with
            // the new one.
            _scaleTween?.Kill();
            _scaleTween = areaObject.DOScale(target, tweenTime).SetEase(Ease.OutCubic);
        }
    }
}
