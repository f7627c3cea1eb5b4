/*
 * Settings enums, bit flags and a material-property callback contract for beam rendering. Flag
 * enums combine with |, and the DirtyProps composites divide its bits into two non-overlapping
 * groups.
 */
using System;
using UnityEngine;

namespace VLB
{
    public enum AttenuationEquation { Linear, Quadratic, Blend }

    public enum AttenuationEquationHD { Linear, Quadratic }

    /// <summary>
    /// Each member is a distinct power of two from 1 to 1024, so any subset fits in one int.
    /// </summary>
    [Flags]
    public enum BeamProps
    {
        Transform = 1,
        Color = 2,
        BlendingMode = 4,
        Intensity = 8,
        SideSoftness = 16,
        SpotShape = 32,
        FallOffAttenuation = 64,
        Noise3D = 128,
        SDConeGeometry = 256,
        SDSoftIntersectBlendingDist = 512,
        Props2D = 1024,
    }

    public enum BlendingMode { Additive, SoftAdditive, TraditionalTransparency }

    public enum ColorMode { Flat, Gradient }

    public enum CookieChannel { Red, Green, Blue, Alpha, RGBA }

    public enum Dimensions { Dim3D, Dim2D }

    /// <summary>
    /// Bits run from 2 to 65536, and All (131070) is every listed bit. OnlyMaterialChangeOnly is
    /// 5928 = 8+32+256+512+1024+4096, which covers ColorMode, BlendingMode, Attenuation,
    /// Dimensions, RaymarchingQuality and NoiseMode. Adding AllWithoutMaterialChange (125142) gives
    /// exactly All, with no overlap.
    /// </summary>
    [Flags]
    public enum DirtyProps
    {
        None = 0,
        Intensity = 2,
        HDRPExposureWeight = 4,
        ColorMode = 8,
        Color = 16,
        BlendingMode = 32,
        Cone = 64,
        SideSoftness = 128,
        Attenuation = 256,
        Dimensions = 512,
        RaymarchingQuality = 1024,
        Jittering = 2048,
        NoiseMode = 4096,
        NoiseIntensity = 8192,
        NoiseVelocityAndScale = 16384,
        CookieProps = 32768,
        ShadowProps = 65536,
        AllWithoutMaterialChange = 125142,
        OnlyMaterialChangeOnly = 5928,
        All = 131070,
    }

    /// <summary>
    /// OnBeamMoveAndEveryXFrames is 4|8. ShadowUpdateRate below uses the same numbers, so casting
    /// between the two through int keeps the meaning.
    /// </summary>
    [Flags]
    public enum DynamicOcclusionUpdateRate
    {
        Never = 1,
        OnEnable = 2,
        OnBeamMove = 4,
        EveryXFrames = 8,
        OnBeamMoveAndEveryXFrames = 12,
    }

    public enum FeatureEnabledColorGradient { Off, HighOnly, HighAndLow }

    public static class MaterialModifier
    {
        public delegate void Callback(Interface owner);

        /// <summary>
        /// Overloads are chosen by the static type of the value, so a Color argument calls the
        /// Color setter rather than the Vector4 one. nameID is an int property id, not a name
        /// string.
        /// </summary>
        public interface Interface
        {
            void SetMaterialProp(int nameID, float value);
            void SetMaterialProp(int nameID, Vector4 value);
            void SetMaterialProp(int nameID, Color value);
            void SetMaterialProp(int nameID, Matrix4x4 value);
            void SetMaterialProp(int nameID, Texture value);
        }
    }

    public enum MeshType { Shared, Custom }

    public enum NoiseMode { Disabled, WorldSpace, LocalSpace }

    public enum ParticlesDirection { Random, LocalSpace, WorldSpace }

    public enum PlaneAlignment { Surface, Beam }

    public enum RenderPipeline { BuiltIn, URP, HDRP }

    /// <summary>
    /// These numbers match Unity's built-in render queue values; for example, Transparent is 3000.
    /// </summary>
    public enum RenderQueue
    {
        Custom = 0,
        Background = 1000,
        Geometry = 2000,
        AlphaTest = 2450,
        GeometryLast = 2500,
        Transparent = 3000,
        Overlay = 4000,
    }

    public enum RenderingMode { MultiPass, Default, GPUInstancing, SRPBatcher }

    public enum ShaderAccuracy { Fast, High }

    public enum ShaderMode { SD, HD }

    [Flags]
    public enum ShadowUpdateRate
    {
        Never = 1,
        OnEnable = 2,
        OnBeamMove = 4,
        EveryXFrames = 8,
        OnBeamMoveAndEveryXFrames = 12,
    }
}
