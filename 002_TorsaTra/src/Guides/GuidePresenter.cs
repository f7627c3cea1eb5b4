using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Guides
{
    /// <summary>
    /// Player-facing shell: one card at a time from a <see cref="GuideDeckSO"/>, with a
    /// back/forward button, a close button and "i / n" dots. Carries no content of its own.
    ///
    /// It hides when the last card has been answered or when Close is pressed (the close
    /// button or the back input). The host's callback fires exactly once, with <c>true</c> on a
    /// normal finish and <c>false</c> on a manual close. The shell takes its own place on the
    /// back stack, so one press that ends it does not also close whatever it was read over.
    ///
    /// Its text rewrites itself when the locale changes. Add a <see cref="GuideTarget"/>
    /// to any GameObject to point a card at it.
    /// </summary>
    [DisallowMultipleComponent]
    public class GuidePresenter : MonoBehaviour, IBackContext
    {
        /// <summary>Where the three built-in buttons get their labels.</summary>
        public const string BackKey  = "guide.back";
        public const string NextKey  = "guide.next";
        public const string DoneKey  = "guide.done";

        private const float DisabledLabelAlpha = 0.4f;

        [SerializeField] private TMP_Text  titleLabel;
        [SerializeField] private TMP_Text  bodyLabel;
        [SerializeField] private Image     cardImage;
        [SerializeField] private Button    backButton;
        [SerializeField] private Button    nextButton;
        [SerializeField] private Button    closeButton;
        [SerializeField] private TMP_Text  backLabel;
        [SerializeField] private TMP_Text  nextLabel;

        [Tooltip("Pooled dots, one per card. Dots past the deck's card count are hidden.")]
        [SerializeField] private Image[]   dots;
        [SerializeField] private Color     dotOn  = Color.white;
        [SerializeField] private Color     dotOff = new Color(1f, 1f, 1f, 0.3f);

        [Tooltip("Fades the whole presenter in and out. Optional.")]
        [SerializeField] private ShowHideAnimator animator;

        private readonly List<GuideDeckSO.Card> _cards = new List<GuideDeckSO.Card>();
        private Action<bool>                    _onEnded;
        private int                             _index;

        /// <summary>True while a deck is showing. The host reads this to keep its own hide guard.</summary>
        public bool IsOpen => gameObject.activeSelf && _cards.Count > 0;

        // One back press closes an open guide.
        public int BackPriority => 300;

        /// <summary>
        /// Returns false when no deck is showing, so the back press goes on to the next context on
        /// the stack; true means this press was spent closing the guide.
        /// </summary>
        public bool TryBack()
        {
            if (!IsOpen) return false;
            Close();
            return true;
        }

        /// <summary>
        /// Listeners are added here and removed in OnDisable, so each activation holds exactly one
        /// subscription and a hidden presenter ignores locale changes and button clicks.
        /// </summary>
        private void OnEnable()
        {
            BackMediator.Register(this);
            Loc.OnTextChanged += Render;
            backButton .onClick.AddListener(Back);
            nextButton .onClick.AddListener(Next);
            closeButton.onClick.AddListener(Close);
        }

        private void OnDisable()
        {
            BackMediator.Unregister(this);
            Loc.OnTextChanged -= Render;
            backButton .onClick.RemoveListener(Back);
            nextButton .onClick.RemoveListener(Next);
            closeButton.onClick.RemoveListener(Close);
        }

        // ───────────────────────────────────────────────────────────────
        // Public API
        // ───────────────────────────────────────────────────────────────

        /// <summary>
        /// Shows the cards of <paramref name="deck"/> that apply to <paramref name="available"/>.
        /// <para>
        /// <paramref name="onEnded"/> fires once, with <c>true</c> when the last card was reached
        /// by stepping through and <c>false</c> when the player closed out early, so a caller
        /// holding off a flow until it has been read can tell the two apart and keep waiting.
        /// Returns <c>false</c> and shows nothing when the deck has no cards for this context.
        /// </para>
        /// </summary>
        public bool Show(GuideDeckSO deck, GuideFeature available, Action<bool> onEnded = null)
        {
            // Cards are filtered once per Show; a later change to the deck or to the available
            // features does not reach an open guide.
            List<GuideDeckSO.Card> applicable = new List<GuideDeckSO.Card>();
            if (deck != null)
            {
                foreach (GuideDeckSO.Card card in deck.Cards)
                {
                    if (GuideDeckSO.Applies(card, available)) applicable.Add(card);
                }
            }
            if (applicable.Count == 0)
            {
                Debug.LogWarning("[GuidePresenter] Nothing to show: the deck is missing or no card applies here.", this);
                return false;
            }
            _cards.Clear();
            _cards.AddRange(applicable);

            // Stored only after the empty check, so a refused Show keeps any callback from a deck
            // already showing.
            _onEnded = onEnded;
            _index   = 0;
            // With an animator, the animator decides when the object becomes active; without one,
            // activation is immediate.
            if (animator != null) animator.Show();
            else                  gameObject.SetActive(true);
            // Render runs after activation so the first card's text and dots are set before the
            // player sees the panel.
            Render();
            return true;
        }

        /// <summary>Closes the deck. No-op when nothing is showing.</summary>
        public void Close() => End(completed: false);

        private void End(bool completed)
        {
            // Same test as IsOpen, so End and TryBack agree; a second Close, or a Next racing a
            // Close, finds no cards and never fires the callback twice.
            if (!gameObject.activeSelf || _cards.Count == 0) return;

            // Clear the deck before notifying, so a callback that shows another immediately does
            // not look like a deck still open.
            _cards.Clear();
            // The callback is taken and cleared before hiding, so one that calls Show again
            // installs its own callback, and that callback is not then wiped out.
            Action<bool> callback = _onEnded;
            _onEnded = null;
            if (animator != null) animator.Hide();
            else                  gameObject.SetActive(false);
            callback?.Invoke(completed);
        }

        // ───────────────────────────────────────────────────────────────
        // Navigation
        // ───────────────────────────────────────────────────────────────

        private void Back()
        {
            // At the first card Back does nothing; Render also makes the button non-interactable
            // there.
            if (_cards.Count == 0 || _index == 0) return;
            _index--;
            Render();
        }

        private void Next()
        {
            if (_cards.Count == 0) return;
            // Next on the last card is the Done action: it ends the guide as completed instead of
            // moving past the end.
            if (_index >= _cards.Count - 1) { End(completed: true); return; }
            _index++;
            Render();
        }

        private void Render()
        {
            if (_cards.Count == 0) return;
            // Render is also bound to locale changes, so it must only read the current state;
            // _index stays inside the list because Show resets it and Back and Next bound it.
            GuideDeckSO.Card card     = _cards[_index];
            bool             lastCard = _index == _cards.Count - 1;

            SetText(titleLabel, card.titleKey);
            SetText(bodyLabel,  card.bodyKey);
            SetText(backLabel,  BackKey);
            SetText(nextLabel,  lastCard ? DoneKey : NextKey);

            bool showImage = card.image != null;
            // The image object is hidden rather than emptied, so a card without an image leaves no
            // blank space.
            cardImage.gameObject.SetActive(showImage);
            if (showImage) cardImage.sprite = card.image;

            SetBackEnabled(backButton, backLabel, _index > 0);

            // Dots beyond the card count are hidden, and cards beyond the dot count get no dot;
            // for 3 cards and 5 dots, dots 0 to 2 show and 3 and 4 are hidden.
            for (int i = 0; i < dots.Length; i++)
            {
                if (dots[i] == null) continue;
                dots[i].gameObject.SetActive(i < _cards.Count);
                dots[i].color = i == _index ? dotOn : dotOff;
            }
        }

        /// <summary>
        /// Shared by the deck panels. Turns the back button on or off and dims its label to match.
        /// </summary>
        public static void SetBackEnabled(Button button, TMP_Text label, bool enabled)
        {
            button.interactable = enabled;
            // The label is dimmed as well because the button's disabled tint does not reach a
            // separate label; 0.4 leaves the text readable but clearly off.
            label.alpha = enabled ? 1f : DisabledLabelAlpha;
        }

        /// <summary>Sets a label to its translated text, leaving it untouched when it is unbound.</summary>
        private static void SetText(TMP_Text label, string key)
        {
            // The key itself is the fallback, so a missing translation shows the raw key instead
            // of an empty label.
            if (label != null) label.text = Loc.Resolve(key, key);
        }
    }
}
