using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Scripts.Physics.Chapter4
{
    /// <summary>
    /// DOTween press feedback for a button: each click gives its face a short punch in scale.
    /// </summary>
    public static class ButtonFX
    {
        public static void Attach(Button button)
        {
            if (!button) return;
            var t = button.transform;
            button.onClick.AddListener(() =>
            {
                t.DOKill(true);
                t.localScale = Vector3.one;
                t.DOPunchScale(Vector3.one * 0.08f, 0.2f, 6, 0.8f);
            });
        }
    }
}
