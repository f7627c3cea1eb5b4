// Stand-in for UnityEngine.Rendering (core render pipeline): rendering enums, GraphicsSettings, the render-pipeline
// asset and events, Volume and its profile and parameters. Nothing is rendered: values are kept.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum IndexFormat { UInt16, UInt32 }
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
    public enum CullMode { Off, Front, Back }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum ReflectionProbeMode { Baked, Realtime, Custom }
    public enum ReflectionProbeRefreshMode { OnAwake, EveryFrame, ViaScripting }
    public enum ReflectionProbeTimeSlicingMode { AllFacesAtOnce, IndividualFaces, NoTimeSlicing }
    public enum ReflectionProbeClearFlags { Skybox = 1, SolidColor = 2 }

    public abstract class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset defaultRenderPipeline { get; set; }
        public static RenderPipelineAsset currentRenderPipeline => QualitySettings.renderPipeline != null ? QualitySettings.renderPipeline : defaultRenderPipeline;
    }

    public struct ScriptableRenderContext { }

    // Nothing renders, so these events are never raised; handlers are kept.
    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
    }

    public class Volume : Behaviour
    {
        private VolumeProfile _profile;
        public bool isGlobal { get; set; } = true;
        public float weight { get; set; } = 1f;
        public float priority { get; set; }
        public VolumeProfile sharedProfile { get; set; }
        public VolumeProfile profile
        {
            get { if (_profile == null) _profile = sharedProfile != null ? Object.Instantiate(sharedProfile) : ScriptableObject.CreateInstance<VolumeProfile>(); return _profile; }
            set => _profile = value;
        }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            // The first component that is T or derives from it is returned here. Unity's
            // VolumeProfile matches only components of exactly type T.
            foreach (var c in components) if (c is T t) { component = t; return true; }
            component = null; return false;
        }
    }

    public abstract class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public abstract class VolumeParameter { public bool overrideState; }
    public class VolumeParameter<T> : VolumeParameter
    {
        protected T m_Value;
        public VolumeParameter(T value, bool overrideState = false) { m_Value = value; this.overrideState = overrideState; }
        public virtual T value { get => m_Value; set => m_Value = value; }
        public void Override(T x) { overrideState = true; value = x; }
    }
    public class ClampedFloatParameter : VolumeParameter<float>
    {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; }
        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }
    public class MinFloatParameter : VolumeParameter<float>
    {
        public float min;
        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) { this.min = min; }
        public override float value { get => m_Value; set => m_Value = Mathf.Max(value, min); }
    }
}
