using UnityEngine;

/// <summary>
/// Fades a label's whole label group out while it sits in the centre of the screen, and fades it back in
/// the further it is from the middle.
///
/// The CanvasGroup's alpha carries the fade for the box, text and icon. LabelBG (its 'Label Background')
/// is the point that is measured against the screen centre.
///
/// A label whose description is open stays fully visible. A label whose alpha is below
/// <see cref="LabelCenterFadeSettings.tapBlockAlpha"/> cannot be tapped (see <see cref="IsTappable"/>).
/// </summary>
[DisallowMultipleComponent]
[DefaultExecutionOrder(40)]
public sealed class LabelCenterFade : MonoBehaviour
{
    [Tooltip("Feature flag for this label. Off = this label ignores the centre fade.")]
    public bool enableFade = true;

    [Tooltip("The label canvas' CanvasGroup; its alpha carries the fade for the box, text and icon.")]
    [SerializeField] CanvasGroup canvasGroup;

    [Tooltip("The visible label background (LabelBG). Its centre is the point measured against the screen centre.")]
    [SerializeField] RectTransform labelBox;

    [Range(0f, 1f)]
    [Tooltip("Scales the shared fade for this label. 1 = as configured, 0 = this label never fades.")]
    public float intensity = 1f;

    [Tooltip("Needs 'Only Over Objects' in the shared settings. On = this label fades in the middle only where it covers a model. Off = it fades over the whole middle, like before.")]
    public bool onlyOverObjects = true;

    /// <summary>
    /// _appliedAlpha starts at -1 so the first Apply always writes, whatever the alpha.
    /// </summary>
    float _alpha = 1f;
    float _appliedAlpha = -1f;
    /// <summary>
    /// Alpha changes smaller than this are not written to the CanvasGroup, except when they land
    /// exactly on 0 or 1.
    /// </summary>
    const float AlphaWriteEpsilon = 0.002f;

    /// <summary>The alpha this label is drawn at right now.</summary>
    public float Alpha => _alpha;

    /// <summary>True while the label counts as visible enough to be pressed.</summary>
    public bool IsTappable => _alpha >= LabelCenterFadeSettings.Shared.tapBlockAlpha;

    LabelDescriptionToggle _toggle;

    void Awake() => TryGetComponent(out _toggle);

    void OnEnable()
    {
        // Unprimed while ComputeTarget runs, then primed, so enabling snaps straight to the target
        // with no fade-in from a stale alpha.
        _primed = false;
        _cam = LabelArrowIndicator.FindActiveMainCamera();
        var section = GetComponentInParent<SectionManager>(true);
        _occluders = section != null ? LabelOccluderCache.For(section.transform) : null;
        // Assume covering until the first occluder test, so an enabled label starts with the
        // whole-middle fade.
        _covering = true;
        _nextTest = 0f;
        _alpha = ComputeTarget();
        _primed = true;
        Apply(true);
    }

    void OnDisable()
    {
        _primed = false;
        // A disabled label is reset to fully opaque, so a re-used or re-enabled canvas never stays
        // hidden.
        _alpha = 1f;
        Apply(true);
    }

    void LateUpdate()
    {
        float target = ComputeTarget();
        if (!_primed)
        {
            _alpha = target;
            _primed = true;
        }
        else
        {
            float tau = LabelCenterFadeSettings.Shared.smoothingSeconds;
            // Frame-rate independent easing: with tau 0.2 s and a 1/60 s frame, speed is 1 -
            // e^(-0.083), about 0.08 of the gap per frame. Unscaled time keeps it fading while the
            // game is paused.
            float speed = tau > 0.0001f ? 1f - Mathf.Exp(-Time.unscaledDeltaTime / tau) : 1f;
            _alpha += ((target - _alpha) * speed);
            // Snap the last few thousandths so the value reaches the target exactly and Apply can
            // stop writing.
            if (Mathf.Abs(target - _alpha) < AlphaWriteEpsilon)
            {
                _alpha = target;
            }
        }

        Apply(false);
    }

    float ComputeTarget()
    {
        var s = LabelCenterFadeSettings.Shared;
        if (!enableFade || !s.fadeEnabled || intensity <= 0f)
        {
            return 1f;
        }

        // While its description is open the label stays fully visible.
        if (_toggle != null && _toggle.IsOpen)
        {
            return 1f;
        }

        if (_cam == null || !_cam.isActiveAndEnabled)
        {
            // Camera lookups are throttled to one every CameraRetrySeconds; in between the current
            // alpha is held.
            if (Time.unscaledTime < _nextCameraSearch)
            {
                return _alpha;
            }
            _nextCameraSearch = Time.unscaledTime + CameraRetrySeconds;
            _cam = LabelArrowIndicator.FindActiveMainCamera();
            if (_cam == null)
            {
                return 1f;
            }
        }

        var boxCenter = labelBox != null ? labelBox.TransformPoint(labelBox.rect.center) : transform.position;
        var viewport = _cam.WorldToViewportPoint(boxCenter);
        if (viewport.z <= 0f)
        {
            return 1f; // Behind the camera: nothing is over the middle of the screen.
        }

        float aspect = _cam.aspect;
        // Distance from the screen centre in units of half the screen height: x is stretched by
        // the aspect so that x and y are measured alike.
        float ndcX = (viewport.x - 0.5f) * 2f * aspect;
        float ndcY = (viewport.y - 0.5f) * 2f;
        // Dividing by min(1, aspect) measures against the shorter screen side on portrait screens.
        // Example: aspect 0.5 doubles the radius.
        float radius = Mathf.Sqrt(ndcX * ndcX + ndcY * ndcY) / Mathf.Min(1f, aspect);

        float tanHalf = Mathf.Tan(s.referenceFovDegrees * 0.5f * Mathf.Deg2Rad);
        // Angles become fractions of the half-height at the reference FOV. Example: core 5° and
        // FOV 60° give tan 5° / tan 30° ≈ 0.151.
        float core = Mathf.Tan(s.coreDegrees * Mathf.Deg2Rad) / tanHalf;
        // Full is kept at least slightly beyond core, so InverseLerp never divides by a zero span.
        float full = Mathf.Max(core + 0.001f, Mathf.Tan(s.fullDegrees * Mathf.Deg2Rad) / tanHalf);

        float t = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(core, full, radius));
        // intensity 1 uses the curve as is, and 0 leaves the label at 1. The result is never below
        // minAlpha.
        float factor = Mathf.Max(s.minAlpha, Mathf.Lerp(1f, t, intensity));
        // The occluder test runs only when the label would actually fade; a fully visible label
        // skips the raycasts.
        return factor >= 1f ? 1f : (CoversObject(s) ? factor : 1f);
    }

    /// <summary>
    /// True while there is something to hide behind the label. With <see cref="LabelCenterFadeSettings.onlyOverObjects"/>
    /// off this is always true: the whole middle fades.
    ///
    /// The label's centre must be over a model. The box is then sampled on a grid, and each point looks
    /// along the camera ray for a model. A box with no LabelBG tests its single centre point only. Once the
    /// label is covering, it keeps the fade until fewer than half the needed points pass, so it does not
    /// flicker on the edge.
    /// </summary>
    bool CoversObject(LabelCenterFadeSettings s)
    {
        // Orthographic cameras are skipped, since the test casts rays from the camera position, as
        // a perspective camera needs.
        if (!s.onlyOverObjects || !onlyOverObjects || _occluders == null || _cam.orthographic)
        {
            return true;
        }

        float now = Time.unscaledTime;
        if (now < _nextTest)
        {
            return _covering;
        }
        // Each label re-tests at most testsPerSecond times and returns the cached answer in
        // between.
        float testInterval = 1f / s.testsPerSecond;
        _nextTest = now + testInterval;
        if (!_occluders.Prepare(now, testInterval, s.occluderLayers, s.boundsInset))
        {
            _covering = true; // No models to be hidden behind.
            return true;
        }

        var origin = _cam.transform.position;
        var box = labelBox != null ? labelBox.rect : new Rect();
        var boxCenter = labelBox != null ? labelBox.TransformPoint(box.center) : transform.position;
        if (!ModelBehind(origin, boxCenter))
        {
            _covering = false; // Over empty space, whatever the corners are doing.
            return false;
        }

        int grid = labelBox != null ? s.sampleGrid : 1;
        if (grid == 1)
        {
            _covering = true; // Only the (covered) centre point is tested.
            return true;
        }

        int cells = grid * grid;
        // Points needed to turn covering on. Example: coverFraction 0.3 with a 3×3 grid gives
        // ceil(2.7) = 3. The small subtraction stops float error from pushing an exact product up
        // by one.
        int need = Mathf.Max(1, Mathf.CeilToInt(s.coverFraction * cells - 0.0001f));
        // Hysteresis: a label already covering needs only half as many points (ceil(1.35) = 2 of
        // 9) to stay covering.
        int keep = Mathf.Max(1, Mathf.CeilToInt((s.coverFraction * 0.5f) * cells - 0.0001f));
        int threshold = _covering ? keep : need;

        int hits = 0;
        int counted = 0;
        // Both loops stop once the threshold is reached, so the remaining points are never tested.
        for (int y = 0; y < grid && hits < threshold; y++)
        {
            for (int x = 0; x < grid && hits < threshold; x++)
            {
                if (hits + (cells - counted) < threshold)
                {
                    break; // Too few points left to reach the threshold.
                }
                var sample = labelBox.TransformPoint(new Vector3(
                    box.xMin + (box.width * (x + 0.5f) / grid),
                    box.yMin + (box.height * (y + 0.5f) / grid),
                    0f));
                if (ModelBehind(origin, sample))
                {
                    hits++;
                }
                counted++;
            }
        }

        _covering = hits >= threshold;
        return _covering;
    }

    bool ModelBehind(Vector3 origin, Vector3 point)
    {
        var ray = point - origin;
        float range = ray.magnitude;
        // A sample point at the camera position has no direction and counts as no model.
        return range > 0.0001f && _occluders.AnyBeyond(origin, ray / range, range);
    }

    void Apply(bool force)
    {
        if (canvasGroup == null)
        {
            return;
        }
        // Small drifts are skipped, but forced writes and exact 0 or 1 are always written, so the
        // end states are never left a little off.
        if (!force && Mathf.Abs(_alpha - _appliedAlpha) < AlphaWriteEpsilon && _alpha != 1f && _alpha != 0f)
        {
            return;
        }
        if (_alpha == _appliedAlpha)
        {
            return;
        }
        canvasGroup.alpha = _alpha;
        _appliedAlpha = _alpha;
    }

    bool _covering = true; // Start from 'over an object', so the whole-middle fade is not lost.
    bool _primed;
    Camera _cam;
    float _nextCameraSearch;
    const float CameraRetrySeconds = 0.5f;
    float _nextTest;
    LabelOccluderCache _occluders;
}
