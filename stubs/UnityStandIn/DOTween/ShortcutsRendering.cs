// Stand-in for DOTween (DG.Tweening): the shortcut tweens on SpriteRenderer.
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTweenModuleSprite
    {
        // A fade tweens the colour's alpha alone.
        public static TweenerCore<float> DOFade(this SpriteRenderer target, float endValue, float duration) =>
            ShortcutExtensions.On(target, DOTween.Make(() => target.color.a, v => { var c = target.color; c.a = v; target.color = c; }, endValue, duration));
    }
}
