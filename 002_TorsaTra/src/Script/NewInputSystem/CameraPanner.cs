/*
 * Drives an orbit camera around a target from touch, pen and mouse input. Each LateUpdate reads
 * the devices, turns them into target yaw, pitch, zoom and pan values, eases the shown values
 * toward those targets, and writes the pose to the rig and, when present, to a Cinemachine
 * Position Composer and lens. Touch is read first, then pen, then mouse: a touch in progress
 * blocks pen rotation, and a busy touch or pen blocks mouse drags and the wheel. The three
 * rotation feels share the target angles but differ in how the shown angles follow and in what
 * happens on release: Reference stops, Classic glides and Real Object spins with momentum fitted
 * from the drag. Pan and pointer zoom solve the pan offset so a chosen world point stays at a
 * screen position, and rotation can turn that pan about a pivot found by raycasting the visible
 * model. Start captures the start pose that reset returns to and sets the ready flag that
 * LateUpdate and the reset methods check.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.Serialization;
using Unity.Cinemachine;

namespace Script.NewInputSystem
{
    /// <summary>
    /// Orbit, pan and zoom camera for a model viewer: touch, pen and mouse, with three rotation feels (Reference, Real Object, Classic).
    /// </summary>
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(-50)]
    public class CameraPanner : MonoBehaviour, ISerializationCallbackReceiver
    {
        /// <summary>
        /// FieldOfView changes the lens angle and reads the distance from outside each frame;
        /// Distance moves the camera along its view axis and reads the lens angle from outside each
        /// frame instead.
        /// </summary>
        public enum ZoomMode { FieldOfView, Distance }

        /// <summary>
        /// Reference follows the drag through two lags in series and stops on release; RealObject
        /// follows through a spring and can spin on after a flick; Classic follows through a single
        /// lag and glides briefly after release.
        /// </summary>
        public enum RotationFeel { RealObject, Classic, Reference }

        public enum ZoomCenter { Pointer, ScreenCenter }

        public enum TwoFingerGesture { Separate, Together }

        /// <summary>
        /// Changed at run time by SetRotationFeel or the menu, which also reset the follow state;
        /// assigning the field directly skips that reset.
        /// </summary>
        public RotationFeel rotationFeel = RotationFeel.Classic;

        /// <summary>
        /// Used for Reference touch, pen and mouse alike: 98 degrees over a 1080-pixel short side
        /// is about 0.091 degrees per pixel. OnValidate keeps it at least 1.
        /// </summary>
        [Tooltip("Reference. Degrees of rotation for a drag as long as the shorter side of the screen, for mouse, touch and pen alike. 98 = reference video.")]
        public float referenceDegreesPerScreen = 98f;
        [Tooltip("Reference. Seconds. How softly the model catches up with your drag. It stops with your hand and never keeps spinning on its own. 0.13 = reference video.")]
        [Range(0.02f, 0.5f)] public float referenceFollowTime = 0.13f;
        [Tooltip("Reference. Seconds. Extra softness on top of the follow: the model eases in and out of every move and small shakes of the hand are filtered away. 0 = exactly like the video.")]
        [Range(0f, 0.2f)] public float referenceSmoothing = 0.02f;
        public enum BigScreenMode { Auto, Yes, No }
        /// <summary>
        /// Caps the Reference touch pixels per screen: on a 3840x2160 board with the assumed 95 cm
        /// height (about 22.7 px/cm), 35 cm is about 795 px, so 795 px of drag turn the model 98
        /// degrees instead of 2160 px.
        /// </summary>
        [Tooltip("Reference, big touch screens only. A finger drag this many centimetres turns the model as much as a drag across a whole phone screen, so a big board does not feel slow. Smaller = faster. 0 = off.")]
        [Range(0f, 100f)] public float bigScreenDragCm = 35f;
        /// <summary>
        /// Used as the spring smooth time, halved as the lead when a press catches a spinning
        /// model, and as the steady lag limit when a spin starts; the code floors it at 0.02 s.
        /// </summary>
        [Tooltip("Real Object. Seconds. How heavy the model feels under the finger: it speeds up and slows down smoothly, never overshoots. Smaller = lighter and more direct, larger = heavier.")]
        [Range(0.04f, 0.4f)] public float rotationWeight = 0.10f;
        [Tooltip("Real Object. Share of your flick speed the model keeps after you let go. 1 = all of it, like a real object. 0 = no spin.")]
        [Range(0f, 1.5f)] public float spinMomentum = 1f;
        /// <summary>
        /// Exponential decay rate of the spin, on top of a constant 20 deg/s stopping term, so a
        /// spin ends in finite time: at 3 per second a 360 deg/s flick stops after ln(19)/3, about
        /// 0.98 s.
        /// </summary>
        [Tooltip("Real Object. How quickly a spin slows down after a flick. Smaller = spins longer, larger = stops sooner.")]
        [Range(0.5f, 12f)] public float spinFriction = 3f;
        /// <summary>
        /// Scaled by the zoom-follow factor when applied, so with the view zoomed out to twice its
        /// start height the cap becomes 1440 deg/s.
        /// </summary>
        [Tooltip("Real Object. Fastest spin after a flick, degrees per second.")]
        public float maxSpinSpeed = 720f;
        /// <summary>
        /// The factor is the view half-height at the target (distance times the tangent of half the
        /// field of view) over its start value, clamped to 0.2..5.
        /// </summary>
        [Tooltip("Real Object. Zoomed in the model turns slower, zoomed out faster, so its surface keeps pace with your finger at every zoom. At the start view nothing changes.")]
        public bool rotationFollowsZoom = true;
        /// <summary>
        /// Real Object and Classic touch and pen: 220 degrees over a 1080-pixel short side is about
        /// 0.204 degrees per pixel.
        /// </summary>
        [FormerlySerializedAs("rotationSpeed")]
        [Tooltip("Real Object and Classic. Degrees of orbit for a touch drag equal to the shorter side of the screen.")]
        public float touchRotationDegreesPerScreen = 220f;
        /// <summary>
        /// Multiplied by 1080 over the actual short side, so 0.2 becomes 0.1 deg/px at 2160 px; a
        /// drag across the short side turns 216 degrees at any resolution.
        /// </summary>
        [Tooltip("Real Object and Classic. Degrees per mouse pixel at a 1080-pixel short screen side; scales with resolution.")]
        public float mouseRotationSensitivity = 0.2f;
        /// <summary>
        /// Caps each frame's input step at this speed times the frame time, scaled by the
        /// zoom-follow factor; Reference uses its own fixed 3600 deg/s cap instead.
        /// </summary>
        [Tooltip("Real Object and Classic. Maximum rotation speed from input, degrees per second.")]
        public float rotationMaxSpeed = 900f;
        /// <summary>
        /// Time constant of the Classic single exponential lag: at 60 fps and 0.12 s each frame
        /// closes about 13% of the remaining gap.
        /// </summary>
        [Tooltip("Classic only. Time for the camera to catch up to the rotation target.")]
        public float rotationAccelTime = 0.12f;
        /// <summary>
        /// The glide speed is multiplied by e^(-rate*dt) each frame, so 5.8 per second halves it in
        /// about 0.12 s.
        /// </summary>
        [Tooltip("Classic only. How fast the release glide slows down (per second).")]
        public float rotationDecelRate = 5.8f;

        /// <summary>
        /// A 300 deg/s drag at release starts a 96 deg/s glide at 0.32, which is then clamped to
        /// Max Release Speed.
        /// </summary>
        [Header("Smooth Release (Classic only)")]
        [Tooltip("Classic only. Share of the drag speed that keeps turning after release.")]
        [Range(0f, 0.7f)] public float releaseGlide = 0.32f;
        [Tooltip("Classic only. Upper limit for the release glide speed, degrees per second.")]
        public float maxReleaseSpeed = 130f;

        /// <summary>
        /// Both ends default to 1, so rotation speed does not depend on zoom until they differ; the
        /// multiplier is interpolated by where the target distance or field of view sits between
        /// its limits.
        /// </summary>
        [Header("Zoom Scaled Rotation")]
        [Range(0.05f, 5f)] public float minZoomRotationMultiplier = 1f;
        [Range(0.1f, 5f)] public float maxZoomRotationMultiplier = 1f;
        /// <summary>
        /// Limits of the target field of view in FieldOfView mode, and the range the zoom rotation
        /// multiplier is interpolated over.
        /// </summary>
        [FormerlySerializedAs("minFOV")]
        public float minFov = 18f;
        [FormerlySerializedAs("maxFOV")]
        public float maxFov = 38f;

        /// <summary>
        /// Read every frame in FieldOfView mode when there is no composer, floored at 0.01.
        /// </summary>
        [Header("Orbit")]
        [Tooltip("Used only when the Cinemachine Camera has no Position Composer.")]
        [FormerlySerializedAs("distance")]
        public float orbitDistance = 10f;
        /// <summary>
        /// Degrees per second of target yaw, times the zoom rotation multiplier.
        /// </summary>
        public float autoOrbitSpeed = 8f;
        /// <summary>
        /// Seconds without input before auto orbit turns the target again; a Real Object spin also
        /// refreshes the idle clock.
        /// </summary>
        public float autoOrbitResumeDelay = 1f;

        /// <summary>
        /// Migration marker that only OnAfterDeserialize changes.
        /// </summary>
        [HideInInspector, SerializeField] private int _rotationFeelVersion;
        /// <summary>
        /// VisibleModel turns the pan offset about a point sampled on the visible model each time a
        /// rotation starts; ScreenCenter leaves the pan alone, so the view turns about the target
        /// plus pan.
        /// </summary>
        public RotationPivot rotateAround = RotationPivot.VisibleModel;
        /// <summary>
        /// Also filters the model rays: with this set, a hit only counts when its transform lies
        /// under this root.
        /// </summary>
        [Tooltip("The 3D model whose visible part sets the rotation centre (its colliders and renderers). Empty = the Target.")]
        public Transform modelRoot;

        public enum RotationPivot { VisibleModel, ScreenCenter }
        [Header("References")]
        public CinemachineCamera cam;
        /// <summary>
        /// Required: without it Start logs a warning and the component stays not ready.
        /// </summary>
        public Transform target;
        public bool enableAutoOrbit;

        /// <summary>
        /// Also cycled Auto, Yes, No by the last row of the Rotation menu.
        /// </summary>
        [Tooltip("Reference. Smart boards and other big touch screens. Auto = found from the screen size, Yes / No = force it.")]
        public BigScreenMode bigScreen;
        /// <summary>
        /// Flip the sign of the yaw and pitch deltas computed from pointer movement, for touch, pen
        /// and mouse alike.
        /// </summary>
        public bool invertX;
        public bool invertY;
        /// <summary>
        /// Presses on the menu rows are consumed before any gesture handling, and touches that
        /// start there are ignored until lifted.
        /// </summary>
        [Tooltip("Shows a Rotation menu in the top-right corner of the running app: switch Reference / Real Object / Classic and Big Screen on the device itself (handy for testing on a smart board).")]
        public bool showRotationMenu;

        [Header("Zoom")]
        [Tooltip("FieldOfView = zoom by lens. Distance = camera moves closer.")]
        public ZoomMode zoomMode;
        /// <summary>
        /// Pointer only takes effect when allowPan is on and a target exists, because it works by
        /// changing the pan offset.
        /// </summary>
        [Tooltip("Pointer: the mouse wheel zooms right where the cursor is and a pinch right where the fingers are; the spot under them stays under them. Over empty space it zooms toward the model (the nearer the pointer is to the model, the nearer to the pointer), so the model never slides off the screen. Needs Allow Pan. ScreenCenter: zooms toward the middle of the screen (old way; after a pan the model can slide off the screen).")]
        public ZoomCenter zoomToward = ZoomCenter.Pointer;
        /// <summary>
        /// Start turns 0 into 25% and 150% of the start distance: a start distance of 8 gives
        /// limits of 2 and 12.
        /// </summary>
        [Tooltip("Distance mode only. 0 = auto (25% of the start distance).")]
        public float minDistance;
        [Tooltip("Distance mode only. 0 = auto (150% of the start distance).")]
        public float maxDistance;
        /// <summary>
        /// Time constant of the zoom ease; a pinch eases with panFollowTime instead, so the zoom
        /// and the pan that holds its anchor move together.
        /// </summary>
        [Tooltip("Seconds. Ease for wheel and pinch zoom.")]
        [Range(0.02f, 1f)] public float zoomSmoothing = 0.19f;
        /// <summary>
        /// Auto treats a reading of 10 or more as 120 units per notch and smaller readings as 1
        /// unit per notch.
        /// </summary>
        [Tooltip("Scroll units per wheel notch. 0 = auto (works for both 120 and 1 per notch).")]
        public float wheelUnitsPerNotch;
        [Tooltip("Separate: a two-finger pinch only zooms (the model does not slide) and a two-finger drag only pans. What you do is read from how the fingers move; it switches only when you clearly change it.\nTogether: the pinch zooms around the fingers and follows them (zoom and pan at once, the previous behaviour).")]
        public TwoFingerGesture twoFingerGesture;
        /// <summary>
        /// Only with clampRotationEnabled: clamps target and shown yaw to horizontalClamp.
        /// Otherwise yaw runs free and is wrapped in whole turns.
        /// </summary>
        public bool limitHorizontalRotation;
        /// <summary>
        /// When positive, replaces the short screen side as the pixel count of one 'screen' for
        /// non-Reference touch and pen rotation, floored at 1.
        /// </summary>
        [Tooltip("Keep at 0 for matching sensitivity across screen sizes. Positive values = fixed pixels per 'screen' for touch.")]
        public float inputDpiOverride;
        /// <summary>
        /// The lock is set only when the remaining finger was part of the previous multi-finger
        /// set, and it is cleared when no touch is left.
        /// </summary>
        [Tooltip("After a pinch, the finger left on the screen does not rotate until all fingers are lifted.")]
        public bool lockRotationAfterPinch;
        [Tooltip("Android/iOS run at 30 fps by default. 0 = display refresh rate, -1 = leave unchanged.")]
        public int mobileTargetFrameRate;
        /// <summary>
        /// Per notch the zoom factor is e^-0.07, about 0.932, so zooming in shrinks the view height
        /// at the target by about 6.8%.
        /// </summary>
        [Range(0.01f, 0.5f), Tooltip("Zoom per mouse-wheel notch (0.07 = 7%).")]
        public float wheelZoomPerNotch = 0.07f;
        /// <summary>
        /// Exponent on the spread ratio: at 1, spreading the fingers from 100 to 110 px gives a
        /// factor of 100/110, about 0.909.
        /// </summary>
        [Range(0.25f, 3f), Tooltip("1 = the model grows exactly as much as your fingers spread.")]
        public float pinchZoomSensitivity = 1f;

        /// <summary>
        /// When off, SolvePan and PanBy return without change, mouse drags only rotate, and pointer
        /// zoom falls back to zooming about the current view.
        /// </summary>
        [Header("Pan (two fingers / right or middle mouse / Shift+left mouse)")]
        [FormerlySerializedAs("isPanning")]
        public bool allowPan = true;
        /// <summary>
        /// Converted by TouchSlopPixels: 4 mm at 160 dpi is about 25 px, and never less than 1.2%
        /// of the short side.
        /// </summary>
        [Range(1f, 15f), Tooltip("Separate. Both fingers must move together this far (millimetres; on big boards at least 1.2% of the screen) before a two-finger pan starts.")]
        public float panStartDistanceMm = 4f;
        /// <summary>
        /// For a 400 px finger span, 6% is 24 px of span change, unless the 2.5 mm slop is larger.
        /// </summary>
        [Range(0.02f, 0.3f), Tooltip("Separate. The distance between the fingers must change by this share (and at least 2.5 mm) before a pinch zoom starts. 0.06 = 6%.")]
        public float zoomStartChange = 0.06f;
        /// <summary>
        /// Scales how far the grabbed point moves compared with the pointer; values other than 1
        /// let it drift away from under the pointer.
        /// </summary>
        [Tooltip("1 = the grabbed point stays exactly under the cursor / fingers.")]
        public float panSpeed = 1f;
        [Tooltip("Two-finger pan carries the grabbed point exactly under the fingers (hand grab). Together mode: the pinch also zooms around the fingers. Off = simpler pan at the pivot depth.")]
        public bool pinchSticksToFingers = true;
        [Tooltip("Grab the model surface under the pointer (needs colliders on the model). Without a hit, the pivot plane is grabbed.")]
        public bool panGrabSurface = true;
        /// <summary>
        /// Used by every model ray: the pan grab depth, the zoom anchor and the pivot search.
        /// </summary>
        [Tooltip("Layers the pan grab ray can hit.")]
        public LayerMask panGrabLayers = ~0;
        /// <summary>
        /// The smoothed pan speed times this share starts the glide: a flick at 2000 px/s gives 640
        /// px/s before the cap.
        /// </summary>
        [Range(0f, 0.7f), Tooltip("Share of the pan speed that keeps sliding after a flick (0 = stops dead on release).")]
        public float panReleaseGlide = 0.32f;
        /// <summary>
        /// At a 1080 px high view, 1.2 caps the glide at 1296 px/s.
        /// </summary>
        [Tooltip("Upper limit for the pan glide, in screen heights per second.")]
        public float panMaxReleaseSpeed = 1.2f;
        [Tooltip("How fast the pan glide slows down (per second).")]
        public float panDecelRate = 5.8f;
        [Range(0.02f, 0.6f), Tooltip("Seconds. How softly the model follows the hand when panning (and pinch zoom). 0.15 = reference video; smaller = harder.")]
        public float panFollowTime = 0.15f;
        /// <summary>
        /// Limits the target pan per local axis; a pan that is already outside its range may move
        /// back toward it but not further out.
        /// </summary>
        [Tooltip("How far the pivot may be moved from the target, in the target's local axes.")]
        public Vector2 panClampX = new Vector2(-2f, 2f);
        public Vector2 panClampY = new Vector2(-2f, 2f);
        public Vector2 panClampZ = new Vector2(-2f, 2f);

        /// <summary>
        /// When off, pitch is still limited to plus or minus pitchLimit while yaw runs free.
        /// </summary>
        [Header("Clamp")]
        [FormerlySerializedAs("clampRotation")]
        public bool clampRotationEnabled = true;
        /// <summary>
        /// With clamping on, verticalClamp replaces pitchLimit as the pitch range.
        /// </summary>
        public bool limitVerticalRotation = true;
        public Vector2 horizontalClamp = new Vector2(-180f, 180f);
        public Vector2 verticalClamp = new Vector2(-85f, 85f);
        public float pitchLimit = 85f;

        /// <summary>
        /// Measured from the press point; once crossed, the whole move from that point is applied
        /// in one frame.
        /// </summary>
        [Header("Input Settings")]
        [Tooltip("A finger must move this many pixels before it starts rotating; then the full movement is applied.")]
        public float touchDeadZonePixels = 2f;
        /// <summary>
        /// The glide checks cap this at 0.12 s, so larger values change nothing there.
        /// </summary>
        [Tooltip("Pan and Classic rotation: a release glide only starts if the pointer moved within min(this, 0.12) seconds before release.")]
        public float inputTimeout = 0.25f;
        /// <summary>
        /// When on, presses that start over EventSystem UI (physics raycaster hits excluded) are
        /// ignored; the rotation menu blocks either way.
        /// </summary>
        public bool blockInputOverUI = true;
        /// <summary>
        /// The wheel uses a fixed 0.08 s after touch or pen instead of this value.
        /// </summary>
        [Tooltip("Seconds to ignore mouse clicks after touch/pen. Windows and smart boards send fake mouse clicks for touches.")]
        public float mouseIgnoreAfterTouch = 0.5f;

        /// <summary>
        /// Applied once in Start.
        /// </summary>
        [Header("Platform")]
        [Tooltip("Sets the Position Composer's Damping to 0 so only this script smooths the motion (no double smoothing).")]
        public bool zeroComposerDamping = true;
        /// <summary>
        /// Start sets vSyncCount to 1 when this is on and vSyncCount is 0.
        /// </summary>
        [Tooltip("Windows/Mac/Linux builds: turn VSync on if the project has it off. Without VSync, rotation tears and judders.")]
        public bool forceVSyncOnDesktop = true;
        /// <summary>
        /// UpdateHud rebuilds the text every half second and OnGUI draws it.
        /// </summary>
        [Header("Debug")]
        [Tooltip("Shows FPS, frame-time spikes, VSync, input device and the Cinemachine setup on screen.")]
        public bool showDebugInfo;

        /// <summary>
        /// Applied once, in Start, to the clear flags of Camera.main: Skybox when on, SolidColor
        /// when off.
        /// </summary>
        [Header("Rendering")]
        public bool useSkybox = true;

        [Header("Reset")]
        [Tooltip("ResetCamera() glides back instead of snapping.")]
        public bool smoothReset = true;

        const float MaxDeltaTime = 0.1f;       // one hitch must not turn into a jump
        /// <summary>
        /// Reference per-frame rotation cap in deg/s; WrapAngles also uses the same number as the
        /// yaw, in degrees, beyond which every yaw value is shifted by whole turns.
        /// </summary>
        const float ReferenceMaxSpeed = 3600f;
        /// <summary>
        /// Seconds: how long a Reference rotation must have run before a new touch can be set aside
        /// as stray, and the cap on how recently the pointer must have moved for a release glide.
        /// </summary>
        const float StrayMinAge = 0.12f;
        /// <summary>
        /// Seconds of rotation-finger history that decide whether the finger is still moving.
        /// </summary>
        const float StrayMoveWindow = 0.15f;
        /// <summary>
        /// Seconds after the rotating finger lifts during which a nearby new touch continues that
        /// drag.
        /// </summary>
        const float JoinTime = 0.10f;

        // Board panel height assumed when Screen.dpi cannot be trusted.
        const float AssumedBoardHeightCm = 95f;

        /// <summary>
        /// Body-stage component of cam when it is a Position Composer; its TargetOffset and
        /// CameraDistance carry the pan and the distance.
        /// </summary>
        Unity.Cinemachine.CinemachinePositionComposer _composer;
        /// <summary>
        /// Transform this script poses every frame: the Cinemachine camera's, or the fallback
        /// camera's.
        /// </summary>
        Transform _rig;
        Camera _fallbackCamera;
        /// <summary>
        /// Source of the view rectangle in pixels and the target of the clear flags.
        /// </summary>
        Camera _mainCamera;
        /// <summary>
        /// Set at the end of Start; LateUpdate and both reset methods do nothing before then.
        /// </summary>
        bool _ready;
        bool _clearFlagsApplied;

        /// <summary>
        /// Shown angles in degrees; input only changes the target fields further down.
        /// </summary>
        float _yaw, _pitch;
        float _fov;
        float _distance;
        /// <summary>
        /// Inner stage of the Reference two-stage follow; the other feels keep it equal to the
        /// shown angle.
        /// </summary>
        float _yawMid, _pitchMid;
        /// <summary>
        /// World point the pan offset is turned about during a rotation; only meaningful while
        /// _orbitPivotActive is set.
        /// </summary>
        Vector3 _orbitPivot;
        bool _orbitPivotActive;
        /// <summary>
        /// The first frame after Start only records the rotation, so nothing is turned against an
        /// unset previous rotation.
        /// </summary>
        bool _orbitHasLast;
        Quaternion _orbitLastRot = Quaternion.identity;
        readonly List<Renderer> _modelRenderers = new List<Renderer>(64);  // rotation-pivot bounds only, reused to stay free of alloc

        /// <summary>
        /// Pivot search grids: a coarse 6x4 grid, a dense 16x10 fallback when the coarse one hits
        /// nothing, and a fine 10x10 grid over the hit area.
        /// </summary>
        const int PivotRaysX = 6;
        const int PivotRaysY = 4;
        const int PivotFineRays = 10;
        const int PivotDenseRaysX = 16;
        const int PivotDenseRaysY = 10;

        /// <summary>
        /// A wheel zoom keeps its anchor while the pointer stays within 3 px and the rotation has
        /// not changed.
        /// </summary>
        const float ZoomAnchorMovePixels = 3f;
        /// <summary>
        /// Share of the shorter view side over which an anchor outside the model blends from the
        /// model edge to the model centre.
        /// </summary>
        const float ZoomEdgeBlend = 0.2f;
        /// <summary>
        /// Zoom anchor state: a world point and the screen position it is held at while zooming,
        /// plus the pointer and rotation it was taken with.
        /// </summary>
        bool _zoomAnchorSet;
        /// <summary>
        /// _zoomByPinch selects the pan follow time for the zoom ease; _panFollowsZoom makes the
        /// pan ease with the zoom time after an anchor moved it.
        /// </summary>
        bool _zoomByPinch;
        bool _panFollowsZoom;
        Vector3 _zoomAnchor;
        Vector2 _zoomAnchorScreen;
        Vector2 _zoomAnchorPointer;
        float _zoomAnchorYaw;       // rotation when it was taken; a changed rotation needs new sampling
        float _zoomAnchorPitch;

        /// <summary>
        /// Targets written by input, glides and spins; the shown values ease toward them each
        /// frame.
        /// </summary>
        float _targetYaw, _targetPitch, _targetFov, _targetDistance;
        Vector3 _pan, _targetPan;
        /// <summary>
        /// Classic glide speed or Real Object spin speed in deg/s; Spinning is true while either is
        /// nonzero.
        /// </summary>
        float _glideYaw, _glidePitch;
        /// <summary>
        /// Drag speed in deg/s, smoothed over about 55 ms, that a Classic glide starts from.
        /// </summary>
        float _dragYawSpeed, _dragPitchSpeed;
        /// <summary>
        /// Whether last frame rotated; a change from true to false marks the release frame.
        /// </summary>
        bool _rotationGestureActive;

        /// <summary>
        /// Ring buffer of cumulative rotation against a drag clock, fitted by TrackedVelocity to
        /// start a Real Object spin.
        /// </summary>
        const int TrackSize = 64;
        const float VelocityWindow = 0.08f;  // seconds of the drag the velocity is based on
        /// <summary>
        /// With no rotation recorded for 40 ms, or under 0.5 degrees (zoom scaled) of movement in
        /// that span, the release spin is zero.
        /// </summary>
        const float StopTime = 0.04f;
        const float StopMoveDegrees = 0.5f;
        const float SpinStopSpeed = 20f;   // deg/s

        /// <summary>
        /// Shown angular speed in deg/s; the Real Object spring integrates it and the other feels
        /// derive it from each frame's change.
        /// </summary>
        float _yawVel, _pitchVel;
        /// <summary>
        /// Target angles at the start of the frame: the spring's start point for the target's
        /// straight-line move within the frame.
        /// </summary>
        float _frameTargetYaw, _frameTargetPitch;
        /// <summary>
        /// Rotation applied from input this frame, which feeds the drag tracker.
        /// </summary>
        float _frameRotYaw, _frameRotPitch;
        readonly float[] _trackT = new float[TrackSize];
        readonly float[] _trackYaw = new float[TrackSize];
        readonly float[] _trackPitch = new float[TrackSize];
        int _trackCount, _trackHead;
        /// <summary>
        /// _lastRotationInputTime decides whether a Classic release is recent enough to glide.
        /// </summary>
        float _trackClock, _trackAccYaw, _trackAccPitch, _lastRotationInputTime = -999f;

        /// <summary>
        /// Per-frame flags, cleared at the top of LateUpdate and set by the input readers.
        /// </summary>
        bool _rotatingNow;
        bool _switchingGesture;
        bool _anyInput;
        bool _uiBlocked;
        bool _newPress;

        /// <summary>
        /// Seconds a zoom-sized span change must last before a pinch is confirmed when the fingers
        /// do not all move radially.
        /// </summary>
        const float ZoomConfirmTime = 0.05f;
        /// <summary>
        /// Share of the reference span that a two-finger pan must change by before it becomes a
        /// pinch zoom.
        /// </summary>
        const float PanToZoomChange = 0.2f;
        const float TogetherWindow = 0.08f;  // s of finger history a two-finger move is read over.
        /// <summary>
        /// Two-finger history ring: one time per entry and MaxTouches positions per entry in a flat
        /// array.
        /// </summary>
        const int TwoHistorySize = 16;
        int _twoHistCount, _twoHistHead;
        float[] _twoHistT = new float[TwoHistorySize];
        Vector2[] _twoHistPos = new Vector2[TwoHistorySize * MaxTouches];
        /// <summary>
        /// Finger positions, centroid and span (twice the mean distance to the centroid) at the
        /// start of the current two-finger phase.
        /// </summary>
        Vector2[] _twoRef = new Vector2[MaxTouches];
        TwoFingerMode _twoMode;
        Vector2 _twoRefCentroid;
        float _twoRefSpan;
        /// <summary>
        /// Time the span change first reached zoom size while undecided; -1 when it has not.
        /// </summary>
        float _twoZoomReadyTime = -1f;

        /// <summary>
        /// _panWasActive holds last frame's _panActive; _panJustGrabbed skips the pan solve on the
        /// grab frame.
        /// </summary>
        bool _panActive, _panWasActive, _panJustGrabbed;
        Vector2 _panPointer, _panPrevPointer;
        /// <summary>
        /// Camera depth of the grabbed point; each SolvePan updates it so the same point stays
        /// grabbed.
        /// </summary>
        float _grabDepth;
        Vector2 _panVelocity;
        bool _panGliding;
        Vector2 _panGlideVelocity;
        Vector2 _panGlidePointer;
        float _lastPanMoveTime = -999f;

        /// <summary>
        /// Pose written by ApplyPose on the previous frame, used to turn screen positions into
        /// rays.
        /// </summary>
        Vector3 _poseCam;
        Quaternion _poseRot = Quaternion.identity;
        float _poseTanHalfFov = 0.3f;
        /// <summary>
        /// Camera position and lens that the target values give; pan solves chain on this, so
        /// repeated solves do not lag behind the eased pose.
        /// </summary>
        Vector3 _goalCam;
        float _goalTanHalfFov = 0.3f;

        /// <summary>
        /// Captured in Start; both resets return to these.
        /// </summary>
        float _startYaw, _startPitch, _startFov, _startDistance;
        Vector3 _startPan;
        /// <summary>
        /// Target distance limits in Distance mode.
        /// </summary>
        float _minDist, _maxDist;

        /// <summary>
        /// Time of the last input or spin step; auto orbit waits autoOrbitResumeDelay after it.
        /// </summary>
        float _lastInteractionTime = -999f;
        /// <summary>
        /// Last touch or pen activity; mouse clicks and wheel input just after it are ignored.
        /// </summary>
        float _lastTouchOrPenTime = -999f;

        /// <summary>
        /// Rotation finger record for Reference: last position, smoothed velocity and 16 timed
        /// positions.
        /// </summary>
        const int RotHistSize = 16;
        Vector2 _rotLastPos;
        Vector2 _rotVel;
        float _rotLastTime = -999f;
        int _rotHistCount, _rotHistHead;
        readonly float[] _rotHistT = new float[RotHistSize];
        readonly Vector2[] _rotHistP = new Vector2[RotHistSize];

        /// <summary>
        /// Press time of the current rotation finger, and HUD counters for set-aside touches and
        /// rejoined drags.
        /// </summary>
        float _rotDownTime = -999f;
        int _hudStrays, _hudJoins;

        // Rotation menu (top-right corner, smart board taps): tap to open, tap an option to change, tap again to close; a closed menu only takes a corner tap.
        bool _menuOpen;
        GUIStyle _menuStyle, _menuPickStyle;

        // Core.
        const int MaxTouches = 10;
        /// <summary>
        /// Touches that drive gestures this frame, in device order, and last frame's set.
        /// </summary>
        int _count;
        int _prevCount;
        readonly TouchKey[] _keys = new TouchKey[MaxTouches];
        readonly Vector2[] _pos = new Vector2[MaxTouches];
        readonly TouchKey[] _prevKeys = new TouchKey[MaxTouches];
        readonly Vector2[] _prevPos = new Vector2[MaxTouches];
        /// <summary>
        /// Every touch in progress, blocked ones included, so blocked keys can be dropped once
        /// their touch ends.
        /// </summary>
        readonly TouchKey[] _allKeys = new TouchKey[MaxTouches];
        /// <summary>
        /// Touches that began over UI or the menu; ignored until they end.
        /// </summary>
        readonly List<TouchKey> _blockedTouches = new List<TouchKey>(MaxTouches);
        /// <summary>
        /// Extra touches set aside during a Reference drag until they prove to be a real second
        /// finger.
        /// </summary>
        readonly List<StrayTouch> _strays = new List<StrayTouch>(MaxTouches);

        struct TouchKey
        {
            /// <summary>
            /// Ids are paired with start times so a new touch that reuses an id is not taken for
            /// the old one.
            /// </summary>
            public int id;
            public double start;
        }

        struct StrayTouch
        {
            public TouchKey key;
            /// <summary>
            /// Where this touch began, and where the rotating finger was at that moment, so motion
            /// relative to that finger can be measured.
            /// </summary>
            public Vector2 start;
            public Vector2 primaryStart;
            public Vector2 now;
            /// <summary>
            /// Cleared each frame before the touches are read; a stray left unseen has ended and is
            /// removed.
            /// </summary>
            public bool seen;
        }

        /// <summary>
        /// The press point for the dead zone or, when a drag is rejoined, the old finger's last
        /// position.
        /// </summary>
        Vector2 _dragAnchor;
        bool _dragStarted;

        /// <summary>
        /// Set after a pinch when lockRotationAfterPinch is on; blocks one-finger rotation until
        /// every touch ends.
        /// </summary>
        bool _rotationLocked;

        enum MouseDrag { None, Rotate, Pan }

        enum TwoFingerMode { Undecided, Zoom, Pan }

        /// <summary>
        /// The drag in progress and the button that holds it; the drag ends when that button is
        /// released.
        /// </summary>
        MouseDrag _mouseDrag;
        ButtonControl _mouseDragButton;
        /// <summary>
        /// Set when a mouse press starts over UI or the menu, and held until all three buttons are
        /// up.
        /// </summary>
        bool _mouseBlockedByUI;
        /// <summary>
        /// Pen rotates only when its tip went down outside UI and the menu while no touch was in
        /// progress.
        /// </summary>
        bool _penRotate;
        /// <summary>
        /// Last pointer positions, used for deltas in Reference feel or when input is not processed
        /// in dynamic update.
        /// </summary>
        Vector2 _lastMousePos;
        Vector2 _lastPenPos;

        // HUD.
        float _hudTime;
        int _hudFrames;
        float _hudMinDt = 999f;
        float _hudMaxDt;
        string _hudText = "";
        string _lastInputDevice = "-";
        GUIStyle _hudStyle;

        EventSystem _uiEventSystem;
        PointerEventData _uiEventData;
        /// <summary>
        /// One hit list reused by every UI raycast, so the checks allocate nothing.
        /// </summary>
        static readonly List<RaycastResult> s_UiHits = new List<RaycastResult>(16);

        /// <summary>
        /// Indexed in the same order as s_FeelOrder.
        /// </summary>
        static readonly string[] s_FeelNames = { "Reference", "Real Object", "Classic" };

        static readonly RotationFeel[] s_FeelOrder = { RotationFeel.Reference, RotationFeel.RealObject, RotationFeel.Classic };

        /// <summary>
        /// Switches the rotation feel at run time (same as the Rotation menu's option rows).
        /// </summary>
        public void SetRotationFeel(RotationFeel feel)
        {
            // Stopping runs under the old feel first, so a Real Object spin is caught before the
            // switch; then the targets and the Reference inner stage are set to the shown angles,
            // so the new feel starts at rest.
            if (feel == rotationFeel) return;
            StopRotation();
            rotationFeel = feel;
            ClearGlide();
            _targetYaw = _yaw;
            _targetPitch = _pitch;
            _yawMid = _yaw;
            _pitchMid = _pitch;
            _yawVel = _pitchVel = 0f;
        }

        /// <summary>
        /// Same as <see cref="SetRotationFeel(RotationFeel)"/> by menu index (clamped to the range), in the menu's own order (Reference, Real Object, Classic).
        /// </summary>
        public void SetRotationFeelIndex(int index)
        {
            // Out-of-range indices are clamped: -1 selects Reference and 5 selects Classic.
            if (index < 0) index = 0;
            if (index >= s_FeelOrder.Length) index = s_FeelOrder.Length - 1;
            SetRotationFeel(s_FeelOrder[index]);
        }

        /// <summary>
        /// Back to where the camera started, smoothly when <see cref="smoothReset"/> is on.
        /// </summary>
        public void ResetCamera()
        {
            // The instant path checks the ready flag on its own.
            if (!smoothReset)
            {
                ResetCameraInstant();
                return;
            }
            if (!_ready) return;
            // Only the targets change here; the usual easing in LateUpdate glides the shown values
            // to them, and the time stamp holds off auto orbit for its delay.
            StopRotation();
            ClearPanGlide();
            SetTargetsToStart();
            CancelGestures();
            _lastInteractionTime = Time.unscaledTime;
        }

        /// <summary>
        /// Back to where the camera started, with no smoothing.
        /// </summary>
        public void ResetCameraInstant()
        {
            if (!_ready) return;
            StopRotation();
            ClearPanGlide();
            SetTargetsToStart();
            // Shown, inner and target values are made equal so no easing or spring motion remains,
            // and ApplyPose writes the pose at once.
            _yaw = _targetYaw;
            _pitch = _targetPitch;
            _yawMid = _yaw;
            _pitchMid = _pitch;
            _yawVel = _pitchVel = 0f;
            _fov = _targetFov;
            _distance = _targetDistance;
            _pan = _targetPan;
            CancelGestures();
            _lastRotationInputTime = -999f;
            _lastInteractionTime = Time.unscaledTime;
            ApplyPose();
        }

        /// <summary>
        /// Sets the camera settings to the project's standard values. Also in this component's context menu.
        /// </summary>
        [ContextMenu("Apply Standard Values to All")]
        public void ApplyStandardValues()
        {
            // Only the listed settings change; references, clamp ranges, pan limits and the
            // remaining fields keep their values.
            rotationFeel = RotationFeel.Classic;
            referenceDegreesPerScreen = 98f;
            referenceFollowTime = 0.13f;
            referenceSmoothing = 0.02f;
            bigScreen = BigScreenMode.Auto;
            bigScreenDragCm = 35f;
            rotationWeight = 0.10f;
            spinMomentum = 1.0f;
            spinFriction = 3.0f;
            maxSpinSpeed = 720f;
            rotationFollowsZoom = true;
            touchRotationDegreesPerScreen = 220f;
            mouseRotationSensitivity = 0.2f;
            rotationMaxSpeed = 900f;
            rotationAccelTime = 0.12f;
            rotationDecelRate = 5.8f;
            releaseGlide = 0.32f;
            maxReleaseSpeed = 130f;
            minZoomRotationMultiplier = 1f;
            maxZoomRotationMultiplier = 1f;
            verticalClamp = new Vector2(-85f, 85f);
            pitchLimit = 85f;
            touchDeadZonePixels = 2f;
            inputTimeout = 0.25f;
            inputDpiOverride = 0f;
            lockRotationAfterPinch = false;
            rotateAround = RotationPivot.VisibleModel;
            zoomToward = ZoomCenter.Pointer;
            zoomSmoothing = 0.19f;
            wheelZoomPerNotch = 0.07f;
            pinchZoomSensitivity = 1f;
            panSpeed = 1f;
            twoFingerGesture = TwoFingerGesture.Separate;
            panStartDistanceMm = 4f;
            zoomStartChange = 0.06f;
            pinchSticksToFingers = true;
            panGrabSurface = true;
            panReleaseGlide = 0.32f;
            panMaxReleaseSpeed = 1.2f;
            panDecelRate = 5.8f;
            panFollowTime = 0.15f;
            Debug.Log("[CameraPanner] Values applied to " + gameObject.name);
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize() { }

        /// <summary>
        /// Runs on load: data whose version is below 2 is given version 2 and the Classic feel;
        /// later loads keep the stored feel.
        /// </summary>
        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            if (_rotationFeelVersion >= 2) return;
            _rotationFeelVersion = 2;
            rotationFeel = RotationFeel.Classic;
        }

        /// <summary>
        /// Editor clamps on each change, lower bounds only, so later code can divide by these
        /// values; Range attributes limit the inspector further.
        /// </summary>
        void OnValidate()
        {
            referenceDegreesPerScreen = Mathf.Max(1f, referenceDegreesPerScreen);
            referenceFollowTime = Mathf.Max(0.01f, referenceFollowTime);
            referenceSmoothing = Mathf.Max(0f, referenceSmoothing);
            bigScreenDragCm = Mathf.Max(0f, bigScreenDragCm);
            rotationAccelTime = Mathf.Max(0.01f, rotationAccelTime);
            rotationDecelRate = Mathf.Max(0.1f, rotationDecelRate);
            rotationWeight = Mathf.Max(0.02f, rotationWeight);
            spinMomentum = Mathf.Max(0f, spinMomentum);
            spinFriction = Mathf.Max(0.1f, spinFriction);
            maxSpinSpeed = Mathf.Max(0f, maxSpinSpeed);
            rotationMaxSpeed = Mathf.Max(1f, rotationMaxSpeed);
            maxReleaseSpeed = Mathf.Max(0f, maxReleaseSpeed);
            touchDeadZonePixels = Mathf.Max(0f, touchDeadZonePixels);
            panMaxReleaseSpeed = Mathf.Max(0f, panMaxReleaseSpeed);
            panStartDistanceMm = Mathf.Max(0.5f, panStartDistanceMm);
            zoomStartChange = Mathf.Max(0.01f, zoomStartChange);
            panDecelRate = Mathf.Max(0.1f, panDecelRate);
        }

        // Setup.

        void Start()
        {
            ApplyMobileFrameRate();
            if (forceVSyncOnDesktop && QualitySettings.vSyncCount == 0)
                QualitySettings.vSyncCount = 1;

            // Without a Cinemachine camera the rig is a child Camera or Camera.main and there is
            // no composer, so pan and distance exist only in the pose ApplyPose writes.
            if (cam == null) cam = GetComponentInChildren<CinemachineCamera>();
            if (cam != null)
            {
                _rig = cam.transform;
                _composer = cam.GetCinemachineComponent(CinemachineCore.Stage.Body)
                            as CinemachinePositionComposer;
                // Only fills an empty tracking target; a target already set on the camera is kept.
                if (target != null && cam.Target.TrackingTarget == null)
                    cam.Target.TrackingTarget = target;
            }
            else
            {
                _fallbackCamera = GetComponentInChildren<Camera>();
                if (_fallbackCamera == null) _fallbackCamera = Camera.main;
                if (_fallbackCamera != null) _rig = _fallbackCamera.transform;
            }
            _mainCamera = Camera.main;

            // Without a rig or a target the component stays not ready and does nothing further.
            if (_rig == null || target == null)
            {
                Debug.LogWarning("[CameraPanner] Assign 'cam' (CinemachineCamera) and 'target'.", this);
                return;
            }

            // Composer damping would smooth again on top of this script's easing.
            if (_composer != null && zeroComposerDamping)
                _composer.Damping = Vector3.zero;

            // Pan and distance start from the composer's current values so the first pose matches
            // the scene; without a composer, pan is zero and distance is orbitDistance.
            _pan = _composer != null ? _composer.TargetOffset : Vector3.zero;
            _distance = _composer != null ? _composer.CameraDistance : Mathf.Max(0.01f, orbitDistance);
            _fov = LensFov();

            // Start angles straight out of the current rig pose, so nothing jumps.
            Vector3 aim = target.position + target.rotation * _pan - _rig.position;
            // Guards against the camera sitting on the aim point, where the look direction would
            // be a zero vector.
            if (aim.sqrMagnitude < 0.000001f) aim = _rig.forward;
            Vector3 e = Quaternion.LookRotation(aim.normalized).eulerAngles;
            // DeltaAngle maps the Euler angles to -180..180: 350 degrees becomes -10, so pitch
            // reads below or above the horizon with the right sign.
            _yaw = Mathf.DeltaAngle(0f, e.y);
            _pitch = Mathf.DeltaAngle(0f, e.x);
            _targetYaw = _yaw;
            _targetPitch = _pitch;
            // Clamping the start angles keeps the start pose, and so every reset, inside the
            // rotation limits.
            ClampTarget();
            _yaw = _targetYaw;
            _pitch = _targetPitch;
            _yawMid = _yaw;
            _pitchMid = _pitch;

            // 0 means automatic: a start distance of 8 gives limits of 2 and 12; a maximum below
            // the minimum is raised to it.
            _minDist = minDistance > 0f ? minDistance : _distance * 0.25f;
            _maxDist = maxDistance > 0f ? maxDistance : _distance * 1.5f;
            if (_maxDist < _minDist) _maxDist = _minDist;

            _targetFov = _fov;
            _targetDistance = _distance;
            _targetPan = _pan;

            // Start = the values reset returns to (rotation, zoom and pan).
            _startYaw = _yaw;
            _startPitch = _pitch;
            _startFov = _fov;
            _startDistance = _distance;
            _startPan = _pan;

            Mouse mouse = Mouse.current;
            // Seeding the last mouse position keeps the first frame's position delta from jumping
            // from zero.
            if (mouse != null) _lastMousePos = mouse.position.ReadValue();

            ApplyCameraClearFlagsOnce();
            CheckSetup();
            // Ready is set before the first pose is written.
            _ready = true;
            ApplyPose();
        }

        /// <summary>
        /// Dropping gestures here keeps a held button or finger from carrying on when input
        /// resumes.
        /// </summary>
        void OnDisable()
        {
            CancelGestures();
            StopRotation();
        }

        /// <summary>
        /// Losing focus drops gestures and stops rotation the same way.
        /// </summary>
        void OnApplicationFocus(bool hasFocus)
        {
            if (!hasFocus)
            {
                CancelGestures();
                StopRotation();
            }
        }

        /// <summary>
        /// The menu draws whether or not the HUD is on; the HUD font scales with the screen, so a
        /// 1080 px short side gives size 24.
        /// </summary>
        void OnGUI()
        {
            if (showRotationMenu) DrawRotationMenu();
            if (!showDebugInfo || string.IsNullOrEmpty(_hudText)) return;
            if (_hudStyle == null)
            {
                _hudStyle = new GUIStyle(GUI.skin.box);
                _hudStyle.alignment = TextAnchor.UpperLeft;
                _hudStyle.wordWrap = false;
                _hudStyle.normal.textColor = Color.white;
            }
            _hudStyle.fontSize = Mathf.Max(12, Mathf.RoundToInt(Mathf.Min(Screen.width, Screen.height) / 45f));
            Vector2 pixels = _hudStyle.CalcSize(new GUIContent(_hudText));
            GUI.Box(new Rect(10f, 10f, pixels.x + 16f, pixels.y + 12f), _hudText, _hudStyle);
        }

        /// <summary>
        /// A 1080 px short side gives 49 px rows; at a believable 160 dpi the 9 mm floor raises
        /// that to about 57 px; never under 24 px.
        /// </summary>
        float MenuRowHeight()
        {
            float height = Mathf.Min(Screen.width, Screen.height) / 22f;
            float dpi = Screen.dpi;
            if (dpi >= 60f && dpi <= 1200f) height = Mathf.Max(height, 9f * dpi / 25.4f);  // ≥ ~9 mm tall
            return Mathf.Max(24f, height);
        }

        /// <summary>
        /// Closed: the header row only. Open: header, one row per feel, and the big-screen row.
        /// </summary>
        int MenuRows()
        {
            if (!_menuOpen) return 1;
            return 1 + s_FeelOrder.Length + 1;
        }

        /// <summary>
        /// Rows hang from the top-right corner in GUI coordinates, 6.5 row heights wide (at most
        /// 90% of the screen width) and spaced by half a margin.
        /// </summary>
        Rect MenuRow(int row)
        {
            float height = MenuRowHeight();
            float width = Mathf.Min(height * 6.5f, Screen.width * 0.9f);
            float margin = height * 0.25f;
            return new Rect(Screen.width - width - margin, margin + row * (height + margin * 0.5f), width, height);
        }

        /// <summary>
        /// Returns -1 while the menu is hidden, so presses then reach gesture handling.
        /// </summary>
        int MenuRowAt(Vector2 screenPos)
        {
            if (!showRotationMenu) return -1;
            Vector2 point = new Vector2(screenPos.x, Screen.height - screenPos.y);  // GUI rows are top-down, positions are bottom-up
            int rows = MenuRows();
            for (int i = 0; i < rows; i++)
                if (MenuRow(i).Contains(point)) return i;
            return -1;
        }

        bool MenuContains(Vector2 screenPos)
        {
            return MenuRowAt(screenPos) >= 0;
        }

        /// <summary>
        /// Row 0 toggles the menu; a feel row sets that feel and closes the menu; the last row
        /// cycles Auto, Yes, No and leaves it open. Returns true when the press was consumed.
        /// </summary>
        bool MenuPress(Vector2 screenPos)
        {
            int row = MenuRowAt(screenPos);
            if (row < 0) return false;
            if (row == 0) _menuOpen = !_menuOpen;
            else if (row <= s_FeelOrder.Length)
            {
                SetRotationFeel(s_FeelOrder[row - 1]);
                _menuOpen = false;
            }
            else
            {
                bigScreen = bigScreen == BigScreenMode.Auto ? BigScreenMode.Yes
                    : bigScreen == BigScreenMode.Yes ? BigScreenMode.No : BigScreenMode.Auto;
            }
            return true;
        }

        /// <summary>
        /// The picked feel is found by its place in s_FeelOrder; a feel missing from the list shows
        /// its enum name.
        /// </summary>
        void DrawRotationMenu()
        {
            if (_menuStyle == null)
            {
                _menuStyle = new GUIStyle(GUI.skin.button);
                _menuStyle.alignment = TextAnchor.MiddleCenter;
                _menuStyle.wordWrap = false;
                _menuStyle.normal.textColor = Color.white;
                _menuPickStyle = new GUIStyle(_menuStyle);
                _menuPickStyle.normal.textColor = new Color(1f, 0.85f, 0.3f);
            }
            float rowHeight = MenuRowHeight();
            _menuStyle.fontSize = _menuPickStyle.fontSize = Mathf.Max(12, Mathf.RoundToInt(rowHeight * 0.42f));
            int pick = System.Array.IndexOf(s_FeelOrder, rotationFeel);
            GUI.Box(MenuRow(0), "Rotation: " + (pick >= 0 ? s_FeelNames[pick] : rotationFeel.ToString()) + (_menuOpen ? "   ^" : "   v"), _menuStyle);
            if (!_menuOpen) return;
            for (int i = 0; i < s_FeelOrder.Length; i++)
                GUI.Box(MenuRow(1 + i), s_FeelNames[i], i == pick ? _menuPickStyle : _menuStyle);
            // In Auto the row also shows what the detection decides right now.
            bool outside = BigScreenPixelsPerCm() > 0f;
            GUI.Box(MenuRow(1 + s_FeelOrder.Length), "Big screen: " + bigScreen + (bigScreen == BigScreenMode.Auto ? (outside ? " (yes)" : " (no)") : ""), _menuStyle);
        }

        /// <summary>
        /// The menu counts as UI even when blockInputOverUI is off.
        /// </summary>
        bool IsOverUI(Vector2 screenPos)
        {
            if (MenuContains(screenPos)) return true;
            if (!blockInputOverUI) return false;
            EventSystem es = EventSystem.current;
            if (es == null) return false;
            // PointerEventData is rebuilt only when the current EventSystem changes.
            if (_uiEventData == null || _uiEventSystem != es)
            {
                _uiEventData = new PointerEventData(es);
                _uiEventSystem = es;
            }
            _uiEventData.position = screenPos;
            s_UiHits.Clear();
            es.RaycastAll(_uiEventData, s_UiHits);
            for (int i = 0; i < s_UiHits.Count; i++)
            {
                // Physics raycaster hits are scene objects such as the model, not UI, so they do
                // not block.
                if (s_UiHits[i].module is PhysicsRaycaster) continue;
                return true;
            }
            return false;
        }

        void ApplyMobileFrameRate()
        {
        }

        /// <summary>
        /// Runs only once, so later changes to useSkybox are not applied.
        /// </summary>
        void ApplyCameraClearFlagsOnce()
        {
            if (_clearFlagsApplied || _mainCamera == null) return;
            _mainCamera.clearFlags = useSkybox ? CameraClearFlags.Skybox : CameraClearFlags.SolidColor;
            _clearFlagsApplied = true;
        }

        /// <summary>
        /// One camera frame: read input into targets, handle a release, run auto orbit, ease the
        /// shown angles per feel, ease the zoom, turn the pan about the pivot, ease the pan, then
        /// write the pose.
        /// </summary>
        void LateUpdate()
        {
            if (!_ready || target == null || _rig == null) return;

            float now = Time.unscaledTime;
            // rawDt (capped at 0.1 s) drives zoom, pan and the Reference follow; rdt (0.0001..0.05
            // s) drives input rates, glides and springs, so a 200 ms hitch advances those by at
            // most 50 ms.
            float rawDt = Mathf.Min(Time.unscaledDeltaTime, MaxDeltaTime);
            float rdt = SafeDeltaTime();

            // The zoom axis this script is not driving is read back from the composer or the lens
            // every frame.
            SyncExternalValues();

            bool isRealObject = rotationFeel == RotationFeel.RealObject;
            bool isReferenceFeel = rotationFeel == RotationFeel.Reference;
            _rotatingNow = false;
            _switchingGesture = false;
            _anyInput = false;
            _uiBlocked = false;
            _newPress = false;
            _panActive = false;
            _panJustGrabbed = false;
            // Frame-start targets, so the Real Object spring can model the target's motion within
            // the frame.
            _frameTargetYaw = _targetYaw;
            _frameTargetPitch = _targetPitch;
            _frameRotYaw = 0f;
            _frameRotPitch = 0f;

            // Each reader returns whether its device is down, and the next reader uses that to
            // ignore its own presses.
            bool touchBusy = ProcessTouches(now, rdt);
            bool penBusy = ProcessPen(now, rdt, touchBusy);
            ProcessMouse(now, rdt, touchBusy || penBusy);
            // Rotating or panning moves the view, so a held zoom anchor would no longer sit under
            // the pointer.
            if (_rotatingNow || _panActive) _zoomAnchorSet = false;

            // Input that started on UI freezes rotation at the shown angle and still counts as
            // interaction for auto orbit.
            if (_uiBlocked)
            {
                StopRotation();
                _lastInteractionTime = now;
            }
            else
            {
                // Release frame: a gesture switch (touch count change, mouse pan or wheel) and the
                // Reference feel stop dead; Real Object starts a spin from the fitted drag;
                // Classic starts a glide.
                if (_rotationGestureActive && !_rotatingNow)
                {
                    if (_switchingGesture || isReferenceFeel)
                    {
                        ClearGlide();
                        _dragYawSpeed = _dragPitchSpeed = 0f;
                    }
                    else if (isRealObject) BeginSpin();
                    else BeginGlide(now);
                    ResetTracker();
                }
                // The tracker records while rotating, and the pivot is sampled from the visible
                // model on the first rotating frame.
                if (_rotatingNow) TrackDrag(rdt);
                if (_rotatingNow && !_rotationGestureActive) BeginOrbitPivot();
                _rotationGestureActive = _rotatingNow;

                // Any input resets the idle clock; a Real Object spin keeps going during other
                // input, while the other feels drop their glide.
                if (_anyInput)
                {
                    _lastInteractionTime = now;
                    if (!isRealObject) ClearGlide();
                }
                else if (enableAutoOrbit && now - _lastInteractionTime >= autoOrbitResumeDelay)
                {
                    // Auto orbit waits for a Real Object spin to end and adds yaw to the target,
                    // so the feel's normal follow smooths it.
                    if (!isRealObject || !Spinning)
                    {
                        ClearGlide();
                        if (!_orbitPivotActive) BeginOrbitPivot();
                        _targetYaw += autoOrbitSpeed * ZoomRotationMultiplier() * rdt;
                    }
                }
            }

            if (isRealObject)
            {
                IntegrateSpin(rdt, now);
                ClampTarget();
                // Real Object: the spin moves the target, then each axis springs from its
                // frame-start target toward its current target with rotationWeight as smooth time.
                float weight = Mathf.Max(0.02f, rotationWeight);
                SpringFollow(ref _yaw, ref _yawVel, _frameTargetYaw, _targetYaw, weight, rdt);
                SpringFollow(ref _pitch, ref _pitchVel, _frameTargetPitch, _targetPitch, weight, rdt);
                KeepShownRotationInLimits();
            }
            else
            {
                if (!_rotationGestureActive)
                {
                    // Distance moved is the integral of the decaying speed: at 5.8 per second and
                    // 1/60 s the factor is about 0.908 and the target moves 0.0159 s worth of the
                    // current speed. Reference reaches this with no glide, since release clears
                    // it.
                    if (Mathf.Abs(_glideYaw) > 0.01f || Mathf.Abs(_glidePitch) > 0.01f)
                    {
                        float deceleration = Mathf.Max(0.1f, rotationDecelRate);
                        float rfac = Mathf.Exp(-deceleration * rdt);
                        float travel = (1f - rfac) / deceleration;   // integral of e^(-k t)
                        _targetYaw += _glideYaw * travel;
                        _targetPitch += _glidePitch * travel;
                        _glideYaw *= rfac;
                        _glidePitch *= rfac;
                    }
                }
                ClampTarget();

                float beforeYaw = _yaw, beforePitch = _pitch;
                if (isReferenceFeel)
                {
                    // Reference uses the frame time capped at 0.1 s rather than the 0.05 s cap, so
                    // a slow frame is not followed as a shorter one.
                    float sdt = Mathf.Max(0.0001f, rawDt);
                    SmoothFollow(ref _yaw, ref _yawMid, _targetYaw, referenceFollowTime, referenceSmoothing, sdt);
                    SmoothFollow(ref _pitch, ref _pitchMid, _targetPitch, referenceFollowTime, referenceSmoothing, sdt);
                }
                else
                {
                    // Classic: a single exponential lag with rotationAccelTime.
                    float k = 1f - Mathf.Exp(-rdt / Mathf.Max(0.01f, rotationAccelTime));
                    _yaw += (_targetYaw - _yaw) * k;
                    _pitch += (_targetPitch - _pitch) * k;
                }
                // Derived from the frame's change, so the HUD reads speed the same way for every
                // feel.
                _yawVel = (_yaw - beforeYaw) / rdt;
                _pitchVel = (_pitch - beforePitch) / rdt;
            }

            // A pinch eases the zoom with the pan follow time, so the zoom and the anchor-holding
            // pan settle together.
            float zoomSmooth = _zoomByPinch ? panFollowTime : zoomSmoothing;
            float k2 = Ease(rawDt, zoomSmooth);
            if (zoomMode == ZoomMode.Distance)
                _distance += (_targetDistance - _distance) * k2;
            else
                _fov = EaseFov(_fov, _targetFov, k2);

            // Non-Reference feels keep the inner stage equal to the shown angle, so a switch to
            // Reference starts without a jump.
            if (!isReferenceFeel)
            {
                _yawMid = _yaw;
                _pitchMid = _pitch;
            }

            // Runs after the angles are final and before the pan eases, so both pan values turn by
            // this frame's rotation.
            OrbitAroundPivot();

            // After a pointer zoom moved the target pan, the pan eases with the zoom time so the
            // anchor stays in place while both settle.
            UpdatePan(now, rawDt, _panFollowsZoom ? zoomSmooth : panFollowTime);

            WrapAngles();
            ApplyPose();

            UpdateHud(Time.unscaledDeltaTime);
        }

        // Pan.

        void BeginPanGrab(Vector2 screenPos)
        {
            // The grab starts from the shown pan and the last written pose, so the first solve
            // refers to what is on screen.
            _targetPan = _pan;
            _goalCam = _poseCam;
            _goalTanHalfFov = _poseTanHalfFov;
            _panPointer = _panPrevPointer = screenPos;
            _grabDepth = GrabDepthAt(screenPos);
            _panJustGrabbed = true;
            _panFollowsZoom = false;
            _panVelocity = Vector2.zero;
            ClearPanGlide();
        }

        /// <summary>
        /// A new press or a rotation cancels a pan glide. While panning, each frame re-solves the
        /// target pan from the previous pointer to the current one; after release a glide moves a
        /// virtual pointer on its own.
        /// </summary>
        void UpdatePan(float now, float dt, float followTime)
        {
            if (_newPress || _rotatingNow) ClearPanGlide();

            if (_panActive)
            {
                ClearPanGlide();
                // No solve on the grab frame or on the first active frame, because the previous
                // pointer has only just been set.
                if (!_panJustGrabbed && _panWasActive)
                {
                    Vector2 move = _panPointer - _panPrevPointer;
                    SolvePan(_panPrevPointer, _panPointer);
                    if (move.sqrMagnitude > 0.0001f && dt > 0f)
                    {
                        // Pointer velocity for the release glide, smoothed with a 55 ms time
                        // constant.
                        float vk = 1f - Mathf.Exp(-dt / 0.055f);
                        _panVelocity += (move / dt - _panVelocity) * vk;
                        _lastPanMoveTime = now;
                    }
                }
                _panPrevPointer = _panPointer;
            }
            else
            {
                // Release frame: a glide starts only when the pointer moved recently.
                if (_panWasActive) BeginPanGlide(now);
                if (_panGliding)
                {
                    float deceleration = Mathf.Max(0.1f, panDecelRate);
                    float decay = Mathf.Exp(-deceleration * dt);
                    // The glide pointer advances by the integral of the decaying speed over the
                    // frame, and the pan is solved as if the pointer had moved there.
                    Vector2 target = _panGlidePointer + _panGlideVelocity * ((1f - decay) / deceleration);
                    Vector3 pivotBefore = _targetPan;
                    SolvePan(_panGlidePointer, target);
                    _panGlidePointer = target;
                    _panGlideVelocity *= decay;
                    // Ends below 2 px/s, or when the solve no longer changes the pan, as happens
                    // at a clamp.
                    if (_panGlideVelocity.sqrMagnitude < 4f || (_targetPan - pivotBefore).sqrMagnitude < 0.000000000001f) ClearPanGlide();
                }
            }

            // followTime is either the pan follow time or the zoom time, as chosen by LateUpdate.
            _pan += (_targetPan - _pan) * Ease(dt, followTime);
            _panWasActive = _panActive;
        }

        void BeginPanGlide(float now)
        {
            // Glides only when the last move came within min(inputTimeout, 0.12) s; a pointer held
            // still before release gives none.
            if (allowPan && panReleaseGlide > 0f && now - _lastPanMoveTime <= Mathf.Min(inputTimeout, StrayMinAge))
            {
                Vector2 sped = _panVelocity * panReleaseGlide;
                // Cap in px/s: 1.2 view heights at a 1080 px view is 1296 px/s; glides under 2
                // px/s do not start.
                float maxSpeed = panMaxReleaseSpeed * ViewRect().height;
                if (sped.magnitude > maxSpeed) sped = sped.normalized * maxSpeed;
                _panGlideVelocity = sped;
                _panGlidePointer = _panPrevPointer;
                _panGliding = sped.sqrMagnitude > 4f;
            }
            _panVelocity = Vector2.zero;
        }

        void ClearPanGlide()
        {
            _panGliding = false;
            _panGlideVelocity = Vector2.zero;
        }

        /// <summary>
        /// Moves the target pan so the world point under fromScreen, at the grab depth in the goal
        /// camera, shows at the pan-speed scaled toScreen.
        /// </summary>
        void SolvePan(Vector2 fromScreen, Vector2 toScreen)
        {
            if (!allowPan) return;
            Rect view = ViewRect();
            Vector2 desired = fromScreen + (toScreen - fromScreen) * panSpeed;
            Vector3 world = ScreenToWorld(fromScreen, _grabDepth, _goalCam, _poseRot, _goalTanHalfFov, view);
            _targetPan = PanShowing(world, desired, out float newDepth);
            // Keeping the point's new depth means later frames grab the same point; floored at
            // 0.001.
            _grabDepth = Mathf.Max(0.001f, newDepth);
        }

        /// <summary>
        /// Solves <see cref="_targetPan"/> (only) to show <paramref name="world"/> under <paramref name="screen"/>, with everything else unchanged; <paramref name="depth"/> is where the point lands in camera depth.
        /// </summary>
        Vector3 PanShowing(Vector3 world, Vector2 screen, out float depth)
        {
            // Builds the camera from the shown angles and the target pan, distance and field of
            // view, then shifts it within its own image plane. In camera space a point at depth z
            // shows at screen offset s (in half view heights) when x equals s.x*z*tan, so the
            // shift is the point's x and y minus those values, and depth stays unchanged.
            Rect view = ViewRect();
            Quaternion rot = Quaternion.Euler(_pitch, _yaw, 0f);
            float tanHalf = Mathf.Tan(_targetFov * 0.5f * Mathf.Deg2Rad);
            Vector3 pivot = target.position + target.rotation * _targetPan - rot * Vector3.forward * _targetDistance;
            Vector3 local = Quaternion.Inverse(rot) * (world - pivot);   // x right, y up, z forward
            float half = Mathf.Max(1f, view.height * 0.5f);
            Vector2 sideways = (screen - view.center) / half;
            float x = local.x - sideways.x * local.z * tanHalf;
            float y = local.y - sideways.y * local.z * tanHalf;
            Vector3 move = rot * new Vector3(x, y, 0f);   // _pan lives in the target's local frame
            depth = local.z;

            // The move is converted into the target's local frame and clamped to the pan box.
            return ClampPanMove(_targetPan, _targetPan + Quaternion.Inverse(target.rotation) * move);
        }

        /// <summary>
        /// Pointer zoom needs pan, because the anchor is held by moving the pan.
        /// </summary>
        bool ZoomsTowardPointer()
        {
            return zoomToward == ZoomCenter.Pointer && allowPan && target != null;
        }

        /// <summary>
        /// A held anchor is reused while the pointer stays within 3 px and the angles are
        /// unchanged, so several wheel notches in a row zoom about one point; otherwise it is
        /// sampled again before zooming.
        /// </summary>
        void ZoomAtPointer(Vector2 pointer, float factor)
        {
            bool keepAnchor = _zoomAnchorSet && (pointer - _zoomAnchorPointer).sqrMagnitude <= ZoomAnchorMovePixels * ZoomAnchorMovePixels
                && Mathf.Abs(_yaw - _zoomAnchorYaw) < 0.001f && Mathf.Abs(_pitch - _zoomAnchorPitch) < 0.001f;
            if (!ZoomsTowardPointer()) _zoomAnchorSet = false;
            else if (!keepAnchor) SetZoomAnchor(pointer);
            ZoomBy(factor);
            HoldZoomAnchor();
        }

        void SetZoomAnchor(Vector2 pointer)
        {
            _zoomAnchorPointer = pointer;
            _zoomAnchorYaw = _yaw;
            _zoomAnchorPitch = _pitch;
            // The anchor counts only when pointer zoom is active and a point was found; otherwise
            // the zoom acts about the current view.
            _zoomAnchorSet = ZoomsTowardPointer() && FindZoomAnchor(pointer, out _zoomAnchor, out _zoomAnchorScreen);
        }

        /// <summary>
        /// Solves the target pan that keeps the anchor at its screen position under the new zoom
        /// target, and skips it when the anchor would land behind the camera.
        /// </summary>
        void HoldZoomAnchor()
        {
            if (!_zoomAnchorSet || !ZoomsTowardPointer()) return;
            Vector3 pan = PanShowing(_zoomAnchor, _zoomAnchorScreen, out float depth);
            if (depth <= 0.0001f) return;
            _targetPan = pan;                                   // _pan eases the rest of the motion
            _panFollowsZoom = true;
        }

        /// <summary>
        /// Finds the point to zoom about: the model surface under the pointer when a ray hits it,
        /// otherwise a point blended from the model edge toward its visible centre by how far the
        /// pointer lies outside the model's screen area. Returns false when the visible model is
        /// behind the camera or off the view.
        /// </summary>
        bool FindZoomAnchor(Vector2 pointer, out Vector3 point, out Vector2 screen)
        {
            point = Vector3.zero;
            screen = pointer;
            Vector3 pos = _poseCam;
            Quaternion rot = _poseRot;
            Vector3 fwd = rot * Vector3.forward;
            float tan = Mathf.Max(0.0001f, _poseTanHalfFov);
            Rect view = ViewRect();
            // Rays reach four times the depth of the aim point (target plus shown pan).
            float zrange = Mathf.Max(0.001f, Vector3.Dot(target.position + target.rotation * _pan - pos, fwd)) * 4f;
            if (ModelRay(pos, ViewDirection(pointer, rot, tan, view), zrange, out RaycastHit hit))
            {
                point = hit.point;
                return true;
            }
            Rect modelArea;
            Vector3 seenPoint = FindVisibleModel(out modelArea);
            float anchorDepth;
            Vector2 slid = ScreenPoint(seenPoint, pos, rot, tan, view, out anchorDepth);
            if (anchorDepth <= 0.0001f) return false;
            if (!view.Contains(slid)) return false;
            float blend = 1f;
            Vector2 edge = slid;
            if (modelArea.width > 0f && modelArea.height > 0f)
            {
                edge = new Vector2(Mathf.Clamp(pointer.x, modelArea.x, modelArea.x + modelArea.width),
                                   Mathf.Clamp(pointer.y, modelArea.y, modelArea.y + modelArea.height));
                float gap = (pointer - edge).magnitude;
                float strip = Mathf.Max(1f, ZoomEdgeBlend * Mathf.Min(view.width, view.height));
                // Smoothstep of the gap: with a 1080 px short view side the strip is 216 px, so a
                // pointer 108 px outside the model gives d 0.5 and blend 0.5, halfway on screen
                // between the nearest model edge point and the model centre.
                float d = Mathf.Clamp01(gap / strip);
                blend = d * d * (3f - 2f * d);
            }
            // Far from the model, or with no known screen area, the anchor is the visible centre
            // itself, held where it currently shows.
            if (blend >= 0.999f)
            {
                point = seenPoint;
                screen = slid;
                return true;
            }
            // In between, the anchor sits on the screen point between edge and centre; a ray there
            // finds the surface, otherwise the point takes the centre's depth.
            screen = edge + (slid - edge) * blend;
            Vector3 dir = ViewDirection(screen, rot, tan, view);
            if (blend > 0f && ModelRay(pos, dir, zrange, out hit))
                point = hit.point;
            else
                point = pos + dir * anchorDepth;
            return true;
        }

        /// <summary>
        /// Raycast against panGrabLayers, ignoring triggers; with modelRoot set, hits on anything
        /// outside it return false.
        /// </summary>
        bool ModelRay(Vector3 from, Vector3 dir, float reach, out RaycastHit hit)
        {
            if (!Physics.Raycast(new Ray(from, dir), out hit, reach, panGrabLayers, QueryTriggerInteraction.Ignore))
                return false;
            return modelRoot == null || hit.transform == null || hit.transform.IsChildOf(modelRoot);
        }

        /// <summary>
        /// Direction through a screen point, with both offsets in half view heights, so the aspect
        /// ratio needs no separate term.
        /// </summary>
        static Vector3 ViewDirection(Vector2 screen, Quaternion rot, float tan, Rect view)
        {
            float half = Mathf.Max(1f, view.height * 0.5f);
            Vector2 sideways = (screen - view.center) / half;
            return rot * new Vector3(sideways.x * tan, sideways.y * tan, 1f);
        }

        /// <summary>
        /// Inverse of ViewDirection; a point at or behind the camera returns the view centre along
        /// with its depth, so callers can reject it.
        /// </summary>
        static Vector2 ScreenPoint(Vector3 world, Vector3 cam, Quaternion rot, float tan, Rect view, out float depth)
        {
            Vector3 p = Quaternion.Inverse(rot) * (world - cam);
            depth = p.z;
            if (p.z <= 0.0001f) return view.center;
            float half = Mathf.Max(1f, view.height * 0.5f);
            return view.center + new Vector2(p.x, p.y) * (half / (p.z * tan));
        }

        /// <summary>
        /// Takes a rectangle in -1..1 view units, clips it to the view and converts it to pixels;
        /// an empty clip gives a zero rectangle.
        /// </summary>
        static Rect ScreenArea(Vector2 lo, Vector2 hi, Rect view)
        {
            float left = Mathf.Max(-1f, lo.x), right = Mathf.Min(1f, hi.x), bottom = Mathf.Max(-1f, lo.y), top = Mathf.Min(1f, hi.y);
            if (right <= left || top <= bottom) return new Rect(0f, 0f, 0f, 0f);
            float halfW = view.width * 0.5f, halfH = view.height * 0.5f;
            return new Rect(view.center.x + left * halfW, view.center.y + bottom * halfH, (right - left) * halfW, (top - bottom) * halfH);
        }

        /// <summary>
        /// Projects the 8 box corners; x is also divided by the aspect because these units run
        /// -1..1 across each axis. Any corner at or behind the camera gives the whole view.
        /// </summary>
        static Rect BoundsArea(Bounds b, Vector3 cam, Quaternion rot, float tan, float aspect, Rect view)
        {
            Quaternion inv = Quaternion.Inverse(rot);
            Vector3 lo = b.min, hi = b.max;
            Vector2 a = new Vector2(float.MaxValue, float.MaxValue), c = new Vector2(float.MinValue, float.MinValue);
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z);
                Vector3 local = inv * (corner - cam);
                if (local.z <= 0.0001f) return view;
                float sx = local.x / (local.z * tan * aspect), sy = local.y / (local.z * tan);
                a = new Vector2(Mathf.Min(a.x, sx), Mathf.Min(a.y, sy));
                c = new Vector2(Mathf.Max(c.x, sx), Mathf.Max(c.y, sy));
            }
            return ScreenArea(a, c, view);
        }

        /// <summary>
        /// Depth of the point to grab: the model surface under the pointer when a ray hits within 3
        /// distances and the hit depth lies between 5% and 200% of the distance; otherwise the
        /// distance itself, the pivot plane.
        /// </summary>
        float GrabDepthAt(Vector2 screen)
        {
            float depth = Mathf.Max(0.01f, _distance);
            if (!panGrabSurface) return depth;

            Rect view = ViewRect();
            float half = Mathf.Max(1f, view.height * 0.5f);
            Vector2 sideways = (screen - view.center) / half;
            Vector3 dir = _poseRot * new Vector3(sideways.x * _poseTanHalfFov, sideways.y * _poseTanHalfFov, 1f).normalized;
            if (Physics.Raycast(new Ray(_poseCam, dir), out RaycastHit hit, depth * 3f, panGrabLayers, QueryTriggerInteraction.Ignore))
            {
                float along = Vector3.Dot(hit.point - _poseCam, _poseRot * Vector3.forward);
                if (along > depth * 0.05f && along < depth * 2f) return along;
            }
            return depth;
        }

        /// <summary>
        /// Point at the given camera depth under a screen position, in the same units as
        /// ViewDirection.
        /// </summary>
        static Vector3 ScreenToWorld(Vector2 screen, float depth, Vector3 camPos, Quaternion camRot, float tanHalf, Rect view)
        {
            float half = Mathf.Max(1f, view.height * 0.5f);
            Vector2 sideways = (screen - view.center) / half;   // -1..1 (across, up)
            return camPos + camRot * new Vector3(sideways.x * depth * tanHalf, sideways.y * depth * tanHalf, depth);
        }

        /// <summary>
        /// Pixel rectangle of Camera.main, else the whole screen; all screen maths uses it, so a
        /// viewport rectangle is respected.
        /// </summary>
        Rect ViewRect()
        {
            if (_mainCamera != null) return _mainCamera.pixelRect;
            return new Rect(0f, 0f, Screen.width, Screen.height);
        }

        /// <summary>
        /// The range is widened to include the start value: with a range of -2..2 and a pan at 3, a
        /// move to 3.5 stays at 3 while a move to 2.5 is allowed.
        /// </summary>
        static float ClampAxisMove(float from, float to, Vector2 range)
        {
            return Mathf.Clamp(to, Mathf.Min(range.x, from), Mathf.Max(range.y, from));
        }

        Vector3 ClampPanMove(Vector3 from, Vector3 to)
        {
            return new Vector3(ClampAxisMove(from.x, to.x, panClampX), ClampAxisMove(from.y, to.y, panClampY), ClampAxisMove(from.z, to.z, panClampZ));
        }

        // Rotation pivot.

        void BeginOrbitPivot()
        {
            // Sampled once per rotation start or auto orbit start; ScreenCenter, or no target,
            // leaves the pan unturned.
            _orbitPivotActive = false;
            if (rotateAround != RotationPivot.VisibleModel || target == null) return;
            _orbitPivot = FindOrbitPivot();
            _orbitPivotActive = true;
        }

        /// <summary>
        /// Turns the shown and target pan by the rotation change since last frame about the pivot,
        /// so the pivot keeps its place on screen while the camera orbits it.
        /// </summary>
        void OrbitAroundPivot()
        {
            Quaternion rot = Quaternion.Euler(_pitch, _yaw, 0f);
            if (_orbitPivotActive && _orbitHasLast && target != null)
            {
                Quaternion delta = rot * Quaternion.Inverse(_orbitLastRot);
                _pan = PanTurnedAboutPivot(_pan, delta);
                _targetPan = PanTurnedAboutPivot(_targetPan, delta);
            }
            _orbitLastRot = rot;
            _orbitHasLast = true;
        }

        /// <summary>
        /// Pan is local to the target: convert it to world, rotate about the pivot, convert back.
        /// </summary>
        Vector3 PanTurnedAboutPivot(Vector3 pan, Quaternion delta)
        {
            Vector3 world = target.position + target.rotation * pan;
            Vector3 turned = _orbitPivot + delta * (world - _orbitPivot);
            return Quaternion.Inverse(target.rotation) * (turned - target.position);
        }

        Vector3 FindOrbitPivot()
        {
            return FindVisibleModel(out Rect area);
        }

        /// <summary>
        /// The visible part of the model, found with rays straight from the camera; <paramref name="area"/> is its screen rectangle (empty when unknown).
        /// </summary>
        Vector3 FindVisibleModel(out Rect area)
        {
            // The first grids cover 95% of the view in each direction.
            area = new Rect(0f, 0f, 0f, 0f);
            Vector3 camPos = _poseCam;
            Quaternion rot = _poseRot;
            Vector3 fwd = rot * Vector3.forward;
            Vector3 aimPoint = target.position + target.rotation * _pan;
            float aimDepth = Mathf.Max(0.001f, Vector3.Dot(aimPoint - camPos, fwd));
            float tan = Mathf.Max(0.0001f, _poseTanHalfFov);
            Rect view = ViewRect();
            float aspect = view.width / Mathf.Max(1f, view.height);
            float reach = aimDepth * 4f;
            bool hasBounds = ModelBounds(out Bounds bounds);
            Vector2 lo = new Vector2(-0.95f, -0.95f);
            Vector2 hi = new Vector2(0.95f, 0.95f);
            int raysX = PivotRaysX;
            int raysY = PivotRaysY;
            int hits = SampleModel(camPos, rot, tan, aspect, reach, lo, hi, raysX, raysY, out Vector2 sum, out float depthSum, out Vector2 hitLo, out Vector2 hitHi);
            // The dense retry finds small or distant models that the coarse grid missed.
            if (hits == 0)
            {
                raysX = PivotDenseRaysX;
                raysY = PivotDenseRaysY;
                hits = SampleModel(camPos, rot, tan, aspect, reach, lo, hi, raysX, raysY, out sum, out depthSum, out hitLo, out hitHi);
            }
            if (hits > 0)
            {
                // The fine pass covers the hit cells grown by one coarse cell each way, clipped to
                // the grid range; the screen area is widened by half a cell of whichever grid was
                // used.
                Vector2 cell = new Vector2((hi.x - lo.x) / raysX, (hi.y - lo.y) / raysY);
                Vector2 fineLo = new Vector2(Mathf.Max(lo.x, hitLo.x - cell.x), Mathf.Max(lo.y, hitLo.y - cell.y));
                Vector2 fineHi = new Vector2(Mathf.Min(hi.x, hitHi.x + cell.x), Mathf.Min(hi.y, hitHi.y + cell.y));
                int fineHits = SampleModel(camPos, rot, tan, aspect, reach, fineLo, fineHi, PivotFineRays, PivotFineRays,
                    out Vector2 fineSum, out float fineDepthSum, out Vector2 fineHitLo, out Vector2 fineHitHi);
                Vector2 halfCell = cell * 0.5f;
                if (fineHits > 0)
                {
                    sum = fineSum;
                    depthSum = fineDepthSum;
                    hits = fineHits;
                    hitLo = fineHitLo;
                    hitHi = fineHitHi;
                    halfCell = new Vector2((fineHi.x - fineLo.x) / PivotFineRays, (fineHi.y - fineLo.y) / PivotFineRays) * 0.5f;
                }
                area = ScreenArea(hitLo - halfCell, hitHi + halfCell, view);
                // The mean hit direction gives the pivot's screen position; its depth is the point
                // on that ray closest to the vertical line through the model bounds centre (or the
                // target), so turning keeps the pivot on the model's vertical axis.
                Vector2 mean = sum / hits;
                Vector3 dir = rot * new Vector3(mean.x * tan * aspect, mean.y * tan, 1f);
                float meanDepth = depthSum / hits;
                float along = meanDepth;
                Vector3 axisPoint = hasBounds ? bounds.center : target.position;
                Vector3 offset = camPos - axisPoint;
                Vector3 dirN = dir.normalized;
                float upDot = Vector3.Dot(dirN, Vector3.up);
                float denom = 1f - upDot * upDot;
                // Looking straight up or down, the ray runs parallel to that line, so the mean hit
                // depth is kept.
                if (denom > 0.0001f)
                    along = (upDot * Vector3.Dot(Vector3.up, offset) - Vector3.Dot(dirN, offset)) / denom * Vector3.Dot(dirN, fwd);
                // Kept between 20% of the nearer of hit depth and aim depth and the reach of the
                // rays.
                along = Mathf.Clamp(along, Mathf.Min(meanDepth, aimDepth) * 0.2f, reach);
                return camPos + dir * along;
            }
            // With no ray hit at all, fall back to the renderer bounds, or to the target when
            // there are none.
            if (!hasBounds) return target.position;

            area = BoundsArea(bounds, camPos, rot, tan, aspect, view);
            Vector3 center = bounds.center;
            float heightSum = 0f;
            int heightCount = 0;
            Quaternion inv = Quaternion.Inverse(rot);
            // Samples 33 heights on the bounds centre's vertical line and averages those in front
            // of the camera and inside the view vertically.
            for (int i = 0; i <= 32; i++)
            {
                float y = Mathf.Lerp(bounds.min.y, bounds.max.y, i / 32f);
                Vector3 local = inv * (new Vector3(center.x, y, center.z) - camPos);
                if (local.z <= aimDepth * 0.05f) continue;
                float sy = local.y / (local.z * tan);
                if (sy < -1f || sy > 1f) continue;
                heightSum += y;
                heightCount++;
            }
            if (heightCount > 0) return new Vector3(center.x, heightSum / heightCount, center.z);

            // With nothing on screen: the height on that line closest to the camera's forward
            // line, clamped to the bounds.
            Vector3 up = Vector3.up;
            Vector3 toCam = camPos - center;
            float upFwd = Vector3.Dot(up, fwd);
            float k = 1f - upFwd * upFwd;
            float lift = k > 0.0001f ? (Vector3.Dot(toCam, up) - Vector3.Dot(toCam, fwd) * upFwd) / k : 0f;
            lift = Mathf.Clamp(lift, bounds.min.y - center.y, bounds.max.y - center.y);
            return center + up * lift;
        }

        /// <summary>
        /// Casts an nx by ny grid of rays through the cell centres of the lo..hi area, summing hit
        /// screen positions and forward depths and tracking the hit extent; with no hit the extent
        /// stays at the float limits.
        /// </summary>
        int SampleModel(Vector3 cam, Quaternion rot, float tan, float aspect, float reach, Vector2 lo, Vector2 hi, int nx, int ny,
            out Vector2 sum, out float depthSum, out Vector2 hitLo, out Vector2 hitHi)
        {
            sum = Vector2.zero;
            depthSum = 0f;
            hitLo = new Vector2(float.MaxValue, float.MaxValue);
            hitHi = new Vector2(float.MinValue, float.MinValue);
            Vector3 fwd = rot * Vector3.forward;
            int hits = 0;
            for (int ix = 0; ix < nx; ix++)
            {
                for (int iy = 0; iy < ny; iy++)
                {
                    float sx = lo.x + (hi.x - lo.x) * (ix + 0.5f) / nx;
                    float sy = lo.y + (hi.y - lo.y) * (iy + 0.5f) / ny;
                    Vector3 dir = rot * new Vector3(sx * tan * aspect, sy * tan, 1f).normalized;
                    if (ModelRay(cam, dir, reach, out RaycastHit hit))
                    {
                        sum += new Vector2(sx, sy);
                        depthSum += Vector3.Dot(hit.point - cam, fwd);
                        hitLo = new Vector2(Mathf.Min(hitLo.x, sx), Mathf.Min(hitLo.y, sy));
                        hitHi = new Vector2(Mathf.Max(hitHi.x, sx), Mathf.Max(hitHi.y, sy));
                        hits++;
                    }
                }
            }
            return hits;
        }

        /// <summary>
        /// Union of the world bounds of active, enabled renderers with nonzero size under modelRoot
        /// or the target; the shared list is cleared after use.
        /// </summary>
        bool ModelBounds(out Bounds bounds)
        {
            bounds = default(Bounds);
            Transform root = modelRoot != null ? modelRoot : target;
            if (root == null) return false;
            _modelRenderers.Clear();
            root.GetComponentsInChildren(false, _modelRenderers);
            bool found = false;
            for (int i = 0; i < _modelRenderers.Count; i++)
            {
                Renderer r = _modelRenderers[i];
                if (r == null || !r.enabled) continue;
                Bounds b = r.bounds;
                if (b.size.sqrMagnitude <= 0f) continue;
                if (!found)
                {
                    bounds = b;
                    found = true;
                }
                else bounds.Encapsulate(b);
            }
            _modelRenderers.Clear();
            return found;
        }

        // Rotation.

        void AddRotationDelta(float yawDelta, float pitchDelta, float rdt, float now)
        {
            // Caps the step at the speed limit times the frame time: at 60 fps Reference allows 60
            // degrees per frame.
            float maxStep = (rotationFeel == RotationFeel.Reference ? ReferenceMaxSpeed : rotationMaxSpeed * ZoomFollowFactor()) * rdt;
            yawDelta = Mathf.Clamp(yawDelta, -maxStep, maxStep);
            pitchDelta = Mathf.Clamp(pitchDelta, -maxStep, maxStep);
            _targetYaw += yawDelta;
            float pitchBefore = _targetPitch;
            // Pitch is clamped at once, and the tracker and drag speed record only the pitch
            // actually applied, so pushing against a limit builds no glide.
            _targetPitch = Mathf.Clamp(_targetPitch + pitchDelta, PitchMin, PitchMax);
            _frameRotYaw += yawDelta;
            _frameRotPitch += _targetPitch - pitchBefore;
            // Drag speed is smoothed with a 55 ms time constant.
            float k = 1f - Mathf.Exp(-rdt / 0.055f);
            _dragYawSpeed = Mathf.Lerp(_dragYawSpeed, yawDelta / rdt, k);
            _dragPitchSpeed = Mathf.Lerp(_dragPitchSpeed, (_targetPitch - pitchBefore) / rdt, k);
            _lastRotationInputTime = now;
        }

        void RotateByPixels(Vector2 deltaPx, float degreesPerPixel, float rdt, float now)
        {
            // Screen y grows upward, so an upward drag gives a negative pitch delta before
            // inversion.
            if (deltaPx.sqrMagnitude < 0.0001f) return;
            float yaw = deltaPx.x * degreesPerPixel * (invertX ? -1f : 1f);
            float pitch = -deltaPx.y * degreesPerPixel * (invertY ? -1f : 1f);
            AddRotationDelta(yaw, pitch, rdt, now);
        }

        void BeginGlide(float now)
        {
            // Glides only when rotation input came within min(inputTimeout, 0.12) s; a 300 deg/s
            // drag gives 96 deg/s, then clamped to maxReleaseSpeed.
            if (now - _lastRotationInputTime <= Mathf.Min(inputTimeout, StrayMinAge))
            {
                _glideYaw = Mathf.Clamp(_dragYawSpeed * releaseGlide, -maxReleaseSpeed, maxReleaseSpeed);
                _glidePitch = Mathf.Clamp(_dragPitchSpeed * releaseGlide, -maxReleaseSpeed, maxReleaseSpeed);
            }
            _dragYawSpeed = _dragPitchSpeed = 0f;
        }

        void ClearGlide()
        {
            _glideYaw = _glidePitch = 0f;
        }

        bool Spinning
        {
            get { return _glideYaw != 0f || _glidePitch != 0f; }
        }

        /// <summary>
        /// Cancels glide and tracking; Real Object catches the model just ahead of where it is, the
        /// other feels set their targets to the shown angles.
        /// </summary>
        void StopRotation()
        {
            ClearGlide();
            _dragYawSpeed = _dragPitchSpeed = 0f;
            _rotationGestureActive = false;
            ResetTracker();
            if (rotationFeel == RotationFeel.RealObject)
            {
                CatchRotation();
                return;
            }
            _targetYaw = _yaw;
            _targetPitch = _pitch;
            _yawMid = _yaw;
            _pitchMid = _pitch;
        }

        /// <summary>
        /// Real Object: a new press catches the turning model, letting it settle just ahead of where it is.
        /// </summary>
        void CatchRotation()
        {
            // The lead is half the weight: at 0.10 s and 200 deg/s the target lands 10 degrees
            // ahead of the shown angle, then it is clamped.
            if (rotationFeel != RotationFeel.RealObject) return;
            ClearGlide();
            float lead = Mathf.Max(0.02f, rotationWeight) * 0.5f;
            _targetYaw = _yaw + _yawVel * lead;
            _targetPitch = _pitch + _pitchVel * lead;
            ClampTarget();
            _frameTargetYaw = _targetYaw;
            _frameTargetPitch = _targetPitch;
        }

        /// <summary>
        /// Per axis the spin is the smaller of fitted finger speed and shown speed when both agree
        /// in sign, times momentum, capped as a vector at maxSpinSpeed (zoom scaled); below 0.5
        /// deg/s (zoom scaled) no spin starts.
        /// </summary>
        void BeginSpin()
        {
            ClearGlide();
            Vector2 fingerVel = TrackedVelocity();
            float momentum = Mathf.Max(0f, spinMomentum);
            float spinYaw = SpinAxis(fingerVel.x, _yawVel) * momentum;
            float spinPitch = SpinAxis(fingerVel.y, _pitchVel) * momentum;
            float speed = Mathf.Sqrt(spinYaw * spinYaw + spinPitch * spinPitch);
            float zoomFactor = ZoomFollowFactor();
            float maxSpeed = Mathf.Max(0f, maxSpinSpeed) * zoomFactor;
            if (speed > maxSpeed)
            {
                spinYaw *= maxSpeed / speed;
                spinPitch *= maxSpeed / speed;
                speed = maxSpeed;
            }
            if (speed < 0.5f * zoomFactor) return;
            _glideYaw = spinYaw;
            _glidePitch = spinPitch;
            float weight = Mathf.Max(0.02f, rotationWeight);
            // The target's lead over the shown angle is trimmed to what a steady spin at the shown
            // speed would keep, so the spring adds no catch-up on top of the spin.
            if (spinYaw != 0f) _targetYaw = LimitLag(_yaw, _targetYaw, _yawVel * weight);
            if (spinPitch != 0f) _targetPitch = LimitLag(_pitch, _targetPitch, _pitchVel * weight);
            _frameTargetYaw = _targetYaw;
            _frameTargetPitch = _targetPitch;
        }

        /// <summary>
        /// Opposite signs or zero give 0: a flick against the model's motion does not spin it.
        /// </summary>
        static float SpinAxis(float finger, float shown)
        {
            if (finger * shown <= 0f) return 0f;
            return finger > 0f ? Mathf.Min(finger, shown) : Mathf.Max(finger, shown);
        }

        static float LimitLag(float shown, float target, float steadyLag)
        {
            float lag = target - shown;
            if (lag * steadyLag > 0f && Mathf.Abs(lag) > Mathf.Abs(steadyLag)) return shown + steadyLag;
            return target;
        }

        /// <summary>
        /// Speed follows (v+s)e^(-f t) - s, with s the stop speed, so it reaches zero at
        /// ln(1+v/s)/f; the target moves by the integral of that curve, cut off at the stop time.
        /// </summary>
        void IntegrateSpin(float rdt, float now)
        {
            if (_rotationGestureActive || !Spinning) return;
            float speed = Mathf.Sqrt(_glideYaw * _glideYaw + _glidePitch * _glidePitch);
            float friction = Mathf.Max(0.1f, spinFriction);
            float stopSpeed = SpinStopSpeed * ZoomFollowFactor();
            float stopAfter = Mathf.Log(1f + speed / stopSpeed) / friction;
            float step = Mathf.Min(rdt, stopAfter);
            float decay = Mathf.Exp(-friction * step);
            float travel = (speed + stopSpeed) * (1f - decay) / friction - stopSpeed * step;
            float newSpeed = rdt >= stopAfter ? 0f : Mathf.Max(0f, (speed + stopSpeed) * decay - stopSpeed);
            // The direction stays fixed while only the magnitude decays; the spin step also counts
            // as interaction for auto orbit.
            float dirYaw = _glideYaw / speed;
            float dirPitch = _glidePitch / speed;
            _targetYaw += dirYaw * travel;
            _targetPitch += dirPitch * travel;
            _glideYaw = dirYaw * newSpeed;
            _glidePitch = dirPitch * newSpeed;
            _lastInteractionTime = now;
        }

        /// <summary>
        /// Two exponential stages in series: mid follows the target with followTime and shown
        /// follows mid with smoothing, both stepped in closed form so the frame rate does not
        /// change the path.
        /// </summary>
        static void SmoothFollow(ref float shown, ref float mid, float target, float followTime, float smoothing, float dt)
        {
            float follow = Mathf.Max(0.01f, followTime);
            if (smoothing <= 0.0001f)
            {
                shown += (target - shown) * (1f - Mathf.Exp(-dt / follow));
                mid = shown;
                return;
            }
            float smooth = smoothing;
            // Equal time constants would divide by zero in the ratio, so the smoothing is moved
            // just below followTime.
            if (Mathf.Abs(follow - smooth) < 0.01f * follow) smooth = 0.99f * follow;
            float followDecay = Mathf.Exp(-dt / follow);
            float smoothDecay = Mathf.Exp(-dt / smooth);
            float ratio = follow / (follow - smooth);
            float midOffset = mid - target;
            float rest = shown - target - midOffset * ratio;
            mid = target + midOffset * followDecay;
            shown = target + midOffset * ratio * followDecay + rest * smoothDecay;
        }

        /// <summary>
        /// Critically damped spring (omega = 2/smoothTime) toward a target that moves in a straight
        /// line from 'from' to 'to' during dt, solved exactly. Its rest point trails the moving
        /// target by speed*smoothTime, so a steady drag is followed at that constant lag.
        /// </summary>
        static void SpringFollow(ref float x, ref float v, float from, float to, float smoothTime, float dt)
        {
            float omega = 2f / smoothTime;
            float speed = (to - from) / dt;
            float lag = speed * smoothTime;
            float offset = x - (from - lag);
            float relVel = v - speed;
            float temp = relVel + omega * offset;
            float decay = Mathf.Exp(-omega * dt);
            x = to - lag + (offset + temp * dt) * decay;
            v = speed + (relVel - omega * temp * dt) * decay;
        }

        /// <summary>
        /// The spring moves the shown angles independently of the target clamp, so they are clamped
        /// here as well and any velocity pointing out of range is dropped.
        /// </summary>
        void KeepShownRotationInLimits()
        {
            if (_pitch > PitchMax)
            {
                _pitch = PitchMax;
                if (_pitchVel > 0f) _pitchVel = 0f;
            }
            else if (_pitch < PitchMin)
            {
                _pitch = PitchMin;
                if (_pitchVel < 0f) _pitchVel = 0f;
            }
            if (clampRotationEnabled && limitHorizontalRotation)
            {
                if (_yaw > horizontalClamp.y)
                {
                    _yaw = horizontalClamp.y;
                    if (_yawVel > 0f) _yawVel = 0f;
                }
                else if (_yaw < horizontalClamp.x)
                {
                    _yaw = horizontalClamp.x;
                    if (_yawVel < 0f) _yawVel = 0f;
                }
            }
        }

        void ResetTracker()
        {
            _trackCount = 0;
            _trackClock = _trackAccYaw = _trackAccPitch = 0f;
        }

        /// <summary>
        /// The clock runs on every rotating frame but a sample is stored only when the frame added
        /// rotation, so a still finger leaves a time gap that TrackedVelocity reads as stopped.
        /// </summary>
        void TrackDrag(float rdt)
        {
            if (!_rotationGestureActive) ResetTracker();
            _trackClock += rdt;
            if (_frameRotYaw == 0f && _frameRotPitch == 0f) return;
            _trackAccYaw += _frameRotYaw;
            _trackAccPitch += _frameRotPitch;
            _trackT[_trackHead] = _trackClock;
            _trackYaw[_trackHead] = _trackAccYaw;
            _trackPitch[_trackHead] = _trackAccPitch;
            _trackHead = (_trackHead + 1) % TrackSize;
            if (_trackCount < TrackSize) _trackCount++;
        }

        /// <summary>
        /// Rotation speed at the end of the drag (deg/s), fitted over the last <see cref="VelocityWindow"/> seconds; zero when the finger had stopped.
        /// </summary>
        Vector2 TrackedVelocity()
        {
            // Zero when the newest sample is 40 ms old or older.
            if (_trackCount < 2) return Vector2.zero;
            int last = (_trackHead - 1 + TrackSize) % TrackSize;
            float lastT = _trackT[last];
            if (_trackClock - lastT >= StopTime - 0.0001f) return Vector2.zero;

            // Finds the newest sample at least 40 ms before now; movement since then of under 0.5
            // degrees (zoom scaled) counts as stopped.
            for (int i = 1; i < _trackCount; i++)
            {
                int idx = (last - i + TrackSize) % TrackSize;
                if (_trackT[idx] > _trackClock - StopTime + 0.0001f) continue;
                float movedYaw = _trackYaw[last] - _trackYaw[idx];
                float movedPitch = _trackPitch[last] - _trackPitch[idx];
                float still = StopMoveDegrees * ZoomFollowFactor();
                if (movedYaw * movedYaw + movedPitch * movedPitch < still * still) return Vector2.zero;
                break;
            }

            // Least-squares fits over the samples within 80 ms of the newest one, with time
            // measured from that sample, so t <= 0.
            double n = 0, sumT = 0, sumT2 = 0, sumT3 = 0, sumT4 = 0;
            double sumYaw = 0, sumYawT = 0, sumYawT2 = 0, sumPitch = 0, sumPitchT = 0, sumPitchT2 = 0;
            int samples = 0;
            for (int i = 0; i < _trackCount; i++)
            {
                int idx = (last - i + TrackSize) % TrackSize;
                double t = _trackT[idx] - lastT;
                if (t < -(VelocityWindow + 0.0001f)) break;
                double yaw = _trackYaw[idx] - _trackYaw[last];
                double pitch = _trackPitch[idx] - _trackPitch[last];
                double t2 = t * t;
                n++;
                sumT += t;
                sumT2 += t2;
                sumT3 += t2 * t;
                sumT4 += t2 * t2;
                sumYaw += yaw;
                sumYawT += yaw * t;
                sumYawT2 += yaw * t2;
                sumPitch += pitch;
                sumPitchT += pitch * t;
                sumPitchT2 += pitch * t2;
                samples++;
            }
            if (samples < 2) return Vector2.zero;

            double det2 = n * sumT2 - sumT * sumT;
            if (det2 < 1e-12) return Vector2.zero;
            // Slope of the straight-line fit: the average speed over the window.
            Vector2 linear = new Vector2((float)((n * sumYawT - sumT * sumYaw) / det2), (float)((n * sumPitchT - sumT * sumPitch) / det2));
            if (samples < 3) return linear;

            double det3 = n * (sumT2 * sumT4 - sumT3 * sumT3) - sumT * (sumT * sumT4 - sumT3 * sumT2) + sumT2 * (sumT * sumT3 - sumT2 * sumT2);
            if (System.Math.Abs(det3) < 1e-18) return linear;
            // Linear coefficient of the quadratic fit by Cramer's rule, which is the speed at the
            // newest sample; it is rejected when it points against the average and capped at twice
            // its size.
            Vector2 quadratic = new Vector2(
                (float)((n * (sumYawT * sumT4 - sumT3 * sumYawT2) - sumYaw * (sumT * sumT4 - sumT3 * sumT2) + sumT2 * (sumT * sumYawT2 - sumYawT * sumT2)) / det3),
                (float)((n * (sumPitchT * sumT4 - sumT3 * sumPitchT2) - sumPitch * (sumT * sumT4 - sumT3 * sumT2) + sumT2 * (sumT * sumPitchT2 - sumPitchT * sumT2)) / det3));
            if (Vector2.Dot(quadratic, linear) <= 0f) return Vector2.zero;
            float cap = 2f * linear.magnitude;
            return quadratic.magnitude > cap ? quadratic.normalized * cap : quadratic;
        }

        /// <summary>
        /// Halving the distance at the same lens gives 0.5, which halves rotation per pixel, the
        /// spin cap and the stop thresholds.
        /// </summary>
        float ZoomFollowFactor()
        {
            if (rotationFeel != RotationFeel.RealObject || !rotationFollowsZoom) return 1f;
            float view = _distance * Mathf.Tan(_fov * 0.5f * Mathf.Deg2Rad);
            float startView = _startDistance * Mathf.Tan(_startFov * 0.5f * Mathf.Deg2Rad);
            if (!(view > 0f) || !(startView > 0.000001f)) return 1f;
            return Mathf.Clamp(view / startView, 0.2f, 5f);
        }

        /// <summary>
        /// With clamping off, the pitch limits are plus or minus pitchLimit.
        /// </summary>
        float PitchMin
        {
            get { return !clampRotationEnabled || !limitVerticalRotation ? -pitchLimit : verticalClamp.x; }
        }

        float PitchMax
        {
            get { return !clampRotationEnabled || !limitVerticalRotation ? pitchLimit : verticalClamp.y; }
        }

        /// <summary>
        /// The glide on an axis stops when the clamp changed that axis's target.
        /// </summary>
        void ClampTarget()
        {
            if (clampRotationEnabled && limitHorizontalRotation)
            {
                float yaw = Mathf.Clamp(_targetYaw, horizontalClamp.x, horizontalClamp.y);
                if (!Mathf.Approximately(yaw, _targetYaw)) _glideYaw = 0f;
                _targetYaw = yaw;
            }
            float pitch = Mathf.Clamp(_targetPitch, PitchMin, PitchMax);
            if (!Mathf.Approximately(pitch, _targetPitch)) _glidePitch = 0f;
            _targetPitch = pitch;
        }

        /// <summary>
        /// t is where the target zoom sits between its limits: a distance of 7 with limits 2..12
        /// gives 0.5.
        /// </summary>
        float ZoomRotationMultiplier()
        {
            float t = zoomMode == ZoomMode.Distance
                ? Mathf.InverseLerp(_minDist, _maxDist, _targetDistance)
                : Mathf.InverseLerp(minFov, maxFov, _targetFov);
            return Mathf.Lerp(minZoomRotationMultiplier, maxZoomRotationMultiplier, t);
        }

        /// <summary>
        /// Degrees per touch pixel; Reference leaves out the zoom-follow factor and uses the
        /// big-screen pixel count.
        /// </summary>
        float TouchDegreesPerPixel()
        {
            if (rotationFeel != RotationFeel.Reference)
                return touchRotationDegreesPerScreen * ZoomRotationMultiplier() / TouchPixelsPerScreen() * ZoomFollowFactor();
            return referenceDegreesPerScreen * ZoomRotationMultiplier() / ReferenceTouchPixelsPerScreen();
        }

        /// <summary>
        /// On a big screen one 'screen' of drag is at most bigScreenDragCm long; floored at 1
        /// pixel.
        /// </summary>
        float ReferenceTouchPixelsPerScreen()
        {
            float pixels = TouchPixelsPerScreen();
            float pixelsPerCm = BigScreenPixelsPerCm();
            if (pixelsPerCm > 0f && bigScreenDragCm > 0f) pixels = Mathf.Min(pixels, bigScreenDragCm * pixelsPerCm);
            return Mathf.Max(1f, pixels);
        }

        /// <summary>
        /// Pixels per centimetre when this is a big touch screen, else 0.
        /// </summary>
        float BigScreenPixelsPerCm()
        {
            // First case: a low dpi of 15..90 with a short side of at least 45 cm, or forced,
            // gives dpi/2.54; dpi 40 on a 2160 px side is about 137 cm and gives 15.75 px/cm.
            if (bigScreen == BigScreenMode.No) return 0f;
            float shortSide = ShortSide();
            float longSide = Mathf.Max(Screen.width, Screen.height);
            float dpi = Screen.dpi;
            if (dpi >= 15f && dpi < 90f && (bigScreen == BigScreenMode.Yes || shortSide / dpi * 2.54f >= 45f))
                return dpi / 2.54f;
            // Second case: a long side of at least 3000 px with a near 16:9 aspect on mobile or at
            // 200 dpi or less, or forced, assumes a 95 cm panel height: 2160/95 is about 22.7
            // px/cm.
            float aspect = longSide / shortSide;
            bool board = longSide >= 3000f && aspect > 1.7f && aspect < 1.82f && (Application.isMobilePlatform || dpi <= 200f);
            if (bigScreen == BigScreenMode.Yes || board) return shortSide / AssumedBoardHeightCm;
            return 0f;
        }

        /// <summary>
        /// Non-Reference: 0.2 at a 2160 px short side is 0.1 deg/px. Reference: 98 over 1080 px is
        /// about 0.091 deg/px.
        /// </summary>
        float MouseDegreesPerPixel()
        {
            if (rotationFeel != RotationFeel.Reference)
                return mouseRotationSensitivity * 1080f / ShortSide() * ZoomRotationMultiplier() * ZoomFollowFactor();
            return referenceDegreesPerScreen * ZoomRotationMultiplier() / ShortSide();
        }

        float TouchPixelsPerScreen()
        {
            return inputDpiOverride > 0f ? Mathf.Max(1f, inputDpiOverride) : ShortSide();
        }

        /// <summary>
        /// Floored at 1 so divisions by it never divide by zero.
        /// </summary>
        static float ShortSide()
        {
            return Mathf.Max(1f, Mathf.Min(Screen.width, Screen.height));
        }

        /// <summary>
        /// Rate clamp for input and springs: a zero frame becomes 0.0001 s and a long one 0.05 s.
        /// </summary>
        static float SafeDeltaTime()
        {
            return Mathf.Clamp(Time.unscaledDeltaTime, 0.0001f, 0.05f);
        }

        // Touch.

        bool ProcessTouches(float now, float rdt)
        {
            // Each frame rebuilds the gesture touch list from the device, drops touches started
            // over UI or the menu, holds back stray touches, then runs one-finger rotation,
            // two-finger zoom or pan by how the set changed. Returns whether any touch was in
            // progress, blocked ones included.
            _count = 0;
            int allCount = 0;
            bool reference = rotationFeel == RotationFeel.Reference;
            // Strays are watched only in Reference while one finger has been rotating for at least
            // 0.12 s and moved within the last 0.15 s.
            bool watchStrays = reference && _prevCount == 1 && _dragStarted && !_rotationLocked
                               && now - _rotDownTime >= StrayMinAge && RotationFingerMoving(now);
            for (int i = 0; i < _strays.Count; i++)
            {
                StrayTouch stray = _strays[i];
                stray.seen = false;
                _strays[i] = stray;
            }

            Touchscreen screen = Touchscreen.current;
            if (screen != null)
            {
                ReadOnlyArray<TouchControl> touches = screen.touches;
                int n = Mathf.Min(touches.Count, MaxTouches);
                bool primaryDown = false;
                // Checks that the rotating finger is still down this frame; a new touch only
                // becomes a stray while it is.
                if (watchStrays)
                {
                    for (int i = 0; i < n; i++)
                    {
                        TouchControl touch = touches[i];
                        if (touch.isInProgress && touch.touchId.ReadValue() == _prevKeys[0].id && touch.startTime.ReadValue() == _prevKeys[0].start)
                        {
                            primaryDown = true;
                            break;
                        }
                    }
                }
                for (int i = 0; i < n; i++)
                {
                    TouchControl touch = touches[i];
                    if (!touch.isInProgress) continue;
                    TouchKey key = new TouchKey { id = touch.touchId.ReadValue(), start = touch.startTime.ReadValue() };
                    _allKeys[allCount++] = key;
                    // Blocked touches are skipped here but were still added to the all-touch list
                    // above.
                    if (IndexOf(_blockedTouches, key) >= 0) continue;

                    Vector2 pos = touch.position.ReadValue();
                    bool isNew = IndexOf(_prevKeys, _prevCount, key) < 0;
                    int strayIndex = IndexOf(_strays, key);
                    if (strayIndex < 0 && isNew && watchStrays && primaryDown)
                    {
                        _strays.Add(new StrayTouch { key = key, start = pos, primaryStart = _prevPos[0] });
                        strayIndex = _strays.Count - 1;
                        _hudStrays++;
                    }
                    if (strayIndex >= 0)
                    {
                        StrayTouch stray = _strays[strayIndex];
                        stray.now = pos;
                        stray.seen = true;
                        _strays[strayIndex] = stray;
                    }
                    else if (isNew && MenuPress(touch.startPosition.ReadValue()))
                    {
                        _blockedTouches.Add(key);
                    }
                    else
                    {
                        // A new press catches a spinning Real Object model and, through the press
                        // flag, cancels a pan glide.
                        if (isNew)
                        {
                            _newPress = true;
                            CatchRotation();
                        }
                        if (isNew && IsOverUI(touch.startPosition.ReadValue()))
                        {
                            _blockedTouches.Add(key);
                        }
                        else
                        {
                            _keys[_count] = key;
                            _pos[_count] = pos;
                            _count++;
                        }
                    }
                }
            }

            // Blocked keys whose touch has ended are dropped.
            for (int i = _blockedTouches.Count - 1; i >= 0; i--)
                if (IndexOf(_allKeys, allCount, _blockedTouches[i]) < 0) _blockedTouches.RemoveAt(i);

            for (int i = _strays.Count - 1; i >= 0; i--)
            {
                StrayTouch stray = _strays[i];
                if (!stray.seen)
                {
                    _strays.RemoveAt(i);
                }
                else if (_count == 1)
                {
                    // A stray joins as a second finger once it has moved more than the pan slop
                    // both from its own start and relative to the rotating finger; a touch that
                    // only moves along with that finger stays held back.
                    float slop = PanStartPixels();
                    Vector2 apart = stray.now - _pos[0] - (stray.start - stray.primaryStart);
                    if ((stray.now - stray.start).sqrMagnitude > slop * slop && apart.sqrMagnitude > slop * slop)
                    {
                        _keys[_count] = stray.key;
                        _pos[_count] = stray.now;
                        _count++;
                        _newPress = true;
                        _strays.RemoveAt(i);
                    }
                }
            }

            if (allCount > 0) _lastTouchOrPenTime = now;
            // With only blocked touches down, input counts as on UI.
            if (_count == 0 && _blockedTouches.Count > 0) _uiBlocked = true;

            bool joined = false;
            if (_count == 0)
            {
                // All fingers up clears the pinch lock and the dead-zone state.
                _rotationLocked = false;
                _dragStarted = false;
                if (_prevCount > 0) _zoomAnchorSet = false;
            }
            else if (!SameTouchSet())
            {
                _zoomAnchorSet = false;
                if (_count == 1)
                {
                    // The remaining finger was part of the previous multi-touch set.
                    if (_prevCount >= 2 && IndexOf(_prevKeys, _prevCount, _keys[0]) >= 0 && lockRotationAfterPinch)
                        _rotationLocked = true;
                    _dragAnchor = _pos[0];
                    // Reference: a new finger near where the last rotating finger would have been
                    // continues the drag from that finger's last position and skips the dead zone;
                    // otherwise tracking starts over.
                    if (reference && !_rotationLocked && JoinsLastRotation(now))
                    {
                        _dragAnchor = _rotLastPos;
                        joined = true;
                        _hudJoins++;
                    }
                    else
                    {
                        _rotVel = Vector2.zero;
                        _rotHistCount = 0;
                        _rotDownTime = now;
                    }
                }
                else if (twoFingerGesture == TwoFingerGesture.Separate)
                {
                    BeginTwoFingerGesture();
                }
                else if (pinchSticksToFingers && allowPan)
                {
                    Spread(_pos, _count, out Vector2 centroid, out float spread);
                    BeginPanGrab(centroid);
                    _panActive = true;
                }
                // A rejoined drag is already started; any other new set must cross the dead zone
                // again.
                _dragStarted = joined;
                // Two or more fingers break the chain that a later rejoin would need.
                if (_count >= 2) _rotLastTime = -999f;
                if (joined)
                {
                    Vector2 move = _pos[0] - _dragAnchor;
                    _rotatingNow = true;
                    RotateByPixels(move, TouchDegreesPerPixel(), rdt, now);
                    TrackRotationFinger(move, now, rdt);
                }
            }
            else if (_count == 1)
            {
                if (!_rotationLocked)
                {
                    Vector2 move;
                    if (!_dragStarted)
                    {
                        move = _pos[0] - _dragAnchor;
                        // The dead zone is 2 px by default; the first applied move is the whole
                        // distance from the anchor.
                        if (move.sqrMagnitude >= touchDeadZonePixels * touchDeadZonePixels) _dragStarted = true;
                    }
                    else
                    {
                        move = _pos[0] - _prevPos[0];
                    }
                    if (_dragStarted)
                    {
                        _rotatingNow = true;
                        RotateByPixels(move, TouchDegreesPerPixel(), rdt, now);
                        TrackRotationFinger(move, now, rdt);
                    }
                }
            }
            else if (twoFingerGesture == TwoFingerGesture.Separate)
            {
                TwoFingerSeparate(now);
            }
            else
            {
                // Together mode: each frame zooms by the spread ratio and either keeps the grab at
                // the centroid or pans by the centroid's move.
                Spread(_prevPos, _count, out Vector2 prevCentroid, out float prevSpread);
                Spread(_pos, _count, out Vector2 centroid, out float spread);
                bool stick = pinchSticksToFingers && allowPan;
                if (prevSpread > 2f && spread > 2f)
                {
                    ZoomBy(Mathf.Clamp(Mathf.Pow(prevSpread / spread, pinchZoomSensitivity), 0.5f, 2f));
                    _zoomByPinch = stick;
                }
                if (stick)
                {
                    _panActive = true;
                    _panPointer = centroid;
                }
                else
                {
                    PanBy(centroid - prevCentroid);
                }
            }

            if (_count > 0)
            {
                _anyInput = true;
                // Touches count as a gesture switch, so a rotation that ends because the touch
                // count changed neither glides nor spins.
                _switchingGesture = true;
                _lastInputDevice = _count == 1 ? "Touch" : "Touch x" + _count;
            }

            _prevCount = _count;
            for (int i = 0; i < _count; i++)
            {
                _prevKeys[i] = _keys[i];
                _prevPos[i] = _pos[i];
            }
            return allCount > 0;
        }

        /// <summary>
        /// Velocity smoothed with a 50 ms time constant; the position history feeds the stray and
        /// rejoin checks.
        /// </summary>
        void TrackRotationFinger(Vector2 delta, float now, float rdt)
        {
            float k = 1f - Mathf.Exp(-rdt / 0.05f);
            _rotVel += (delta / Mathf.Max(rdt, 0.001f) - _rotVel) * k;
            _rotLastPos = _pos[0];
            _rotLastTime = now;
            _rotHistT[_rotHistHead] = now;
            _rotHistP[_rotHistHead] = _pos[0];
            _rotHistHead = (_rotHistHead + 1) % RotHistSize;
            if (_rotHistCount < RotHistSize) _rotHistCount++;
        }

        /// <summary>
        /// Looks back over up to 0.15 s of history; moving means the newest sample is that recent
        /// and the span covers at least the slop of 2.5 mm or 0.8% of the short side.
        /// </summary>
        bool RotationFingerMoving(float now)
        {
            if (_rotHistCount < 2) return false;
            int last = (_rotHistHead - 1 + RotHistSize) % RotHistSize;
            int first = last;
            for (int i = 1; i < _rotHistCount; i++)
            {
                first = (last - i + RotHistSize) % RotHistSize;
                if (_rotHistT[last] - _rotHistT[first] >= StrayMoveWindow) break;
            }
            float slop = TouchSlopPixels(2.5f, 0.008f);
            return now - _rotHistT[last] <= StrayMoveWindow
                   && (_rotHistP[last] - _rotHistP[first]).sqrMagnitude >= slop * slop;
        }

        /// <summary>
        /// Joins only within 0.1 s of the last rotation sample and within 8 mm (or 2.5% of the
        /// short side) plus half the predicted travel of where the old finger's velocity would have
        /// carried it.
        /// </summary>
        bool JoinsLastRotation(float now)
        {
            float gap = now - _rotLastTime;
            if (gap < 0f || gap > JoinTime) return false;
            Vector2 expected = _rotLastPos + _rotVel * gap;
            float reach = TouchSlopPixels(8f, 0.025f) + _rotVel.magnitude * gap * 0.5f;
            return (_pos[0] - expected).sqrMagnitude <= reach * reach;
        }

        /// <summary>
        /// Separate mode: decides between pan and zoom from how the fingers moved since the phase
        /// began, then applies only that one; each new phase resets the reference, so switching
        /// needs a clear new change.
        /// </summary>
        void TwoFingerSeparate(float now)
        {
            PushTwoHistory(now);
            Spread(_prevPos, _count, out Vector2 prevCentroid, out float prevSpread);
            Spread(_pos, _count, out Vector2 centroid, out float spread);
            float span = 2f * spread;
            float spanChange = span - _twoRefSpan;
            float panSlop = PanStartPixels();
            float zoomSlop = ZoomSlopPixels();
            FingerMotion(now, panSlop, out bool together, out bool following);

            switch (_twoMode)
            {
                case TwoFingerMode.Undecided:
                {
                    // panShare 1 means every finger moved the pan slop the same way; zoomShare 1
                    // means the span changed by the zoom threshold.
                    float panShare = SharedMovement().magnitude / panSlop;
                    float zoomShare = Mathf.Abs(spanChange) / Mathf.Max(zoomSlop, zoomStartChange * _twoRefSpan);
                    // Pan wins when the shared move reaches the slop and the fingers move together
                    // or the span changed by under half the zoom threshold.
                    if (allowPan && panShare >= 1f && (together || zoomShare < 0.5f))
                    {
                        StartTwoFingerPan(centroid);
                        return;
                    }
                    if (zoomShare < 1f)
                    {
                        _twoZoomReadyTime = -1f;
                        return;
                    }
                    if (_twoZoomReadyTime < 0f) _twoZoomReadyTime = now;
                    // Zoom starts once the fingers are not following one another and either all
                    // moved radially the same way or the change has held for 50 ms; the first step
                    // covers the whole change since the reference.
                    if (!following && (AllFingersRadial(zoomSlop) || now - _twoZoomReadyTime >= ZoomConfirmTime))
                    {
                        SetZoomAnchor(_twoRefCentroid);
                        if (_twoRefSpan > 2f && span > 2f)
                            ZoomBy(Mathf.Clamp(Mathf.Pow(_twoRefSpan / span, pinchZoomSensitivity), 0.25f, 4f));
                        HoldZoomAnchor();
                        _zoomByPinch = true;
                        StartTwoFingerPhase(TwoFingerMode.Zoom);
                    }
                    break;
                }
                case TwoFingerMode.Zoom:
                {
                    // While zooming, each frame zooms by the spread ratio unless the fingers move
                    // together.
                    if (!together && prevSpread > 1f && spread > 1f)
                    {
                        ZoomBy(Mathf.Clamp(Mathf.Pow(prevSpread / spread, pinchZoomSensitivity), 0.5f, 2f));
                        HoldZoomAnchor();
                        _zoomByPinch = true;
                    }
                    // A span change as large as the zoom slop restarts the zoom phase, so a pan
                    // needs shared motion after the last real span change.
                    if (Mathf.Abs(spanChange) >= zoomSlop)
                    {
                        StartTwoFingerPhase(TwoFingerMode.Zoom);
                        return;
                    }
                    // Leaving zoom for pan needs twice the pan slop of shared motion.
                    if (together && allowPan && SharedMovement().magnitude >= 2f * panSlop)
                    {
                        StartTwoFingerPan(centroid);
                        return;
                    }
                    break;
                }
                case TwoFingerMode.Pan:
                {
                    // Following fingers refresh the pan reference; a span change of 20% of it (or
                    // twice the zoom slop) switches to zoom.
                    if (following)
                    {
                        StartTwoFingerPhase(TwoFingerMode.Pan);
                    }
                    else if (Mathf.Abs(spanChange) >= Mathf.Max(PanToZoomChange * _twoRefSpan, 2f * zoomSlop))
                    {
                        _panVelocity = Vector2.zero;
                        AnchorPinchAfterPan(centroid);
                        StartTwoFingerPhase(TwoFingerMode.Zoom);
                        return;
                    }
                    if (pinchSticksToFingers)
                    {
                        _panActive = true;
                        _panPointer = centroid;
                        return;
                    }
                    PanBy(centroid - prevCentroid);
                    break;
                }
            }
        }

        /// <summary>
        /// After a sticking pan, the grabbed point at its grab depth becomes the anchor at the
        /// centroid, so the point under the fingers stays there as the pinch begins; otherwise the
        /// anchor is sampled as usual.
        /// </summary>
        void AnchorPinchAfterPan(Vector2 centroid)
        {
            if (ZoomsTowardPointer() && pinchSticksToFingers && _panWasActive)
            {
                _zoomAnchor = ScreenToWorld(centroid, _grabDepth, _goalCam, _poseRot, _goalTanHalfFov, ViewRect());
                _zoomAnchorScreen = _zoomAnchorPointer = centroid;
                _zoomAnchorYaw = _yaw;
                _zoomAnchorPitch = _pitch;
                _zoomAnchorSet = true;
                return;
            }
            SetZoomAnchor(centroid);
        }

        /// <summary>
        /// The grab starts at the reference centroid, so motion made before the pan was recognised
        /// is applied by the first solve.
        /// </summary>
        void StartTwoFingerPan(Vector2 centroidNow)
        {
            Vector2 startCentroid = _twoRefCentroid;
            StartTwoFingerPhase(TwoFingerMode.Pan);
            if (pinchSticksToFingers)
            {
                BeginPanGrab(startCentroid);
                _panActive = true;
                return;
            }
            PanBy(centroidNow - startCentroid);
        }

        void BeginTwoFingerGesture()
        {
            _twoHistCount = 0;
            StartTwoFingerPhase(TwoFingerMode.Undecided);
        }

        /// <summary>
        /// Stores every current finger position under one time stamp, in touch-list order.
        /// </summary>
        void PushTwoHistory(float now)
        {
            _twoHistT[_twoHistHead] = now;
            for (int i = 0; i < _count; i++)
                _twoHistPos[_twoHistHead * MaxTouches + i] = _pos[i];
            _twoHistHead = (_twoHistHead + 1) % TwoHistorySize;
            if (_twoHistCount < TwoHistorySize) _twoHistCount++;
        }

        /// <summary>
        /// Reads the last <see cref="TogetherWindow"/> seconds of finger history: <paramref name="together"/> = all fingers move the same way by about the same amount, <paramref name="following"/> = the others move at least roughly along with the fastest one.
        /// </summary>
        void FingerMotion(float now, float panSlop, out bool together, out bool following)
        {
            // The oldest sample used is the newest one at least 0.08 s old, or the oldest stored.
            together = following = false;
            if (_twoHistCount < 2) return;
            int last = (_twoHistHead - 1 + TwoHistorySize) % TwoHistorySize;
            int first = last;
            for (int i = 1; i < _twoHistCount; i++)
            {
                first = (last - i + TwoHistorySize) % TwoHistorySize;
                if (now - _twoHistT[first] >= TogetherWindow) break;
            }
            int lead = -1;
            float leadMove = 0f;
            for (int i = 0; i < _count; i++)
            {
                float move = (_pos[i] - _twoHistPos[first * MaxTouches + i]).magnitude;
                if (move > leadMove)
                {
                    leadMove = move;
                    lead = i;
                }
            }
            // When no finger moved half the pan slop, both flags stay false.
            if (lead < 0 || leadMove < 0.5f * panSlop) return;
            Vector2 dir = (_pos[lead] - _twoHistPos[first * MaxTouches + lead]) / leadMove;
            together = following = true;
            for (int i = 0; i < _count; i++)
            {
                if (i == lead) continue;
                Vector2 move = _pos[i] - _twoHistPos[first * MaxTouches + i];
                float along = Vector2.Dot(move, dir);
                float across = (move - dir * along).magnitude;
                // Together: each other finger moved at least 70% as far along the lead's direction
                // and less than 40% across it. Following: at least half the pan slop along, and
                // across no more than 1.2 times along.
                if (along < 0.7f * leadMove || across > 0.4f * leadMove) together = false;
                if (along < 0.5f * panSlop || across > 1.2f * along) following = false;
            }
        }

        /// <summary>
        /// Starts a phase: reference positions, centroid and span are taken from the fingers now
        /// and the zoom-ready timer is cleared.
        /// </summary>
        void StartTwoFingerPhase(TwoFingerMode mode)
        {
            _twoMode = mode;
            for (int i = 0; i < _count; i++) _twoRef[i] = _pos[i];
            Spread(_pos, _count, out _twoRefCentroid, out float spread);
            _twoRefSpan = 2f * spread;
            _twoZoomReadyTime = -1f;
        }

        /// <summary>
        /// True when every finger moved toward, or every finger away from, the reference centroid
        /// by at least 30% of the zoom slop.
        /// </summary>
        bool AllFingersRadial(float zoomSlop)
        {
            float minMove = 0.3f * zoomSlop;
            int sign = 0;
            for (int i = 0; i < _count; i++)
            {
                Vector2 fromCenter = _twoRef[i] - _twoRefCentroid;
                float dist = fromCenter.magnitude;
                if (dist < 1f) return false;
                float radial = Vector2.Dot(_pos[i] - _twoRef[i], fromCenter / dist);
                if (Mathf.Abs(radial) < minMove) return false;
                int s = radial > 0f ? 1 : -1;
                if (sign != 0 && s != sign) return false;
                sign = s;
            }
            return true;
        }

        Vector2 SharedMovement()
        {
            return new Vector2(SharedAxis(0), SharedAxis(1));
        }

        /// <summary>
        /// Smallest move among the fingers on one axis when all moved the same way, else 0: moves
        /// of +12 and +8 give 8; +12 and -3 give 0.
        /// </summary>
        float SharedAxis(int axis)
        {
            float shared = 0f;
            for (int i = 0; i < _count; i++)
            {
                float move = axis == 0 ? _pos[i].x - _twoRef[i].x : _pos[i].y - _twoRef[i].y;
                if (i == 0)
                {
                    shared = move;
                }
                else
                {
                    if (move * shared <= 0f) return 0f;
                    if (Mathf.Abs(move) < Mathf.Abs(shared)) shared = move;
                }
            }
            return shared;
        }

        /// <summary>
        /// Screen.dpi counts only between 60 and 1200; 4 mm at 160 dpi is about 25 px, while 1.2%
        /// of a 1080 px short side is 13 px, so 25 px is used.
        /// </summary>
        static float TouchSlopPixels(float mm, float screenShare)
        {
            float dpi = Screen.dpi;
            float fromMm = dpi >= 60f && dpi <= 1200f ? mm * dpi / 25.4f : 0f;
            return Mathf.Max(1f, Mathf.Max(fromMm, screenShare * ShortSide()));
        }

        float PanStartPixels()
        {
            return TouchSlopPixels(Mathf.Max(0.5f, panStartDistanceMm), 0.012f);
        }

        static float ZoomSlopPixels()
        {
            return TouchSlopPixels(2.5f, 0.008f);
        }

        /// <summary>
        /// Same count and the same keys in the same order.
        /// </summary>
        bool SameTouchSet()
        {
            if (_count != _prevCount) return false;
            for (int i = 0; i < _count; i++)
                if (_keys[i].id != _prevKeys[i].id || _keys[i].start != _prevKeys[i].start) return false;
            return true;
        }

        /// <summary>
        /// Centroid and mean distance to it; for two fingers the spread is half their distance.
        /// </summary>
        static void Spread(Vector2[] p, int n, out Vector2 centroid, out float spread)
        {
            Vector2 sum = Vector2.zero;
            for (int i = 0; i < n; i++) sum += p[i];
            sum /= n;
            float total = 0f;
            for (int i = 0; i < n; i++) total += (p[i] - sum).magnitude;
            centroid = sum;
            spread = total / n;
        }

        static int IndexOf(TouchKey[] keys, int count, TouchKey k)
        {
            for (int i = 0; i < count; i++)
                if (keys[i].id == k.id && keys[i].start == k.start) return i;
            return -1;
        }

        static int IndexOf(List<TouchKey> keys, TouchKey k)
        {
            for (int i = 0; i < keys.Count; i++)
                if (keys[i].id == k.id && keys[i].start == k.start) return i;
            return -1;
        }

        static int IndexOf(List<StrayTouch> strays, TouchKey k)
        {
            for (int i = 0; i < strays.Count; i++)
                if (strays[i].key.id == k.id && strays[i].key.start == k.start) return i;
            return -1;
        }

        // Pen and mouse.

        bool ProcessPen(float now, float rdt, bool touchBusy)
        {
            // Tip activity marks the touch-or-pen time; the delta comes from the device in dynamic
            // update outside Reference, else from the last position.
            Pen pen = Pen.current;
            if (pen == null)
            {
                _penRotate = false;
                return false;
            }
            bool down = pen.tip.isPressed;
            if (down || pen.tip.wasReleasedThisFrame) _lastTouchOrPenTime = now;
            Vector2 pos = pen.position.ReadValue();
            Vector2 delta = DynamicInputUpdate() && rotationFeel != RotationFeel.Reference ? pen.delta.ReadValue() : pos - _lastPenPos;
            _lastPenPos = pos;
            if (pen.tip.wasPressedThisFrame)
            {
                _newPress = true;
                CatchRotation();
            }
            // Only a tip press outside the menu and UI while no touch is down starts pen rotation,
            // which lasts while the tip stays down and no touch appears.
            if (pen.tip.wasPressedThisFrame && !touchBusy)
            {
                if (MenuPress(pos)) _penRotate = false;
                else if (IsOverUI(pos)) _uiBlocked = true;
                else _penRotate = true;
            }
            if (!down || touchBusy) _penRotate = false;
            if (_penRotate)
            {
                _rotatingNow = true;
                _anyInput = true;
                RotateByPixels(delta, TouchDegreesPerPixel(), rdt, now);
                _lastInputDevice = "Pen";
            }
            // A tip that is down counts as busy and blocks mouse input.
            return down;
        }

        void ProcessMouse(float now, float rdt, bool otherPointerBusy)
        {
            Mouse mouse = Mouse.current;
            if (mouse == null)
            {
                _mouseDrag = MouseDrag.None;
                _mouseDragButton = null;
                _mouseBlockedByUI = false;
                return;
            }
            // Clicks are ignored while touch or pen is down, or within mouseIgnoreAfterTouch
            // seconds of it.
            bool ignoreClicks = otherPointerBusy || now - _lastTouchOrPenTime < mouseIgnoreAfterTouch;
            Vector2 pos = mouse.position.ReadValue();
            Vector2 delta = DynamicInputUpdate() && rotationFeel != RotationFeel.Reference ? mouse.delta.ReadValue() : pos - _lastMousePos;
            _lastMousePos = pos;
            // The UI block lasts until every button is up.
            if (!mouse.leftButton.isPressed && !mouse.rightButton.isPressed && !mouse.middleButton.isPressed)
                _mouseBlockedByUI = false;

            bool pressed = mouse.leftButton.wasPressedThisFrame || mouse.rightButton.wasPressedThisFrame || mouse.middleButton.wasPressedThisFrame;
            if (!ignoreClicks && pressed)
            {
                _newPress = true;
                CatchRotation();
            }

            // A new drag can start only when none runs: left rotates (or pans with Shift or Ctrl
            // when allowed); right and middle pan.
            if (_mouseDrag == MouseDrag.None && !ignoreClicks && !_mouseBlockedByUI)
            {
                if (pressed && mouse.leftButton.wasPressedThisFrame && MenuPress(pos))
                {
                    _mouseBlockedByUI = true;
                }
                else if (pressed && IsOverUI(pos))
                {
                    _mouseBlockedByUI = true;
                }
                else if (pressed)
                {
                    Keyboard keyboard = Keyboard.current;
                    bool modifier = keyboard != null && (keyboard.shiftKey.isPressed || keyboard.ctrlKey.isPressed);
                    if (mouse.leftButton.wasPressedThisFrame)
                        StartMouseDrag(allowPan && modifier ? MouseDrag.Pan : MouseDrag.Rotate, mouse.leftButton, pos);
                    else if (allowPan && mouse.rightButton.wasPressedThisFrame)
                        StartMouseDrag(MouseDrag.Pan, mouse.rightButton, pos);
                    else if (allowPan && mouse.middleButton.wasPressedThisFrame)
                        StartMouseDrag(MouseDrag.Pan, mouse.middleButton, pos);
                }
            }
            if (_mouseBlockedByUI) _uiBlocked = true;

            // A drag ends when its button is released or another pointer becomes busy.
            if (_mouseDrag != MouseDrag.None && (otherPointerBusy || _mouseDragButton == null || !_mouseDragButton.isPressed))
            {
                _mouseDrag = MouseDrag.None;
                _mouseDragButton = null;
            }

            if (_mouseDrag == MouseDrag.Rotate)
            {
                _rotatingNow = true;
                _anyInput = true;
                RotateByPixels(delta, MouseDegreesPerPixel(), rdt, now);
                _lastInputDevice = "Mouse";
            }
            else if (_mouseDrag == MouseDrag.Pan)
            {
                _anyInput = true;
                _switchingGesture = true;
                _panActive = true;
                _panPointer = pos;
                _lastInputDevice = "Mouse";
            }

            float scroll = mouse.scroll.ReadValue().y;
            // The wheel is ignored while touch or pen is down or within 0.08 s of it; over UI it
            // blocks instead of zooming.
            if (Mathf.Abs(scroll) > 0.0001f && !otherPointerBusy && now - _lastTouchOrPenTime >= 0.08f)
            {
                _newPress = true;
                if (IsOverUI(pos))
                {
                    _uiBlocked = true;
                    return;
                }
                // A notch may read 120 or 1: with auto, a reading of 120 is one notch, factor
                // e^-0.07 or about 0.932; at most three notches count per frame.
                float unitsPerNotch = wheelUnitsPerNotch > 0f ? wheelUnitsPerNotch : Mathf.Abs(scroll) >= 10f ? 120f : 1f;
                float factor = Mathf.Exp(-Mathf.Clamp(scroll / unitsPerNotch, -3f, 3f) * wheelZoomPerNotch);
                // During a mouse pan the zoom is applied without setting an anchor.
                if (_panActive) ZoomBy(factor);
                else ZoomAtPointer(pos, factor);
                _zoomByPinch = false;
                _anyInput = true;
                _switchingGesture = true;
            }
        }

        /// <summary>
        /// A pan drag grabs the point under the press position.
        /// </summary>
        void StartMouseDrag(MouseDrag mode, ButtonControl button, Vector2 pos)
        {
            _mouseDrag = mode;
            _mouseDragButton = button;
            if (mode == MouseDrag.Pan) BeginPanGrab(pos);
        }

        // Zoom.

        void ZoomBy(float factor)
        {
            // Rejects factors that are zero, negative, NaN or infinite. FieldOfView scales the
            // tangent of the half angle, so 30 degrees with 0.93 becomes about 28, then clamped to
            // minFov..maxFov; Distance scales the distance within its limits.
            if (!(factor > 0f) || float.IsInfinity(factor)) return;
            if (zoomMode == ZoomMode.Distance)
            {
                _targetDistance = Mathf.Clamp(_targetDistance * factor, _minDist, _maxDist);
            }
            else
            {
                float tan = Mathf.Tan(_targetFov * 0.5f * Mathf.Deg2Rad) * factor;
                _targetFov = Mathf.Clamp(2f * Mathf.Atan(tan) * Mathf.Rad2Deg, minFov, maxFov);
            }
        }

        /// <summary>
        /// Simpler pan without a grab: pixels become world units at the shown distance (view height
        /// there over view pixels), and the pivot moves against the drag, so the scene follows the
        /// pointer.
        /// </summary>
        void PanBy(Vector2 deltaPx)
        {
            if (!allowPan || deltaPx.sqrMagnitude <= 0f) return;
            _zoomAnchorSet = false;
            _panFollowsZoom = false;
            float viewH = ViewRect().height;
            float worldPerPixel = 2f * _distance * Mathf.Tan(_fov * 0.5f * Mathf.Deg2Rad) / Mathf.Max(1f, viewH) * panSpeed;
            Quaternion rot = Quaternion.Euler(_pitch, _yaw, 0f);
            Vector3 worldMove = -(rot * Vector3.right * deltaPx.x + rot * Vector3.up * deltaPx.y) * worldPerPixel;
            Vector3 localMove = Quaternion.Inverse(target.rotation) * worldMove;
            _targetPan = ClampPanMove(_targetPan, _targetPan + localMove);
        }

        // Misc.

        static float Ease(float dt, float smoothing)
        {
            // Share of the gap closed this frame; a smoothing near zero snaps.
            if (smoothing <= 0.0001f) return 1f;
            return 1f - Mathf.Exp(-dt / smoothing);
        }

        /// <summary>
        /// Eases the tangent of the half angle, so the on-screen size changes evenly, then converts
        /// back to degrees.
        /// </summary>
        static float EaseFov(float fov, float target, float k)
        {
            if (k >= 1f || fov == target) return target;
            float a = Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad);
            float b = Mathf.Tan(target * 0.5f * Mathf.Deg2Rad);
            return 2f * Mathf.Atan(a + (b - a) * k) * Mathf.Rad2Deg;
        }

        float LensFov()
        {
            if (cam != null) return cam.Lens.FieldOfView;
            return _fallbackCamera != null ? _fallbackCamera.fieldOfView : 60f;
        }

        /// <summary>
        /// FieldOfView mode takes the distance from the composer or orbitDistance each frame;
        /// Distance mode takes the field of view from the lens.
        /// </summary>
        void SyncExternalValues()
        {
            if (zoomMode == ZoomMode.FieldOfView)
            {
                _distance = _targetDistance = _composer != null ? _composer.CameraDistance : Mathf.Max(0.01f, orbitDistance);
                return;
            }
            _fov = _targetFov = LensFov();
        }

        /// <summary>
        /// The camera sits distance behind target plus pan along the view; the goal pose from the
        /// target values is stored for pan solving, and the composer and lens get the shown values
        /// for the zoom mode in use.
        /// </summary>
        void ApplyPose()
        {
            Quaternion rot = Quaternion.Euler(_pitch, _yaw, 0f);
            Vector3 pos = target.position + target.rotation * _pan - rot * Vector3.forward * _distance;
            _rig.SetPositionAndRotation(pos, rot);
            _poseCam = pos;
            _poseRot = rot;
            _poseTanHalfFov = Mathf.Tan(_fov * 0.5f * Mathf.Deg2Rad);
            _goalCam = target.position + target.rotation * _targetPan - rot * Vector3.forward * _targetDistance;
            _goalTanHalfFov = Mathf.Tan(_targetFov * 0.5f * Mathf.Deg2Rad);
            if (cam != null)
            {
                if (zoomMode == ZoomMode.FieldOfView) cam.Lens.FieldOfView = _fov;
                if (_composer != null)
                {
                    _composer.TargetOffset = _pan;
                    if (zoomMode == ZoomMode.Distance) _composer.CameraDistance = _distance;
                }
            }
            else if (_fallbackCamera != null)
            {
                if (zoomMode == ZoomMode.FieldOfView) _fallbackCamera.fieldOfView = _fov;
            }
        }

        /// <summary>
        /// With free yaw, once yaw passes 3600 degrees every yaw value shifts by the same whole
        /// number of turns, which keeps their differences: 3605 becomes 5.
        /// </summary>
        void WrapAngles()
        {
            if (!clampRotationEnabled || !limitHorizontalRotation)
            {
                if (Mathf.Abs(_yaw) > ReferenceMaxSpeed)
                {
                    float k = Mathf.Round(_yaw / 360f) * 360f;
                    _yaw -= k;
                    _yawMid -= k;
                    _targetYaw -= k;
                    _frameTargetYaw -= k;
                }
            }
        }

        /// <summary>
        /// With free yaw the target goes to the start angle the short way: yaw 725 with start 10
        /// gives a target of 730. Pivot, anchor and pinch flags are cleared.
        /// </summary>
        void SetTargetsToStart()
        {
            bool continuous = !clampRotationEnabled || !limitHorizontalRotation;
            _targetYaw = continuous ? _yaw + Mathf.DeltaAngle(_yaw, _startYaw) : _startYaw;
            _targetPitch = _startPitch;
            _targetFov = _startFov;
            _targetDistance = _startDistance;
            _targetPan = _startPan;
            _frameTargetYaw = _targetYaw;
            _frameTargetPitch = _targetPitch;
            _orbitPivotActive = false;
            _zoomAnchorSet = false;
            _zoomByPinch = false;
            _panFollowsZoom = false;
        }

        /// <summary>
        /// Drops all gesture state, so the next touch or click is read as a new press.
        /// </summary>
        void CancelGestures()
        {
            _mouseDrag = MouseDrag.None;
            _mouseDragButton = null;
            _mouseBlockedByUI = false;
            _penRotate = false;
            _count = 0;
            _prevCount = 0;
            _blockedTouches.Clear();
            _strays.Clear();
            _rotLastTime = -999f;
            _rotationLocked = false;
            _dragStarted = false;
            _panActive = _panWasActive = false;
            _twoMode = TwoFingerMode.Undecided;
            _zoomAnchorSet = false;
            ClearPanGlide();
        }

        // Checks.

        static bool DynamicInputUpdate()
        {
            // Missing settings count as dynamic update.
            InputSettings settings = InputSystem.settings;
            return settings == null || settings.updateMode == InputSettings.UpdateMode.ProcessEventsInDynamicUpdate;
        }

        /// <summary>
        /// Logs setup problems once, from Start: an enabled aim-stage component, a body other than
        /// Position Composer, a brain updating in FixedUpdate, or input not processed in dynamic
        /// update.
        /// </summary>
        void CheckSetup()
        {
            if (cam != null)
            {
                CinemachineComponentBase aim = cam.GetCinemachineComponent(CinemachineCore.Stage.Aim);
                if (aim != null && aim.enabled)
                    Debug.LogWarning("[CameraPanner] '" + cam.name + "' has a Rotation Control component (" + aim.GetType().Name +
                                     "). It fights this script and makes rotation jerky. Set Rotation Control to None.", cam);

                CinemachineComponentBase body = cam.GetCinemachineComponent(CinemachineCore.Stage.Body);
                if (body != null && body.enabled && !(body is CinemachinePositionComposer))
                    Debug.LogWarning("[CameraPanner] '" + cam.name + "' uses " + body.GetType().Name +
                                     " for Position Control. Use Position Composer or None, otherwise the camera cannot orbit smoothly.", cam);

                CinemachineBrain brain = CinemachineCore.FindPotentialTargetBrain(cam);
                if (brain != null && brain.UpdateMethod == CinemachineBrain.UpdateMethods.FixedUpdate)
                    Debug.LogWarning("[CameraPanner] CinemachineBrain Update Method is Fixed Update: the camera moves at the physics rate and judders. Use Smart Update or Late Update.", brain);
            }

            if (!DynamicInputUpdate())
            {
                Debug.LogWarning("[CameraPanner] Input System Update Mode is not 'Process Events In Dynamic Update'. Rotation still works (cursor position is used), but Dynamic Update is recommended.");
            }
        }

        /// <summary>
        /// Accumulates frame times and rebuilds the text every 0.5 s, then resets the counters.
        /// </summary>
        void UpdateHud(float rawDt)
        {
            if (!showDebugInfo) return;
            _hudFrames++;
            _hudTime += rawDt;
            if (rawDt < _hudMinDt) _hudMinDt = rawDt;
            if (rawDt > _hudMaxDt) _hudMaxDt = rawDt;
            if (_hudTime < 0.5f) return;

            float fps = _hudFrames / _hudTime;
            string aimName = "-", bodyName = "-", brainName = "-";
            if (cam != null)
            {
                CinemachineComponentBase body = cam.GetCinemachineComponent(CinemachineCore.Stage.Body);
                CinemachineComponentBase aim = cam.GetCinemachineComponent(CinemachineCore.Stage.Aim);
                CinemachineBrain brain = CinemachineCore.FindPotentialTargetBrain(cam);
                bodyName = body != null ? body.GetType().Name : "None";
                aimName = aim != null ? aim.GetType().Name : "None";
                brainName = brain != null ? brain.UpdateMethod.ToString() : "no brain";
            }

            _hudText =
                string.Format("FPS {0:F0}   frame {1:F1} ms  (min {2:F1} / max {3:F1})\n",
                    fps, 1000f / fps, _hudMinDt * 1000f, _hudMaxDt * 1000f) +
                string.Format("VSync {0}   targetFPS {1}   display {2:F0} Hz\n",
                    QualitySettings.vSyncCount, Application.targetFrameRate, Screen.currentResolution.refreshRateRatio.value) +
                string.Format("Screen {0}x{1}   dpi {2:F0}   last input {3}   input update {4}\n",
                    Screen.width, Screen.height, Screen.dpi, _lastInputDevice, DynamicInputUpdate() ? "Dynamic" : "NOT dynamic") +
                "Cinemachine  body " + bodyName + "   aim " + aimName + "   brain " + brainName + "\n" +
                string.Format("yaw {0:F1}  pitch {1:F1}  fov {2:F1}  dist {3:F2}   zoom toward {4}{5}\n", _yaw, _pitch, _fov, _distance, zoomToward, _zoomAnchorSet ? " (held)" : "") +
                string.Format("rotation {0}   around {1}{2}   speed {3:F0} deg/s   spin {4:F0} deg/s\n",
                    rotationFeel, rotateAround, _orbitPivotActive ? " (set)" : "", Mathf.Sqrt(_yawVel * _yawVel + _pitchVel * _pitchVel), Mathf.Sqrt(_glideYaw * _glideYaw + _glidePitch * _glidePitch)) +
                string.Format("two fingers {0}   pan start {1:F0} px   zoom start {2:F0} px\n",
                    twoFingerGesture == TwoFingerGesture.Together ? "Together" : (_count >= 2 ? _twoMode.ToString() : "-"), PanStartPixels(), ZoomSlopPixels()) +
                string.Format("touch fixes  extra touches ignored {0}   broken drags rejoined {1}   touches now {2} (+{3} ignored)\n",
                    _hudStrays, _hudJoins, _count, _strays.Count) +
                string.Format("big screen {0} -> {1}   touch {2:F3} deg/px   {3:F0} px = {4:F0} deg",
                    bigScreen, BigScreenPixelsPerCm() > 0f ? "yes" : "no", TouchDegreesPerPixel(), ReferenceTouchPixelsPerScreen(), referenceDegreesPerScreen);

            _hudFrames = 0;
            _hudTime = 0f;
            _hudMinDt = 999f;
            _hudMaxDt = 0f;
        }
    }
}
