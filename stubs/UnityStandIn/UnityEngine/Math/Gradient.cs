// Stand-in for UnityEngine (core module): Gradient, GradientColorKey, GradientAlphaKey, GradientMode. Real evaluation; written from the scripts' calls.
using System;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1,
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    // A new gradient runs white and opaque from 0 to 1.
    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; }

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set
            {
                m_ColorKeys = value == null ? new GradientColorKey[0] : (GradientColorKey[])value.Clone();
                Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set
            {
                m_AlphaKeys = value == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])value.Clone();
                Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            time = Mathf.Clamp01(time);
            Color c = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                int i = Next(n, k => m_ColorKeys[k].time, time);
                if (i == 0) c = m_ColorKeys[0].color;
                else if (i == n) c = m_ColorKeys[n - 1].color;
                else if (mode == GradientMode.Fixed) c = m_ColorKeys[i].color;
                else c = Color.LerpUnclamped(m_ColorKeys[i - 1].color, m_ColorKeys[i].color,
                    Fraction(m_ColorKeys[i - 1].time, m_ColorKeys[i].time, time));
            }
            float alpha = 1f;
            n = m_AlphaKeys.Length;
            if (n > 0)
            {
                int i = Next(n, k => m_AlphaKeys[k].time, time);
                if (i == 0) alpha = m_AlphaKeys[0].alpha;
                else if (i == n) alpha = m_AlphaKeys[n - 1].alpha;
                else if (mode == GradientMode.Fixed) alpha = m_AlphaKeys[i].alpha;
                else alpha = Mathf.LerpUnclamped(m_AlphaKeys[i - 1].alpha, m_AlphaKeys[i].alpha,
                    Fraction(m_AlphaKeys[i - 1].time, m_AlphaKeys[i].time, time));
            }
            c.a = alpha;
            return c;
        }

        // Index of the first key at or after time; n when every key is before it.
        static int Next(int n, Func<int, float> timeOf, float time)
        {
            int i = 0;
            while (i < n && timeOf(i) < time) i++;
            return i;
        }

        static float Fraction(float t0, float t1, float time) => t1 > t0 ? (time - t0) / (t1 - t0) : 1f;
    }
}
