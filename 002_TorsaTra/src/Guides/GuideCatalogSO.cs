using System;
using System.Collections.Generic;
using UnityEngine;

namespace Guides
{
    /// <summary>
    /// Which deck a host shows, per context and scene. One instance lives at Resources/Guides/GuideCatalog:
    /// edit the decks there once and every scene picks them up. Each scene's GuideHost only
    /// chooses its context.
    /// </summary>
    [CreateAssetMenu(fileName = "GuideCatalog", menuName = "Guides/Catalog")]
    public class GuideCatalogSO : ScriptableObject
    {
        /// <summary>Resources path the asset is found under.</summary>
        public const string CatalogPath = "Guides/GuideCatalog";
        /// <summary>Resources paths the spawned prefabs are found under.</summary>
        public const string PresenterPath = "Guides/GuidePresenter";
        /// <summary>
        /// Overlay prefab for tour-mode decks; cards use the presenter instead.
        /// </summary>
        public const string TourPath = "Guides/GuideTour";
        public const string DeckFolder = "Guides/Decks/";

        [Serializable]
        public class Rule
        {
            public GuideContext context;
            /// <summary>Which help button kind the rule answers.</summary>
            public GuideKind kind;
            /// <summary>
            /// Which scenes the rule is for: an exact scene name, a prefix ending in * (SSC_PHY_CHA_*),
            /// or empty for every scene of the context. The most specific matching rule is tried first.
            /// </summary>
            [Tooltip("Which scenes the rule is for: an exact scene name, a prefix ending in * (SSC_PHY_CHA_*), " +
                     "or empty for every scene of the context. The most specific matching rule is tried first.")]
            public string scene;
            /// <summary>Name of the deck asset under Resources/Guides/Decks.</summary>
            [Tooltip("Name of the deck asset under Resources/Guides/Decks.")]
            public string deckId;
            /// <summary>Shown once per account the first time its context opens. Off = only the button opens it.</summary>
            [Tooltip("Shown once per account the first time its context opens. Off = only the button opens it.")]
            public bool autoShow;
            /// <summary>With autoShow: skip accounts that already own any subject (they know how buying works).</summary>
            [Tooltip("With autoShow: skip accounts that already own any subject (they know how buying works).")]
            public bool onlyWhenNothingPurchased;
            /// <summary>Optional. Subject menus only: the deck with different wording shown instead when the subject of the menu is already bought (same check the chapter cards use for their locks).</summary>
            [Tooltip("Optional. Subject menus only: the deck with different wording shown instead when the subject " +
                     "of the menu is already bought (same check the chapter cards use for their locks).")]
            public string ownedDeckId;
            /// <summary>Bump to show an updated deck once more to everyone who already saw the old one.</summary>
            [Tooltip("Bump to show an updated deck once more to everyone who already saw the old one.")]
            [Min(1)] public int version = 1;

            /// <summary>
            /// The owned deck is used only when one is named and the subject is bought; otherwise
            /// deckId.
            /// </summary>
            public GuideDeckSO LoadDeck(bool subjectBought = false) =>
                Resources.Load<GuideDeckSO>(DeckFolder + ((!string.IsNullOrEmpty(ownedDeckId) && subjectBought)
                    ? ownedDeckId : deckId));

            /// <summary>
            /// How closely the rule refers to a scene: -1 no match, 0 widest (every scene of the
            /// context), a longer prefix outweighs a shorter one, an exact name outweighs everything.
            /// </summary>
            public int Specificity(string sceneName)
            {
                if (string.IsNullOrEmpty(scene)) return 0;
                // A pattern without a trailing * must match the whole name exactly.
                if (scene[scene.Length - 1] != '*')
                    return scene == sceneName ? int.MaxValue : -1;
                string prefix = scene.Substring(0, scene.Length - 1);
                // Prefix length plus one keeps every prefix above the catch-all 0; "SSC_*" gives
                // 5, "SSC_PHY_*" gives 9.
                return sceneName.StartsWith(prefix, StringComparison.Ordinal) ? 1 + prefix.Length : -1;
            }
        }

        [SerializeField] private List<Rule> rules = new List<Rule>();

        public IReadOnlyList<Rule> Rules => rules;

        public static GuideCatalogSO Load() => Resources.Load<GuideCatalogSO>(CatalogPath);

        /// <summary>Most specific to least, for the help buttons.</summary>
        public IEnumerable<Rule> Candidates(GuideContext context, GuideKind kind, string sceneName)
        {
            return Ranked(rule => rule.context == context && rule.kind == kind, sceneName);
        }

        /// <summary>Auto-eligible rules for a context, most specific first.</summary>
        public IEnumerable<Rule> AutoCandidates(GuideContext context, string sceneName)
        {
            return Ranked(rule => rule.context == context && rule.autoShow, sceneName);
        }

        private IEnumerable<Rule> Ranked(Func<Rule, bool> filter, string sceneName)
        {
            // OrderByDescending is stable, so rules of equal specificity keep their list order.
            return System.Linq.Enumerable.OrderByDescending(
                System.Linq.Enumerable.Where(rules, rule => rule != null
                    && filter(rule) && rule.Specificity(sceneName) >= 0),
                rule => rule.Specificity(sceneName));
        }
    }
}
