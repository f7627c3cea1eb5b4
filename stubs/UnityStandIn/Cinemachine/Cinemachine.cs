// Stand-in for the Cinemachine package (Unity.Cinemachine): virtual cameras keep their settings (priority,
// targets, lens, composer values); the brain's state is the live camera's (the highest priority active
// one, or a script's override blended by its weight) and is put on the brain's camera each frame.
// No procedural motion (composers, noise) and no timed blends are simulated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Unity.Cinemachine
{
    using UnityEngine;

    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
        public float OrthographicSize;
        public float NearClipPlane;
        public float FarClipPlane;
        public float Dutch;
        public bool Orthographic;
        public static LensSettings Default => new LensSettings { FieldOfView = 40f, OrthographicSize = 10f, NearClipPlane = 0.1f, FarClipPlane = 5000f };
    }

    [Serializable]
    public struct PrioritySettings
    {
        public bool Enabled;
        public int m_Value;
        public int Value { get => Enabled ? m_Value : 0; set { m_Value = value; Enabled = true; } }
        public static implicit operator int(PrioritySettings p) => p.Value;
        public static implicit operator PrioritySettings(int value) => new PrioritySettings { Enabled = true, m_Value = value };
    }

    [Serializable]
    public struct CameraTarget
    {
        public Transform TrackingTarget;
        public Transform LookAtTarget;
        public bool CustomLookAtTarget;
    }

    [Serializable]
    public struct ScreenComposerSettings
    {
        public Vector2 ScreenPosition;
        public static ScreenComposerSettings Default => default;
    }

    public static class CinemachineCore
    {
        public enum Stage { Body, Aim, Noise, Finalize }
        internal static readonly List<CinemachineVirtualCameraBase> Cameras = new List<CinemachineVirtualCameraBase>();
        internal static readonly List<CinemachineBrain> Brains = new List<CinemachineBrain>();
        static CinemachineCore() => UnityStandIn.Engine.ResetHooks += () => { Cameras.Clear(); Brains.Clear(); };

        // The brain on the given camera, else the first active one.
        public static CinemachineBrain FindPotentialTargetBrain(CinemachineVirtualCameraBase vcam) =>
            Brains.FirstOrDefault(b => b != null && b.isActiveAndEnabled);
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public PrioritySettings Priority = 10;
        public abstract Transform Follow { get; set; }
        public abstract Transform LookAt { get; set; }
        public string Name => name;
        public bool IsValid => this != null;
        public bool IsLive => CinemachineCore.Brains.Any(b => b != null && b.isActiveAndEnabled && b.ActiveVirtualCamera as CinemachineVirtualCameraBase == this);
        /// <summary>
        /// A plain flag in this stub. In Cinemachine, setting it false makes the camera skip
        /// damping on its next update.
        /// </summary>
        public bool PreviousStateIsValid { get; set; }
        public void Prioritize() => Priority = CinemachineCore.Cameras.Where(c => c != null).Select(c => (int)c.Priority).DefaultIfEmpty(0).Max() + 1;
        protected virtual void OnEnable() { if (!CinemachineCore.Cameras.Contains(this)) CinemachineCore.Cameras.Add(this); }
        protected virtual void OnDisable() => CinemachineCore.Cameras.Remove(this);
    }

    public interface ICinemachineCamera
    {
        string Name { get; }
        bool IsValid { get; }
    }


    public class CinemachineCamera : CinemachineVirtualCameraBase, ICinemachineCamera
    {
        public CameraTarget Target;
        public LensSettings Lens = LensSettings.Default;

        public override Transform Follow { get => Target.TrackingTarget; set => Target.TrackingTarget = value; }
        public override Transform LookAt
        {
            get => Target.CustomLookAtTarget ? Target.LookAtTarget : Target.TrackingTarget;
            set { Target.CustomLookAtTarget = value != Target.TrackingTarget; Target.LookAtTarget = value; }
        }

        // Its procedural components are the CinemachineComponentBase behaviours on the same object.
        public CinemachineComponentBase GetCinemachineComponent(CinemachineCore.Stage stage) =>
            GetComponents<CinemachineComponentBase>().FirstOrDefault(c => c.Stage == stage);
    }

    // A Cinemachine 2 camera, kept for scripts that still use it.
    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase, ICinemachineCamera
    {
        public LensSettings m_Lens = LensSettings.Default;
        [SerializeField] private Transform m_Follow, m_LookAt;
        public override Transform Follow { get => m_Follow; set => m_Follow = value; }
        public override Transform LookAt { get => m_LookAt; set => m_LookAt = value; }
    }

    public abstract class CinemachineComponentBase : MonoBehaviour
    {
        public abstract CinemachineCore.Stage Stage { get; }
        public CinemachineVirtualCameraBase VirtualCamera => GetComponent<CinemachineVirtualCameraBase>();
        public Transform FollowTarget => VirtualCamera != null ? VirtualCamera.Follow : null;
        public Transform LookAtTarget => VirtualCamera != null ? VirtualCamera.LookAt : null;
    }

    public class CinemachinePositionComposer : CinemachineComponentBase
    {
        public float CameraDistance = 10f;
        public Vector3 TargetOffset;
        public Vector3 Damping = Vector3.one;
        public ScreenComposerSettings Composition = ScreenComposerSettings.Default;
        public override CinemachineCore.Stage Stage => CinemachineCore.Stage.Body;
    }

    public class CinemachineRotationComposer : CinemachineComponentBase
    {
        public Vector3 TargetOffset;
        public Vector2 Damping = new Vector2(0.5f, 0.5f);
        public ScreenComposerSettings Composition = ScreenComposerSettings.Default;
        public override CinemachineCore.Stage Stage => CinemachineCore.Stage.Aim;
    }

    // A camera's result: where it is, where it looks and its lens.
    public struct CameraState
    {
        public LensSettings Lens;
        public Vector3 RawPosition;
        public Quaternion RawOrientation;
        public Vector3 ReferenceLookAt;
        public Vector3 PositionCorrection;
        public Quaternion OrientationCorrection;
        private bool _hasLookAt;

        public bool HasLookAt() => _hasLookAt;
        public Vector3 GetCorrectedPosition() => RawPosition + PositionCorrection;
        public Quaternion GetCorrectedOrientation() => RawOrientation * OrientationCorrection;

        internal static CameraState Of(ICinemachineCamera cam)
        {
            var vcam = cam as CinemachineVirtualCameraBase;
            if (vcam == null) return new CameraState { Lens = LensSettings.Default, RawOrientation = Quaternion.identity, OrientationCorrection = Quaternion.identity };
            var lookAt = vcam.LookAt;
            return new CameraState
            {
                Lens = vcam is CinemachineCamera c ? c.Lens : ((CinemachineVirtualCamera)vcam).m_Lens,
                RawPosition = vcam.transform.position,
                RawOrientation = vcam.transform.rotation,
                OrientationCorrection = Quaternion.identity,
                ReferenceLookAt = lookAt != null ? lookAt.position : Vector3.zero,
                _hasLookAt = lookAt != null
            };
        }

        // The state a weight t of the way from a to b.
        internal static CameraState Lerp(CameraState a, CameraState b, float t)
        {
            var lens = b.Lens;
            lens.FieldOfView = Mathf.Lerp(a.Lens.FieldOfView, b.Lens.FieldOfView, t);
            lens.OrthographicSize = Mathf.Lerp(a.Lens.OrthographicSize, b.Lens.OrthographicSize, t);
            return new CameraState
            {
                Lens = lens,
                RawPosition = Vector3.Lerp(a.GetCorrectedPosition(), b.GetCorrectedPosition(), t),
                RawOrientation = Quaternion.Slerp(a.GetCorrectedOrientation(), b.GetCorrectedOrientation(), t),
                OrientationCorrection = Quaternion.identity,
                ReferenceLookAt = Vector3.Lerp(a.HasLookAt() ? a.ReferenceLookAt : b.ReferenceLookAt, b.HasLookAt() ? b.ReferenceLookAt : a.ReferenceLookAt, t),
                _hasLookAt = a.HasLookAt() || b.HasLookAt()
            };
        }
    }

    [Serializable]
    public struct CinemachineBlendDefinition
    {
        public enum Styles { Cut, EaseInOut, EaseIn, EaseOut, HardIn, HardOut, Linear, Custom }
        public Styles Style;
        public float Time;
        public AnimationCurve CustomCurve;
        public CinemachineBlendDefinition(Styles style, float time) { Style = style; Time = time; CustomCurve = null; }
        public float BlendTime => Style == Styles.Cut ? 0f : Time;
        public AnimationCurve BlendCurve => Style == Styles.Custom && CustomCurve != null ? CustomCurve
            : Style == Styles.Linear ? AnimationCurve.Linear(0f, 0f, 1f, 1f) : AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    }

    public class CinemachineBlenderSettings : ScriptableObject
    {
        [Serializable]
        public struct CustomBlend
        {
            public string From;
            public string To;
            public CinemachineBlendDefinition Blend;
        }
        public const string kBlendFromAnyCameraLabel = "**ANY CAMERA**";
        public CustomBlend[] CustomBlends = new CustomBlend[0];

        // The custom blend for the pair (exact names first, then "any camera" on either side), else the default.
        public static CinemachineBlendDefinition LookupBlend(ICinemachineCamera outgoing, ICinemachineCamera incoming,
            CinemachineBlendDefinition defaultBlend, CinemachineBlenderSettings customBlends, Object owner)
        {
            if (customBlends == null) return defaultBlend;
            string from = outgoing?.Name ?? "", to = incoming?.Name ?? "";
            foreach (var (f, t) in new[] { (from, to), (kBlendFromAnyCameraLabel, to), (from, kBlendFromAnyCameraLabel) })
                foreach (var b in customBlends.CustomBlends)
                    if (b.From == f && b.To == t) return b.Blend;
            return defaultBlend;
        }
    }

    public class CinemachineBrain : MonoBehaviour
    {
        public enum UpdateMethods { FixedUpdate, LateUpdate, SmartUpdate, ManualUpdate }
        /// <summary>
        /// Read nowhere in this stub: the brain always updates in LateUpdate, whereas Cinemachine
        /// follows the chosen method, including ManualUpdate.
        /// </summary>
        public UpdateMethods UpdateMethod = UpdateMethods.SmartUpdate;
        public bool IgnoreTimeScale;
        public CinemachineBlendDefinition DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Styles.EaseInOut, 2f);
        public CinemachineBlenderSettings CustomBlends;

        private sealed class Override { public int id, priority; public ICinemachineCamera a, b; public float weight; }
        private readonly List<Override> _overrides = new List<Override>();
        private int _nextOverrideId = 1;

        public static int ActiveBrainCount => CinemachineCore.Brains.Count(b => b != null && b.isActiveAndEnabled);
        public static CinemachineBrain GetActiveBrain(int index) => CinemachineCore.Brains.Where(b => b != null && b.isActiveAndEnabled).ElementAt(index);

        public Camera OutputCamera => GetComponent<Camera>();
        /// <summary>
        /// Always false in this stub, since a change of live camera cuts at once. In Cinemachine it
        /// is true while a blend between cameras runs.
        /// </summary>
        public bool IsBlending => false;

        // The live camera: an override's incoming camera, else the active one with the highest
        // priority (the latest enabled wins a tie).
        public ICinemachineCamera ActiveVirtualCamera
        {
            get
            {
                var o = TopOverride;
                if (o != null) return o.weight >= 0.5f || o.a == null ? o.b : o.a;
                return CinemachineCore.Cameras.Where(c => c != null && c.isActiveAndEnabled)
                    .Select((c, i) => (c, i)).OrderByDescending(x => (int)x.c.Priority).ThenByDescending(x => x.i)
                    .Select(x => x.c as ICinemachineCamera).FirstOrDefault();
            }
        }
        private Override TopOverride => _overrides.OrderByDescending(o => o.priority).ThenByDescending(o => o.id).FirstOrDefault();

        public bool IsLiveChild(ICinemachineCamera cam, bool dominantChildOnly = false)
        {
            if (cam == null) return false;
            var o = TopOverride;
            if (o != null) return dominantChildOnly ? ActiveVirtualCamera == cam : cam == o.b && o.weight > 0f || cam == o.a && o.weight < 1f;
            return ActiveVirtualCamera == cam;
        }

        public CameraState State
        {
            get
            {
                var o = TopOverride;
                if (o != null) return CameraState.Lerp(CameraState.Of(o.a), CameraState.Of(o.b), Mathf.Clamp01(o.weight));
                return CameraState.Of(ActiveVirtualCamera);
            }
        }

        /// <summary>
        /// Does nothing in this stub. In Cinemachine it clears the brain's current blend and camera
        /// state.
        /// </summary>
        public void ResetState() { }

        // Shows camB blended over camA by weightB until released; the id names the override for later calls.
        public int SetCameraOverride(int overrideId, int priority, ICinemachineCamera camA, ICinemachineCamera camB, float weightB, float deltaTime = -1f)
        {
            var o = _overrides.FirstOrDefault(x => x.id == overrideId);
            if (o == null) { o = new Override { id = _nextOverrideId++ }; _overrides.Add(o); }
            o.priority = priority; o.a = camA; o.b = camB; o.weight = weightB;
            return o.id;
        }
        public void ReleaseCameraOverride(int overrideId) => _overrides.RemoveAll(o => o.id == overrideId);

        private void OnEnable() { if (!CinemachineCore.Brains.Contains(this)) CinemachineCore.Brains.Add(this); }
        private void OnDisable() => CinemachineCore.Brains.Remove(this);

        // Puts the live state on the brain's own camera.
        private void LateUpdate()
        {
            if (ActiveVirtualCamera == null) return;
            var state = State;
            transform.SetPositionAndRotation(state.GetCorrectedPosition(), state.GetCorrectedOrientation());
            var cam = OutputCamera;
            // Only field of view and orthographic size reach the camera in this stub.
            // Cinemachine's brain also applies the lens's near and far clip planes.
            if (cam != null) { cam.fieldOfView = state.Lens.FieldOfView; cam.orthographicSize = state.Lens.OrthographicSize; }
        }
    }
}

namespace Cinemachine
{
    // Nothing of this (Cinemachine 2) namespace is called; a script names it in a using directive.
    internal static class NamespaceMarker { }
}
