using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class HudSkinPalette : MonoBehaviour
{
    public HudSkinTheme baseTheme;

    [Tooltip("Written by HudSkinBaker; tells it this prefab is already baked at the current version.")]
    public int bakeVersion;

    // Static, so it outlives a scene change and drives every open palette.
    private static string _forced;   // null = automatic scene pick
    HudSkinTheme _applied;           // null = whatever the prefab started as

    // ---- How the settings menu drives the live scene

    // null releases the force and repaints by the scene pick.
    public static void UseTheme(string themeName)
    {
        _forced = themeName;
        // Inactive palettes are included too, so hidden panels already carry the theme when they
        // are shown.
        foreach (var p in Object.FindObjectsByType<HudSkinPalette>(
                     FindObjectsInactive.Include, FindObjectsSortMode.None))
            p.Apply(p.Pick());
    }

    void Start() { Apply(Pick()); }

    HudSkinTheme Pick()
    {
        // Every theme under any Resources folder is a candidate, in no guaranteed order.
        HudSkinTheme[] all = Resources.LoadAll<HudSkinTheme>("");

        if (!string.IsNullOrEmpty(_forced))
        {
            foreach (var t in all)
                if (t && t.name == _forced) return t;
        }

        string scene = SceneManager.GetActiveScene().name;
        foreach (var t in all)
        {
            // The base theme is excluded so it never wins a scene match; it is only the fallback.
            if (!t || t == baseTheme || t.sceneMatches == null) continue;
            foreach (string m in t.sceneMatches)
                if (!string.IsNullOrEmpty(m) && scene.IndexOf(m,
                        System.StringComparison.OrdinalIgnoreCase) >= 0)
                    return t;
        }
        return baseTheme;   // RESTORE / no match -> the prefab's own original
    }

    void Apply(HudSkinTheme target)
    {
        // Without both a target and the prefab's base theme there is no outgoing palette to map
        // colours from, so nothing is repainted.
        if (!target || !baseTheme) return;
        HudSkinTheme outgoing = _applied ? _applied : baseTheme;
        // Repainting with the theme already shown would map every colour onto itself, so it
        // returns early instead.
        if (target == outgoing) return;

        var byName = new System.Collections.Generic.Dictionary<string, Sprite>();
        // Sprites are swapped by asset name, so a theme must name its sprites exactly as the base
        // theme does. With duplicate names, the last one wins.
        foreach (var s in target.sprites) if (s) byName[s.name] = s;
        
        var colors = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<Color, Color>>();
        // Each public Color field of the outgoing theme is paired with the same field of the
        // target. A colour is recognised by its value, not by where it is used.
        foreach (var f in typeof(HudSkinTheme)
                     .GetFields(BindingFlags.Public | BindingFlags.Instance))
            if (f.FieldType == typeof(Color))
                colors.Add(new System.Collections.Generic.KeyValuePair<Color, Color>(
                    (Color)f.GetValue(outgoing), (Color)f.GetValue(target)));
        
        
        foreach (var img in GetComponentsInChildren<UnityEngine.UI.Image>(true))
        {
            if (img.sprite && byName.TryGetValue(img.sprite.name, out var s)) img.sprite = s;
            Color c = img.color;            // white brushes are left alone
            // Near-white colours are skipped, so a tint that is meant to keep the sprite's own
            // colours survives every theme.
            if (c.r > 0.996f && c.g > 0.996f && c.b > 0.996f) continue;
            // Sprites are swapped anywhere, but colours only change under a layer named "Skin...".
            if (InSkin(img.transform)) img.color = Map(c, colors);
        }
        
        foreach (var t in GetComponentsInChildren<TMPro.TMP_Text>(true))
            if (InSkin(t.transform))
                t.color = Map(t.color, colors);

        // Only the skin components are touched. Their public Sprite and Color fields are swapped
        // and remapped in the same way as the images.
        foreach (var mb in GetComponentsInChildren<MonoBehaviour>(true))
        {
            if (!(mb is HudSkinKey) && !(mb is HudKeyFace)
                && !(mb is HudSkinSoundPanel) && !(mb is HudSkinLayout)) continue;
            
            foreach (var f in mb.GetType()
                         .GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (f.FieldType == typeof(Sprite))
                {
                    var s = (Sprite)f.GetValue(mb);
                    if (s && byName.TryGetValue(s.name, out var s2)) f.SetValue(mb, s2);
                }
                else if (f.FieldType == typeof(Color))
                    f.SetValue(mb, Map((Color)f.GetValue(mb), colors));
            }
            
            // Toggling twice runs OnDisable then OnEnable, so each component rereads its new
            // fields. HudSkinSoundPanel resets its cached state there and repaints.
            mb.enabled = !mb.enabled;
            mb.enabled = !mb.enabled;
        }
        // Recorded only after a real repaint, so the next Apply maps from these colours and not
        // from the prefab's.
        _applied = target;
    }
    

    // ---- Internals

    // True when the transform or one of its ancestors is a skin layer.
    static bool InSkin(Transform t)
    {
        for (; t; t = t.parent) if (t.name.StartsWith("Skin")) return true;
        return false;
    }

    // The colour a theme gives this one: the hue from the theme, and the
    // theme's alpha where the alpha matched the outgoing theme's; any other
    // alpha is kept, only its hue changes.
    static Color Map(Color c, System.Collections.Generic.List
        <System.Collections.Generic.KeyValuePair<Color, Color>> colors)
    {
        foreach (var kv in colors)
        {
            Color w = kv.Key;
            // The tolerance of 0.006 is about 1.5 steps on a 0-255 channel, which absorbs rounding
            // when colours are serialised.
            if (Mathf.Abs(w.r - c.r) < 0.006f && Mathf.Abs(w.g - c.g) < 0.006f
                && Mathf.Abs(w.b - c.b) < 0.006f)
                return new Color(kv.Value.r, kv.Value.g, kv.Value.b,
                    Mathf.Abs(w.a - c.a) < 0.006f ? kv.Value.a : c.a);
        }
        return c;                   // unmatched: unchanged
    }
}
