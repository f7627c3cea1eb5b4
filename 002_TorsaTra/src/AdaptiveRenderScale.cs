using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

// Lowers the URP render scale on very large mobile screens; the original scale
// is restored on destroy / quit. Drop on any always-active GameObject.
public class AdaptiveRenderScale : MonoBehaviour
{
    [Header("Triggers (longest screen side, in pixels)")]
    [Tooltip("Above this, use scaleVeryLarge. Typical ~4K smart boards.")]
    [SerializeField] private int veryLargeThreshold = 2200;   // ~4K
    [Tooltip("Above this, use scaleLarge. Typical large tablets.")]
    [SerializeField] private int largeThreshold = 1600;       // large tablets

    [Header("Render scales")]
    [SerializeField, Range(0.4f, 1f)] private float scaleVeryLarge = 0.6f;
    [SerializeField, Range(0.4f, 1f)] private float scaleLarge = 0.75f;
    [SerializeField, Range(0.4f, 1f)] private float scaleDefault = 1f;

    private UniversalRenderPipelineAsset _urp;
    private float _originalScale;

    private void Awake()
    {
        // Reads the default-pipeline asset, not a quality-level override, so a per-quality URP
        // asset is left untouched.
        _urp = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
        if (_urp == null)
        {
            Debug.LogWarning("[AdaptiveRenderScale] No URP asset active; skipping.");
            return;
        }

        // The asset is shared and editor changes persist, so the starting value is kept for
        // Restore.
        _originalScale = _urp.renderScale;          // shared-asset guard
        _urp.renderScale = ResolveScale();
    }

    private float ResolveScale()
    {
        // Non-mobile platforms always get scaleDefault regardless of screen size.
        if (!Application.isMobilePlatform) return scaleDefault;

        int longest = Mathf.Max(Screen.width, Screen.height);
        if (longest > veryLargeThreshold) return scaleVeryLarge;
        if (longest > largeThreshold) return scaleLarge;
        return scaleDefault;
    }

    /// <summary>
    /// Both hooks restore; running twice just writes the same value again.
    /// </summary>
    private void OnDestroy() => Restore();
    private void OnApplicationQuit() => Restore();

    // Restores the shared URP asset's original render scale.
    private void Restore()
    {
        if (_urp != null) _urp.renderScale = _originalScale;
    }
}
