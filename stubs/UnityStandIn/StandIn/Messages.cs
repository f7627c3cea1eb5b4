// Not Unity's: how the stand-in finds and calls a script's messages (Awake, Update, ...), private ones too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnityStandIn
{
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Cache = new Dictionary<(Type, string), MethodInfo>();
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // The most derived method of that name with no parameters, else with one.
        internal static MethodInfo Find(Type type, string name)
        {
            lock (Cache)
            {
                if (Cache.TryGetValue((type, name), out var m)) return m;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                {
                    var ms = t.GetMethods(Flags).Where(x => x.Name == name && !x.IsGenericMethodDefinition).ToArray();
                    m = ms.FirstOrDefault(x => x.GetParameters().Length == 0) ?? ms.FirstOrDefault(x => x.GetParameters().Length == 1);
                    if (m != null) break;
                }
                Cache[(type, name)] = m;
                return m;
            }
        }

        internal static void Call(MonoBehaviour mb, string name, bool startCoroutine = false)
        {
            var m = Find(mb.GetType(), name);
            if (m == null || m.GetParameters().Length != 0) return;
            try
            {
                var result = m.Invoke(mb, null);
                if (startCoroutine && result is IEnumerator e && mb.isActiveAndEnabled) mb.StartCoroutine(e);
            }
            catch (Exception ex) { Engine.Report(ex); }
        }

        internal static void Send(IEnumerable<GameObject> objects, string name, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var g in objects.ToArray())
            foreach (var c in g.components.ToArray())
            {
                // No check for an inactive object is made here. Unity's SendMessage is not sent to
                // inactive objects.
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                var m = Find(mb.GetType(), name);
                if (m == null) continue;
                received = true;
                var args = m.GetParameters().Length == 0 ? null : new[] { value };
                try { m.Invoke(mb, args); }
                catch (Exception ex) { Engine.Report(ex); }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {name} has no receiver!");
        }
    }

    internal sealed class InvokeRunner
    {
        private sealed class Entry { public MonoBehaviour owner; public string method; public float at; public float rate; }
        private readonly List<Entry> _entries = new List<Entry>();

        internal void Clear() => _entries.Clear();
        internal void Add(MonoBehaviour owner, string method, float time, float rate) =>
            _entries.Add(new Entry { owner = owner, method = method, at = Time.time + Math.Max(0f, time), rate = rate });
        internal void Cancel(MonoBehaviour owner, string method) => _entries.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));
        internal bool Has(MonoBehaviour owner, string method) => _entries.Any(e => e.owner == (object)owner && (method == null || e.method == method));

        internal void Tick()
        {
            foreach (var e in _entries.Where(x => x.at <= Time.time).ToList())
            {
                if (e.owner.destroyed) { _entries.Remove(e); continue; }
                // Here a rate of zero or below makes a one-shot call. Unity's InvokeRepeating
                // rejects such a rate.
                if (e.rate > 0f) e.at += e.rate; else _entries.Remove(e);
                if (!e.owner.gameObject.activeInHierarchy) continue;
                var m = Messages.Find(e.owner.GetType(), e.method);
                if (m == null) { Debug.LogError($"Trying to Invoke method: {e.owner.GetType().Name}.{e.method} couldn't be called."); continue; }
                try { m.Invoke(e.owner, null); }
                catch (Exception ex) { Engine.Report(ex); }
            }
        }
    }
}
