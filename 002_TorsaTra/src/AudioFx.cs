/*
 * Procedural sound for the particle simulation: Init builds a looping one-second hiss on one
 * AudioSource and keeps a second source for short blips. Nothing is heard until Toggle sets the
 * flag on. Tick must then be called each frame: it eases the hiss toward a level chosen by the
 * simulation's state and randomly fires decaying sine blips while the sample is a hot liquid or a
 * solid.
 */
using UnityEngine;

/// <summary>Class-demo audio: a quiet lab hiss by default, switched with Toggle().</summary>
public static class AudioFx
{
    static AudioSource hiss, oneShot;
    static bool on = false;
    static System.Random rng = new System.Random();

    public static void Init()
    {
        // Any failure here is swallowed and leaves the sources null, so Tick and Blip then return
        // early.
        try
        {
            var go = new GameObject("AudioFx");
            Object.DontDestroyOnLoad(go);
            hiss = go.AddComponent<AudioSource>();
            oneShot = go.AddComponent<AudioSource>();
            hiss.clip = MakeNoise();
            hiss.loop = true;
            hiss.volume = 0f;                 // quiet by default
            hiss.Play();
        }
        catch { }
    }

    static AudioClip MakeNoise()
    {
        int n = 44100; var clip = AudioClip.Create("hiss", n, 1, 44100, false);
        var data = new float[n]; float s = 0;
        for (int i = 0; i < n; i++)
        {
            float w = (float)(rng.NextDouble() * 2 - 1);
            s = s * 0.6f + w * 0.4f;          // gentle low-pass -> soft hiss
            data[i] = s * 0.15f;              // keep the source itself low too
        }
        clip.SetData(data, 0); return clip;
    }

    /// <summary>Toggle the whole soundscape on/off.</summary>
    public static void Toggle()
    {
        on = !on;
        // Turning on keeps the current volume, which is 0 after being off, so Tick fades the hiss
        // in rather than jumping.
        if (hiss) hiss.volume = on ? hiss.volume : 0f;
    }

    /// <summary>Gas hiss, plus occasional pops in the hot Liquid and the Solid state.</summary>
    public static void Tick(ParticleSim sim)
    {
        if (!on || hiss == null) return;
        var st = sim.CurrentState();
        float targetHiss = st == ParticleSim.State.Gas ? 0.12f : 0f;
        // Moves 5% of the remaining gap per call; going from 0 toward 0.12, the first step gives
        // 0.006.
        hiss.volume += (targetHiss - hiss.volume) * 0.05f;

        float heat = ParticleSim.Smooth(-25f, 125f, sim.Temp); // 0..1 hotter
        // The per-call chance is 0.04 × heat, and only above 55; the pitch is 180–400 Hz. A solid
        // instead gets a 0.4% chance per call at 90–150 Hz.
        if (st == ParticleSim.State.Liquid && sim.Temp > 55f &&
            rng.NextDouble() < 0.04 * heat)
            Blip(180f + (float)rng.NextDouble() * 220f);
        if (st == ParticleSim.State.Solid && rng.NextDouble() < 0.004)
            Blip(90f + (float)rng.NextDouble() * 60f);
    }

    public static void Blip(float freq)
    {
        if (!on || oneShot == null) return;
        try { oneShot.PlayOneShot(MakeBlip(freq), 0.4f); } catch { }
    }

    static AudioClip MakeBlip(float freq)
    {
        // 4410 samples at 44100 Hz last 0.1 s. By the end, the envelope exp(-28t) is about 0.06 of
        // its start, and the peak amplitude is 0.5 before the 0.4 one-shot volume.
        int n = 4410; var clip = AudioClip.Create("blip", n, 1, 44100, false);
        var data = new float[n];
        for (int i = 0; i < n; i++)
        {
            float t = i / 44100f;
            float env = Mathf.Exp(-t * 28f);
            data[i] = Mathf.Sin(2f * Mathf.PI * freq * t) * env * 0.5f;
        }
        clip.SetData(data, 0); return clip;
    }
}
