using System.Collections;
using UnityEngine;

namespace Guides
{
    /// <summary>
    /// Drops into a scene that has help buttons and owns the guides for that context: it plays
    /// the first-visit guide, routes the help buttons and makes sure there is only ever one
    /// presenter and one tour overlay per scene. Create one per scene of a context, choose the
    /// context, and nothing else.
    /// </summary>
    [DisallowMultipleComponent]
    public class GuideHost : MonoBehaviour
    {
        /// <summary>Feature flag. Off = the help buttons do nothing and no guide appears by itself.</summary>
        [Tooltip("Feature flag. Off = the help buttons do nothing and no guide appears by itself.")]
        [SerializeField] private bool useGuides = true;
        [SerializeField] private GuideContext context;
        /// <summary>Real seconds after the scene starts before a first-visit guide may appear, so it lands after the scene has finished loading in rather than over a loading screen.</summary>
        [Tooltip("Real seconds after the scene starts before a first-visit guide may appear, so it lands after " +
                 "the scene has finished loading in rather than over a loading screen.")]
        [SerializeField, Min(0f)] private float autoShowDelay = 1.5f;

        private const string TipsOffKey = "guide.tipsoff";
        const int SkipsBeforeOff = 2;

        private GuideCatalogSO _catalog;
        private GuidePresenter _presenter;
        private GuideTourOverlay _tour;
        private bool _autoShowDone;

        private bool IsBusy => (_presenter != null && _presenter.IsOpen)
                               || (_tour != null && _tour.IsRunning);

        private void OnEnable()
        {
            // The flag keeps a re-enable from playing the first-visit guide twice.
            if (useGuides && !_autoShowDone) StartCoroutine(AutoShowAfterDelay());
        }

        private void OnDestroy()
        {
            // Spawned instances live in this scene but are not children, so they are destroyed
            // with the host.
            if (_presenter != null) Destroy(_presenter.gameObject);
            if (_tour != null) Destroy(_tour.gameObject);
        }

        /// <summary>Called by GuideButton components. Everything else is a no-op when off.</summary>
        public void Open(GuideKind kind)
        {
            // While a guide is open a second click is ignored rather than stacking guides.
            if (!useGuides || IsBusy) return;
            var catalog = Catalog();
            if (catalog == null) return;

            // The first rule whose deck actually shows wins; later ones are fallbacks.
            foreach (var rule in catalog.Candidates(context, kind, gameObject.scene.name))
                if (Present(rule, auto: false)) return;

            Debug.LogWarning($"[GuideHost] Nothing to show for {context}/{kind} in '{gameObject.scene.name}'.", this);
        }

        private System.Collections.IEnumerator AutoShowAfterDelay()
        {
            yield return new WaitForSecondsRealtime(autoShowDelay);
            // A first-visit guide yields to the login greeting rather than talking over it.
            // The cap keeps a stuck greeting from holding the guide (and _autoShowDone) forever.
            const float MaxGreetingWait = 12f;
            // Unscaled time lets the wait run even when the game is paused.
            for (float waited = 0f; Greetings.LoginGreeting.IsBusy && waited < MaxGreetingWait; waited += Time.unscaledDeltaTime)
                yield return null;
            _autoShowDone = true;
            TryAutoShow();
        }

        private void TryAutoShow()
        {
            if (IsBusy || !GuideSeenStore.AutoEnabled || !GuideSeenStore.TryGetAccountId(out _)) return;
            var catalog = Catalog();
            if (catalog == null) return;

            foreach (var rule in catalog.AutoCandidates(context, gameObject.scene.name))
            {
                // Any owned subject skips such rules, without marking them seen.
                if (rule.onlyWhenNothingPurchased && PurchaseState.ParsePurchasedSubjectIds().Count > 0) continue;
                if (GuideSeenStore.IsSeen(rule)) continue;
                if (Present(rule, auto: true)) return;
            }
        }

        private bool Present(GuideCatalogSO.Rule rule, bool auto)
        {
            // The purchase lookup only happens for rules that have an owned deck.
            var deck = rule.LoadDeck(!string.IsNullOrEmpty(rule.ownedDeckId) && IsSubjectBought());
            if (deck == null)
            {
                Debug.LogWarning($"[GuideHost] Deck '{rule.deckId}' not found under Resources/Guides/Decks/.", this);
                return false;
            }

            bool shown = deck.Mode == GuideDeckMode.Tour
                ? StartTour(deck, auto)
                : StartCards(deck, auto);
            // Only a guide that was shown is marked seen; a missing deck or empty card set leaves
            // it for later.
            if (shown) GuideSeenStore.MarkSeen(rule);
            return shown;
        }

        /// <summary>Owned state of the subject whose menu this host is in, for rules that swap the
        /// deck by it: the same check the chapter cards use, so the wording agrees with the lock icons.</summary>
        private bool IsSubjectBought()
        {
            if (context != GuideContext.SubjectMenu) return false;
            foreach (var root in gameObject.scene.GetRootGameObjects())
            {
                var holder = root.GetComponentInChildren<MenuSceneChapterInfoHolder>(true);
                if (holder != null) return PurchaseState.IsPurchased(holder.EffectiveSubjectId);
            }
            return false;
        }

        private bool StartCards(GuideDeckSO deck, bool auto)
        {
            var available = GuideFeatures.Detect(gameObject.scene);
            if (!deck.HasCards(available)) return false;
            var presenter = Presenter();
            return presenter != null && presenter.Show(deck, available, succeeded => OnEnded(auto, succeeded));
        }

        private bool StartTour(GuideDeckSO deck, bool auto)
        {
            var tour = Tour();
            return tour != null && tour.Begin(deck, gameObject.scene, transform.root, succeeded => OnEnded(auto, succeeded));
        }

        private void OnEnded(bool auto, bool completed)
        {
            // Completing an auto guide clears the skip count; two skipped in a row switch auto
            // guides off and show a note for four seconds.
            if (!auto) return; // manual opens neither count as a skip nor clear the count
            if (completed) { GuideSeenStore.ClearSkips(); return; }
            // The note needs the tour overlay, which is spawned for it if not yet there.
            if (GuideSeenStore.RegisterSkip() < SkipsBeforeOff) return;
            GuideSeenStore.SetAutoEnabled(false);
            var tour = Tour();
            if (tour != null) tour.ShowNote(TipsOffKey, 4f);
        }

        private GuideCatalogSO Catalog()
        {
            if (_catalog == null) _catalog = GuideCatalogSO.Load();
            if (_catalog == null)
                Debug.LogWarning("[GuideHost] No catalog at Resources/Guides/GuideCatalog.", this);
            return _catalog;
        }

        /// <summary>
        /// The presenter and the tour overlay are spawned into this host's scene rather than
        /// into DontDestroyOnLoad.
        /// </summary>
        private GuidePresenter Presenter() =>
            _presenter != null ? _presenter : _presenter = Spawn<GuidePresenter>(GuideCatalogSO.PresenterPath);

        private GuideTourOverlay Tour() =>
            _tour != null ? _tour : _tour = Spawn<GuideTourOverlay>(GuideCatalogSO.TourPath);

        private T Spawn<T>(string resourcePath) where T : Component
        {
            var prefab = Resources.Load<T>(resourcePath);
            if (prefab == null)
            {
                Debug.LogWarning($"[GuideHost] No prefab at Resources/{resourcePath}.", this);
                return null;
            }
            var instance = Instantiate(prefab);
            // Moved into the host's scene so it unloads with that scene.
            UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(
                instance.gameObject, gameObject.scene);
            instance.gameObject.SetActive(false); // hidden until its deck asks for it
            return instance;
        }
    }
}
