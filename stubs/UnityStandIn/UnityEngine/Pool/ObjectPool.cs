// Stand-in for UnityEngine.Pool (core module): ObjectPool, a stack of released objects with Unity's
// create/get/release/destroy callbacks, collection check and size cap.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public interface IObjectPool<T> where T : class
    {
        int CountInactive { get; }
        T Get();
        void Release(T element);
        void Clear();
    }

    public class ObjectPool<T> : IObjectPool<T>, IDisposable where T : class
    {
        private readonly Stack<T> _inactive;
        private readonly Func<T> _create;
        private readonly Action<T> _onGet, _onRelease, _onDestroy;
        private readonly bool _collectionCheck;
        private readonly int _maxSize;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null,
            bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (createFunc == null) throw new ArgumentNullException(nameof(createFunc));
            if (maxSize <= 0) throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));
            _inactive = new Stack<T>(defaultCapacity);
            _create = createFunc; _onGet = actionOnGet; _onRelease = actionOnRelease; _onDestroy = actionOnDestroy;
            _collectionCheck = collectionCheck; _maxSize = maxSize;
        }

        public int CountAll { get; private set; }
        public int CountActive => CountAll - CountInactive;
        public int CountInactive => _inactive.Count;

        public T Get()
        {
            T element;
            if (_inactive.Count == 0) { element = _create(); CountAll++; }
            else element = _inactive.Pop();
            _onGet?.Invoke(element);
            return element;
        }

        public void Release(T element)
        {
            if (_collectionCheck && _inactive.Contains(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            _onRelease?.Invoke(element);
            if (_inactive.Count < _maxSize) _inactive.Push(element);
            else { CountAll--; _onDestroy?.Invoke(element); }
        }

        public void Clear()
        {
            foreach (var e in _inactive) _onDestroy?.Invoke(e);
            _inactive.Clear();
            CountAll = 0;
        }

        public void Dispose() => Clear();
    }
}
