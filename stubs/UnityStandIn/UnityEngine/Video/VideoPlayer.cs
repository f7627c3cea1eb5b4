// Stand-in for UnityEngine.Video (video module): nothing is decoded or drawn. VideoPlayer keeps its source and
// settings, prepares on the frame after it is asked (firing prepareCompleted), and while playing advances its time over
// player-loop time; a clip's video of known length reaches its loop point there and fires loopPointReached,
// while a url's video has unknown length 0 and never ends by itself.
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }

    public sealed class VideoClip : Object
    {
        public double length { get; set; }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        private static readonly List<VideoPlayer> Live = new List<VideoPlayer>();
        private bool _playing, _preparing, _awoken;
        private int _prepareAsked;
        private VideoSource _source;
        private VideoClip _clip;
        private string _url = "";

        // A new source unloads the old one.
        public VideoSource source { get => _source; set { if (value != _source) { _source = value; Unload(); } } }
        public VideoClip clip { get => _clip; set { if (!ReferenceEquals(value, _clip)) { _clip = value; Unload(); } } }
        public string url { get => _url; set { if (value != _url) { _url = value ?? ""; Unload(); } } }
        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPrepared { get; private set; }
        public bool isPlaying => _playing;
        /// <summary>
        /// Setting time here only stores the number, while Unity seeks the video to that time.
        /// </summary>
        public double time { get; set; }
        public double length => source == VideoSource.VideoClip && clip != null ? clip.length : 0.0;

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        /// <summary>
        /// This event is never raised in this stub; Unity raises it when the player meets an error,
        /// such as a source that fails to load.
        /// </summary>
        public event ErrorEventHandler errorReceived;

        static VideoPlayer()
        {
            Engine.FrameTickers.Add(Tick);
            Engine.ResetHooks += () => Live.Clear();
        }
        public VideoPlayer() { Live.Add(this); }

        private bool HasContent => source == VideoSource.VideoClip ? clip != null : !string.IsNullOrEmpty(url);

        public void Prepare()
        {
            if (isPrepared || _preparing || !HasContent) return;
            _preparing = true;
            _prepareAsked = Time.frameCount;
        }
        public void Play()
        {
            _awoken = true;
            if (!HasContent) return;
            Prepare();
            _playing = true;
        }
        public void Pause() { _awoken = true; if (HasContent) { Prepare(); _playing = false; } }
        public void Stop() { _awoken = true; Unload(); }
        private void Unload() { _playing = _preparing = isPrepared = false; time = 0.0; }

        private static void Tick()
        {
            Live.RemoveAll(v => v.destroyed);
            foreach (var v in Live.ToArray())
            {
                if (!v.isActiveAndEnabled) continue;
                if (!v._awoken) { v._awoken = true; if (v.playOnAwake) v.Play(); }
                if (v._preparing)
                {
                    if (Time.frameCount <= v._prepareAsked) continue;
                    v._preparing = false;
                    v.isPrepared = true;
                    v.prepareCompleted?.Invoke(v);
                    continue;
                }
                if (!v._playing || !v.isPrepared) continue;
                v.time += Time.deltaTime;
                double length = v.length;
                if (length <= 0.0 || v.time < length) continue;
                if (v.isLooping) v.time %= length;
                else { v.time = length; v._playing = false; }
                v.loopPointReached?.Invoke(v);
            }
        }
    }
}
