using System;
using DG.Tweening;
using Profiles;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace Greetings
{
    /// <summary>
    /// Welcome banner: a badge (the logo, flipping to the player's avatar photo
    /// as the banner expands) beside a translated heading and subtitle. It pops
    /// in, expands out of the badge, holds, then fades away and destroys itself.
    ///
    /// <see cref="LoginGreeting"/> instantiates it from Resources once the
    /// chapter scene has loaded.
    /// </summary>
    [DisallowMultipleComponent]
    public class GreetingToast : MonoBehaviour
    {
        public const string StudentTitleKey = "greeting.student.title";
        public const string StudentSubtitleKey = "greeting.student.subtitle";
        public const string TeacherTitleKey = "greeting.teacher.title";
        public const string TeacherSubtitleKey = "greeting.teacher.subtitle";

        // The name is filled into the translated string itself rather than
        // concatenated after Loc.Resolve.
        private const string NameSlot = "{0}";

        [SerializeField] RectTransform banner;

        // Optional soft shadow behind the banner; it follows the banner's
        // width, scale and fade.
        [Tooltip("Optional soft shadow behind the banner. It follows the banner's width, pop and fade, keeping the offsets from the banner's edges it has in the prefab.")]
        [SerializeField] RectTransform shadow;
        [SerializeField] RectTransform badge;
        [SerializeField] Image logo;
        [SerializeField] Image avatar;
        [SerializeField] CanvasGroup group;

        [SerializeField] TMP_Text titleLabel;
        [SerializeField] TMP_Text subtitleLabel;

        [Tooltip("Seconds after the scene has loaded before the banner pops in, so it lands once the scene has settled.")]
        [SerializeField, Min(0f)] float startDelay = 2.5f;

        [SerializeField, Min(0f)] float enterDuration = 0.4f;
        [SerializeField, Min(0f)] float holdDuration = 2.4f;
        [SerializeField, Min(0f)] float exitDuration = 0.6f;

        [Tooltip("Scale the banner pops in from.")]
        [SerializeField, Range(0f, 1f)] float startScale = 0.7f;

        [Tooltip("Banner width while it is only the badge disc, before it expands.")]
        [SerializeField, Min(0f)] float collapsedWidth = 132f;

        [SerializeField, Min(0f)] float expandDelay = 0.2f;
        [SerializeField, Min(0f)] float expandDuration = 0.55f;

        [Tooltip("Seconds for each half of the badge's flip from the logo to the photo.")]
        [SerializeField, Min(0f)] float flipDuration = 0.14f;

        Sequence _sequence;
        Tween _flip;
        Action _onDone;
        string _name;
        bool _teacher;

        float _fullWidth;
        float _badgeRestX;
        float _expansion;
        bool _expanding;

        // The shadow's frame, held as distances from the banner's edges so it
        // survives the banner resizing. Null group when the shadow has none.
        CanvasGroup _shadowGroup;
        float _shadowLeftInset;
        float _shadowRightInset;
        float _shadowDrop;

        void OnEnable()
        {
            // Re-renders the text when the language changes while the banner is showing.
            Loc.OnTextChanged += Render;
            AvatarStore.Changed += OnAvatarChanged;
        }

        void OnDisable()
        {
            Loc.OnTextChanged -= Render;
            AvatarStore.Changed -= OnAvatarChanged;
        }

        void OnDestroy()
        {
            // Running tweens are stopped so they cannot write to components that are being
            // destroyed.
            _sequence?.Kill();
            _flip?.Kill();

            // Invoked here so the completion runs however the toast goes away,
            // including when a scene change destroys it.
            _onDone?.Invoke();
            // Cleared so the callback fires at most once.
            _onDone = null;
        }

        void LateUpdate()
        {
            // Keeps the shadow on the banner once the toast is playing.
            if (shadow != null && _sequence != null)
                SyncShadow();
        }

        /// <param name="onDone">Called once, whenever the toast disappears — after
        /// it has folded away, or the instant the scene changes out from under it.</param>
        public void Play(string playerName, bool teacher, Action onDone)
        {
            _onDone = onDone;
            // Null or blank names become "" rather than null, so Render below still runs. Angle
            // brackets are stripped so a name cannot open or close rich-text tags in the label.
            _name = Sanitize(playerName);
            _teacher = teacher;
            Render();

            // Read before SetExpansion(0) collapses the banner. Read after it, this would capture
            // the collapsed width and the banner would never expand.
            _fullWidth = banner.rect.width;
            _badgeRestX = badge.anchoredPosition.x;
            // Must also run before the collapse, because the insets are measured against the
            // banner's width as authored in the prefab.
            CaptureShadow();
            _expanding = false;

            // The avatar starts hidden so the first flip swaps in the photo. With no stored
            // sprite, PortraitIsCurrent is already true and the logo simply stays.
            avatar.enabled = false;
            logo.enabled = true;
            SetExpansion(0f);
            group.alpha = 0f;
            banner.localScale = Vector3.one * startScale;
            if (shadow != null)
                SyncShadow();

            // Replaying on the same instance drops the old timeline instead of running two at
            // once.
            _sequence?.Kill();
            _sequence = DOTween.Sequence()
                .SetUpdate(true) // Loading screens can hold timeScale at 0.
                .AppendInterval(startDelay)
                .Append(banner.DOScale(1f, enterDuration).SetEase(Ease.OutBack))
                .Join(group.DOFade(1f, enterDuration * 0.6f))
                .AppendInterval(expandDelay)
                .AppendCallback(BeginExpand)
                .Append(DOTween.To(() => _expansion, SetExpansion, 1f, expandDuration).SetEase(Ease.OutCubic))
                .AppendInterval(holdDuration)
                .Append(group.DOFade(0f, exitDuration).SetEase(Ease.InSine))
                .OnComplete(() => Destroy(gameObject));
        }

        /// <param name="t">0 = collapsed to the badge disc, 1 = fully expanded.</param>
        void SetExpansion(float t)
        {
            _expansion = t;

            // Width follows the same curve as the badge offset, so the banner
            // reads as growing out of the badge.
            banner.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
                Mathf.LerpUnclamped(collapsedWidth, _fullWidth, t));

            // The badge rides the same curve, so the gap that opens between it
            // and the center catches the words as they appear.
            float badgeX = Mathf.LerpUnclamped((collapsedWidth - badge.sizeDelta.x) * 0.5f, _badgeRestX, t);
            badge.anchoredPosition = new Vector2(badgeX, badge.anchoredPosition.y);

            // The words fade up over the later part of the expansion.
            float reveal = Mathf.Clamp01((t - 0.35f) / 0.65f);
            titleLabel.alpha = reveal;
            subtitleLabel.alpha = reveal;
        }

        void CaptureShadow()
        {
            if (shadow == null)
                return;

            shadow.TryGetComponent(out _shadowGroup);

            // Written in the banner's unscaled frame; SyncShadow applies the
            // banner's scale.
            float halfWidth = banner.rect.width / 2f;
            float shadowHalfWidth = shadow.rect.width / 2f;
            Vector2 offset = shadow.anchoredPosition - banner.anchoredPosition;

            // For example, a 400-wide banner with a 420-wide shadow centred under it gives insets
            // -10 and +10, so the shadow spills 10 px past each edge at any banner width.
            _shadowLeftInset = offset.x - shadowHalfWidth + halfWidth;
            _shadowRightInset = offset.x + shadowHalfWidth - halfWidth;
            _shadowDrop = offset.y;
        }

        /// <summary>
        /// Places the shadow's rect where the banner's current size leaves it,
        /// keeping the same two distances from the banner's edges it was authored
        /// with, and copies the banner's scale and the toast's fade.
        /// </summary>
        void SyncShadow()
        {
            float scale = banner.localScale.x;
            float halfWidth = banner.rect.width / 2f;
            // With the banner collapsed to 132 and insets of ±10, this gives left -76, right 76
            // and a shadow width of 152.
            float left = _shadowLeftInset - halfWidth;
            float right = halfWidth + _shadowRightInset;

            shadow.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, right - left);
            // The shadow's own scale does not move its position, so the centre offset is
            // multiplied by the banner's scale here.
            shadow.anchoredPosition = banner.anchoredPosition
                + new Vector2((left + right) / 2f, _shadowDrop) * scale;
            shadow.localScale = banner.localScale;

            if (_shadowGroup != null)
                _shadowGroup.alpha = group.alpha;
        }

        // Fires from the timeline just before the expansion starts.
        void BeginExpand()
        {
            _expanding = true;
            FlipToPortrait();
        }

        // The avatar may change after the expansion has begun; flip again
        // unless the current photo is already showing.
        void OnAvatarChanged()
        {
            // _expanding is false until BeginExpand, so avatar changes during the pop-in do
            // nothing. The flip at BeginExpand reads whichever sprite is current by then.
            if (_expanding)
                FlipToPortrait();
        }

        // True when the badge already shows exactly the stored sprite, or the
        // logo when there is no sprite. Checked against the live Image.
        bool PortraitIsCurrent
        {
            get
            {
                Sprite current = AvatarStore.Current;

                return current == null
                    ? !avatar.enabled
                    : avatar.enabled && avatar.sprite == current;
            }
        }

        void ShowPortrait()
        {
            Sprite current = AvatarStore.Current;
            avatar.sprite = current;
            avatar.enabled = current != null;
            logo.enabled = current == null;
        }

        void FlipToPortrait()
        {
            if (PortraitIsCurrent)
                return;

            // A new change cancels a flip in progress. The next squash then starts from whatever
            // scaleX the badge has reached.
            _flip?.Kill();

            // Squashes the badge to zero width, swaps the picture, then widens it
            // again. Unscaled like the rest of the toast, so a loading screen
            // holding timeScale at 0 cannot strand it mid-flip.
            _flip = badge.DOScaleX(0f, flipDuration)
                         .SetEase(Ease.InSine)
                         .SetUpdate(true)
                         .OnComplete(() =>
                         {
                             // The picture is swapped while the badge is at zero width, so the
                             // swap itself is never visible.
                             ShowPortrait();
                             _flip = badge.DOScaleX(1f, flipDuration)
                                          .SetEase(Ease.OutSine)
                                          .SetUpdate(true);
                         });
        }

        void Render()
        {
            // Before Play there is no name yet, so a language change has nothing to render.
            if (_name == null)
                return;

            string template = Loc.Resolve(_teacher ? TeacherTitleKey : StudentTitleKey, "");
            titleLabel.text = FillNameSlot(template, _name);
            // A missing subtitle key resolves to an empty subtitle.
            subtitleLabel.text = Loc.Resolve(_teacher ? TeacherSubtitleKey : StudentSubtitleKey, "");
        }

        /// <summary>
        /// Substitutes the name, processed through the project's text pipeline,
        /// into the string's own {0}. An empty string yields the name alone; a
        /// string without a slot is returned unchanged.
        /// </summary>
        internal static string FillNameSlot(string rendered, string playerName)
        {
            // The name is processed first, so an empty or null template still yields the processed
            // name.
            string name = MultiLangText.Process(playerName);

            if (string.IsNullOrEmpty(rendered))
                return name;

            // Only the first {0} is filled. Any later ones stay literal.
            int slot = rendered.IndexOf(NameSlot, StringComparison.Ordinal);
            if (slot < 0)
                return rendered;

            // A slot inside an open <font="..."> run would render the name in
            // that run's font: close the run before the name and reopen it after.
            string open = rendered.Substring(0, slot);
            int font = open.LastIndexOf("<font=", StringComparison.Ordinal);
            int openClosed = font < 0 ? -1 : open.IndexOf('>', font);

            // The slot counts as inside a run when the last "<font=" before it has its closing '>'
            // and no "</font>" follows that tag. For example, <font="A">Hi {0}!</font> becomes
            // <font="A">Hi </font>Name<font="A">!</font>.
            if (openClosed >= 0 && open.LastIndexOf("</font>", StringComparison.Ordinal) < font)
            {
                // Close the enclosing run, set the name, then re-open the same
                // font for whatever follows the slot.
                string enclosing = open.Substring(font, openClosed - font + 1);
                return open + "</font>" + name + enclosing + rendered.Substring(slot + NameSlot.Length);
            }

            return open + name + rendered.Substring(slot + NameSlot.Length);
        }

        static string Sanitize(string playerName)
        {
            return string.IsNullOrWhiteSpace(playerName)
                ? ""
                : playerName.Replace("<", "").Replace(">", "").Trim();
        }
    }
}
