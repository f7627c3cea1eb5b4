/*
 * Holds the shared tuning that every LabelCenterFade reads through Shared. The curve angles set
 * how far from the screen centre a label fades, the response value eases the change over time, and
 * the "only over objects" group limits fading to labels sitting in front of a model. Shared loads
 * the asset named ResourceName from Resources on first use and caches it. If no asset exists, it
 * falls back to an unsaved instance that carries these defaults.
 */
using UnityEngine;

/// <summary>
/// Shared tuning for the label centre fade. Loaded from Resources; per-label intensity and the per-label
/// flag on LabelCenterFade scale it.
/// </summary>
[CreateAssetMenu(fileName = nameof(LabelCenterFadeSettings), menuName = "Labels/Label Center Fade Settings")]
public sealed class LabelCenterFadeSettings : ScriptableObject
{
    /// <summary>
    /// Resources.Load takes this as a path relative to a Resources folder, so the asset must sit at
    /// the root of one under this file name.
    /// </summary>
    public const string ResourceName = nameof(LabelCenterFadeSettings);

    /// <summary>
    /// Applied as a floor after the per-label intensity. A value of 1 means no label ever fades,
    /// because a factor of 1 skips the object test.
    /// </summary>
    [Tooltip("Lowest alpha a faded label can reach. 0 = completely invisible in the middle; something like 0.1 leaves a faint ghost.")]
    [Range(0f, 1f)]
    public float minAlpha;

    /// <summary>
    /// Cached for all labels. Unity's null check treats a destroyed instance as null, so the next
    /// read loads it again.
    /// </summary>
    static LabelCenterFadeSettings _shared;

    public static LabelCenterFadeSettings Shared
    {
        get
        {
            if (_shared != null)
            {
                return _shared;
            }

            // Runs only while the cache is empty; later reads return the cached instance.
            _shared = Resources.Load<LabelCenterFadeSettings>(ResourceName);
            if (_shared == null)
            {
                // No asset: defaults still work, nothing is saved.
                _shared = CreateInstance<LabelCenterFadeSettings>();
                // DontSave keeps the fallback instance from being written into a scene or asset.
                _shared.hideFlags = HideFlags.DontSave;
            }
            return _shared;
        }
    }

    /// <summary>
    /// ComputeTarget checks this first, and when it is off returns full alpha before any camera
    /// work.
    /// </summary>
    [Tooltip("Master switch for every label. Off = labels are never faded by their position on screen.")]
    public bool fadeEnabled = true;

    /// <summary>
    /// Both angles become radii in units of half the screen's shorter side. With the 60° reference,
    /// 5° gives tan 5° / tan 30° ≈ 0.15 and 18° gives ≈ 0.56. Between the two radii the alpha rises
    /// along a smoothstep.
    /// </summary>
    [Header("Curve (degrees at the reference camera)")]
    [Tooltip("Labels this close to the middle of the screen are fully invisible.")]
    [Range(0f, 30f)]
    public float coreDegrees = 5f;

    /// <summary>
    /// If this is not above coreDegrees, LabelCenterFade puts the full point just past the core
    /// (core + 0.001), which makes the fade a near step.
    /// </summary>
    [Tooltip("From the core out to here a label fades in smoothly; at and beyond this it is fully visible.")]
    [Range(1f, 45f)]
    public float fullDegrees = 18f;

    [Tooltip("The vertical field of view the two angles above are authored for. They are converted to a fraction of the screen, so zooming or changing the real FOV does not change how much of the screen is faded.")]
    [Range(20f, 100f)]
    public float referenceFovDegrees = 60f;

    /// <summary>
    /// Used as a time constant: each frame closes 1 − e^(−dt/τ) of the gap, about 8% at 60 fps with
    /// 0.2 s. A value at or below 0.0001 jumps straight to the target.
    /// </summary>
    [Header("Response")]
    [Tooltip("Seconds over which the fade eases toward its target, so a fast camera move fades labels instead of popping them. 0 = instant.")]
    [Range(0f, 1f)]
    public float smoothingSeconds = 0.2f;

    /// <summary>
    /// The per-label onlyOverObjects flag must also be on. Orthographic cameras skip the test and
    /// fade the whole middle.
    /// </summary>
    [Header("Only over objects")]
    [Tooltip("On = a label fades in the middle of the screen only while it sits in front of a model (it would be covering it); over empty space it stays visible. Off = the whole middle fades, as before. A label outside any SectionManager, or in a section with no models, also keeps the whole-middle fade.")]
    public bool onlyOverObjects = true;

    /// <summary>
    /// At 1 only the box centre is tested. A label without LabelBG always uses 1.
    /// </summary>
    [Tooltip("The label box is sampled on a grid this many points per side; each point looks along the camera ray for a model behind the label.")]
    [Range(1, 5)]
    public int sampleGrid = 3;

    /// <summary>
    /// With the default 3×3 grid and 0.3, a label needs ceil(2.7) = 3 hits to start covering and
    /// ceil(1.35) = 2 to stay covering. Either threshold is at least 1.
    /// </summary>
    [Tooltip("Share of the sample points that must have a model behind them before the label counts as covering it. The label's centre must be over a model as well, so a box that only grazes a model's edge does not count. Once covering, it stays so until half this share is left, so an edge does not flicker.")]
    [Range(0.05f, 1f)]
    public float coverFraction = 0.3f;

    [Tooltip("Shrinks every model's box on each side by this share of its size before the test. A box is bigger than what is inside it (a body's box also covers the air beside its arms), so a label floating next to a model would otherwise count as covering it. Higher = fewer false fades but a label over the edge of a model may stay visible. 0 = the raw boxes.")]
    [Range(0f, 0.4f)]
    public float boundsInset = 0.1f;

    /// <summary>
    /// Between tests a label reuses its last result, so 10 means one test every 0.1 s of unscaled
    /// time.
    /// </summary>
    [Tooltip("How often each label in the fade zone re-checks what is behind it.")]
    [Range(1f, 30f)]
    public float testsPerSecond = 10f;

    [Tooltip("Only models on these layers count as objects behind a label. Take a backdrop or ground layer out here so it never counts.")]
    public LayerMask occluderLayers = ~0;

    /// <summary>
    /// IsTappable compares the current eased alpha, so a label fading back in becomes tappable only
    /// once it climbs past this value.
    /// </summary>
    [Header("Interaction")]
    [Tooltip("A label whose alpha is below this cannot be tapped, so an invisible label never opens its description.")]
    [Range(0f, 1f)]
    public float tapBlockAlpha = 0.15f;
}
