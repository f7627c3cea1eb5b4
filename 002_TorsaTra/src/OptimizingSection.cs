using UnityEngine;
using System;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
#if UNITY_EDITOR
using UnityEditor;
#endif
/// <summary>
/// Per-object view of the global graphics config. Attach the component and flip
/// the booleans for just the features this object needs. The enabled flags are a
/// REQUEST; GlobalGraphicsController reconciles every section against the active
/// quality tier (a tier's caps override anything requested here).
///
/// Usage: add "OptimizingSection" to any object, then tick the Enable... boxes for
/// the features this object needs.
/// </summary>
public class OptimizingSection : MonoBehaviour
{
    // ---------------------------------------------------------------
    // INSPECTOR - per-section QUALITY REQUESTS
    // Tweak at runtime to LOWER overhead (e.g. no depth texture,
    // MSAA Disabled, smaller shadows, RenderScale 0.8).
    // ---------------------------------------------------------------

    [Header("Depth & Color")]
    [Tooltip("Camera depth texture. Needed by depth-based effects (soft particles, fog, SSAO).")]
    public bool enableDepthTexture = true;
    [Tooltip("HDR color buffer. Visible difference needs Bloom/Tonemapping on bright (>1.0) values.")]
    public bool enableHDR = true;
    [Tooltip("Scene fog (Unity RenderSettings fog, which URP respects). Distance/height fog.")]
    public bool enableFog = true;

    [Header("Anti-Aliasing")]
    [Tooltip("MSAA sample count. Higher = smoother edges but heavier, especially on mobile.")]
    public MSAA msaaSampleCount = MSAA.Disabled;
    public enum MSAA { Disabled = 1, x2 = 2, x4 = 4, x8 = 8 }

    [Header("Resolution")]
    [Tooltip("Render scale. Below 1.0 renders lower-res then upscales (cheaper, softer).")]
    [Range(0.4f, 1f)] public float renderScale = 1f;

    [Header("Shadows")]
    [Tooltip("Shadow map resolution for both main and additional lights.")]
    public ShadowQuality shadowQuality = ShadowQuality._1024;
    [Tooltip("Max distance shadows are rendered. Shorter = sharper and cheaper.")]
    [Range(5f, 200f)] public float shadowMaxDistance = 30f;
    public enum ShadowQuality { _256 = 256, _512 = 512, _1024 = 1024, _2048 = 2048 }

    void OnEnable()
    {
        if (GlobalGraphicsController.Instance != null)
            GlobalGraphicsController.Instance.Register(this);
    }
    void OnDisable()
    {
        if (GlobalGraphicsController.Instance != null)
            GlobalGraphicsController.Instance.Unregister(this);

    }
    public void RequestApply()
    {
        if (GlobalGraphicsController.Instance != null)
            GlobalGraphicsController.Instance.Apply();
    }
}
