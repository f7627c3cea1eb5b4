/*
 * Builds a TextMeshPro font asset at runtime from a Unity Font and its fallback fonts, unless an
 * explicit asset is given, which is returned unchanged. The built asset is kept in static fields
 * together with the primary font and a copy of the fallback array. A later call with the same
 * fonts reuses it, and any change to either one builds a new asset and replaces the cached one.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace MCQQuiz
{
    public static class QuizFonts
    {
        // Cached across scenes so the asset atlas is only rasterized (slow) once.
        private static TMP_FontAsset cached;
        private static Font cachedPrimary;
        private static Font[] cachedFallbacks;

        /// <summary>
        /// Returns null when there is no explicit asset and no primary font, or when the primary
        /// can't be converted; the quiz then leaves its text fonts as they are.
        /// </summary>
        public static TMP_FontAsset Resolve(TMP_FontAsset explicitAsset, Font primary, Font[] fallbacks)
        {
            if (explicitAsset != null) return explicitAsset;
            if (primary == null) return null;
            // A hit needs the same primary and element-by-element equal fallbacks, so a null array
            // and an empty array match because both count as length 0.
            if (cached != null && cachedPrimary == primary && SameFonts(cachedFallbacks, fallbacks)) return cached;

            TMP_FontAsset asset = TMP_FontAsset.CreateFontAsset(primary);
            if (asset == null)
            {
                Debug.LogWarning("[MCQ] Could not create a font from " + primary.name +
                                 ". Make sure 'Include Font Data' is enabled on the font import settings.");
                return null;
            }
            asset.name = primary.name + " (MCQ Runtime)";

            List<TMP_FontAsset> extra = new List<TMP_FontAsset>();
            if (fallbacks != null)
            {
                foreach (Font fb in fallbacks)
                {
                    if (fb == null) continue;
                    // A fallback that fails to convert is skipped without a warning, unlike the
                    // primary.
                    TMP_FontAsset fbAsset = TMP_FontAsset.CreateFontAsset(fb);
                    if (fbAsset == null) continue;
                    fbAsset.name = fb.name + " (MCQ Runtime)";
                    extra.Add(fbAsset);
                }
            }
            // Keep TMP's own default font for Latin, digits and symbols.
            if (Resources.Load<TMP_Settings>("TMP Settings") != null && TMP_Settings.defaultFontAsset != null)
                extra.Add(TMP_Settings.defaultFontAsset);

            asset.fallbackFontAssetTable = extra;
            cached = asset;
            cachedPrimary = primary;
            // Storing a copy means later edits to the caller's array can't make the cache look
            // current.
            cachedFallbacks = fallbacks != null ? (Font[])fallbacks.Clone() : null;
            return asset;
        }

        /// <summary>
        /// Order matters: the same fonts in a different order count as different.
        /// </summary>
        private static bool SameFonts(Font[] a, Font[] b)
        {
            int la = a != null ? a.Length : 0;
            int lb = b != null ? b.Length : 0;
            if (la != lb) return false;
            for (int i = 0; i < la; i++)
                if (a[i] != b[i]) return false;
            return true;
        }
    }
}
