using UnityEngine;

namespace Script.Audio
{
    /// <summary>
    /// Gameplay-side sound facade. Null-safe (no AudioManager in the scene →
    /// silence, never an error) and clamped (0-1) so a bad scene value can
    /// neither explode nor invert a sound.
    /// </summary>
    public static class Sfx
    {
        public static void Play(SoundType type, float volume = 1f)
        {
            var am = AudioManager.Instance;
            // Volume is clamped here before AudioManager sees it; negative values become 0 and so
            // play nothing.
            if (am != null) am.PlaySfx(type, Mathf.Clamp01(volume));
        }

        /// <summary>
        /// Continuous loop request — call EVERY frame the sound should sound.
        /// It stops on its own ~0.15s after the last request (fade), so the
        /// caller never needs a matching stop. volume is the per-sound knob.
        /// </summary>
        public static void Loop(SoundType type, float pitch = 1f, float volume = 1f)
        {
            var am = AudioManager.Instance;
            if (am != null) am.PlayLoop(type, pitch, volume);
        }

        /// <summary>Immediate loop stop (e.g. simulation reset with the car parked).</summary>
        public static void Stop(SoundType type)
        {
            var am = AudioManager.Instance;
            if (am != null) am.StopLoop(type);
        }
    }

    /// <summary>Pitch-by-speed engine hum.</summary>
    public static class CarSound
    {
        public static void Engine(float velocity)
        {
            // Absolute value, so reversing sounds the same as driving forward.
            float v = Mathf.Abs(velocity);
            Sfx.Loop(SoundType.CarEngine,
                0.75f + Mathf.Clamp01(v / 25f) * 0.9f,   // pitch 0.75-1.65 over 0-25 u/s
                0.45f + 0.55f * Mathf.Clamp01(v / 15f)); // volume 0.45-1.0
        }
    }
}
