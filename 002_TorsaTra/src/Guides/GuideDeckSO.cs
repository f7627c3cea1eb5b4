using System;
using System.Collections.Generic;
using UnityEngine;

namespace Guides
{
    /// <summary>
    /// The content of one guide: a list of cards or a list of tour steps, given as text keys.
    /// </summary>
    [CreateAssetMenu(fileName = "GuideDeck", menuName = "Guides/Deck")]
    public class GuideDeckSO : ScriptableObject
    {
        [Serializable]
        public struct Card
        {
            public string titleKey;
            public string bodyKey;
            /// <summary>Optional illustration. Empty = a text-only card.</summary>
            [Tooltip("Optional illustration. Empty = a text-only card.")] public Sprite image;
            /// <summary>The card is only shown in scenes that have all of these. None = every scene.</summary>
            [Tooltip("The card is only shown in scenes that have all of these. None = every scene.")] public GuideFeature requires;
        }

        [Serializable]
        public struct Step
        {
            /// <summary>
            /// Name of the real control or panel to highlight. The first active object with this
            /// name in the scene is used (the HUD is skipped). Empty = nothing is highlighted.
            /// If no such object is on screen when the tour starts, the step is left out.
            /// </summary>
            [Tooltip("Name of the real control or panel to highlight. The first active object with this name in the " +
                     "scene is used (the HUD is skipped). Empty = nothing is highlighted. If no such object is on " +
                     "screen when the tour starts, the step is left out.")]
            public string targetName;
            public string textKey;
            /// <summary>Interact: waits until the person uses the highlighted control (Next still works). Next: an explanation that moves on with the Next button.</summary>
            [Tooltip("Interact: waits until the person uses the highlighted control (Next still works). " +
                     "Next: an explanation that moves on with the Next button.")]
            public GuideStepAction action;
        }

        [SerializeField] private GuideDeckMode mode;
        [SerializeField] private List<Card> cards = new List<Card>();
        [SerializeField] private List<Step> steps = new List<Step>();

        public GuideDeckMode Mode => mode;
        public IReadOnlyList<Card> Cards => cards;
        public IReadOnlyList<Step> Steps => steps;

        /// <summary>True when the card applies where the deck was opened from.</summary>
        public static bool Applies(Card card, GuideFeature available)
            => (card.requires & ~available) == 0;

        /// <summary>
        /// A card deck with no applicable card is treated as not shown, so the next rule gets
        /// tried.
        /// </summary>
        public bool HasCards(GuideFeature available)
        {
            foreach (var card in cards)
                if (Applies(card, available)) return true;
            return false;
        }
    }
}
