/*
 * Fades the alpha of a set of UI graphics and sprite renderers together with DOTween. Every tween
 * carries this component as its id, so the next fade, or disabling the object, can kill or
 * complete all of them at once. Reset and the context menu fill both lists from the children.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ImageTransparentController : MonoBehaviour
{
    [SerializeField] private List<Graphic> m_Graphics = new();
    [SerializeField] private List<SpriteRenderer> m_SpriteRenderers = new();
    [SerializeField][Min(0)] private float m_Duration = 1;
    
    public void FadeIn() => FadeTo(1);
    public void FadeOut() => FadeTo(0);

    private void FadeTo(float alpha)
    {
        // This is computed before the kill. A fade in starts from zero only when no earlier fade
        // is running, so interrupting a fade out resumes from the current alpha instead of jumping
        // to transparent.
        var shouldFadeIn = alpha > 0f && !DOTween.IsTweening(this);

        DOTween.Kill(this);
        
        foreach (Graphic graphic in m_Graphics)
        {
            if(graphic == null)
                continue;
            
            var tween= graphic.DOFade(alpha, m_Duration).SetEase(Ease.Linear).SetId(this).SetLink(gameObject);
            if (shouldFadeIn) tween.From(0);
        }

        foreach (SpriteRenderer spriteRenderer in m_SpriteRenderers)
        {
            if(spriteRenderer == null)
                continue;
            
            var tween= spriteRenderer.DOFade(alpha, m_Duration).SetEase(Ease.Linear).SetId(this).SetLink(gameObject);
            if (shouldFadeIn) tween.From(0);
        }
    }
    
    [ContextMenu("Get")]
    private void Get()
    {
        m_Graphics = new List<Graphic>(GetComponentsInChildren<Graphic>(true));
        m_SpriteRenderers = new List<SpriteRenderer>(GetComponentsInChildren<SpriteRenderer>(true));
    }
    
    private void Reset() => Get();
    /// <summary>
    /// Completing instead of killing leaves every target at its final alpha when the object is
    /// disabled.
    /// </summary>
    private void OnDisable() => DOTween.Complete(this);
}
