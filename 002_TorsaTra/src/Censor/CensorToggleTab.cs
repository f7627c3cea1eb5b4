/*
 * Turns pointer input on a tab into censor on/off requests and mirrors CensorSystem state in its
 * look, texts and visibility. A press while the censor is on starts a hold tween that fills the
 * rail and, when it completes, switches the censor off; releasing or leaving the tab early cancels
 * it. A click while the censor is off switches it back on, unless that click ends a completed
 * hold. CensorSystem state and availability events and Loc text changes drive the visuals; the
 * subscriptions are paired between OnEnable and OnDisable, and the tweens are killed on disable or
 * destroy.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Censor
{
    /// <summary>
    /// A key that switches every censor band on or off: a raised badge and calm label when the bands
    /// are on, a muted sunken key and a warning label when they are off.
    ///
    /// <para><b>Asymmetric on purpose.</b> Turning the key back on is one plain click. Turning it off
    /// is a hold of <c>holdSeconds</c>; the click that ends a completed hold is ignored.</para>
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class CensorToggleTab : MonoBehaviour, IPointerDownHandler, IPointerUpHandler,
                                          IPointerExitHandler, IPointerClickHandler
    {
        /// <summary>
        /// Localisation keys resolved through Loc.Resolve for the title and hint texts.
        /// </summary>
        public const string OnKey = "censor.on";
        public const string OffKey = "censor.off";
        public const string HintOnKey = "censor.hint.on";
        public const string HintHoldKey = "censor.hint.hold";
        public const string HintOffKey = "censor.hint.off";

        [Header("Tab")]
        [SerializeField] private CanvasGroup tabGroup;

        [Tooltip("The key face and everything on it. It sinks by pressDrop while the tab is pressed.")]
        [SerializeField] private RectTransform lift;
        [SerializeField] private Image face;
        [SerializeField] private Image drop;
        [SerializeField] private Image badge;
        [SerializeField] private Image icon;

        [SerializeField] private TMP_Text title;
        [SerializeField] private TMP_Text hint;

        [Tooltip("Rail fill that grows upward while the tab is held: bottom-anchored, anchorMax.y is the progress.")]
        [SerializeField] private Image holdFill;

        [Header("Behaviour")]
        [Tooltip("How long the tab must be held to turn the censor off. Turning it back on is a single tap.")]
        [SerializeField, Min(0.1f)] private float holdSeconds = 1f;

        [SerializeField, Min(0f)] private float fadeSeconds = 0.2f;

        [Tooltip("How far the face sinks while pressed, in canvas units.")]
        [SerializeField, Min(0f)] private float pressDrop = 3f;

        [Header("Looks")]
        [Tooltip("The bands are covering: the calm look.")]
        [SerializeField] private Look onLook;

        [Tooltip("The bands are switched off: the warm look.")]
        [SerializeField] private Look offLook;

        [System.Serializable]
        private struct Look
        {
            public Sprite face;
            public Sprite icon;
            public Color dropColor;
            public Color badgeColor;

            [Tooltip("Colour of the icon and both texts.")]
            public Color ink;
        }

        /// <summary>
        /// Each tween slot holds at most one tween, and any running tween is killed before it is
        /// replaced.
        /// </summary>
        private Tween _holdTween;
        private Tween _fadeTween;
        private Tween _pulseTween;
        /// <summary>
        /// Hold progress 0..1, read by the hold tween and written through SetProgress.
        /// </summary>
        private float _progress;
        /// <summary>
        /// True only while a hold that can switch the censor off is running; it selects the hold
        /// hint and tells Release whether there is a hold to cancel.
        /// </summary>
        private bool _holding;
        /// <summary>
        /// Set when a hold completes so the click from the same press is ignored; cleared at the
        /// next pointer down so a stale flag cannot eat a later click.
        /// </summary>
        private bool _swallowClick;

        // ------------------------------------------------------------------ life cycle

        private void OnEnable()
        {
            CensorSystem.OnStateChanged += HandleStateChanged;
            CensorSystem.OnAvailabilityChanged += HandleAvailabilityChanged;
            Loc.OnTextChanged += RefreshTexts;

            // The tab may have been disabled mid-pulse or mid-press, so scale, press offset and
            // fill are reset before the current state is shown, and visibility is set without a
            // fade.
            lift.localScale = Vector3.one;
            SetPressed(false);
            SetProgress(0f);
            ApplyLook(CensorSystem.IsOn);
            SetVisible(CensorSystem.HasActiveBands, instant: true);
        }

        private void OnDisable()
        {
            CensorSystem.OnStateChanged -= HandleStateChanged;
            CensorSystem.OnAvailabilityChanged -= HandleAvailabilityChanged;
            Loc.OnTextChanged -= RefreshTexts;
            KillTweens();
        }

        private void OnDestroy() => KillTweens();

        // ------------------------------------------------------------------ pointer

        public void OnPointerDown(PointerEventData eventData)
        {
            _swallowClick = false;
            SetPressed(true);

            // With the censor off there is nothing to hold for: the key only sinks, and the click
            // that follows turns the censor on.
            if (!CensorSystem.IsOn)
                return;

            _holding = true;
            RefreshTexts();

            _holdTween?.Kill();
            SetProgress(0f);
            // Moves _progress from 0 to 1 over holdSeconds at constant speed, independent of
            // Time.timeScale; with the default 1 s, the rail is half full after half a second.
            _holdTween = DOTween.To(() => _progress, SetProgress, 1f, holdSeconds)
                .SetEase(Ease.Linear)
                .SetUpdate(true)
                .SetLink(gameObject)
                .OnComplete(() =>
                {
                    // The click that follows the release below must not read this press as an
                    // intent to switch the censor back on.
                    _swallowClick = true;
                    // EndHold clears _holding before the censor turns off, so the pointer up that
                    // follows only lifts the key.
                    EndHold();
                    CensorSystem.SetOn(false);
                });
        }

        public void OnPointerUp(PointerEventData eventData) => Release();

        public void OnPointerExit(PointerEventData eventData) => Release();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_swallowClick)
            {
                _swallowClick = false;
                return;
            }

            // A click while the censor is on does nothing here; a short hold has already been
            // cancelled by Release on pointer up.
            if (!CensorSystem.IsOn)
                CensorSystem.SetOn(true);
        }

        private void Release()
        {
            SetPressed(false);

            if (!_holding)
                return;

            EndHold();
            RefreshTexts();
        }

        private void EndHold()
        {
            _holdTween?.Kill();
            _holdTween = null;
            _holding = false;
            SetProgress(0f);
        }

        // ------------------------------------------------------------------ reactions

        private void HandleStateChanged(bool on)
        {
            ApplyLook(on);

            _pulseTween?.Kill();
            // Scale is reset before punching so a pulse cut short by a new flip does not leave the
            // key enlarged.
            lift.localScale = Vector3.one;

            // A small single pulse when the state flips.
            if (CensorSystem.HasActiveBands)
            {
                _pulseTween = lift.DOPunchScale(Vector3.one * 0.06f, 0.30f, 1, 0f)
                    .SetUpdate(true)
                    .SetLink(gameObject);
            }
        }

        private void HandleAvailabilityChanged()
        {
            bool has = CensorSystem.HasActiveBands;

            // With no bands left, a running hold has nothing to switch off.
            if (!has)
                Release();

            SetVisible(has, instant: false);
        }

        private void ApplyLook(bool on)
        {
            Look look = on ? onLook : offLook;

            face.sprite = look.face;
            drop.color = look.dropColor;
            badge.color = look.badgeColor;
            icon.sprite = look.icon;
            icon.color = look.ink;
            title.color = look.ink;
            hint.color = look.ink;

            RefreshTexts();
        }

        private void RefreshTexts()
        {
            bool on = CensorSystem.IsOn;
            title.text = Loc.Resolve(on ? OnKey : OffKey, null);
            // A running hold shows the hold prompt; otherwise the hint follows the on or off
            // state.
            hint.text = Loc.Resolve(_holding ? HintHoldKey : on ? HintOnKey : HintOffKey, null);
        }

        // ------------------------------------------------------------------ visuals

        private void SetPressed(bool pressed)
            => lift.anchoredPosition = pressed ? new Vector2(0f, -pressDrop) : Vector2.zero;

        private void SetProgress(float value)
        {
            _progress = value;
            RectTransform rt = holdFill.rectTransform;
            // The fill is bottom-anchored, so anchorMax.y is its height as a fraction of the rail;
            // at 0 the image is disabled so no sliver shows.
            rt.anchorMax = new Vector2(rt.anchorMax.x, value);
            holdFill.enabled = value > 0f;
        }

        private void SetVisible(bool visible, bool instant)
        {
            _fadeTween?.Kill();

            // Raycasts and interaction follow the target at once, so a tab that is fading out
            // already ignores input.
            tabGroup.blocksRaycasts = visible;
            tabGroup.interactable = visible;

            if (instant || fadeSeconds <= 0f)
            {
                tabGroup.alpha = visible ? 1f : 0f;
                return;
            }

            _fadeTween = tabGroup.DOFade(visible ? 1f : 0f, fadeSeconds)
                .SetUpdate(true)
                .SetLink(gameObject);
        }

        private void KillTweens()
        {
            _holdTween?.Kill();
            _fadeTween?.Kill();
            _pulseTween?.Kill();
        }
    }
}
