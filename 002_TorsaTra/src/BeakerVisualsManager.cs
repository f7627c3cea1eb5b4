/*
 * Turns the heat controller's phase state and latent-heat progress into beaker visuals each frame:
 * ice size, water height, and whether bubbles and steam play. Update picks per-phase multipliers,
 * and SetVisuals applies them to the scales captured in Start, so those scales must be recorded
 * before any scaling happens. While the water is shown, PlaceParticles re-anchors both emitters to
 * the water renderer's current bounds, so the effects follow the changing water level.
 */
using UnityEngine;

public class BeakerVisualsManager : MonoBehaviour
{
    [Header("--- Main Controller ---")]
    public LatentHeatController heatController;

    [Header("--- 3D/2D Visual Elements ---")]
    public Transform iceCubesGroup;
    public Transform waterMesh;
    
    [Header("--- Particle Effects ---")]
    public ParticleSystem boilingBubbles;
    public ParticleSystem steamEffect;

    [Header("--- Particle placement ---")]
    [Tooltip("Auto-place bubbles/steam using the water's real bounds.")]
    public bool autoPlaceParticles = true;
    [Tooltip("How far up from the water bottom bubbles start (0-1 of height).")]
    [Range(0f, 0.5f)] public float bubbleStartHeight = 0.12f;
    [Tooltip("Grow the bubble emitter box to fill the water column.")]
    public bool sizeBubbleEmitter = true;

    /// <summary>
    /// Multipliers are always applied to these starting scales, so shrinking never compounds from
    /// frame to frame.
    /// </summary>
    private Vector3 initialIceScale;
    private Vector3 initialWaterScale;
    private Renderer waterRenderer;

    void Start()
    {
        if (iceCubesGroup) initialIceScale = iceCubesGroup.localScale;
        if (waterMesh)
        {
            initialWaterScale = waterMesh.localScale;
            waterRenderer = waterMesh.GetComponentInChildren<Renderer>();
        }
    }

    void Update()
    {
        if (heatController == null) return;

        PhaseState state = heatController.currentState;
        float progress = heatController.phaseProgress;

        switch (state)
        {
            case PhaseState.HeatingSolid: case PhaseState.CoolingSolid:
                SetVisuals(1f, 0f, false, false);
                break;
            case PhaseState.Melting:
                // Ice shrinks as water grows: at progress 0.25 the ice is at 75% scale and the
                // water at 25% height.
                SetVisuals(1f - progress, progress, false, false);
                break;
            case PhaseState.Freezing:
                // Uses the same formula as melting. The controller counts progress down while
                // freezing, so the ice grows back and a reversal mid-phase shows no jump.
                SetVisuals(1f - progress, progress, false, false);
                break;
            case PhaseState.HeatingLiquid: case PhaseState.CoolingLiquid:
                SetVisuals(0f, 1f, false, false);
                break;
            case PhaseState.Boiling:
                // Water falls from full height to 0.2 as boiling completes; progress 0.5 gives 1 -
                // 0.4 = 0.6. The condensing formula reduces to the same 1 - 0.8p, so reversing
                // mid-boil keeps the level continuous.
                SetVisuals(0f, 1f - (progress * 0.8f), true, true);
                break;
            case PhaseState.Condensing:
                SetVisuals(0f, 0.2f + ((1f - progress) * 0.8f), false, true);
                break;
            case PhaseState.HeatingGas: case PhaseState.CoolingGas:
                SetVisuals(0f, 0.2f, false, true);
                break;
        }
    }

    private void SetVisuals(float iceScaleMulti, float waterScaleMulti, bool showBubbles, bool showSteam)
    {
        if (iceCubesGroup)
        {
            iceCubesGroup.gameObject.SetActive(iceScaleMulti > 0.01f);
            iceCubesGroup.localScale = initialIceScale * iceScaleMulti;
        }

        if (waterMesh)
        {
            bool visible = waterScaleMulti > 0.01f;
            waterMesh.gameObject.SetActive(visible);
            waterMesh.localScale = new Vector3(initialWaterScale.x, initialWaterScale.y * waterScaleMulti, initialWaterScale.z);
            if (visible) PlaceParticles();
        }

        ManageParticle(boilingBubbles, showBubbles);
        ManageParticle(steamEffect, showSteam);
    }

    /// <summary>Position/size bubbles + steam to the water's live bounds.</summary>
    private void PlaceParticles()
    {
        if (!autoPlaceParticles || waterRenderer == null || !waterRenderer.enabled) return;

        // Use real water bounds each frame (it shrinks/grows) — no hardcoded scene values.
        Bounds b = waterRenderer.bounds;
        Vector3 topCenter = new Vector3(b.center.x, b.max.y, b.center.z);

        if (steamEffect)
        {
            steamEffect.transform.position = topCenter;
        }

        if (boilingBubbles)
        {
            // Bubbles start a fraction of the water's height above its bottom: bounds from y 0 to
            // 2 with the default 0.12 put them at 0.24.
            boilingBubbles.transform.position = new Vector3(
                b.center.x, b.min.y + b.size.y * bubbleStartHeight, b.center.z);

            if (sizeBubbleEmitter)
            {
                var shape = boilingBubbles.shape;
                if (shape.enabled)
                {
                    Vector3 sc = shape.scale;
                    // fill the water box horizontally, keep a visible height band
                    sc.x = Mathf.Max(0.05f, b.size.x * 0.7f);
                    sc.z = Mathf.Max(0.05f, b.size.z * 0.7f);
                    sc.y = Mathf.Max(0.05f, b.size.y * 0.7f);
                    shape.scale = sc;
                }
            }
        }
    }

    private void ManageParticle(ParticleSystem ps, bool play)
    {
        if (ps == null) return;
        // Play or Stop is called only when the wanted state and the current state differ.
        if (play && !ps.isPlaying) ps.Play();
        else if (!play && ps.isPlaying) ps.Stop();
    }
}
