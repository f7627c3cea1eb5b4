// Stand-in for UnityEngine (audio module): nothing is heard. AudioClip keeps its samples; AudioSource keeps
// its settings and its playing state honestly over player-loop time (a clip that does not loop stops once
// its length has elapsed at the source's pitch); AudioListener and AudioSettings keep their values.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float[] _data = new float[0];
        private int _samples, _channels = 1, _frequency = 44100;
        public float length => _frequency > 0 ? (float)_samples / _frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, _samples = lengthSamples, _channels = channels, _frequency = frequency, _data = new float[Math.Max(0, lengthSamples * channels)] };
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0) return false;
            int start = offsetSamples * _channels;
            for (int i = 0; i < data.Length && start + i < _data.Length; i++) _data[start + i] = data[i];
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        private static readonly List<AudioSource> Live = new List<AudioSource>();
        private bool _playing, _awoken;
        private float _time, _oneShotLeft;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying => _playing || _oneShotLeft > 0f;

        static AudioSource()
        {
            Engine.FrameTickers.Add(Tick);
            Engine.ResetHooks += () => Live.Clear();
        }
        public AudioSource() { Live.Add(this); }

        private static void Tick()
        {
            Live.RemoveAll(s => s.destroyed);
            foreach (var s in Live.ToArray())
            {
                if (!s.isActiveAndEnabled) continue;
                if (!s._awoken) { s._awoken = true; if (s.playOnAwake && s.clip != null) s.Play(); continue; }
                float step = Time.deltaTime * Mathf.Abs(s.pitch);
                if (s._oneShotLeft > 0f) s._oneShotLeft -= step;
                if (!s._playing) continue;
                s._time += step;
                if (s.clip == null || s._time < s.clip.length) continue;
                if (s.loop && s.clip.length > 0f) s._time %= s.clip.length;
                else { s._playing = false; s._time = 0f; }
            }
        }

        public void Play()
        {
            _awoken = true;
            _time = 0f;
            _playing = clip != null && isActiveAndEnabled;
        }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            // volumeScale is ignored here, unlike Unity, where it scales that one-shot's volume;
            // overlapping one-shots only keep the longest remaining length.
            if (clip != null && isActiveAndEnabled) _oneShotLeft = Mathf.Max(_oneShotLeft, clip.length);
        }
        public void Stop() { _awoken = true; _playing = false; _time = 0f; _oneShotLeft = 0f; }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
        static AudioListener() => Engine.ResetHooks += () => { volume = 1f; pause = false; };
    }

    public static class AudioSettings
    {
        /// <summary>
        /// Fixed at 48000 in this stub; Unity reports the output rate that the audio system is
        /// actually running at.
        /// </summary>
        public static int outputSampleRate => 48000;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
