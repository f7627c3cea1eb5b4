using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

/// <summary>
/// Single, scene-wide graphics configurator with FIVE preset quality tiers that run
/// from the very lowest (Tier 0 - everything off / minimum) up to High (Tier 4).
///
/// Spans the whole quality range - it does NOT max out at "modified" High Graphics.
/// Each tier is an independent preset you set in the inspector; set them as low or
/// as high as you want, against absolute caps you also control per tier.
///
/// Drop ONE of these into a game scene. It auto-finds the active URP asset and the
/// main camera; every enabled OptimizingSection registers itself with it.
///
/// Use SetActiveTier(0..4) at runtime (wire it to a Slider / cycle button); tweak the
/// five tiers in the inspector to taste.
/// </summary>
public class GlobalGraphicsController : MonoBehaviour
{
    // ---------------------------------------------------------------
    // INSPECTOR
    // ---------------------------------------------------------------

    [Tooltip("Five tiers, ordered low (0) to high (4). Edit each tier's caps here.")]
    public QualityTier[] tiers = new QualityTier[TierCount];

    [Tooltip("Active tier (0 = lowest, 4 = highest). Driven by the slider below.")]
    [Range(0, TierCount - 1)]
    public int activeTier = TierCount - 1;

    [Header("Persistence")]
    [Tooltip("If true, the last chosen tier is saved to PlayerPrefs and restored on next launch.")]
    [SerializeField] bool rememberLastTier = true;
    /// <summary>
    /// Tier arrays, slider range and every clamp use this count; the tiers array should hold
    /// exactly this many entries.
    /// </summary>
    public const int TierCount = 5;
    ChapterInfoManager manager;
    const string ActiveTierPrefKey = "GlobalGraphics.ActiveTier";
    public static GlobalGraphicsController Instance { get; private set; }

    /// <summary>Settings for the currently active tier (clamped to valid range).</summary>
    public QualityTier Active
    {
        get
        {
            if (tiers == null || tiers.Length == 0) return null;
            // Clamped to the array length, so a shorter array returns its last tier instead of
            // throwing.
            return tiers[Mathf.Clamp(activeTier, 0, tiers.Length - 1)];
        }
    }

    // ---------------------------------------------------------------
    // UI (tier slider)
    // ---------------------------------------------------------------
    [Header("UI")]
    [Tooltip("Optional uGUI Slider to control the active tier. Auto-configured and auto-wired.")]
    [SerializeField] Slider tierSlider;   // serialized so the scene link reads in the inspector

    Camera                   _resolvedCamera;
    Volume                   _globalVolume;
    bool                     _searchedForVolume;

    // The exact set of values Apply last pushed. Lets Apply() short-circuit when
    // nothing actually changed (e.g. sections registering during scene-load churn).
    bool _hasApplied;
    /// <summary>
    /// Holds the last pushed values; only meaningful once _hasApplied is true.
    /// </summary>
    AppliedState _last;

    struct AppliedState
    {
        /// <summary>
        /// Every field written in Apply must be listed in Matches, or changes to it would be
        /// skipped by the fast path.
        /// </summary>
        public bool depth, hdr, cheapHDR, fog, volume, reflectionProbes;
        public int msaa, shadowRes, shadowCascades, maxLod, mipLimit;
        public float scale, shadowDist, lodBias;
        public UpscalingFilterSelection upscaler;

        // Passed by readonly reference to avoid copying the struct on every check.
        public bool Matches(in AppliedState o) =>
            depth == o.depth && hdr == o.hdr && cheapHDR == o.cheapHDR &&
            fog == o.fog && volume == o.volume && reflectionProbes == o.reflectionProbes &&
            msaa == o.msaa && shadowRes == o.shadowRes && shadowCascades == o.shadowCascades &&
            maxLod == o.maxLod && mipLimit == o.mipLimit &&
            scale == o.scale && shadowDist == o.shadowDist && lodBias == o.lodBias &&
            upscaler == o.upscaler;
    }

    // ---------------------------------------------------------------
    // TIER DEFINITION (inspector, per tier)
    // ---------------------------------------------------------------
    [System.Serializable]
    public class QualityTier
    {
        public string name = "Tier";

        [Header("Caps (upper limits)")]
        [Tooltip("If false, depth texture is forced OFF regardless of request.")]
        public bool allowDepthTexture = true;
        [Tooltip("If false, HDR is forced OFF regardless of request.\n" +
                 "NOTE: HDR is required for emission glow / bloom (so bright values can exceed 1). " +
                 "If you want the glow on this tier, keep this ON and use 'Cheap HDR' below to save bandwidth.")]
        public bool allowHDR = true;
        [Tooltip("When HDR is ON, use the 32-bit R11G11B10 buffer instead of 64-bit float.\n" +
                 "Roughly halves HDR bandwidth (the main HDR cost on large mobile screens) while still " +
                 "allowing values above 1 for bloom. Recommended ON for low tiers. " +
                 "(URP 2022.2+ only.)")]
        public bool cheapHDR = false;
        [Tooltip("If false, fog is forced OFF regardless of request.")]
        public bool allowFog = true;

        [Tooltip("If false, the scene's global Volume (post-processing) is disabled for this tier.")]
        public bool allowGlobalVolume = true;

        [Tooltip("Highest MSAA this tier permits.")]
        public OptimizingSection.MSAA maxMSAA = OptimizingSection.MSAA.x8;

        [Tooltip("Highest render scale this tier permits (lower = cheaper).")]
        [Range(0.4f, 1f)] public float maxRenderScale = 1f;

        [Header("Upscaling (only used when render scale < 1)")]
        [Tooltip("Upscaler this tier uses when render scale < 1.\n" +
                 "Linear (bilinear) is a near-free hardware blit - safest for mobile / large screens.\n" +
                 "FSR is sharper but runs TWO extra full-screen passes at OUTPUT resolution; on a\n" +
                 "high-res panel driven by a mobile GPU this can be catastrophically slow.\n" +
                 "Leave this on Linear for low tiers; only opt into FSR on capable hardware.")]
        public UpscalingFilterSelection upscaler = UpscalingFilterSelection.Linear;

        [Tooltip("Highest shadow map resolution this tier permits.")]
        public OptimizingSection.ShadowQuality maxShadowResolution = OptimizingSection.ShadowQuality._2048;
        [Tooltip("Longest shadow distance this tier permits.")]
        [Range(5f, 200f)] public float maxShadowDistance = 200f;
        [Tooltip("Highest shadow cascade count this tier permits (1-4). More cascades = sharper shadows " +
                 "across distance, but more expensive. Lower is cheaper. URP requires this to be between 1 and 4.")]
        [Range(1, 4)] public int maxShadowCascades = 4;

        [Tooltip("How many of the highest-detail LOD levels to SKIP entirely. " +
                 "0 = use LOD0 (full detail). 1 = start at LOD1, etc. Higher = cheaper.")]
        [Range(0, 3)] public int maximumLodLevel = 0;
        [Tooltip("Texture mipmap limit. 0 = full-res textures. 1 = half-res (a quarter of the " +
                 "texture memory/bandwidth), 2 = quarter-res. Higher = cheaper - a big win on mobile.")]
        [Range(0, 3)] public int textureMipmapLimit = 0;
        [Header("Extra performance (global QualitySettings, applied directly)")]
        [Tooltip("LOD bias. Lower = objects swap to cheaper LODs sooner = more performant. 1 = Unity default. Try ~0.4-0.6 on the lowest tier.")]
        [Range(0.3f, 2f)] public float lodBias = 1f;
        [Tooltip("If false, realtime reflection probes stop updating every frame for this tier (cheaper).")]
        public bool allowRealtimeReflectionProbes = true;
    }

    // ---------------------------------------------------------------
    // LIFECYCLE
    // ---------------------------------------------------------------

    void Awake()
    {
        // Only one instance per scene.
        if (Instance != null && Instance != this)
        {
            Debug.LogWarning("GlobalGraphicsController: a second instance was found and destroyed. " +
                             "There should be only one per scene.");
            // Returns without destroying anything, despite the message; the extra instance still
            // runs OnEnable and Apply.
            return;
        }
        Instance = this;

        // The saved value is clamped, so a stale or out-of-range key cannot select a missing tier.
        if (rememberLastTier)
            activeTier = Mathf.Clamp(PlayerPrefs.GetInt(ActiveTierPrefKey, activeTier), 0, TierCount - 1);
    }
    void Start()
    {
        // Includes inactive objects so a manager that starts hidden is still found.
        manager = FindFirstObjectByType<ChapterInfoManager>(FindObjectsInactive.Include);
    }
    void Update()
    {
        if (manager != null)
        {
            int previousTier = activeTier;
            // While the chapter info manager is active, follow the saved tier;
            // otherwise drop to the lowest tier.
            if (manager.gameObject.activeInHierarchy)
                activeTier = Mathf.Clamp(PlayerPrefs.GetInt(ActiveTierPrefKey, activeTier), 0, TierCount - 1);
            else
                activeTier = 0;
            if (activeTier != previousTier)
                Apply();
        }
    }
    void OnEnable()
    {
        // OnEnable runs after Awake, so the slider shows the restored tier before the first Apply.
        SetupSlider();
        Apply();
    }

    void OnDisable()
    {
        if (tierSlider != null)
            tierSlider.onValueChanged.RemoveListener(OnSliderChanged);
    }

    void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }
    // ---------------------------------------------------------------
    // PUBLIC API - Section registration
    // ---------------------------------------------------------------

    private readonly List<OptimizingSection> _sections = new List<OptimizingSection>();

    /// <summary>
    /// Called by an OptimizingSection when it becomes active. Triggers a full Apply.
    /// </summary>
    public void Register(OptimizingSection section)
    {
        if (section == null) return;
        // Duplicate registrations are ignored and trigger no Apply.
        if (!_sections.Contains(section))
        {
            _sections.Add(section);
            Apply();
        }
    }

    /// <summary>
    /// Called by an OptimizingSection when it is disabled. Triggers a full Apply.
    /// </summary>
    public void Unregister(OptimizingSection section)
    {
        // Apply runs only if the section was actually in the list.
        if (_sections.Remove(section))
            Apply();
    }

    // ---------------------------------------------------------------
    // SLIDER / TIER API
    // ---------------------------------------------------------------

    void SetupSlider()
    {
        if (tierSlider == null) return;

        // Slider range is forced to 0..TierCount-1 so each step is one tier.
        tierSlider.wholeNumbers = true;
        tierSlider.minValue     = 0;
        tierSlider.maxValue     = TierCount - 1;

        // Sets without notifying, so the initial sync does not save prefs or call Apply.
        tierSlider.SetValueWithoutNotify(Mathf.Clamp(activeTier, 0, TierCount - 1));

        // Idempotent: safe across OnEnable bounces (scene verification, play restart).
        tierSlider.onValueChanged.RemoveListener(OnSliderChanged);
        tierSlider.onValueChanged.AddListener(OnSliderChanged);
    }

    void OnSliderChanged(float value)
    {
        SetActiveTier(Mathf.RoundToInt(value));
    }

    /// <summary>Switch tiers (0 = lowest .. TierCount-1 = highest) and re-apply.</summary>
    public void SetActiveTier(int tier)
    {
        activeTier = Mathf.Clamp(tier, 0, TierCount - 1);

        // Keep the UI in sync even if this was called programmatically.
        // SetValueWithoutNotify does not invoke the listener, so there is no loop.
        if (tierSlider != null && Mathf.RoundToInt(tierSlider.value) != activeTier)
            tierSlider.SetValueWithoutNotify(activeTier);

        if (rememberLastTier)
        {
            PlayerPrefs.SetInt(ActiveTierPrefKey, activeTier);
            // Saved at once so the choice survives a crash or forced quit.
            PlayerPrefs.Save();
        }

        Apply();
    }

    // ---------------------------------------------------------------
    // CORE: apply the active tier against every registered section
    // ---------------------------------------------------------------

    /// <summary>
    /// Reconcile all registered sections against the active tier, then push
    /// everything to the URP asset / global QualitySettings (skipped when nothing changed).
    /// </summary>
    public void Apply()
    {
        UniversalRenderPipelineAsset asset = GetActiveURPAsset();
        if (asset == null)
        {
            Debug.LogWarning("GlobalGraphicsController: no active UniversalRenderPipelineAsset found.");
            return;
        }

        QualityTier tier = Active;
        // No tiers means nothing is pushed and the assets keep their current settings.
        if (tier == null) return;   // needs tiers assigned in the inspector

        // ---- 1. Reconcile ALL requested values into one flat list, STRICTEST WINS.
        // Start at "most permissive" and ratchet down.

        bool wantDepth = true, wantHDR = true, wantFog = true;
        // With no registered sections these MaxValue starts survive step 1, so the tier caps alone
        // decide the result.
        int wantMSAA = int.MaxValue;
        float wantScale = float.MaxValue;
        int wantShadowRes = int.MaxValue;
        float wantShadowDist = float.MaxValue;
        // No section requests a cascade count, so this is always governed by the tier cap.
        int wantShadowCascades = int.MaxValue;

        for (int i = 0; i < _sections.Count; i++)
        {
            OptimizingSection s = _sections[i];
            // Destroyed sections compare equal to null in Unity and are skipped, not removed.
            if (s == null) continue;

            wantDepth = wantDepth && s.enableDepthTexture;
            wantHDR = wantHDR && s.enableHDR;
            wantFog = wantFog && s.enableFog;

            // MSAA and shadow enum values are the sample counts and pixel sizes, so the numeric
            // minimum is the cheapest request.
            wantMSAA = Mathf.Min(wantMSAA, (int)s.msaaSampleCount);
            wantScale = Mathf.Min(wantScale, s.renderScale);
            wantShadowRes = Mathf.Min(wantShadowRes, (int)s.shadowQuality);
            wantShadowDist = Mathf.Min(wantShadowDist, s.shadowMaxDistance);
        }

        // ---- 2. Enforce the active tier's absolute CAPS (upper limit, active regardless).
        bool allowDepth = wantDepth && tier.allowDepthTexture;
        bool allowHDR = wantHDR && tier.allowHDR;
        bool allowFog = wantFog && tier.allowFog;

        int finalMSAA = Mathf.Min(wantMSAA, (int)tier.maxMSAA);
        float finalScale = Mathf.Min(wantScale, tier.maxRenderScale);
        int finalShadowRes = Mathf.Min(wantShadowRes, (int)tier.maxShadowResolution);
        float finalShadowDist = Mathf.Min(wantShadowDist, tier.maxShadowDistance);
        // Clamped to 1..4 because URP only accepts that cascade range.
        int finalShadowCascades = Mathf.Clamp(Mathf.Min(wantShadowCascades, tier.maxShadowCascades), 1, 4);

        // Upscaler only matters when under-rendering; at full scale it is unused,
        // so fall back to Linear.
        UpscalingFilterSelection appliedUpscaler =
            (finalScale < 1f) ? tier.upscaler : UpscalingFilterSelection.Linear;

        // LOD bias: lower = cheaper.
        float appliedLODBias = Mathf.Max(0.01f, tier.lodBias);

        // Post-processing: a tier can disable the scene's global Volume for perf.
        bool wantVolume = tier.allowGlobalVolume;

        bool wantReflectionProbes = tier.allowRealtimeReflectionProbes;
        int appliedMaxLod = Mathf.Max(0, tier.maximumLodLevel);
        int appliedMipLimit = Mathf.Max(0, tier.textureMipmapLimit);

        // Cheap HDR only has meaning while HDR itself is on.
        bool appliedCheapHDR = allowHDR && tier.cheapHDR;

        AppliedState state = new AppliedState
        {
            depth = allowDepth,
            hdr = allowHDR,
            cheapHDR = appliedCheapHDR,
            fog = allowFog,
            volume = wantVolume,
            reflectionProbes = wantReflectionProbes,
            msaa = finalMSAA,
            shadowRes = finalShadowRes,
            scale = finalScale,
            shadowDist = finalShadowDist,
            shadowCascades = finalShadowCascades,
            maxLod = appliedMaxLod,
            mipLimit = appliedMipLimit,
            lodBias = appliedLODBias,
            upscaler = appliedUpscaler,
        };

        // Fast path: this Apply would push the exact same values as the last one.
        // Several sections register while a scene is still loading, each re-running
        // Apply; after the first full pass the rest are pure no-ops, so skip the
        // URP asset / QualitySettings / Volume / reflection-probe work entirely.
        if (_hasApplied && _last.Matches(state)) return;
        // Recorded before pushing, so a push that throws part way is not retried with the same
        // values.
        _last = state;
        _hasApplied = true;

        // ---- 3. Push to the URP asset.
        asset.supportsCameraDepthTexture = allowDepth;
        asset.supportsHDR = allowHDR;
        // finalMSAA is one of 1, 2, 4, 8 since every source is an MSAA enum value.
        asset.msaaSampleCount = finalMSAA;

        // The asset's supportsHDR only supplies the default for new cameras; the main
        // camera's own allowHDR is set as well so the change takes effect at render time.
        if (_resolvedCamera == null)
            _resolvedCamera = Camera.main;

        if (_resolvedCamera != null)
            _resolvedCamera.allowHDR = allowHDR;

        // Cheap (low-precision) HDR: opt the target buffer into R11G11B10 instead of the default
        // 64-bit R16G16B16A16 - roughly halves HDR bandwidth (the main HDR cost on large mobile
        // screens) while keeping bright/emission values above 1 for bloom.
        if (allowHDR) asset.hdrColorBufferPrecision = appliedCheapHDR
            ? HDRColorBufferPrecision._32Bits
            : HDRColorBufferPrecision._64Bits;

        // Fog is driven by Unity's global RenderSettings.fog (which URP respects by
        // default), so toggling the global flag covers every camera.
        RenderSettings.fog = allowFog;

        // Changes to the URP asset persist on the shared asset in the editor; the controller does
        // not restore them.
        asset.renderScale = finalScale;
        asset.upscalingFilter = appliedUpscaler;

        // Both main and additional light shadow maps get the same resolution.
        asset.mainLightShadowmapResolution = finalShadowRes;
        asset.additionalLightsShadowmapResolution = finalShadowRes;
        asset.shadowDistance = finalShadowDist;
        asset.shadowCascadeCount = finalShadowCascades;

        // Global QualitySettings (extra performance). No re-allocation cost like
        // RenderTextures, so applied directly.
        QualitySettings.lodBias = appliedLODBias;
        QualitySettings.maximumLODLevel = appliedMaxLod;
        QualitySettings.realtimeReflectionProbes = wantReflectionProbes;
        QualitySettings.globalTextureMipmapLimit = appliedMipLimit;

        // Post-processing Volume: cache the scene's Volume once, then just
        // gate its enabled flag per tier.
        if (!_searchedForVolume)
        {
            // Searched once; a Volume added to the scene later is never found. The first Volume
            // found is used, global or not.
            _globalVolume = FindGlobalVolume();
            _searchedForVolume = true;
        }
        if (_globalVolume != null)
            _globalVolume.enabled = wantVolume;
    }

    // ---------------------------------------------------------------
    // HELPERS
    // ---------------------------------------------------------------

    /// <summary>The quality level's URP asset if present, else the default-pipeline asset.</summary>
    UniversalRenderPipelineAsset GetActiveURPAsset()
    {
        // A quality-level override takes precedence over the default pipeline asset.
        UniversalRenderPipelineAsset asset = QualitySettings.renderPipeline as UniversalRenderPipelineAsset;
        if (asset == null)
            asset = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
        return asset;
    }

    static Volume FindGlobalVolume()
    {
        return FindFirstObjectByType<Volume>(FindObjectsInactive.Include);
    }
}
