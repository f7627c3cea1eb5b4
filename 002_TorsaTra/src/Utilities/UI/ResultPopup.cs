using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace Utilities.UI
{
    /// <summary>
    /// Reusable pop-up panel ("spring" pop) that drives its own show/hide with DOTween:
    /// it fades, scales and slides in from a configured pose, optionally bounces, and can
    /// hide itself again after a delay. Show and Hide interrupt each other; the hidden
    /// pose is always the same known "from" pose so the next Show visibly grows from it.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ResultPopup : MonoBehaviour
    {
        public enum State { Hidden, Showing, Visible, Hiding }

        [SerializeField]
        float showDuration  = 0.45f;

        [SerializeField]
        Ease  showEase      = Ease.OutBack;

        [Tooltip("Scale the popup starts from. 1 = no scaling.")]
        [SerializeField, Range(0f, 2f)]
        float fromScale     = 0.6f;

        [Tooltip("Pixel offset the popup slides in from. (0,-40) = rises from below.")]
        [SerializeField] Vector2 fromOffset = new Vector2(0f, -40f);

        [Tooltip("Extra bounce after the popup lands. 0 = off.")]
        [SerializeField, Range(0f, 0.5f)]
        float punchStrength = 0.08f;

        [Header("Show")]
        [SerializeField] float showDelay    = 0f;

        [Tooltip("Auto-hide this many seconds after Show() finishes. 0 = stay visible.")]
        [SerializeField] float autoHideAfter = 0f;

        // --------------------------------------------------------------
        [Header("Hide")]
        [SerializeField]
        float hideDuration  = 0.2f;

        [SerializeField]
        Ease  hideEase      = Ease.InBack;


        // --------------------------------------------------------------
        [Header("Startup")]
        [Tooltip("Hide immediately on Awake so the popup never flashes on scene load.")]
        [SerializeField] bool hideOnAwake = true;

        [Tooltip("Disable the GameObject while hidden (saves layout/canvas rebuilds).")]
        [SerializeField] bool deactivateWhenHidden = true;

        [Header("Behaviour")]
        [Tooltip("Keep animating while Time.timeScale is 0.")]
        [SerializeField] bool ignoreTimeScale = true;

        [Tooltip("Block clicks behind the popup while it is visible.")]
        [SerializeField] bool blockRaycastsWhenVisible = true;

        // --------------------------------------------------------------
        [Header("Events")]
        public UnityEvent onShowComplete;

        public UnityEvent onHideComplete;

        // =============================================================
        // Runtime
        public State CurrentState { get; private set; } = State.Hidden;

        public bool IsVisible => CurrentState == State.Visible || CurrentState == State.Showing;

        RectTransform _rect;
        CanvasGroup _group;

        // The sequence currently playing; nulled whenever it is killed.
        Sequence _seq;

        // Cached base transform state so ShowFrom/HideTo don't drift.
        Vector3 _baseScale;
        Vector2 _basePos;
        bool    _cached;

        void Awake()
        {
            Cache();
            if (hideOnAwake)
                HideInstant();
        }

        void Cache()
        {
            if (_cached)
                return;

            _rect  = (RectTransform)transform;
            _group = GetComponent<CanvasGroup>();
            if (_group == null)
                _group = gameObject.AddComponent<CanvasGroup>();

            _baseScale  = _rect.localScale;
            _basePos    = _rect.anchoredPosition;
            _cached     = true;
        }


        /// Play the show animation. Interrupts any hide in flight.
        public void Show()
        {
            Cache();
            Kill();

            gameObject.SetActive(true);
            CurrentState = State.Showing;

            // Snap to "from" pose before the first frame draws.
            _rect.localScale       = _baseScale * fromScale;
            _rect.anchoredPosition = _basePos   + fromOffset;
            _group.alpha           = 0f;
            _group.blocksRaycasts  = false;

            // The fade takes 60% of the show time while the scale and slide take all of it. With
            // 0.45 s, that is a 0.27 s fade inside a 0.45 s pop.
            _seq = DOTween.Sequence()
                .AppendInterval(showDelay)
                .Append(_group.DOFade(1f, showDuration * 0.6f).SetEase(Ease.OutQuad))
                .Join(_rect.DOScale(_baseScale,            showDuration).SetEase(showEase))
                .Join(_rect.DOAnchorPos(_basePos, showDuration).SetEase(showEase));

            if (punchStrength > 0f)
                _seq.Append(_rect.DOPunchScale(_baseScale * punchStrength, 0.25f, 6, 0.6f));

            // Re-applies the exact base pose and alpha, so any overshoot from OutBack or the punch
            // can't leave the popup slightly off.
            _seq.AppendCallback(() =>
            {
                CurrentState = State.Visible;
                _group.alpha = 1f;
                _group.blocksRaycasts = blockRaycastsWhenVisible;
                _rect.localScale = _baseScale;
                _rect.anchoredPosition = _basePos;
                onShowComplete?.Invoke();
            });

            // This is appended after the landing callback, so the popup is Visible and
            // onShowComplete has fired before the auto-hide wait starts.
            if (autoHideAfter > 0f)
                _seq.AppendInterval(autoHideAfter).AppendCallback(Hide);

            Configure(_seq);
        }


        /// Play the hide animation. Interrupts any show in flight.
        public void Hide()
        {
            Cache();
            // Hide on an already hidden popup does nothing and fires no onHideComplete.
            if (CurrentState == State.Hidden)
                return;

            Kill();
            CurrentState = State.Hiding;
            _group.blocksRaycasts = false;

            // The hide doesn't slide back; ApplyHiddenState snaps the position to the offset at
            // the end.
            _seq = DOTween.Sequence()
                .Append(_group.DOFade(0f, hideDuration).SetEase(Ease.InQuad))
                .Join(_rect.DOScale(_baseScale * fromScale, hideDuration).SetEase(hideEase))
                .OnComplete(ApplyHiddenState);

            Configure(_seq);
        }


        /// Instantly hide without animation.
        public void HideInstant()
        {
            Cache();
            Kill();
            ApplyHiddenState();
        }


        /// Instantly show without animation.
        public void ShowInstant()
        {
            Cache();
            Kill();

            gameObject.SetActive(true);
            _rect.localScale       = _baseScale;
            _rect.anchoredPosition = _basePos;
            _group.alpha           = 1f;
            _group.blocksRaycasts  = blockRaycastsWhenVisible;
            CurrentState           = State.Visible;
        }


        /// Toggle visibility with the configured show/hide tweens.
        public void Toggle()
        {
            if (IsVisible) Hide(); else Show();
        }

        void ApplyHiddenState()
        {
            _group.alpha = 0f;
            _group.blocksRaycasts = false;
            _rect.localScale = _baseScale * fromScale;
            _rect.anchoredPosition = _basePos + fromOffset;
            CurrentState = State.Hidden;

            // onHideComplete fires only if the object was active before this call, so HideInstant
            // on an already inactive popup raises no event.
            bool wasActive = gameObject.activeSelf;
            if (deactivateWhenHidden)
                gameObject.SetActive(false);

            if (wasActive)
                onHideComplete?.Invoke();
        }


        void Configure(Sequence seq)
        {
            seq.SetUpdate(ignoreTimeScale);
            // Linking to the GameObject kills the tween when the object is destroyed, so callbacks
            // never touch a dead transform.
            seq.SetLink(gameObject);

            // Null _seq once the sequence dies, whatever killed it.
            seq.OnKill(() => _seq = null);
        }

        void Kill()
        {
            _seq?.Kill();
            _seq = null;
        }

        /// <summary>
        /// Deactivating mid-show stops the tween but leaves CurrentState as it was.
        /// </summary>
        void OnDisable() => Kill();

        void OnDestroy() => Kill();
    }
}
