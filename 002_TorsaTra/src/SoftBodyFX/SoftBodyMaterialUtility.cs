using UnityEngine;
using UnityEngine.Rendering;

namespace SoftBodyFX
{
    // Material-side glue for the Soft Body shader: surface setup and the fold-safe
    // displacement budget the inspector displays.
    public static class SoftBodyMaterialUtility
    {
        /// <summary>
        /// IsSoftBody compares shader names, so renaming the shader breaks every check here.
        /// </summary>
        public const string ShaderName = "Custom/SoftBody";

        // Separate back-face pass, enabled only for transparent two-sided surfaces.
        private const string BackFacePassName = "SRPDefaultUnlit";

        private const string RefractionKeyword = "_SB_REFRACTION";

        /// <summary>
        /// Null material or shader counts as not Soft Body, so callers can pass anything.
        /// </summary>
        public static bool IsSoftBody(Material material)
        {
            return material != null && material.shader != null && material.shader.name == ShaderName;
        }

        // Full surface setup driven by the material's own _Surface / _TwoSided properties.
        // Opaque two-sided uses cull off; transparent two-sided draws back faces in their own pass.
        public static void Setup(Material material)
        {
            if (!IsSoftBody(material))
            {
                return;
            }

            bool transparent = material.GetFloat(SoftBodyIds.Surface) > 0.5f;
            bool twoSided = material.GetFloat(SoftBodyIds.TwoSided) > 0.5f;

            // RenderType tag lets replacement and depth passes see whether the material is
            // transparent.
            material.SetOverrideTag("RenderType", transparent ? "Transparent" : "Opaque");

            material.SetFloat(SoftBodyIds.SrcBlend, (float)(transparent ? BlendMode.SrcAlpha : BlendMode.One));
            material.SetFloat(SoftBodyIds.DstBlend, (float)(transparent ? BlendMode.OneMinusSrcAlpha : BlendMode.Zero));
            // Opaque surfaces always write depth; transparent ones follow the user toggle.
            material.SetFloat(SoftBodyIds.ZWrite, transparent
                ? material.GetFloat(SoftBodyIds.ZWriteTransparent)
                : 1f);
            material.SetFloat(SoftBodyIds.Cull, (float)(!transparent && twoSided ? CullMode.Off : CullMode.Back));

            material.SetShaderPassEnabled(BackFacePassName, transparent && twoSided);

            int renderQueue = transparent ? (int)RenderQueue.Transparent : (int)RenderQueue.Geometry;
            // Example: transparent with offset 2 gives queue 3002.
            material.renderQueue = renderQueue + Mathf.RoundToInt(material.GetFloat(SoftBodyIds.QueueOffset));

            // Refraction samples what lies behind, so it is only enabled for transparent surfaces.
            SetKeyword(material, RefractionKeyword, transparent && material.GetFloat(SoftBodyIds.Refraction) > 0.5f);
        }

        // Largest amplitude that stays fold-safe for the material's limit, pinning, squash and wave count.
        public static float MaxSafeAmplitude(Material material)
        {
            float safeLimit = Mathf.Max(material.GetFloat(SoftBodyIds.SafeLimit), 0.05f);
            bool pinned = material.GetFloat(SoftBodyIds.PinMode) > 0.5f;
            // Pin falloff steepens as PinWidth shrinks. Example: width 0.5 gives 3; width is
            // floored at 0.05.
            float pinFalloff = pinned ? 1.5f / Mathf.Max(material.GetFloat(SoftBodyIds.PinWidth), 0.05f) : 0f;
            // Squash is capped so that it cannot use up the whole limit; the cap shrinks as
            // pinning gets sharper.
            float maxSquash = safeLimit * 0.6f / (1f + 0.5f * pinFalloff);
            float squashAmount = Mathf.Min(material.GetFloat(SoftBodyIds.Squash), maxSquash);
            float waveCount = Mathf.Max(material.GetFloat(SoftBodyIds.WaveCount), 0.01f);
            float safeSurfaceLoad = 10.88f * waveCount + 1.75f * pinFalloff;
            // At least 5% of the limit is kept as height budget, so the result never reaches zero.
            float safeHeightBudget = Mathf.Max(safeLimit - squashAmount * (1f + 0.5f * pinFalloff), 0.05f * safeLimit);
            // Example: limit 0.8, unpinned, squash 0.07, 1 wave: (0.8 - 0.07) / 10.88 ≈ 0.067.
            return safeHeightBudget / safeSurfaceLoad;
        }

        private static void SetKeyword(Material material, string keyword, bool enabled)
        {
            if (enabled)
            {
                material.EnableKeyword(keyword);
            }
            else
            {
                material.DisableKeyword(keyword);
            }
        }
    }
}
