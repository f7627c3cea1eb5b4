// Stand-in for UnityEngine.Playables (director module): nothing is animated. PlayableDirector keeps its asset,
// state and time, advancing the time over player-loop time while playing, and holds at the asset's end.
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    public class PlayableAsset : ScriptableObject
    {
        public virtual double duration => 0.0;
    }

    public class PlayableDirector : Behaviour
    {
        private static readonly List<PlayableDirector> Live = new List<PlayableDirector>();
        private bool _started;

        public PlayableAsset playableAsset { get; set; }
        public PlayState state { get; private set; }
        public double time { get; set; }
        public double duration => playableAsset != null ? playableAsset.duration : 0.0;

        public event System.Action<PlayableDirector> stopped;

        static PlayableDirector()
        {
            Engine.FrameTickers.Add(Tick);
            Engine.ResetHooks += () => Live.Clear();
        }
        public PlayableDirector() { Live.Add(this); }

        public void Play() { _started = true; state = PlayState.Playing; }
        public void Resume() { if (_started) state = PlayState.Playing; }
        public void Pause() => state = PlayState.Paused;
        public void Stop()
        {
            bool wasStarted = _started;
            _started = false;
            state = PlayState.Paused;
            time = 0.0;
            if (wasStarted) stopped?.Invoke(this);
        }
        // Applies the current time to the bound objects; nothing is bound here.
        public void Evaluate() { }

        private static void Tick()
        {
            Live.RemoveAll(d => d.destroyed);
            foreach (var d in Live.ToArray())
            {
                if (!d.isActiveAndEnabled || d.state != PlayState.Playing) continue;
                d.time = System.Math.Min(d.time + Time.deltaTime, d.duration);
            }
        }
    }
}
