using System.Collections.Generic;
using TexDrawLib;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PhysicsSim.Perf
{
    /// <summary>
    /// Write changed values only. Re-assigning identical text every Update
    /// dirties the label's mesh each time, so idle scenes cost as much as
    /// interaction.
    ///
    /// <see cref="SetTex"/> also spreads a run of rapid changes - dragging a
    /// control on a full equation - over at most one heavy re-write per
    /// <see cref="HeavyInterval"/> rather than one per frame, while still
    /// landing the final value.
    /// </summary>
    public static class SimUi
    {
        /// <summary>Seconds between intermediate heavy-label writes while a value is changing quickly.</summary>
        public static float HeavyInterval = 0.08f;

        // --- public API ---

        public static void SetText(TMP_Text label, string value)
        {
            if (label == null) return;
            // Ordinal comparison matches exact characters, so culture rules never treat two
            // different strings as equal and skip a real change.
            if (string.Equals(label.text, value, System.StringComparison.Ordinal)) return;
            label.text = value;
        }

        /// <summary>Same guard for TMP_InputField, so unchanged values do not mark its mesh dirty every frame.</summary>
        public static void SetInput(this TMP_InputField input, string value)
        {
            if (input == null) return;
            if (string.Equals(input.text, value, System.StringComparison.Ordinal)) return;
            input.text = value;
        }

        /// <summary>
        /// Writes a heavy label through the throttle. Outside play mode the
        /// value is applied at once.
        /// </summary>
        public static void SetTex(this TEXDraw label, string value, bool immediate = false)
        {
            if (label == null) return;
            // Outside play mode there is no runner frame loop to land a staged value, so the write
            // happens at once.
            if (!Application.isPlaying)
            {
                label.text = value;
                return;
            }
            HeavyTextRunner.Instance.Set(label, value, immediate);
        }

        /// <summary>Writes a non-TEXDraw label (mass / speed / volume readouts) through the same throttle as <see cref="SetTex"/>.</summary>
        public static void SetTextThrottled(this TMP_Text label, string value, bool immediate = false)
        {
            if (label == null) return;
            if (!Application.isPlaying)
            {
                label.text = value;
                return;
            }
            HeavyTextRunner.Instance.Set(label, value, immediate);
        }

        /// <summary>
        /// Applies all waiting values now. Call from any SetActive(false) or
        /// OnDisable path that must not leave stale text behind while hidden.
        /// </summary>
        public static void FlushAll()
        {
            // Checking HasInstance first avoids creating the runner just to flush nothing.
            if (HeavyTextRunner.HasInstance)
                HeavyTextRunner.Instance.Flush(true);
        }
    }

    /// <summary>
    /// Lives outside every scene (DontDestroyOnLoad), so a value that is still
    /// waiting out its throttle window is applied even if the label has
    /// meanwhile changed scene or been disabled.
    /// </summary>
    [AddComponentMenu("")]
    [DefaultExecutionOrder(10000)]
    internal sealed class HeavyTextRunner : MonoBehaviour
    {
        private static HeavyTextRunner _instance;

        private readonly Dictionary<Component, string> _pending = new Dictionary<Component, string>(16);
        private readonly Dictionary<Component, float> _lastApplied = new Dictionary<Component, float>(32);
        private readonly List<Component> _scratch = new List<Component>(16);

        public static bool HasInstance => _instance != null;

        public static HeavyTextRunner Instance
        {
            get
            {
                if (_instance != null) return _instance;
                // HideInHierarchy keeps the helper out of the scene view; DontDestroyOnLoad keeps
                // pending values alive across scene loads.
                var go = new GameObject("[SimUi Heavy Text]") { hideFlags = HideFlags.HideInHierarchy };
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<HeavyTextRunner>();
                return _instance;
            }
        }

        private void OnEnable() => UnityEngine.SceneManagement.SceneManager.sceneUnloaded += OnSceneUnloaded;
        private void OnDisable() => UnityEngine.SceneManagement.SceneManager.sceneUnloaded -= OnSceneUnloaded;

        private void OnDestroy()
        {
            // Only the live instance clears the static, so a stray duplicate being destroyed
            // cannot orphan the real one.
            if (_instance == this) _instance = null;
        }

        public void Set(Component label, string value, bool immediate)
        {
            var now = Time.unscaledTime;

            if (_pending.ContainsKey(label))
            {
                if (immediate)
                {
                    // An immediate write drops the staged value first, so the later flush cannot
                    // overwrite it with an older one.
                    _pending.Remove(label);
                    Apply(label, value, now);
                    return;
                }
                // Already waiting to land - only upgrade the staged value, never
                // reset its window, so a label being dragged every frame still
                // re-writes at a bounded rate.
                if (string.Equals(Current(label), value, System.StringComparison.Ordinal)) _pending.Remove(label);
                else _pending[label] = value;
                return;
            }

            if (string.Equals(Current(label), value, System.StringComparison.Ordinal)) return;

            // A label never written before, or idle for at least HeavyInterval, writes now; only
            // writes inside the window are staged. Example: last write at 1.00 s, next at 1.05 s
            // waits until 1.08 s.
            if (immediate || !_lastApplied.TryGetValue(label, out var last) || now - last >= SimUi.HeavyInterval)
            {
                Apply(label, value, now);
                return;
            }

            _pending[label] = value;
        }

        private void LateUpdate()
        {
            // Runs late in the frame (execution order 10000) so values set during this frame's
            // Updates can land the same frame.
            if (_pending.Count > 0) Flush(false);
        }

        public void Flush(bool force)
        {
            var now = Time.unscaledTime;
            _scratch.Clear();

            // Keys are gathered first because the dictionary cannot be changed while it is being
            // enumerated.
            foreach (var kv in _pending)
            {
                var key = kv.Key;
                // Destroyed labels compare equal to null under Unity's operator; they are
                // collected only to be removed, never written.
                if (key == null) { _scratch.Add(key); continue; }
                if (force || !_lastApplied.TryGetValue(key, out var last) || now - last >= SimUi.HeavyInterval)
                    _scratch.Add(key);
            }

            for (var i = 0; i < _scratch.Count; i++)
            {
                var key = _scratch[i];
                if (!_pending.TryGetValue(key, out var value)) continue;
                _pending.Remove(key);
                if (key != null) Apply(key, value, now);
            }

            _scratch.Clear();
        }

        private void Apply(Component label, string value, float now)
        {
            switch (label)
            {
                case TEXDraw tex: tex.text = value; break;
                case TMP_Text tmp: tmp.text = value; break;
            }
            // The timestamp is recorded even on immediate writes, so the next throttled change
            // still waits its full window.
            _lastApplied[label] = now;
        }

        private static string Current(Component label) =>
            label switch
            {
                TEXDraw tex => tex.text,
                TMP_Text tmp => tmp.text,
                _ => null
            };

        private void OnSceneUnloaded(UnityEngine.SceneManagement.Scene _)
        {
            // Don't lose staged updates that are simply waiting on the timer,
            // and don't keep dictionary entries for destroyed (missing) refs.
            Flush(true);
            // _pending is already emptied by the forced flush, so only the timestamp map needs
            // pruning of destroyed labels.
            PurgeDestroyed(_lastApplied);
        }

        private void PurgeDestroyed(Dictionary<Component, float> map)
        {
            _scratch.Clear();
            foreach (var key in map.Keys)
                if (key == null) _scratch.Add(key);
            for (var i = 0; i < _scratch.Count; i++)
                map.Remove(_scratch[i]);
            _scratch.Clear();
        }
    }
}
