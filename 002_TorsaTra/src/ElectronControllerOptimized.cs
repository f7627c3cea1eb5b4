/*
 * Moves one electron between a valence height and a conduction height. Initialize sets the heights
 * and a per-electron phase seed. An outside loop calls TickMotion to sway the electron and pulse
 * its emission, and TryExcite may lift it to the conduction band. A coroutine then drops it
 * through Recombined back to Valence. Colors go through a MaterialPropertyBlock, so this renderer
 * gets its own overrides without a new material being assigned.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(Renderer))]
public class ElectronControllerOptimized : MonoBehaviour
{
    public enum State { Valence, Excited, Recombined }
    public State currentState;

    public float speed = 1f;
    public float sway = 0.5f;

    float conductionY = 2f;
    float valenceY;

    int seed;

    Color baseColor = Color.cyan;
    Color excitedColor = Color.yellow;

    Renderer rend;
    MaterialPropertyBlock mpb;

    Coroutine recombineCoroutine;

    static readonly int EmissionID = Shader.PropertyToID("_EmissionColor");
    static readonly int ColorID = Shader.PropertyToID("_Color");

    void Awake()
    {
        rend = GetComponent<Renderer>();
        mpb = new MaterialPropertyBlock();
    }
    public void Initialize(float valenceY, float conductionY, int seed)
    {
        this.valenceY = valenceY;
        this.conductionY = conductionY;
        // Spreads the sine phase so electrons do not move in step; index 2 becomes 2 * 17 + 7 =
        // 41.
        this.seed = seed * 17 + 7;
        currentState = State.Valence;
        ApplyVisual();
    }

    public void UpdateBandValues(float valenceY, float conductionY)
    {
        this.valenceY = valenceY;
        this.conductionY = conductionY;
    }
    public void TickMotion(float timeNow)
    {
        float t = timeNow * speed + seed;

        Vector3 p = transform.localPosition;
        // The x and z offsets add onto the current position each tick, while y below is set
        // outright.
        p.x += Mathf.Sin(t) * sway * 0.02f;
        p.z += Mathf.Cos(t * 0.7f) * (sway * 0.01f);

        switch (currentState)
        {
            case State.Valence:
                p.y = valenceY + 0.2f + Mathf.Sin(t * 0.5f) * 0.03f;
                break;

            case State.Excited:
                p.y = conductionY + 0.2f + Mathf.Sin(t * 0.6f) * 0.05f;
                break;

            case State.Recombined:
                // Covers 20% of the remaining distance to the valence height on each tick, so the
                // electron eases down over several ticks.
                p.y = Mathf.Lerp(p.y, valenceY + 0.2f, 0.2f);
                break;
        }

        transform.localPosition = p;

        // Excited emission pulses between 0.7 and 1.0 and other states between 0.3 and 0.4, driven
        // by Time.time rather than timeNow.
        float intensity = currentState == State.Excited
            ? 0.7f + Mathf.PingPong(Time.time * 2f, 0.3f)
            : 0.3f + Mathf.PingPong(Time.time, 0.1f);

        Color c = currentState == State.Excited
            ? excitedColor * intensity
            : baseColor * intensity;

        rend.GetPropertyBlock(mpb);
        mpb.SetColor(EmissionID, c);
        rend.SetPropertyBlock(mpb);
    }

    public void TryExcite(float photonEnergy, float conductionY)
    {
        // conductionY already includes the visualizer's offset, so with valence 0, gap 2 and
        // offset 1 a photon needs energy 3.
        float bandGap = Mathf.Abs(conductionY - valenceY);

        if (photonEnergy < bandGap)
            return;

        // Passing the energy test gives only a 50% chance of excitation on each call.
        if (Random.value > 0.5f)
        {
            BecomeExcited(conductionY);
        }
    }
    private void BecomeExcited(float conductionY)
    {
        currentState = State.Excited;

        this.conductionY = conductionY;

        Vector3 p = transform.localPosition;
        p.y = conductionY + 0.2f;
        transform.localPosition = p;

        ApplyVisual();

        // A new excitation cancels any pending recombination so the timer starts again.
        if (recombineCoroutine != null)
            StopCoroutine(recombineCoroutine);

        recombineCoroutine = StartCoroutine(RecombineAfter(Random.Range(1.2f, 3f)));
    }

    IEnumerator RecombineAfter(float seconds)
    {
        // Stays excited for 1.2 to 3 seconds, then stays Recombined for 0.5 seconds before
        // returning to Valence.
        yield return new WaitForSeconds(seconds);

        currentState = State.Recombined;
        ApplyVisual();

        yield return new WaitForSeconds(0.5f);

        currentState = State.Valence;
        ApplyVisual();
    }

    private void ApplyVisual()
    {
        if (!rend) return;

        // Reads the existing block first so other overrides already set on this renderer are kept.
        rend.GetPropertyBlock(mpb);

        if (currentState == State.Excited)
        {
            mpb.SetColor(ColorID, excitedColor);
            mpb.SetColor(EmissionID, excitedColor * 0.8f);
        }
        else
        {
            mpb.SetColor(ColorID, baseColor);
            mpb.SetColor(EmissionID, baseColor * 0.5f);
        }

        rend.SetPropertyBlock(mpb);
    }
}
