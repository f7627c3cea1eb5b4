/*
 * Stores a complete look and motion setup for the Soft Body shader as an asset, and either copies
 * it onto a material or checks whether a material already carries it. Apply writes the four
 * surface flags as 0 or 1, the two colors, and every float listed by FloatEntries, then runs
 * SoftBodyMaterialUtility.Setup so blending, depth, culling, queue and keyword follow the new
 * flags. Matches reads the same properties back and compares them within MatchEpsilon, so the two
 * methods stay in step only while each new float is added to FloatEntries.
 */
using UnityEngine;

namespace SoftBodyFX
{
    // A set of Soft Body material values applied per progression type.
    [CreateAssetMenu(menuName = "Soft Body/Preset", fileName = "SoftBodyPreset")]
    public sealed class SoftBodyPreset : ScriptableObject
    {
        /// <summary>
        /// Written to _Surface as 1 or 0; Setup turns it into blend modes, the render queue and the
        /// back-face pass.
        /// </summary>
        [Header("Surface")]
        public bool transparent = true;
        [Tooltip("Transparent: draws back faces then front faces. Opaque: single pass, no culling.")]
        public bool twoSided = true;
        /// <summary>
        /// Setup copies this into ZWrite only for transparent surfaces; opaque surfaces always
        /// write depth.
        /// </summary>
        [Tooltip("Transparent only. Writing depth hides objects behind/inside the body - leave off for organisms with inner parts.")]
        public bool zWriteTransparent;
        [Range(0f, 1f)] public float transparency = 0.45f;
        [Range(0f, 1f)] public float metallic;
        [Range(0f, 1f)] public float smoothness = 0.9f;
        [Range(0f, 2f)] public float bumpScale = 1f;
        /// <summary>
        /// Neither written by Apply nor compared by Matches.
        /// </summary>
        [Tooltip("Sort order in the preset dropdown.")]
        public int order;

        [Header("Rim / Translucency")]
        public Color rimColor = Color.white;
        [Range(0.1f, 8f)] public float rimPower = 3f;
        [Range(0f, 2f)] public float rimIntensity = 0.6f;
        [Range(0f, 2f)] public float rimOpacity = 0.5f;
        public Color translucencyColor = new Color(1f, 0.85f, 0.8f, 1f);
        [Range(0f, 4f)] public float translucencyStrength = 1.2f;
        [Range(0.5f, 16f)] public float translucencyPower = 4f;
        [Range(0f, 1f)] public float translucencyDistortion = 0.5f;
        [Range(0f, 2f)] public float translucencyAmbient = 0.35f;
        [Header("Iridescence")]
        [Range(0f, 1f)] public float iridescenceStrength;
        [Range(0.1f, 6f)] public float iridescenceScale = 1.6f;
        [Range(-1f, 1f)] public float iridescenceOffset;

        /// <summary>
        /// Setup enables the refraction keyword only when this and transparent are both on.
        /// </summary>
        [Header("Refraction (needs URP Opaque Texture)")]
        public bool refraction;
        [Range(0f, 2f)] public float refractionStrength = 0.5f;
        [Range(0f, 1f)] public float refractionMix = 0.6f;

        [Header("Surface ripples (normal-only detail)")]
        [Range(0f, 1f)] public float rippleAmount = 0.06f;
        [Range(0.5f, 20f)] public float rippleScale = 3f;
        [Range(0f, 4f)] public float rippleSpeed = 0.4f;

        [Header("Motion")]
        [Tooltip("Fraction of body size. Clamped by the fold-safe limit.")]
        [Range(0f, 0.25f)] public float amplitude = 0.05f;
        [Tooltip("Waves across the body. Low = big soft motion, high = fine ripples.")]
        [Range(0.25f, 8f)] public float waveCount = 1f;
        [Range(0f, 4f)] public float speed = 0.45f;
        [Range(0f, 0.6f)] public float squash = 0.07f;
        [Range(0f, 4f)] public float squashSpeed = 0.9f;
        /// <summary>
        /// With pinning off, MaxSafeAmplitude on these defaults gives 0.73 / 10.88, about 0.067
        /// (the limit of 0.8 minus the squash of 0.07, over 10.88 times one wave), so an amplitude
        /// of 0.05 fits; pinning the material lowers the cap, and Apply writes amplitude unchanged.
        /// </summary>
        [Range(0.2f, 2f)] public float safeLimit = 0.8f;
        /// <summary>
        /// Damping and frequency are stored on the material, so every renderer sharing it rings the
        /// same way when hit.
        /// </summary>
        [Header("Impulse response (how a tap rings out)")]
        [Range(0.1f, 10f)] public float impulseDamping = 3f;
        [Range(0.1f, 8f)] public float impulseFrequency = 2.2f;

        /// <summary>
        /// Tolerance used by Matches: 0.45 against 0.4505 differs by 0.0005 and still counts as a
        /// match.
        /// </summary>
        private const float MatchEpsilon = 0.001f;

        // Every float Apply writes, shared with Matches().
        private (int id, float value)[] FloatEntries()
        {
            // A new array is built on each call; Apply and Matches both walk it, so a float
            // missing here is neither written nor checked.
            return new[]
            {
                (SoftBodyIds.Transparency, transparency),
                (SoftBodyIds.Metallic, metallic),
                (SoftBodyIds.Smoothness, smoothness),
                (SoftBodyIds.BumpScale, bumpScale),
                (SoftBodyIds.FresnelPower, rimPower),
                (SoftBodyIds.FresnelIntensity, rimIntensity),
                (SoftBodyIds.RimOpacity, rimOpacity),
                (SoftBodyIds.SSSStrength, translucencyStrength),
                (SoftBodyIds.SSSPower, translucencyPower),
                (SoftBodyIds.SSSDistortion, translucencyDistortion),
                (SoftBodyIds.SSSAmbient, translucencyAmbient),
                (SoftBodyIds.IridescenceStrength, iridescenceStrength),
                (SoftBodyIds.IridescenceScale, iridescenceScale),
                (SoftBodyIds.IridescenceOffset, iridescenceOffset),
                (SoftBodyIds.RefractionStrength, refractionStrength),
                (SoftBodyIds.RefractionMix, refractionMix),
                (SoftBodyIds.RippleAmount, rippleAmount),
                (SoftBodyIds.RippleScale, rippleScale),
                (SoftBodyIds.RippleSpeed, rippleSpeed),
                (SoftBodyIds.Amplitude, amplitude),
                (SoftBodyIds.WaveCount, waveCount),
                (SoftBodyIds.Speed, speed),
                (SoftBodyIds.Squash, squash),
                (SoftBodyIds.SquashSpeed, squashSpeed),
                (SoftBodyIds.SafeLimit, safeLimit),
                (SoftBodyIds.ImpulseDamping, impulseDamping),
                (SoftBodyIds.ImpulseFrequency, impulseFrequency)
            };
        }

        private static bool Differs(float a, float b)
        {
            return Mathf.Abs(a - b) > MatchEpsilon;
        }

        /// <summary>
        /// Colors match only when all four channels are within tolerance.
        /// </summary>
        private static bool Differs(Color a, Color b)
        {
            return Differs(a.r, b.r) || Differs(a.g, b.g) || Differs(a.b, b.b) || Differs(a.a, b.a);
        }

        public void Apply(Material material)
        {
            // A material on another shader is left unchanged.
            if (!SoftBodyMaterialUtility.IsSoftBody(material))
            {
                return;
            }
            // Flags and colors are not in FloatEntries, so they are written one by one here.
            material.SetFloat(SoftBodyIds.Surface, transparent ? 1f : 0f);
            material.SetFloat(SoftBodyIds.TwoSided, twoSided ? 1f : 0f);
            material.SetFloat(SoftBodyIds.ZWriteTransparent, zWriteTransparent ? 1f : 0f);
            material.SetFloat(SoftBodyIds.Refraction, refraction ? 1f : 0f);
            material.SetColor(SoftBodyIds.FresnelColor, rimColor);
            material.SetColor(SoftBodyIds.SSSColor, translucencyColor);
            foreach ((int id, float value) in FloatEntries())
            {
                material.SetFloat(id, value);
            }
            // Without this call changing _Surface / _TwoSided / _ZWriteTransparent / _Refraction
            // would leave the shared material in its old surface mode.
            SoftBodyMaterialUtility.Setup(material);
        }

        // True when every field this preset writes already matches the material.
        public bool Matches(Material material)
        {
            if (!SoftBodyMaterialUtility.IsSoftBody(material))
            {
                return false;
            }
            // The flags and colors are checked by hand first, matching the writes Apply makes
            // outside FloatEntries.
            if (Differs(material.GetFloat(SoftBodyIds.Surface), transparent ? 1f : 0f)
                || Differs(material.GetFloat(SoftBodyIds.TwoSided), twoSided ? 1f : 0f)
                || Differs(material.GetFloat(SoftBodyIds.ZWriteTransparent), zWriteTransparent ? 1f : 0f)
                || Differs(material.GetFloat(SoftBodyIds.Refraction), refraction ? 1f : 0f)
                || Differs(material.GetColor(SoftBodyIds.FresnelColor), rimColor)
                || Differs(material.GetColor(SoftBodyIds.SSSColor), translucencyColor))
            {
                return false;
            }
            // Properties that Setup derives (blend, cull, ZWrite, queue) are not compared, only
            // the values Apply sets directly.
            foreach ((int id, float value) in FloatEntries())
            {
                if (Differs(material.GetFloat(id), value))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
