/*
 * Synthesizes short mono sound effects at 22050 Hz into float buffers and wraps them as Unity
 * AudioClips, building each clip on its first request and returning the stored one afterwards.
 * Each public method fills a Buf-sized array sample by sample from sines, a sawtooth or filtered
 * noise shaped by envelopes, then hands it to Make; Grain and Water run FadeEnds first. Noise
 * comes from System.Random with a fixed seed per clip, so a rebuilt clip has identical samples.
 * The cache fields are tested with Unity's object truthiness, so a destroyed clip is regenerated
 * on the next call.
 */
using System;
using UnityEngine;

namespace WellaLio.Chemistry.ChapterSix
{
    /// <summary>Procedural, cached interaction clips for the chapter's molar models.</summary>
    public static class MolaritySfx
    {
        const int SR = 22050;
        static AudioClip click, plop, snap, chime, buzz, grain, water, splash;

        /// <summary>
        /// Rounds up so a fractional sample is kept: 0.05 s gives 0.05 × 22050 = 1102.5, stored as
        /// 1103 samples.
        /// </summary>
        static float[] Buf(float seconds) => new float[Mathf.CeilToInt(seconds * SR)];

        static AudioClip Make(string name, float[] data)
        {
            // Creates a one-channel, non-streamed clip whose sample count equals the buffer
            // length, then copies the data in from offset 0.
            var clip = AudioClip.Create(name, data.Length, 1, SR, false);
            clip.SetData(data, 0);
            return clip;
        }

        static void FadeEnds(float[] d, float seconds)
        {
            // The ramp length is capped at half the buffer so the fade-in and fade-out never
            // overlap; 0.04 s gives 882 samples at each end, scaled linearly up from 0.
            int f = Mathf.Min(d.Length / 2, Mathf.CeilToInt(seconds * SR));
            for (int i = 0; i < f; i++)
            {
                float w = i / (float)f;
                d[i] *= w;
                d[d.Length - 1 - i] *= w;
            }
        }

        public static AudioClip Click()
        {
            if (click) return click;
            var d = Buf(0.05f);
            var random = new System.Random(11);
            for (int i = 0; i < d.Length; i++)
            {
                float t = i / (float)SR;
                float envelope = Mathf.Exp(-t * 170f);
                float noise = (float)(random.NextDouble() * 2.0 - 1.0);
                // A 2100 Hz sine mixed with white noise, both decaying as e^(-170t), so by the end
                // of the 0.05 s buffer the level is about 0.0002 of its start.
                d[i] = (Mathf.Sin(2f * Mathf.PI * 2100f * t) * 0.6f + noise * 0.35f) * envelope * 0.55f;
            }
            return click = Make("Ch6Click", d);
        }

        public static AudioClip Plop()
        {
            if (plop) return plop;
            var d = Buf(0.13f);
            float phase = 0f;
            for (int i = 0; i < d.Length; i++)
            {
                float t = i / (float)SR;
                float frequency = Mathf.Lerp(900f, 280f, Mathf.Clamp01(t / 0.09f));
                // Phase is accumulated rather than computed as frequency × t so the 900 to 280 Hz
                // glide over the first 0.09 s stays continuous.
                phase += 2f * Mathf.PI * frequency / SR;
                // A 4 ms linear attack, about 88 samples, keeps the waveform from starting at full
                // level.
                float env = Mathf.Clamp01(t / 0.004f);
                d[i] = Mathf.Sin(phase) * Mathf.Exp(-t * 34f) * env * 0.6f;
            }
            return plop = Make("Ch6Plop", d);
        }

        public static AudioClip Snap()
        {
            if (snap) return snap;
            var d = Buf(0.18f);
            float phase = 0f;
            for (int i = 0; i < d.Length; i++)
            {
                float t = i / (float)SR;
                float frequency = Mathf.Lerp(520f, 140f, Mathf.Clamp01(t / 0.14f));
                phase += 2f * Mathf.PI * frequency / SR;
                // Adds the second harmonic at half amplitude while the pitch falls from 520 to 140
                // Hz over 0.14 s.
                d[i] = (Mathf.Sin(phase) + 0.5f * Mathf.Sin(2f * phase)) * Mathf.Exp(-t * 22f) * 0.4f;
            }
            return snap = Make("Ch6Snap", d);
        }

        public static AudioClip Chime()
        {
            if (chime) return chime;
            float[] notes = { 523.25f, 659.25f, 783.99f, 1046.5f };
            var d = Buf(1.5f);
            for (int n = 0; n < notes.Length; n++)
            {
                // Notes enter 0.11 s apart: the fourth starts at sample ceil(0.33 × 22050) = 7277,
                // and each rings to the end of the buffer, adding onto the earlier notes.
                int start = Mathf.CeilToInt(n * 0.11f * SR);
                for (int i = start; i < d.Length; i++)
                {
                    float t = (i - start) / (float)SR;
                    // Exponential decay multiplied by a 6 ms linear attack.
                    float env = Mathf.Exp(-t * 3.2f) * Mathf.Clamp01(t / 0.006f);
                    float tone = Mathf.Sin(2f * Mathf.PI * notes[n] * t) + 0.3f * Mathf.Sin(4f * Mathf.PI * notes[n] * t);
                    d[i] += tone * env * 0.22f;
                }
            }
            return chime = Make("Ch6Chime", d);
        }

        public static AudioClip Buzz()
        {
            if (buzz) return buzz;
            var d = Buf(0.24f);
            for (int i = 0; i < d.Length; i++)
            {
                float t = i / (float)SR;
                // A 120 Hz sawtooth: the phase wraps from 0 to 1 each cycle and is mapped to
                // -1..1, and the amplitude falls linearly to zero at 0.24 s.
                float phase = (t * 120f) % 1f;
                float saw = 2f * phase - 1f;
                d[i] = saw * (1f - t / 0.24f) * 0.22f;
            }
            return buzz = Make("Ch6Buzz", d);
        }

        public static AudioClip Grain()
        {
            if (grain) return grain;
            var d = Buf(0.9f);
            var random = new System.Random(5);
            float h = 0f, prev = 0f;
            for (int i = 0; i < d.Length; i++)
            {
                // On about 3.5% of samples a new random impulse height in -0.6..0.6 is drawn; it
                // then shrinks by 0.84 per sample while the one-pole smoother on the next line
                // rounds each impulse into a grain.
                if (random.NextDouble() < 0.035) h = (float)(random.NextDouble() * 1.2 - 0.6);
                prev += 0.65f * (h - prev);
                d[i] = prev * 0.55f; h *= 0.84f;
            }
            FadeEnds(d, 0.04f);
            return grain = Make("Ch6Grain", d);
        }

        public static AudioClip Water()
        {
            if (water) return water;
            var d = Buf(1.1f);
            var random = new System.Random(9);
            float flow = 0f;
            for (int i = 0; i < d.Length; i++)
            {
                float t = i / (float)SR;
                float noise = (float)(random.NextDouble() * 2.0 - 1.0);
                // One-pole low-pass of white noise; the sine term below swells it at 4 Hz, since
                // sin(8πt) completes four cycles per second.
                flow += 0.09f * (noise - flow);
                d[i] = flow * (0.75f + 0.25f * Mathf.Sin(8f * Mathf.PI * t)) * 1.5f;
            }
            for (int n = 0; n < 14; n++)
            {
                // The start is drawn below length − SR/10, leaving at least 2205 samples, so each
                // 735-sample chirp stays inside the buffer.
                int start = random.Next(0, d.Length - SR / 10);
                float f0 = 450f + (float)random.NextDouble() * 500f;
                float ph = 0f;
                for (int i = 0; i < SR / 30; i++)
                {
                    float t = i / (float)SR;
                    // The frequency rises 9000 Hz per second from a random 450–950 Hz base, so
                    // over its 1/30 s a chirp climbs 300 Hz.
                    ph += 2f * Mathf.PI * (f0 + t * 9000f) / SR;
                    d[start + i] += Mathf.Sin(ph) * Mathf.Exp(-t * 90f) * 0.1f;
                }
            }
            FadeEnds(d, 0.05f);
            return water = Make("Ch6Water", d);
        }

        public static AudioClip Splash()
        {
            if (splash) return splash;
            var d = Buf(0.28f);
            var random = new System.Random(21);
            float low = 0f;
            for (int i = 0; i < d.Length; i++)
            {
                float t = i / (float)SR;
                float white = (float)(random.NextDouble() * 2.0 - 1.0);
                // Coefficient 0.3 low-passes the noise less heavily than Water's 0.09, keeping
                // more high-frequency content.
                low += 0.3f * (white - low);
                d[i] = low * Mathf.Exp(-t * 13f) * 0.9f;
            }
            return splash = Make("Ch6Splash", d);
        }
    }
}
