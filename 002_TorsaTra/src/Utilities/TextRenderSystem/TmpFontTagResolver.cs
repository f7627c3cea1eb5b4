using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Utilities.TextRenderSystem
{
    /// <summary>
    /// Makes <c>&lt;font="Name"&gt;</c> rich-text tags resolve by NAME.
    ///
    /// Before the first scene loads, the TMP Settings default font asset, its fallback
    /// table and the global fallback fonts are registered here and with
    /// MaterialReferenceManager. When TMP cannot find a font named in a tag it calls
    /// TMP_Text.OnFontAssetRequest; the handler answers from the registered fonts, first
    /// by name hash, then by case-insensitive name.
    /// </summary>
    public static class TmpFontTagResolver
    {
        static readonly Dictionary<int, TMP_FontAsset> _byHash = new Dictionary<int, TMP_FontAsset>(8);
        static bool _initialized;

        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Initialize()
        {
            if (_initialized)
                return;
            _initialized = true;

            TMP_FontAsset defaultFont = TMP_Settings.defaultFontAsset;
            // Without a default font nothing is registered, and the request handler is never
            // subscribed.
            if (defaultFont == null)
            {
                UnityEngine.Debug.LogWarning("[TmpFontTagResolver] TMP Settings has no default font asset; <font> tags for it will not resolve.");
                return;
            }

            Register(defaultFont);
            if (defaultFont.fallbackFontAssetTable != null)
                foreach (TMP_FontAsset font in defaultFont.fallbackFontAssetTable)
                    Register(font);
            var runtimeFallbacks = TMP_Settings.fallbackFontAssets;
            if (runtimeFallbacks != null)
                foreach (TMP_FontAsset font in runtimeFallbacks)
                    Register(font);

            // Removing before adding keeps a single subscription even if this runs again, since
            // the static event may survive while _initialized is reset.
            TMP_Text.OnFontAssetRequest -= OnFontAssetRequest;   // guard against domain-reload double-subscription
            TMP_Text.OnFontAssetRequest += OnFontAssetRequest;
        }

        /// <summary>
        /// Register any additional TMP_FontAsset (e.g. one loaded at runtime, or a
        /// font that isn't the Inspector-assigned default) so a &lt;font&gt; tag
        /// referring to it by name resolves. Safe to call repeatedly.
        /// </summary>
        public static void Register(TMP_FontAsset font)
        {
            if (font == null)
                return;
            int hash = font.hashCode;
            // A font already registered under the same hash returns early, so calling again adds
            // nothing twice to MaterialReferenceManager. A different font with the same hash
            // replaces it.
            if (_byHash.TryGetValue(hash, out TMP_FontAsset existing) && existing == font)
                return;
            _byHash[hash] = font;
            MaterialReferenceManager.AddFontAsset(font);
        }


        /// Called by TMP when a &lt;font&gt; tag names a font it has not resolved itself.
        /// Returns a registered font matching the name hash, else one matching the name,
        /// else null.
        static TMP_FontAsset OnFontAssetRequest(int nameHash, string fontName)
        {
            if (_byHash.TryGetValue(nameHash, out TMP_FontAsset match) && match != null)
                return match;

            // Fallback by name covers tags whose hash differs from the stored font hashCode; null
            // entries are skipped.
            foreach (TMP_FontAsset font in _byHash.Values)
                if (font != null && string.Equals(font.name, fontName, System.StringComparison.OrdinalIgnoreCase))
                    return font;

            return null;
        }

    }
}
