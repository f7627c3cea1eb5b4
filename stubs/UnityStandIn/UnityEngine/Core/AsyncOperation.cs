// Stand-in for UnityEngine (core module): AsyncOperation, finished by the stand-in's player loop.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private volatile bool _done;
        private Action<AsyncOperation> _completed;

        public bool isDone => _done;
        // A scene load held back by allowSceneActivation = false has loaded all but its activation: 0.9, as in Unity.
        internal bool awaitingActivation;
        public virtual float progress => _done ? 1f : awaitingActivation ? 0.9f : 0f;
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        // Added after the operation is done, a handler runs at once, as in Unity.
        public event Action<AsyncOperation> completed
        {
            add { if (_done) value(this); else _completed += value; }
            remove => _completed -= value;
        }

        internal static AsyncOperation Done() { var op = new AsyncOperation(); op.Complete(); return op; }

        // Marks it done; the completed handlers run on the player loop's thread.
        internal void Complete()
        {
            _done = true;
            var handlers = _completed;
            _completed = null;
            if (handlers != null) UnityStandIn.Engine.Guard(() => handlers(this));
        }
    }
}
