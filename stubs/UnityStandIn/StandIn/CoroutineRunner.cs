// Not Unity's: the stand-in's scheduler of coroutines, resumed by the player loop as Unity resumes them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityStandIn
{
    internal sealed class CoroutineRunner
    {
        internal enum Phase { Update, Fixed, EndOfFrame }
        private readonly List<Coroutine> _running = new List<Coroutine>();
        private readonly Dictionary<Coroutine, int> _yieldFrame = new Dictionary<Coroutine, int>();

        internal void Clear() { _running.Clear(); _yieldFrame.Clear(); }

        internal Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            _running.Add(c);
            Advance(c);
            return c;
        }

        internal void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in _running.Where(c => c.owner == (object)owner && (c.root == routine || c.stack.Contains(routine))).ToList()) Finish(c);
        }
        internal void Stop(MonoBehaviour owner, Coroutine routine) { if (routine != null) Finish(routine); }
        internal void StopNamed(MonoBehaviour owner, string name)
        {
            // Unlike Unity, where StopCoroutine with a name stops only coroutines that were
            // started by name, this stops each of the owner's coroutines whose root routine's type
            // name contains the name in angle brackets, however the coroutine was started.
            foreach (var c in _running.Where(c => c.owner == (object)owner && c.root.GetType().Name.Contains("<" + name + ">")).ToList()) Finish(c);
        }
        internal void StopAll(MonoBehaviour owner)
        {
            foreach (var c in _running.Where(c => c.owner == (object)owner).ToList()) Finish(c);
        }
        private void Finish(Coroutine c) { c.done = true; _running.Remove(c); _yieldFrame.Remove(c); }

        internal void Tick(Phase phase)
        {
            foreach (var c in _running.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                if (Ready(c, phase)) Advance(c);
            }
        }

        private bool Ready(Coroutine c, Phase phase)
        {
            bool laterFrame = !_yieldFrame.TryGetValue(c, out var f) || f < Time.frameCount;
            switch (c.waitingOn)
            {
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                case WaitForFixedUpdate _: return phase == Phase.Fixed;
                case WaitForSeconds _: return phase == Phase.Update && Time.time >= c.resumeAt;
                case Coroutine other: return phase == Phase.Update && other.done;
                case AsyncOperation op: return phase == Phase.Update && op.isDone;
                default: return phase == Phase.Update && laterFrame;
            }
        }

        private void Advance(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack[c.stack.Count - 1];
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Finish(c); Engine.Report(ex); return; }
                if (c.done) return;
                if (!moved)
                {
                    c.stack.RemoveAt(c.stack.Count - 1);
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                var y = top.Current;
                c.waitingOn = y;
                _yieldFrame[c] = Time.frameCount;
                switch (y)
                {
                    case WaitForSeconds w: c.resumeAt = Time.time + w.seconds; return;
                    case IEnumerator nested: c.waitingOn = null; c.stack.Add(nested); continue;
                    default: return;
                }
            }
        }
    }
}
