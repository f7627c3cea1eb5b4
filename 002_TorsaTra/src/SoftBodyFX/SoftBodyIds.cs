/*
 * Holds the integer ids of the Soft Body shader's properties, resolved once by Shader.PropertyToID
 * when the class is first used. SoftBodyMaterialUtility, SoftBodyPreset and SoftBodyImpulse pass
 * these ids to Material and MaterialPropertyBlock getters and setters instead of name strings, so
 * each name must match the shader exactly.
 */
using UnityEngine;

namespace SoftBodyFX
{
    // Cached shader property ids for the Soft Body shader.
    public static class SoftBodyIds
    {
        public static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
        public static readonly int BaseMap = Shader.PropertyToID("_BaseMap");
        public static readonly int BumpMap = Shader.PropertyToID("_BumpMap");
        public static readonly int BumpScale = Shader.PropertyToID("_BumpScale");
        public static readonly int Transparency = Shader.PropertyToID("_Transparency");
        public static readonly int UseBaseMapAlpha = Shader.PropertyToID("_UseBaseMapAlpha");
        public static readonly int Metallic = Shader.PropertyToID("_Metallic");
        public static readonly int Smoothness = Shader.PropertyToID("_Smoothness");
        /// <summary>
        /// Written from the preset's rim fields, as the SSS entries below are written from its
        /// translucency fields.
        /// </summary>
        public static readonly int FresnelColor = Shader.PropertyToID("_FresnelColor");
        public static readonly int FresnelPower = Shader.PropertyToID("_FresnelPower");
        public static readonly int FresnelIntensity = Shader.PropertyToID("_FresnelIntensity");
        public static readonly int RimOpacity = Shader.PropertyToID("_RimOpacity");
        public static readonly int SSSColor = Shader.PropertyToID("_SSSColor");
        public static readonly int SSSStrength = Shader.PropertyToID("_SSSStrength");
        public static readonly int SSSPower = Shader.PropertyToID("_SSSPower");
        public static readonly int SSSDistortion = Shader.PropertyToID("_SSSDistortion");
        public static readonly int SSSAmbient = Shader.PropertyToID("_SSSAmbient");
        public static readonly int IridescenceStrength = Shader.PropertyToID("_IridescenceStrength");
        public static readonly int IridescenceScale = Shader.PropertyToID("_IridescenceScale");
        public static readonly int IridescenceOffset = Shader.PropertyToID("_IridescenceOffset");
        /// <summary>
        /// A flag read as on above 0.5; Setup enables the refraction keyword only when it is on and
        /// the surface is transparent.
        /// </summary>
        public static readonly int Refraction = Shader.PropertyToID("_Refraction");
        public static readonly int RefractionStrength = Shader.PropertyToID("_RefractionStrength");
        public static readonly int RefractionMix = Shader.PropertyToID("_RefractionMix");
        public static readonly int RippleAmount = Shader.PropertyToID("_RippleAmount");
        public static readonly int RippleScale = Shader.PropertyToID("_RippleScale");
        public static readonly int RippleSpeed = Shader.PropertyToID("_RippleSpeed");
        /// <summary>
        /// Below 0.5, SoftBodyImpulse converts hit directions into the renderer's local frame;
        /// otherwise it passes world directions through.
        /// </summary>
        public static readonly int FieldSpace = Shader.PropertyToID("_FieldSpace");
        public static readonly int FieldAnchor = Shader.PropertyToID("_FieldAnchor");
        public static readonly int BodyCenter = Shader.PropertyToID("_BodyCenter");
        public static readonly int BodySize = Shader.PropertyToID("_BodySize");
        public static readonly int BodyAxis = Shader.PropertyToID("_BodyAxis");
        /// <summary>
        /// Written by presets; SafeLimit, PinMode, PinWidth, Squash and WaveCount are the inputs
        /// MaxSafeAmplitude combines into its fold-safe cap.
        /// </summary>
        public static readonly int Amplitude = Shader.PropertyToID("_Amplitude");
        public static readonly int WaveCount = Shader.PropertyToID("_WaveCount");
        public static readonly int Speed = Shader.PropertyToID("_Speed");
        public static readonly int Squash = Shader.PropertyToID("_Squash");
        public static readonly int SquashSpeed = Shader.PropertyToID("_SquashSpeed");
        public static readonly int SafeLimit = Shader.PropertyToID("_SafeLimit");
        public static readonly int PinMode = Shader.PropertyToID("_PinMode");
        public static readonly int PinWidth = Shader.PropertyToID("_PinWidth");
        public static readonly int PinVertexColor = Shader.PropertyToID("_PinVertexColor");
        /// <summary>
        /// These three are set per renderer through a property block, never on the shared material;
        /// OnDisable writes a time of -1000 and a strength of 0.
        /// </summary>
        public static readonly int ImpulseTime = Shader.PropertyToID("_ImpulseTime");
        public static readonly int ImpulseStrength = Shader.PropertyToID("_ImpulseStrength");
        /// <summary>
        /// Material values from the preset, shared by every renderer that uses that material.
        /// </summary>
        public static readonly int ImpulseDamping = Shader.PropertyToID("_ImpulseDamping");
        public static readonly int ImpulseFrequency = Shader.PropertyToID("_ImpulseFrequency");
        public static readonly int ImpulseDir = Shader.PropertyToID("_ImpulseDir");
        /// <summary>
        /// Flags read as on above 0.5; Setup derives ZWrite, SrcBlend, DstBlend, Cull and the
        /// render queue from them.
        /// </summary>
        public static readonly int Surface = Shader.PropertyToID("_Surface");
        public static readonly int TwoSided = Shader.PropertyToID("_TwoSided");
        /// <summary>
        /// Copied into ZWrite only for transparent surfaces; opaque surfaces always get 1.
        /// </summary>
        public static readonly int ZWriteTransparent = Shader.PropertyToID("_ZWriteTransparent");
        public static readonly int ZWrite = Shader.PropertyToID("_ZWrite");
        public static readonly int SrcBlend = Shader.PropertyToID("_SrcBlend");
        public static readonly int DstBlend = Shader.PropertyToID("_DstBlend");
        public static readonly int Cull = Shader.PropertyToID("_Cull");
        /// <summary>
        /// Rounded and added to the Geometry or Transparent base queue, so an offset of 2 on a
        /// transparent surface gives 3002.
        /// </summary>
        public static readonly int QueueOffset = Shader.PropertyToID("_QueueOffset");
    }
}
