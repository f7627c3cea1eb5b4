using UnityEngine;
using System.Collections.Generic;

namespace Utilities {
    /// <summary>
    /// Keeps one card <typeparamref name="T"/> for each piece of data instead of
    /// destroying and rebuilding them every time the data set comes back, because creating cards
    /// costs far more than filling them. The pool knows nothing of which panel uses it,
    /// how its data arrives or how its data gets drawn.
    /// </summary>
    public class PooledCardPool<T> where T : Component
    {
        private readonly T _prefab;
        private readonly Transform _parent;
        private readonly List<T> _pool = new List<T>();

        public PooledCardPool(T prefab, Transform parent)
        {
            _prefab = prefab;
            _parent = parent;
        }

        /// <summary>Makes sure at least <paramref name="count"/> cards exist before the first fill.</summary>
        public void Prewarm(int count)
        {
            while (_pool.Count < count) _pool.Add(Object.Instantiate(_prefab, _parent));
        }

        /// <summary>
        /// Hands out the card for the index being filled, creating one on first
        /// use. Callers write into the card directly, so it makes no difference
        /// whether or not a card is newly made.
        /// </summary>
        public T Get(int index)
        {
            while (_pool.Count <= index) _pool.Add(Object.Instantiate(_prefab, _parent));
            return _pool[index];
        }

        /// <summary>
        /// Switches on the cards in use and switches off every other pooled card,
        /// so a smaller data set never leaves the last one showing stale content.
        /// </summary>
        public void SetActiveCount(int count)
        {
            // Cards are only deactivated, never destroyed, so the pool only grows.
            for (int i = 0; i < _pool.Count; i++) _pool[i].gameObject.SetActive(i < count);
        }
    }
}
