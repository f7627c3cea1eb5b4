using UnityEngine;
using UnityEngine.Serialization;
using Unity.Cinemachine;
using System.Collections.Generic;

[DisallowMultipleComponent]
[RequireComponent(typeof(CinemachineCamera))]
// Run after CameraManager (default 0) so a shot handed over this frame is blended this frame.
[DefaultExecutionOrder(1000)]
public class TransitionCamera : MonoBehaviour
{
    /// <summary>
    /// Blend times at or below this count as a cut: no curve is kept and the override goes straight
    /// to full weight.
    /// </summary>
    private const float MinBlendTime = 0.0001f;
    /// <summary>
    /// Sentinel for "no Brain override is held"; ReleaseOverride skips the Brain call while the id
    /// equals it.
    /// </summary>
    private const int NoOverride = -1;
    // How long a still-hidden target may hold up the hand-off before it happens anyway, as seen
    // by the Brain's own clock.
    private const float MaxHiddenHold = 3f;

    [Header("References")]
    [Tooltip("Where the current target vcam comes from. Auto-resolved from this object's parents when left empty.")]
    [SerializeField] private CameraManager cameraManager;
    [Tooltip("Carries the shown camera's LookAt point so blends keep Cinemachine's LookAt-aware interpolation (composition-preserving FOV, LookAt-based orientation). Created at runtime when missing.")]
    [SerializeField] private Transform lookAtAnchor;

    [Header("Blend")]
    [Tooltip("Priority of the Brain camera-override frame. Keep it below any Timeline Cinemachine track (default 0) so a playing shot wins over this transition.")]
    [SerializeField] private int overridePriority = -1000;
    [Tooltip("How long to wait, after the blend has finished, for the target vcam to register (its section root activates after ActivationTime) before handing over anyway.")]
    [SerializeField, Min(0f)] private float registrationTimeout = 2f;

    [Header("Target pose (feature flag)")]
    [Tooltip("Off: nothing below happens. On: before each transition the target vcam is put where it will be once its section is live. A vcam keeps the last orbit the user left it in, and CameraPanner re-poses it when the section root activates (aimed at its target, at orbitDistance), which is rarely how it was authored. Without this the glide heads for the wrong pose and the vcam steps to the right one at ActivationTime, with part of that step showing through the blend.")]
    [FormerlySerializedAs("restoreFirstSeenPose")]
    [SerializeField] private bool presetTargetPose = false;

    private CinemachineCamera _vcam;
    private CinemachineBrain _brain;

    // Transition bookkeeping
    private CinemachineCamera _lastTarget;   // CameraManager's current: only here to notice a change
    private CinemachineCamera _target;       // the vcam being blended to, null while idle
    private AnimationCurve _curve;           // null for a cut
    private float _duration;
    private float _elapsed;
    private bool _shown;                     // the target has become the Brain's current source
    private float _hiddenFor;                // time spent waiting for registration
    private bool _armed;                     // this vcam has been enabled for the first transition
    /// <summary>
    /// Starts at NoOverride so the first SetCameraOverride call creates a new override frame
    /// instead of updating one.
    /// </summary>
    private int _overrideId = -1;

    // The first pose each vcam was seen in, so one that never had its arrival placement applied
    // can be reconstructed from where it will land.
    private readonly Dictionary<CinemachineCamera, Pose> _firstSeenPoses = new();

    /// <summary>True while a blend is in flight.</summary>
    public bool IsTransitioning => _target != null;

    // region LIFECYCLE

    private void Reset()
    {
        cameraManager = GetComponentInParent<CameraManager>(true);
    }

    /// <summary>
    /// Disables itself when either the CinemachineCamera or the CameraManager is missing, so Update
    /// and LateUpdate never run with null references.
    /// </summary>
    private void Awake()
    {
        if (!TryGetComponent(out _vcam))
        {
            Debug.LogError("[TransitionCamera] Needs a CinemachineCamera on the same GameObject.", this);
            enabled = false;
            return;
        }

        if (cameraManager == null)
        {
            cameraManager = GetComponentInParent<CameraManager>(true);
        }

        if (cameraManager == null)
        {
            Debug.LogError("[TransitionCamera] No CameraManager assigned or found in the parents — there is nothing to follow, so this camera stays inert.", this);
            enabled = false;
            return;
        }

        if (lookAtAnchor == null)
        {
            lookAtAnchor = new GameObject("LookAtAnchor").transform;
            lookAtAnchor.SetParent(transform, false);
        }

        if (TryGetComponent<CinemachineComponentBase>(out var bodyOrAim))
        {
            // Body/Aim moves the camera between frames, which would fight the mirrored pose.
            Debug.LogWarning(
                $"[TransitionCamera] '{name}' has a Body/Aim component, which would fight the mirrored pose. Remove it.",
                this
            );
        }

        // Stays disabled until the first transition arms it, so no mirroring or interpolation work
        // happens before then.
        _vcam.enabled = false; // the override hasn't started yet, no interpolation work
    }

    private void OnDisable()
    {
        AbortTransition();
    }

    private void OnDestroy()
    {
        AbortTransition();
        _firstSeenPoses.Clear();
    }

    // endregion

    // region UPDATE

    /// <summary>
    /// Detects who CameraManager now sees and takes over when it changes. Runs every frame so the
    /// blend keeps pace while both feeds roll.
    /// </summary>
    private void Update()
    {
        // No Brain yet means nothing to override, so the whole frame is skipped and retried next
        // frame.
        if (!TryResolveBrain() || cameraManager == null)
        {
            return;
        }

        // A frame that starts a blend does not also advance it, so the first frame shows weight 0
        // (or 1 for a cut) exactly.
        if (StartIfTargetChanged())
        {
            return;
        }

        if (_target != null)
        {
            AdvanceTransition();
        }
    }

    /// <summary>
    /// While this vcam is not the Brain's live source, it keeps mirroring the Brain's current
    /// state, so that when it is blended from again there is nothing to jump.
    /// </summary>
    private void LateUpdate()
    {
        // Before the first transition this vcam is disabled, so there is nothing to keep in sync.
        if (!_armed || _brain == null)
        {
            return;
        }

        if (_brain.IsLiveChild(_vcam))
        {
            return; // Brain applies CameraState every frame while this one is the source
        }

        var state = _brain.State;
        CopyFrom(state);
    }

    // endregion

    // region TRANSITION

    private bool TryResolveBrain()
    {
        if (_brain != null)
        {
            return true;
        }

        // Only the first active Brain is followed; once found it is cached and never re-resolved
        // while it lives.
        if (CinemachineBrain.ActiveBrainCount == 0)
        {
            return false;
        }

        _brain = CinemachineBrain.GetActiveBrain(0);
        return _brain != null;
    }

    /// <summary>
    /// Starts a blend whenever the vcam CameraManager now shows differs from the one last seen.
    /// Starting one while another is in flight just re-aims the blend at the newest target,
    /// which restarts the timer. A change to null is remembered but starts nothing, so the
    /// place a blend is heading is never lost.
    /// </summary>
    private bool StartIfTargetChanged()
    {
        var current = cameraManager.CurrentCam;
        if (current == _lastTarget)
        {
            return false;
        }

        var previous    = _lastTarget;
        _lastTarget     = current;
        // _lastTarget is updated before this check, so a later return to the previous camera still
        // counts as a change.
        if (current == null)
        {
            return false; // nothing to blend to; whatever _target was aiming at is left alone
        }

        BeginTransition(previous, current);
        return true;
    }

    /// <summary>
    /// Captures the Brain's current raw state as the blend's starting reference.
    /// </summary>
    private void BeginTransition(CinemachineCamera previous, CinemachineCamera target)
    {
        // Arming happens once; after that the vcam stays enabled and keeps mirroring in
        // LateUpdate.
        if (!_armed)
        {
            _armed = true;
            _vcam.enabled = true;
        }

        PrepareTargetPose(target);

        // With no previous camera the default blend has zero time, so the first target is a cut.
        var blend       = previous == null ? default : CinemachineBlenderSettings.LookupBlend(previous, target, _brain.DefaultBlend, _brain.CustomBlends, _brain);
        _duration       = blend.BlendTime;
        // For example, a 0.5 s blend keeps its curve, while a 0 s blend leaves _curve null and the
        // override jumps to weight 1.
        _curve          = _duration > MinBlendTime ? blend.BlendCurve : null;
        _elapsed        = 0f;
        _shown          = false;
        _hiddenFor      = 0f;
        _target         = target;

        // Matched at the instant of the switch, so the first frame of the blend shows no jump.
        var state = _brain.State;
        CopyFrom(state);
        // Weight starts at 0 so the view is still this vcam, which holds the Brain's current pose.
        ApplyOverride(_curve == null ? 1f : 0f);
    }

    private void AdvanceTransition()
    {
        if (_target == null)
        {
            AbortTransition();
            return;
        }

        // The Brain's clock, not Time.deltaTime: the Brain's timescale settings must govern both
        // feeds equally.
        var dt = _brain.IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;

        // Reaching MaxHiddenHold forces _shown true, so the blend proceeds even if the vcam never
        // goes live.
        if (!_shown)
        {
            _shown = _brain.IsLiveChild(_vcam);
            if (!_shown)
            {
                // The blend clock only starts once this vcam is live in the Brain, so the blend
                // is not already half over by the time it shows. The wait is bounded so a camera
                // that never goes live cannot stall the hand-off forever.
                _hiddenFor += dt;
                if (_hiddenFor < MaxHiddenHold)
                {
                    return;
                }
                _shown = true;
            }
        }

        _elapsed += dt;

        // For a cut, _duration may be 0; checking _curve first avoids evaluating a null curve or
        // dividing by zero.
        var done = _curve == null || _elapsed >= _duration;
        // For example, 0.25 s into a 1 s blend evaluates the curve at 0.25, clamped to 0..1.
        ApplyOverride(done ? 1f : Mathf.Clamp01(_curve.Evaluate(_elapsed / _duration)));

        if (!done)
        {
            return;
        }

        // Hand-off waits for the target to be active and enabled, bounded by registrationTimeout.
        var registered = _target.isActiveAndEnabled;
        // For example, a 1 s blend with a 2 s timeout waits until _elapsed reaches 3 s before
        // forcing the hand-off.
        if (!registered && _elapsed < _duration + registrationTimeout)
        {
            return; // the blend visually ended; keep waiting for the target to register
        }

        if (!registered)
        {
            Debug.LogWarning(
                $"[TransitionCamera] '{_target.name}' did not register within " +
                $"{registrationTimeout:0.##}s after the blend. Handing over anyway.",
                this
            );
        }

        EndTransition();
    }

    private void EndTransition()
    {
        // Copied first, so this vcam holds the blended pose when the override is released.
        var state = _brain.State;
        CopyFrom(state);
        ReleaseOverride();
        // The state is reset after the override is released so the Brain picks up its live camera
        // afresh, without blending from the override.
        _brain.ResetState();

        _target = null;
    }

    /// <summary>
    /// Unlike EndTransition this does not copy the pose or reset the Brain; the view drops whatever
    /// blend was in progress.
    /// </summary>
    private void AbortTransition()
    {
        ReleaseOverride();
        _target = null;
    }

    private void ApplyOverride(float weight)
    {
        // The returned id is kept so later calls update this same override frame instead of
        // stacking new ones.
        _overrideId = _brain.SetCameraOverride(
            _overrideId, overridePriority,
            _vcam, _target, weight
        );
    }

    private void ReleaseOverride()
    {
        if (_overrideId == NoOverride)
        {
            return;
        }

        if (_brain != null) // the Brain can be destroyed before this gets to run
        {
            _brain.ReleaseCameraOverride(_overrideId);
        }
        _overrideId = NoOverride;
    }

    // endregion

    // region STATE

    private void CopyFrom(in CameraState state)
    {
        // States with a degenerate rotation or lens are skipped, leaving the last good pose in
        // place.
        if (!IsUsable(state))
        {
            return;
        }

        transform.SetPositionAndRotation(state.GetCorrectedPosition(), state.GetCorrectedOrientation());
        _vcam.Lens = state.Lens;

        Transform anchor = null;
        if (state.HasLookAt())
        {
            lookAtAnchor.position = state.ReferenceLookAt;
            anchor = lookAtAnchor;
        }
        // Assigned only on change, so the target is not reassigned every frame.
        if (_vcam.Target.TrackingTarget != anchor)
        {
            _vcam.Target.TrackingTarget = anchor;
        }
    }

    /// <summary>
    /// A unit quaternion has squared norm 1, so 0.5 rejects zero or default rotations. A
    /// perspective FOV must exceed 0.01 degrees.
    /// </summary>
    private static bool IsUsable(in CameraState state)
    {
        var o = state.RawOrientation;
        var norm = o.x * o.x + o.y * o.y + o.z * o.z + o.w * o.w;
        return norm > 0.5f && (state.Lens.Orthographic || state.Lens.FieldOfView > 0.01f);
    }

    // endregion

    // region PRE-START TARGETING (EXPERIMENTAL)

    /// <summary>
    /// Puts a target that is still deactivated at the pose it will arrive in, so the blend heads
    /// for where the camera actually ends up instead of the pose it was last left in. When
    /// CameraPanner will place it, that placement is predicted; otherwise the first pose it was
    /// seen in is restored. A vcam that is already active is left alone.
    /// </summary>
    private void PrepareTargetPose(CinemachineCamera target)
    {
        if (!presetTargetPose)
        {
            return;
        }

        var tr = target.transform;

        // The authored pose is captured once, the first time the vcam is seen.
        if (!_firstSeenPoses.TryGetValue(target, out var authored))
        {
            authored = new Pose(tr.position, tr.rotation);
            _firstSeenPoses[target] = authored;
        }

        // An active vcam is already live or posed by its controller; moving it would show as a
        // jump.
        if (target.gameObject.activeInHierarchy)
        {
            return;
        }

        // A deactivated vcam will be re-posed by CameraPanner when the section root activates,
        // aimed at its target at orbitDistance; placing it there now keeps the blend from heading
        // for a stale pose.
        Pose pose = TryPredictPannerPose(target, authored, out var predicted) ? predicted : authored;

        tr.SetPositionAndRotation(pose.position, pose.rotation);
    }

    /// <summary>True only when CameraPanner is exactly the thing that will pose this vcam, so the
    /// placement computed here is the placement that actually happens.</summary>
    private static bool TryPredictPannerPose(CinemachineCamera vcam, Pose authored, out Pose predicted)
    {
        predicted = authored;

        var panner = vcam.GetComponentInParent<Script.NewInputSystem.CameraPanner>(true);
        // The panner must drive exactly this vcam and have a target, or its placement would not
        // apply here.
        if (panner == null || panner.cam != vcam || panner.target == null)
        {
            return false;
        }

        // A (deactivated) Body would be applied on top of the pose afterwards.
        if (vcam.GetCinemachineComponent(CinemachineCore.Stage.Body) != null)
        {
            return false;
        }

        var from = panner.target.position;

        // Default offset mirrors CameraPanner's camera side ((0, 0, -orbitDistance))
        // so the camera frames the object rather than sitting inside or past it.
        var CameraToTarget = authored.position - from;
        // When the authored camera sits on the target, the direction is undefined, so the camera
        // is placed behind it at orbitDistance.
        if (CameraToTarget.sqrMagnitude < MinBlendTime)
        {
            CameraToTarget = new Vector3(0f, 0f, -panner.orbitDistance);
        }

        var euler       = Quaternion.LookRotation(-CameraToTarget.normalized).eulerAngles;
        float yaw       = Mathf.DeltaAngle(0f, euler.y);
        // eulerAngles gives 0..360; for example 350 becomes -10, so the yaw and pitch can be
        // clamped against signed limits.
        float pitch     = euler.x > 180f ? euler.x - 360f : euler.x;

        if (panner.clampRotationEnabled)
        {
            if (panner.limitHorizontalRotation) yaw   = Mathf.Clamp(yaw, panner.horizontalClamp.x, panner.horizontalClamp.y);
            if (panner.limitVerticalRotation)   pitch = Mathf.Clamp(pitch, panner.verticalClamp.x, panner.verticalClamp.y);
        }
        else
        {
            pitch = Mathf.Clamp(pitch, -panner.pitchLimit, panner.pitchLimit);
        }

        var positionShift   = Quaternion.Euler(pitch, yaw, 0f) * Vector3.forward;
        // The camera is placed orbitDistance back along its forward from the target, so it looks
        // straight at it.
        var position        = from - positionShift * panner.orbitDistance;

        predicted = new Pose(position, Quaternion.LookRotation(from - position));

        return true;
    }

    // endregion
}
