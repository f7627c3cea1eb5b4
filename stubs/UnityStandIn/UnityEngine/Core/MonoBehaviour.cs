// Stand-in for UnityEngine (core module): MonoBehaviour, coroutines and Invoke, run by the stand-in's player loop.
using System;
using System.Collections;
using UnityStandIn;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enableCalled;

        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return Engine.Coroutines.Start(this, routine);
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Messages.Find(GetType(), methodName);
            if (m == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
            var result = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }) as IEnumerator;
            return result == null ? null : StartCoroutine(result);
        }
        public void StopCoroutine(IEnumerator routine) => Engine.Coroutines.Stop(this, routine);
        public void StopCoroutine(Coroutine routine) => Engine.Coroutines.Stop(this, routine);
        public void StopCoroutine(string methodName) => Engine.Coroutines.StopNamed(this, methodName);
        public void StopAllCoroutines() => Engine.Coroutines.StopAll(this);

        public void Invoke(string methodName, float time) => Engine.Invokes.Add(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.Invokes.Add(this, methodName, time, repeatRate);
        public void CancelInvoke() => Engine.Invokes.Cancel(this, null);
        public void CancelInvoke(string methodName) => Engine.Invokes.Cancel(this, methodName);
        public bool IsInvoking() => Engine.Invokes.Has(this, null);
        public bool IsInvoking(string methodName) => Engine.Invokes.Has(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly System.Collections.Generic.List<IEnumerator> stack = new System.Collections.Generic.List<IEnumerator>();
        internal object waitingOn;
        internal float resumeAt;
        internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator root) { this.owner = owner; this.root = root; stack.Add(root); }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float _until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (_until < 0f) _until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < _until) return true;
                _until = -1f;
                return false;
            }
        }
        public override void Reset() => _until = -1f;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => _predicate();
    }
}
