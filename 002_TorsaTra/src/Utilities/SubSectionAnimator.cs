/*
 * Plays staggered scale-and-fade animations on the buttons that a component on the same GameObject
 * reports through its shown and hidden events. Awake finds that source and subscribes to both
 * events, and each event starts one DOTween sequence per button. Sequences are stored per
 * transform, so a new animation on a button first kills the one already running there. A finished
 * hide sequence switches its button off, and OnDestroy unsubscribes and kills any sequences that
 * remain.
 */
using System.Collections.Generic; 
using UnityEngine; 
using DG.Tweening;

namespace Utilities 
{ 
    public class SubSectionAnimator : MonoBehaviour 
    { 
        [Header("Animation Settings")] 
        [SerializeField] private float animDuration = 0.25f; 
        [SerializeField] private float staggerDelay = 0.05f; 
        [SerializeField] private Vector3 startScale = new Vector3(0.9f, 0.9f, 0.9f); 
        [SerializeField] private Ease showEase = Ease.OutQuad; 
        [SerializeField] private Ease hideEase = Ease.InQuad; 
        
        /// <summary>
        /// Stays null when no source is found, so OnDestroy checks it before unsubscribing.
        /// </summary>
        private ISubSectionButtonSource _source; 
        /// <summary>
        /// Holds the latest sequence for each button, so a show and a hide never run on the same
        /// button at once.
        /// </summary>
        private readonly Dictionary<Transform, Tween> _tweens = new Dictionary<Transform, Tween>(); 
        
        private void Awake() 
        { 
            _source = GetComponent<ISubSectionButtonSource>(); 
            if (_source == null) 
            { 
                Debug.LogWarning($"[{nameof(SubSectionAnimator)}] No component implementing {nameof(ISubSectionButtonSource)} found on '{name}' — nothing to animate.", this); 
                return; 
            } 
            _source.OnButtonsShown += HandleButtonsShown; 
            _source.OnButtonsHidden += HandleButtonsHidden; 
        } 
        
        private void OnDestroy() 
        { 
            if (_source != null) 
            { 
                _source.OnButtonsShown -= HandleButtonsShown; 
                _source.OnButtonsHidden -= HandleButtonsHidden; 
            } 
            foreach (var t in _tweens.Values) 
                if (t.IsActive()) t.Kill(); 
            _tweens.Clear(); 
        } 
        
        private void HandleButtonsShown(List<Transform> buttons) 
        { 
            // Start times step by list index: with a staggerDelay of 0.05 the third button (i = 2)
            // waits 0.1 s.
            for (int i = 0; i < buttons.Count; i++) 
                AnimateIn(buttons[i], i * staggerDelay); 
        } 
        
        private void HandleButtonsHidden(List<Transform> buttons) 
        { 
            for (int i = 0; i < buttons.Count; i++) 
                AnimateOutAndDisable(buttons[i], i * staggerDelay); 
        } 
        private void AnimateIn(Transform btn, float delay) 
        { 
            KillExisting(btn); 
            // The start pose is set before the sequence is built, so the button never sits at full
            // size and full alpha during the stagger delay.
            btn.localScale = startScale; 
            var cg = GetOrAddCanvasGroup(btn); 
            cg.alpha = 0f; 
            // SetUpdate(true) runs the sequence on unscaled time, so it still plays while
            // Time.timeScale is 0. The link kills it if the button is disabled, and Join makes the
            // fade run alongside the scale.
            var seq = DOTween.Sequence().SetUpdate(true).SetLink(btn.gameObject, LinkBehaviour.KillOnDisable).AppendInterval(delay).Append(btn.DOScale(Vector3.one, animDuration).SetEase(showEase)).Join(cg.DOFade(1f, animDuration).SetEase(showEase)); 
            _tweens[btn] = seq; 
        } 
        private void AnimateOutAndDisable(Transform btn, float delay) 
        { 
            KillExisting(btn); 
            var cg = GetOrAddCanvasGroup(btn); 
            // Runs from whatever pose the button has now. OnComplete switches the button off only
            // if the whole sequence finishes.
            var seq = DOTween.Sequence().SetUpdate(true).SetLink(btn.gameObject, LinkBehaviour.KillOnDisable).AppendInterval(delay).Append(btn.DOScale(startScale, animDuration).SetEase(hideEase)).Join(cg.DOFade(0f, animDuration).SetEase(hideEase)).OnComplete(() => btn.gameObject.SetActive(false)); 
            _tweens[btn] = seq; 
        } 
        private void KillExisting(Transform btn) 
        { 
            if (_tweens.TryGetValue(btn, out Tween existing) && existing.IsActive()) 
                existing.Kill(); 
        } 
        private CanvasGroup GetOrAddCanvasGroup(Transform btn) 
        { 
            var cg = btn.GetComponent<CanvasGroup>(); 
            // A CanvasGroup fades the button together with all of its child graphics, and one is
            // added the first time it is needed.
            if (cg == null) cg = btn.gameObject.AddComponent<CanvasGroup>(); 
            return cg; 
        } 
    } 
}
