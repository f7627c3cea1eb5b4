// Stand-in for DOTween (DG.Tweening): the shortcut tweens on UI graphics (Graphic, Image).
using UnityEngine.UI;

namespace DG.Tweening
{
    public static partial class DOTweenModuleUI
    {
        // A fade tweens the colour's alpha alone.
        public static TweenerCore<float> DOFade(this Graphic target, float endValue, float duration) =>
            ShortcutExtensions.On(target, DOTween.Make(() => target.color.a, v => { var c = target.color; c.a = v; target.color = c; }, endValue, duration));

        public static TweenerCore<float> DOFillAmount(this Image target, float endValue, float duration) =>
            ShortcutExtensions.On(target, DOTween.Make(() => target.fillAmount, v => target.fillAmount = v, endValue, duration));
    }
}
