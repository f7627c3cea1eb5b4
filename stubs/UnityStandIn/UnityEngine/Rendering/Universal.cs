// Stand-in for the Universal Render Pipeline package (UnityEngine.Rendering.Universal): the pipeline asset, per-camera
// data and the post-processing volume components that the scripts use. Nothing is rendered: settings are kept.
using System.Collections.Generic;

namespace UnityEngine.Rendering.Universal
{
    public enum UpscalingFilterSelection { Auto, Linear, Point, FSR, STP }
    public enum CameraRenderType { Base, Overlay }
    public enum CameraOverrideOption { Off, On, UsePipelineSettings }
    public enum HDRColorBufferPrecision { _32Bits, _64Bits }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        private float _renderScale = 1f;
        public float renderScale { get => _renderScale; set => _renderScale = Mathf.Clamp(value, 0.1f, 2f); }
        public int msaaSampleCount { get; set; } = 1;
        public bool supportsHDR { get; set; } = true;
        public bool supportsCameraDepthTexture { get; set; }
        public HDRColorBufferPrecision hdrColorBufferPrecision { get; set; }
        public UpscalingFilterSelection upscalingFilter { get; set; }
        public float shadowDistance { get; set; } = 50f;
        public int shadowCascadeCount { get; set; } = 1;
        public int mainLightShadowmapResolution { get; set; } = 2048;
        public int additionalLightsShadowmapResolution { get; set; } = 2048;
    }

    public static class UniversalRenderPipeline
    {
        /// <summary>
        /// An empty body: nothing is rendered, where URP renders the camera through the pipeline.
        /// </summary>
        public static void RenderSingleCamera(ScriptableRenderContext context, Camera camera) { }
    }

    public class ScriptableRendererData : ScriptableObject { }

    public sealed class UniversalAdditionalCameraData : MonoBehaviour
    {
        public CameraRenderType renderType { get; set; }
        /// <summary>
        /// Always a list here, also for an overlay camera; URP gives null for a camera whose
        /// renderType is not Base and logs a warning.
        /// </summary>
        public List<Camera> cameraStack { get; } = new List<Camera>();
        public bool renderPostProcessing { get; set; }
        public bool renderShadows { get; set; } = true;
        public CameraOverrideOption requiresColorOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
        public CameraOverrideOption requiresDepthOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
        public bool dithering { get; set; }
        public bool stopNaN { get; set; }
        internal int rendererIndex = -1;
        public void SetRenderer(int index) => rendererIndex = index;
    }

    public sealed class Bloom : VolumeComponent
    {
        public MinFloatParameter threshold = new MinFloatParameter(0.9f, 0f);
        public MinFloatParameter intensity = new MinFloatParameter(0f, 0f);
    }
    public sealed class ChromaticAberration : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }
    public sealed class WhiteBalance : VolumeComponent
    {
        public ClampedFloatParameter temperature = new ClampedFloatParameter(0f, -100f, 100f);
        public ClampedFloatParameter tint = new ClampedFloatParameter(0f, -100f, 100f);
    }
}
