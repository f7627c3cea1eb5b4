using UnityEngine;
using System.Collections;
using DG.Tweening;

[DefaultExecutionOrder(50)]
[ExecuteAlways]
[RequireComponent(typeof(LineRenderer))]
public class LabelArrowIndicator : MonoBehaviour
{
    public Transform startPoint;
    public Transform endPoint;
    public Transform arrowHead;

    [Tooltip("Feature flag. ON: after the camera has been still for a few seconds, zooming in shrinks the label (never larger than its authored size). OFF: the label keeps its authored size at any zoom. Line width and arrowhead size still follow camera distance.")]
    public bool scaleLabelWithZoom;

    [Tooltip("Scales line width by camera distance. 0 = use raw Start/End Width.")]
    public float sizeMultiplier = 0.1f;
    [Tooltip("Divisor for the distance-based scale (used when sizeMultiplier > 0).")]
    public float width = 0.1f;

    [Header("Camera Sway")]
    [Tooltip("Feature flag. ON: the label and the arrow line lag the camera slightly while it moves, then settle (tuned in Resources/LabelSwaySettings). OFF: static, as before.")]
    public bool enableSway = true;
    [Range(0f, 2f), Tooltip("Scales the shared sway amount for this label. 1 = as configured, 0 = none.")]
    public float swayIntensity = 1f;

    public Gradient lineColor;
    public float fadeAngle = 90f;
    public float fadeSpeed = 5f;

    [Header("Line Style")]
    [Tooltip("Raw start width (used when sizeMultiplier = 0).")]
    public float startWidth = 0.02f;
    [Tooltip("Raw end width (used when sizeMultiplier = 0).")]
    public float endWidth = 0.005f;
    [SerializeField, Range(0f, 0.5f), Tooltip("Fade width at the text end: line fades from transparent at t=0 to opaque at this fraction. 0 = use lineColor alpha as-is.")]
    private float startFadeWidth = 0.25f;

    [Header("Elbow"), Range(0, 5), Tooltip("0 = straight, 1 = L-bend, 2 = Z-bend, 3-5 = staircase.")]
    public int elbowCount;
    public float baseElbowLength = 0.3f;
    [Range(0f, 90f)] public float angleTolerance = 30f;

    [Header("Elbow Direction")] public ElbowDirectionMode elbowDirectionMode;
    public bool adaptiveElbow = true;
    [Tooltip("Used when Elbow Direction Mode is Custom.")]
    public Vector3 customElbowDirection = Vector3.up;

    [Header("Corner Rounding"), Range(0f, 1f), Tooltip("0 = sharp corners, 1 = fully rounded. Scales pull-back distance at each elbow.")]
    public float cornerRadius;
    [Range(2, 16), Tooltip("Points sampled per rounded corner. Higher = smoother arc.")]
    public int cornerSegments = 6;

    [SerializeField]
    private float _initialArrowScale = 1f;

    // ── Private state ────────────────────────────────────────────────────────

    private LineRenderer _line;
    private Material     _arrowMaterial;
    private Vector3      _startOffset;
    private Coroutine    _offsetCoroutine;
    private Camera       _cam;

    [SerializeField] private Transform _textHolder;
    public Transform TextHolder { get => _textHolder; set => _textHolder = value; }
    // Change detection: skip redundant SyncPositionCount during animation.
    private int   _cachedElbowCount    = -1;
    private float _cachedCornerRadius  = -1f;
    private int   _cachedCornerSegments = -1;

    // Label size decreases with zoom when the flag is on, never exceeding the authored size:
    // a reference product is latched once the camera has been still, scale = min(current/ref, 1) * _textHolderOrigScale.
    private Vector3 _textHolderOrigScale = Vector3.one; // reference scale, set in Awake.
    private float _prevProduct;
    private float _stableTime;
    private float _labelRefProduct = -1f;
    private const float LabelStableSeconds = 3f;
    private const float LabelStableThreshold = 0.0005f;

    // DOTween-animated scale multipliers (0=hidden → 1=full size), driven by PlayEntrance.
    private float _arrowHeadScaleMult;     // animated arrow scale multiplier.
    private float _textHolderScaleMult;    // animated label scale multiplier.

    private LabelCenterFade _centerFade;
    private float _lineAlphaScale = 1f;
    private Gradient           _fadedGradient;
    private GradientColorKey[] _baseColorKeys;
    private GradientAlphaKey[] _baseAlphaKeys;
    private GradientAlphaKey[] _scaledAlphaKeys;

    private LabelSwaySolver _sway;
    private Vector3 _holderRestLocal;
    private bool _swayApplied;
    private bool _hasBillboard;
    private float _swayFrequencyScale = 1f;
    private float _drawT;                // line-draw progress 0 -> 1 (0 end hidden, 1 end visible)

    // ── Tween references (killed before relaunch to prevent conflicts) ───────
    private Tween _textHolderTween;
    private Tween _arrowHeadTween;
    private Tween _drawTween;

    // ── Lifecycle ────────────────────────────────────────────────────────────
    void Awake()
    {
        _line = GetComponent<LineRenderer>();
        if (arrowHead)
        {
            Renderer r = arrowHead.GetComponent<Renderer>();
            // Renderer.material makes a per-instance copy, so fading this arrow does not affect
            // others sharing the material.
            if (r) _arrowMaterial = r.material;
        }

        // Give a zero-scaled group canvas a small non-zero scale early.
        Transform groupTransform = transform.parent;
        if (groupTransform == null) return;
        Canvas groupCanvas = groupTransform.GetComponentInChildren<Canvas>(true);
        // A group canvas at exactly zero scale is nudged to 0.01 so later scale tweens have a
        // non-zero base.
        if (groupCanvas != null && groupCanvas.transform.localScale == Vector3.zero)
            groupCanvas.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);

        // The label's reference scale is one; a label authored at zero scale is restored to it.
        if (_textHolder != null)
        {
            _textHolderOrigScale = Vector3.one;
            if (_textHolder.localScale == Vector3.zero) _textHolder.localScale = Vector3.one;
        }
    }

    void Start()
    {
        _line.useWorldSpace = true;

        if (!_cam && Application.isPlaying)
            Debug.LogError("[LabelArrowIndicator] Main Camera not found.");

        // Apply gradient and startFadeWidth
        ApplyStyle();

        // Sync position count to Inspector
        SyncPositionCount();
    }

    internal static Camera FindActiveMainCamera()
    {
        GameObject[] objs = GameObject.FindGameObjectsWithTag("MainCamera");
        foreach (GameObject obj in objs)
        {
            if (obj.activeInHierarchy)
            {
                Camera cam = obj.GetComponent<Camera>();
                if (cam != null && cam.isActiveAndEnabled)
                    return cam;
            }
        }
        return Camera.main;
    }

    void OnEnable()
    {
        _cam = FindActiveMainCamera();
        // Called on every enable, so each hover session re-resolves the camera and the parent's
        // shared channel fade; a label moved to another parent picks up that parent's fade.
        _centerFade = null;
        if (transform.parent != null)
            transform.parent.TryGetComponent(out _centerFade);

        if (_textHolder != null)
        {
            _holderRestLocal = _textHolder.localPosition;
            _hasBillboard = _textHolder.TryGetComponent<LabelBillboardFacing>(out _);
            // Per-label frequency spread derived from the instance id.
            float jitter = LabelSwaySettings.Shared.frequencyJitter;
            // Instance id mod 1000 maps to 0..1, then to -1..1, then times jitter. Example: id
            // 1499 gives 499/999 ≈ 0.4995, so with jitter 0.2 the scale is about 0.9998; id 999
            // with jitter 0.2 gives 1.2. Abs keeps negative ids in range.
            _swayFrequencyScale = 1f + ((Mathf.Abs(GetInstanceID() % 1000) / 999f) - 0.5f) * 2f * jitter;
        }

        if (_sway == null) _sway = new LabelSwaySolver();
        _sway.Reset();
        _swayApplied = false;

        // Reset zoom accumulators for the new hover session.
        _stableTime    = 0f;
        ApplyStyle();

        // Hide elements before the first rendered frame to prevent a flash.
        ResetToHiddenState();

        // Defer the start offset computation until the end of the frame, after layout.
        if (_offsetCoroutine != null)
        {
            StopCoroutine(_offsetCoroutine);
            _offsetCoroutine = null;
        }
        _offsetCoroutine = StartCoroutine(ComputeStartOffsetAfterLayout());

        // Without a group, show at once. With one, show at once when the channel is visible
        // and this label is not waiting for its entrance animation.
        SectionLabelGroup group = GetComponentInParent<SectionLabelGroup>(true);
        if (group == null)
        {
            ShowImmediately();
            return;
        }

        if (group.IsChannelVisible &&
            !group.IsLabelPending(transform.parent != null ? transform.parent.gameObject : gameObject))
            ShowImmediately();
    }

    // Resets the label to invisible before it is faded in.
    public void ResetToHiddenState()
    {
        _textHolderTween?.Kill();
        _textHolderTween = null;
        _arrowHeadTween?.Kill();
        _arrowHeadTween = null;
        _drawTween?.Kill();
        _drawTween = null;
        _drawT               = 0f;
        _arrowHeadScaleMult  = 0f;
        _textHolderScaleMult = 0f;
        if (_textHolder != null) _textHolder.localScale = Vector3.zero;
        if (arrowHead)           arrowHead.localScale   = Vector3.zero;
        // Snap line to endpoint so no stale geometry is visible at scale zero.
        if (_line != null && endPoint != null)
        {
            Vector3 endWorld = endPoint.position;
            for (int i = 0; i < _line.positionCount; i++)
                _line.SetPosition(i, endWorld);
        }
    }

    void OnDisable()
    {
        // Restore the label's rest position, stop all tweens and the pending offset computation.
        RestoreHolderRest();
        _textHolderTween?.Kill();
        _textHolderTween = null;
        _arrowHeadTween?.Kill();
        _arrowHeadTween = null;
        _drawTween?.Kill();
        _drawTween = null;
        if (_offsetCoroutine != null)
        {
            StopCoroutine(_offsetCoroutine);
            _offsetCoroutine = null;
        }
        _drawT               = 0f;
        _arrowHeadScaleMult  = 0f;
    }

    public void PlayEntrance(float dur, Ease ease, float delayGap, float drawDur, Ease drawEaseVal)
    {
        // Inactive holder: tween the label's scale directly, since Update won't apply the multiplier.
        if (_textHolder != null && !gameObject.activeInHierarchy)
        {
            _textHolderTween?.Kill();
            _textHolderTween     = null;
            _textHolderScaleMult = 1f;
            if (dur > 0f)
                _textHolderTween = _textHolder.DOScale(_textHolderOrigScale, dur).SetEase(ease);
            else
                _textHolder.localScale = _textHolderOrigScale;
        }
        else if (dur > 0f)
        {
            _textHolderTween = DOTween.To(() => _textHolderScaleMult, v => _textHolderScaleMult = v, 1f, dur).SetEase(ease);
        }
        else
        {
            _textHolderScaleMult = 1f;
        }

        if (dur > 0f)
            _arrowHeadTween = DOTween.To(() => _arrowHeadScaleMult, v => _arrowHeadScaleMult = v, 1f, dur).SetEase(ease);
        else
            _arrowHeadScaleMult = 1f;

        // Delayed line-draw starts after slide/pop completes.
        float drawDelay = dur + delayGap;
        // drawDur 0 still waits for the delay, so the line appears at once only after the pop
        // finishes.
        if (drawDur > 0f)
            _drawTween = DOTween.To(() => _drawT, v => _drawT = v, 1f, drawDur)
                                .SetEase(drawEaseVal)
                                .SetDelay(drawDelay);
        else
            _drawTween = DOVirtual.DelayedCall(drawDelay, () => { _drawT = 1f; });
    }

    public void ShowImmediately()
    {
        _textHolderTween?.Kill();
        _textHolderTween = null;
        _arrowHeadTween?.Kill();
        _arrowHeadTween = null;
        _drawTween?.Kill();
        _drawTween           = null;
        _textHolderScaleMult = 1f;
        _arrowHeadScaleMult  = 1f;
        _drawT               = 1f;

        // Manually set text scale when the holder is inactive (no running update).
        if (_textHolder != null && !gameObject.activeInHierarchy)
            _textHolder.localScale = _textHolderOrigScale;
    }

    void Update()
    {
        if (!_cam || !_line) return;

        // Position count is only resized when one of the three shape settings changes, since
        // resizing every frame is wasted work.
        if (_cachedElbowCount  != elbowCount ||
            _cachedCornerRadius != cornerRadius ||
            _cachedCornerSegments != cornerSegments)
            SyncPositionCount();

        // Each channel fades on its own alpha (shared across labels of the channel) so overlapping
        // label/line pairs never stack.
        ApplyLineAlpha();

        // With sway active, line positions are written in LateUpdate with the label; otherwise keep updating here.
        if (!SwayActive) UpdateLine();
        UpdateSizeBasedOnDistance();
        UpdateVisibilityBasedOnRotation();
    }

    bool SwayActive => enableSway
        && _textHolder != null
        && _textHolder.parent != null
        && LabelSwaySettings.Shared.swayEnabled;

    void LateUpdate()
    {
        if (!_cam || !_line) return;

        if (!SwayActive)
        {
            RestoreHolderRest();
            return;
        }

        // Hidden labels skip the sway step entirely, so springs restart from rest when the label
        // reappears instead of snapping from a stale offset.
        if (_textHolderScaleMult <= 0.001f)
        {
            // Not visible: pin the springs so no lag accumulates while the label is hidden.
            _sway.Reset();
            RestoreHolderRest();
            UpdateLine();
            return;
        }

        var settings = LabelSwaySettings.Shared;
        Transform restParent = _textHolder.parent;
        Vector3 anchorWorld = restParent.TransformPoint(_holderRestLocal);
        // Unscaled delta time keeps the sway moving while the game is paused or time-scaled.
        _sway.Step(_cam, anchorWorld, Time.unscaledDeltaTime, settings, swayIntensity,
                   settings.frequency * _swayFrequencyScale, settings.rotationFrequency * _swayFrequencyScale);
        float swingRoll = 0f;
        if (!_sway.PositionAtRest)
        {
            Vector3 targetWorld = settings.objectSwing && endPoint != null
                ? _sway.ComputeObjectSwing(_cam, anchorWorld, endPoint.position, settings, swayIntensity, out swingRoll)
                : anchorWorld + _sway.ToWorld(_cam, anchorWorld);
            // localPosition moves along parent-local axes, so convert the world offset into the parent's space.
            _textHolder.localPosition = _holderRestLocal + restParent.InverseTransformVector(targetWorld - anchorWorld);
            _swayApplied = true;
        }
        else
        {
            RestoreHolderRest();
        }

        if (_hasBillboard)
        {
            // Rotation is left untouched once swing and tilt have settled.
            if (swingRoll != 0f || !_sway.TiltAtRest)
            {
                Vector2 tilt = _sway.Tilt;
                float roll = -tilt.x * settings.maxRollDegrees * swayIntensity;
                float yaw = -tilt.x * settings.maxTiltDegrees * swayIntensity;
                float pitch = tilt.y * settings.maxTiltDegrees * swayIntensity;

                Transform camT = _cam.transform;
                // The tilt is applied on top of the current rotation each frame, which relies on
                // the billboard component resetting the rotation first; without that it would
                // accumulate.
                _textHolder.rotation = Quaternion.AngleAxis(swingRoll + roll, camT.forward)
                                       * Quaternion.AngleAxis(yaw, camT.up)
                                       * Quaternion.AngleAxis(pitch, camT.right)
                                       * _textHolder.rotation;
            }
        }

        // Write the line after the label has moved this frame.
        UpdateLine();
    }

    void RestoreHolderRest()
    {
        // The flag keeps this from overwriting localPosition every frame when sway never moved the
        // label, so other code may position the label freely.
        if (!_swayApplied) return;
        _swayApplied = false;
        if (_textHolder != null) _textHolder.localPosition = _holderRestLocal;
    }

    // ── Working arrays forming the raw polyline: start → [Elbow1] → [Elbow2] → end ──────────────
    private readonly Vector3[] _raw = new Vector3[7];   // max 5 elbows + start + end
    /// <summary>
    /// 82 covers the largest case: 2 endpoints plus 5 elbows times 16 corner segments.
    /// </summary>
    private Vector3[] _pos = new Vector3[82];

    // ── Gradient / appearance ─────────────────────────────────────────────────

    void ApplyStyle()
    {
        if (_line == null || lineColor == null) return;

        GradientColorKey[] colorKeys = lineColor.colorKeys;
        _baseColorKeys = colorKeys;
        GradientAlphaKey[] alphaKeys;
        if (startFadeWidth > 0f)
        {
            // Alpha envelope:
            //   t=0:               alpha=0        — transparent at text end
            //   t=startFadeWidth:  alpha=1        — opaque
            //   t=1.0:             alpha=1        — keep opaque to the very end
            alphaKeys = new[]
            {
                new GradientAlphaKey(0f, 0f),
                new GradientAlphaKey(1f, startFadeWidth),
                new GradientAlphaKey(1f, 1f),
            };
        }
        else
        {
            // startFadeWidth=0: use lineColor's alpha keys as-is.
            alphaKeys = lineColor.alphaKeys;
        }
        _baseAlphaKeys = alphaKeys;

        Gradient g = new Gradient();
        g.colorKeys = colorKeys;
        g.alphaKeys = alphaKeys;
        _line.colorGradient = g;
        _lineAlphaScale = 1f;
    }

    /// <summary>Scales the line's gradient peak alpha by the channel's shared fade — one decision, here.</summary>
    private void ApplyLineAlpha()
    {
        if (_baseAlphaKeys == null) return;

        float f = _centerFade != null ? _centerFade.Alpha : 1f;
        // Exact-equal early out keeps the gradient untouched while the fade is steady, avoiding a
        // gradient write every frame.
        if (f == _lineAlphaScale) return;
        // Skip tiny mid-fade changes; values at 0 or 1 always refresh the gradient.
        if (Mathf.Abs(f - _lineAlphaScale) < 0.003f && f > 0f && f < 1f) return;

        if (_scaledAlphaKeys == null || _scaledAlphaKeys.Length != _baseAlphaKeys.Length)
            _scaledAlphaKeys = new GradientAlphaKey[_baseAlphaKeys.Length];
        for (int k = 0; k < _baseAlphaKeys.Length; k++)
            _scaledAlphaKeys[k] = new GradientAlphaKey(_baseAlphaKeys[k].alpha * f, _baseAlphaKeys[k].time);

        if (_fadedGradient == null) _fadedGradient = new Gradient();
        // The same Gradient instance is reused so a running fade allocates nothing.
        _fadedGradient.SetKeys(_baseColorKeys, _scaledAlphaKeys);
        _line.colorGradient = _fadedGradient;
        _lineAlphaScale = f;
    }

    void SyncPositionCount()
    {
        _cachedElbowCount   = elbowCount;
        _cachedCornerRadius = cornerRadius;
        _cachedCornerSegments = cornerSegments;
        // Sharp path: start, each elbow, end. Rounded path: each elbow becomes cornerSegments
        // points, so 5 elbows at 16 segments need 2 + 80 = 82 points.
        int count = (elbowCount == 0 || cornerRadius <= 0f || cornerSegments < 2) ? elbowCount + 2 : 2 + elbowCount * cornerSegments;
        _line.positionCount = count;
    }

    // ─── Compute the start offset along the text glyph outline ───────────────────
    // Based on the dominant direction of the startPoint→endPoint vector relative to the camera,
    // picks one of the text's four edges and offsets by the center-to-edge distance
    // along that edge axis.
    //   - up/down dominant : world up/down edge, half the text height
    //   - horizontal dom.  : camera-horizontal (left/right) edge, half the text width
    private IEnumerator ComputeStartOffsetAfterLayout()
    {
        // Text rect sizes are valid only after layout, so reading them here rather than in
        // OnEnable avoids a zero-size offset.
        yield return new WaitForEndOfFrame();   // wait for the end of the frame, after layout

        if (_cam == null) _cam = Camera.main;
        if (!_cam || !startPoint || !endPoint)
        {
            _offsetCoroutine = null;
            yield break;
        }

        Vector3 dir = (endPoint.position - startPoint.position);
        // Start and end nearly coinciding give no usable direction; the previous offset is kept.
        if (dir.sqrMagnitude < 0.0001f) { _offsetCoroutine = null; yield break; }
        dir.Normalize();

        float domUp    = Mathf.Abs(Vector3.Dot(dir, Vector3.up));
        float domRight = Vector3.Dot(dir, _cam.transform.right);
        float domHoriz = Mathf.Abs(domRight);

        RectTransform textRT = _textHolder as RectTransform;
        if (textRT == null && _textHolder != null)
            textRT = _textHolder.GetComponent<RectTransform>();

        Vector3 edgeAxis;
        float   distToEdge;

        // Vertical wins only when the world-up component beats the camera-right component; ties
        // use the horizontal edge.
        if (domUp > domHoriz)
        {
            edgeAxis   = dir.y > 0f ? Vector3.up : Vector3.down;
            distToEdge = textRT != null
                ? textRT.rect.height * 0.5f * Mathf.Abs(textRT.lossyScale.y)
                : 0.1f;
        }
        else
        {
            Vector3 camRight = _cam.transform.right;
            // Flattening camera right keeps the offset level even when the camera rolls or
            // pitches.
            camRight.y = 0f;
            camRight   = camRight.sqrMagnitude > 0.001f ? camRight.normalized : Vector3.right;

            edgeAxis   = domRight > 0f ? camRight : -camRight;
            distToEdge = textRT != null
                ? textRT.rect.width * 0.5f * Mathf.Abs(textRT.lossyScale.x)
                : 0.5f;
        }

        // Offset is in world units from the label's scale at this moment; later label scaling does
        // not update it until the next enable.
        _startOffset     = edgeAxis * distToEdge;
        _offsetCoroutine = null;
    }

    void UpdateLine()
    {
        if (!startPoint || !endPoint) return;
        // Start: point on the text outline (offset computed after layout).
        // End: follows endPoint every frame.
        Vector3 start = startPoint.position + _startOffset;
        Vector3 end = endPoint.position;

        int posCount = _line.positionCount;

        _pos[0] = start;
        _pos[posCount - 1] = end;

        if (elbowCount > 0)
            FillElbows(start, end, posCount);

        // Progressive line draw: points collapse onto the end (arrow) side and grow out toward the text.
        if (_drawT < 1f)
        {
            float n = posCount - 1;
            for (int i = 0; i < posCount - 1; i++)
            {
                // Each point i has a window one unit long in drawT*n space, ending at n-1-i... the
                // last interior point moves first. Example with 4 points (n=3): point 2 is fully
                // out at drawT=1/3, point 1 at 2/3, point 0 at 1.
                float localT = Mathf.Clamp01(_drawT * n - (n - 1f - i));
                _pos[i] = Vector3.Lerp(end, _pos[i], localT);
            }
        }

        for (int i = 0; i < posCount; i++)
            _line.SetPosition(i, _pos[i]);

        // Arrowhead faces along the last segment, rotated 90° about its local X.
        if (arrowHead)
        {
            arrowHead.position = end;
            // Uses the point before the end, so with rounding the arrow follows the last curve
            // sample, not the raw elbow.
            Vector3 arrowDir = (end - _pos[posCount - 2]).normalized;
            // Zero length happens while the line is collapsed onto the end; the arrow keeps its
            // previous rotation then.
            if (arrowDir != Vector3.zero)
                arrowHead.rotation = Quaternion.LookRotation(arrowDir) * Quaternion.Euler(90f, 0, 0);
        }
    }

    // ------------------------------------------------
    // Writes the elbow waypoints into _pos[].
    // With rounding, each elbow is pulled back by cornerRadius and replaced by cornerSegments points on a curve.
    // cornerRadius=0 or cornerSegments<2 copies _raw[i] into _pos[i] directly.
    // ------------------------------------------------
    void FillElbows(Vector3 start, Vector3 end, int count)
    {
        _raw[0] = start;
        _raw[elbowCount + 1] = end;

        switch (elbowCount)
        {
            case 1:
                _raw[1] = Elbow1(start, end);
                break;
            case 2:
                Elbow2(start, end, out _raw[1], out _raw[2]);
                break;
            default:
                Vector3 dir      = end - start;
                Vector3 originPos = start;
                Vector3 elbowDir = GetElbowDir(dir, originPos);

                for (int i = 0; i < elbowCount; i++)
                {
                    // Elbows sit at even fractions along start→end; with 3 elbows at 1/4, 1/2 and
                    // 3/4, alternating ± baseElbowLength to form a staircase.
                    float mapped = (i + 1f) / (elbowCount + 1f);
                    float sign   = i % 2 == 0 ? 1f : -1f;
                    _raw[i + 1] = Vector3.Lerp(start, end, mapped) + elbowDir * (baseElbowLength * sign);
                }
                break;
        }

        // cornerRadius=0 or cornerSegments<2: sharp corners, no pull-back and count = elbowCount + 2.
        if (cornerRadius <= 0f || cornerSegments < 2)
        {
            for (int r = 1; r <= elbowCount; r++)
                _pos[r] = _raw[r];
            return;
        }

        // Writes elbowCount * cornerSegments points from index 1, matching the count set in
        // SyncPositionCount, so the end point at count-1 is not overwritten.
        int posIndex = 1;
        for (int r = 1; r <= elbowCount; r++)
        {
            Vector3 prev = _raw[r - 1];
            Vector3 curr = _raw[r];
            Vector3 next = _raw[r + 1];

            float d1 = Vector3.Distance(prev, curr);
            float d2 = Vector3.Distance(curr, next);
            // Half the shorter neighbouring segment is the most a corner may pull back, so
            // adjacent rounded corners never overlap; cornerRadius scales that down.
            float maxPullBack = Mathf.Min(d1, d2) * 0.5f * cornerRadius;

            Vector3 p = d1 > 0.0001f ? curr + (prev - curr).normalized * maxPullBack : curr;
            Vector3 q = d2 > 0.0001f ? curr + (next - curr).normalized * maxPullBack : curr;

            for (int i = 0; i < cornerSegments; i++)
            {
                float t  = (float)i / (cornerSegments - 1);
                float t1 = 1f - t;
                // Quadratic Bezier with the sharp elbow as control point: starts at p (t=0), ends
                // at q (t=1), tangent to both segments.
                _pos[posIndex++] = t1 * t1 * p + 2f * t1 * t * curr + t * t * q;
            }
        }
    }

    /// <summary>L-bend: start → elbow → end</summary>
    Vector3 Elbow1(Vector3 start, Vector3 end)
    {
        Vector3 dir         = end - start;
        Vector3 elbowDir    = GetElbowDir(dir, start);
        Vector3 elbowPos    = start + elbowDir * baseElbowLength;
        Vector3 elbowNormal = elbowPos - start;
        // If the elbow points too nearly along the remaining path, the bend barely shows, so it
        // falls back to a horizontal side direction.
        if (Vector3.Angle(elbowNormal, end - elbowPos) < angleTolerance)
        {
            elbowDir = SafeRight(dir);
            elbowPos = start + elbowDir * baseElbowLength;
        }
        return elbowPos;
    }

    /// <summary>Z-bend: start → elbow1 → elbow2 → end</summary>
    void Elbow2(Vector3 start, Vector3 end, out Vector3 elbow1, out Vector3 elbow2)
    {
        Vector3 dir     = end - start;
        Vector3 midPoint = (start + end) * 0.5f;
        Vector3 camDir   = (midPoint - _cam.transform.position).normalized;

        Vector3 dir1 = GetElbowDir(dir, start, camDir);

        // Secondary waypoint: always above the end point.
        Vector3 dir2 = Vector3.up;

        float ax   = Mathf.Abs(Vector3.Dot(_cam.transform.up, dir1));
        // Elbow length shrinks with how much dir1 lines up with the camera's up, but never below
        // 20% of baseElbowLength; the 0.01 floor below keeps segments non-degenerate when
        // baseElbowLength is zero.
        float elbowDist = adaptiveElbow
            ? Mathf.Max(baseElbowLength * ax, baseElbowLength * 0.2f)
            : baseElbowLength;

        elbow1 = start + dir1 * Mathf.Max(elbowDist, 0.01f);
        elbow2 = end + dir2 * Mathf.Max(baseElbowLength, 0.01f);

        // Fall back to fixed directions when either segment is too parallel to its neighbor.
        float ang1 = Vector3.Angle(elbow1 - start, elbow2 - elbow1);
        float ang2 = Vector3.Angle(elbow2 - elbow1, end - elbow2);
        if (ang1 < angleTolerance || ang2 < angleTolerance)
        {
            elbow1 = start + SafeRight(dir) * baseElbowLength;
            elbow2 = end + Vector3.up * baseElbowLength;
        }
    }

    /// <summary>
    /// Returns the direction for the elbow based on the start→end vector.
    /// - Up/Down/Left/Right : fixed direction.
    /// - Custom             : user-specified direction (SafeRight when zero).
    /// - Otherwise          : SafeRight(dir) unless adaptiveElbow is on and the camera looks steeply up or down.
    /// - camDir.y &gt; 0.5 → Down elbow; &lt; -0.5 → Up elbow.
    /// </summary>
    Vector3 GetElbowDir(Vector3 startToEnd, Vector3 origin, Vector3 camDir = default)
    {
        switch (elbowDirectionMode)
        {
            case ElbowDirectionMode.Up:    return Vector3.up;
            case ElbowDirectionMode.Down:  return Vector3.down;
            case ElbowDirectionMode.Left:  return Vector3.left;
            case ElbowDirectionMode.Right: return Vector3.right;
            case ElbowDirectionMode.Custom:
                return customElbowDirection.sqrMagnitude > 0.001f
                    ? customElbowDirection.normalized
                    : SafeRight(startToEnd);
            default:
                if (!adaptiveElbow) return SafeRight(startToEnd);
                // Comparing to default means a caller passing a true zero vector also gets a
                // derived direction.
                if (camDir == default) camDir = (origin - _cam.transform.position).normalized;
                float camDot = Vector3.Dot(camDir, Vector3.up);
                // Looking steeply down (camDot > 0.5 means the origin is above the camera... the
                // target lies above) bends downward, and vice versa, so the elbow stays readable
                // from steep angles.
                return Mathf.Abs(camDot) > 0.5f
                    ? (camDot > 0 ? Vector3.down : Vector3.up)
                    : SafeRight(startToEnd);
        }
    }

    /// <summary>
    /// Only the sign of x matters; dir with x exactly 0 goes right.
    /// </summary>
    static Vector3 SafeRight(Vector3 dir) => dir.x >= 0f ? Vector3.right : Vector3.left;

    // ─────────────────────────────────────────────────────────────────────────

    void GetSizeReference(out float distance, out float fovFactor)
    {
        // tan(fov/2) times distance is proportional to the visible world height at that distance,
        // so sizes based on it stay constant on screen. Example: fov 60 gives ≈0.577; at distance
        // 10, product ≈5.77.
        fovFactor = Mathf.Tan(_cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        distance = Vector3.Distance(_cam.transform.position, startPoint.position);
    }

    void UpdateSizeBasedOnDistance()
    {
        if (!startPoint) return;
        GetSizeReference(out float distance, out float fovFactor);

        if (sizeMultiplier > 0f)
        {
            // Example: distance 10, fov 60, sizeMultiplier 0.1 gives targetWidth ≈0.577; with
            // width 0.1 the line width is ≈5.77.
            float targetWidth = distance * fovFactor * sizeMultiplier;

            float divWidth = targetWidth / width;
            // In edit mode width is only rewritten when it changes, avoiding marking the scene
            // dirty every frame.
            if (Application.isPlaying || !Mathf.Approximately(_line.startWidth, divWidth))
            {
                _line.startWidth = divWidth;
                _line.endWidth   = divWidth;
            }

            if (arrowHead && _initialArrowScale > 0f)
            {
                float targetScale = targetWidth * _initialArrowScale * _arrowHeadScaleMult;
                float parentScale = arrowHead.parent != null ? arrowHead.parent.lossyScale.x : 1f;
                // Dividing by the parent's world x scale makes the arrow's world size match
                // targetWidth; a non-positive parent scale is left undivided.
                if (parentScale > 0f) targetScale /= parentScale;
                Vector3 arrowSize = new Vector3(targetScale, targetScale, targetScale);
                if (Application.isPlaying || arrowHead.localScale != arrowSize)
                    arrowHead.localScale = arrowSize;
            }

            if (_textHolder != null)
            {
                // Feature flag OFF: labels keep their authored size (zoom-invariant).
                if (!scaleLabelWithZoom)
                {
                    _textHolder.localScale = _textHolderOrigScale * _textHolderScaleMult;
                    return;
                }
                float currentProduct = distance * fovFactor;

                // The camera counts as still while distance*fov changes less than 0.0005 per
                // frame; any larger change restarts the 3 second timer.
                if (Mathf.Abs(currentProduct - _prevProduct) < LabelStableThreshold)
                {
                    _stableTime += Time.deltaTime;
                    // Latched only once per component lifetime; the -1 default means unlatched,
                    // and OnEnable does not reset it, only the timer.
                    if (_stableTime >= LabelStableSeconds && _labelRefProduct < 0f)
                        _labelRefProduct = currentProduct; // Latch once — this distance = authored size.
                }
                else
                {
                    _stableTime = 0f;
                }

                _prevProduct = currentProduct;

                // Never exceed the authored size (zooming in only shrinks).
                float labelScaleFactor = _labelRefProduct > 0f
                    ? Mathf.Min(currentProduct / _labelRefProduct, 1f)
                    : 1f;
                float labelScale = _textHolderOrigScale.x * labelScaleFactor * _textHolderScaleMult;
                _textHolder.localScale = new Vector3(labelScale, labelScale, labelScale);
            }
        }
        else
        {
            _line.startWidth = startWidth;
            _line.endWidth   = endWidth;

            if (arrowHead && _initialArrowScale > 0f)
                arrowHead.localScale = Vector3.one * (_initialArrowScale * _arrowHeadScaleMult);
            if (_textHolder != null)
                _textHolder.localScale = _textHolderOrigScale * _textHolderScaleMult;
        }
    }

    void UpdateVisibilityBasedOnRotation()
    {
        if (!_arrowMaterial) return;

        Vector3 viewDir    = (_cam.transform.position - transform.position).normalized;
        float   viewAngle  = Vector3.Angle(transform.forward, viewDir);
        // Alpha is 1 when facing the camera head-on and falls linearly to 0 at fadeAngle. Example:
        // fadeAngle 90, view angle 45 gives 0.5. A fadeAngle of 0 divides by zero.
        float   targetAlpha = Mathf.Clamp01((fadeAngle - viewAngle) / fadeAngle);
        // Multiply by the shared channel alpha so the arrow fades in lockstep with its label.
        if (_centerFade != null) targetAlpha *= _centerFade.Alpha;

        Color c = _arrowMaterial.color;
        // Exponential ease toward the target; fadeSpeed 5 covers about 5% of the gap per frame at
        // 100 fps.
        c.a = Mathf.Lerp(c.a, targetAlpha, Time.deltaTime * fadeSpeed);
        _arrowMaterial.color = c;
    }
}
