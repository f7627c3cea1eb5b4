/*
 * Turns three editor-set gradients into horizontal gradient textures on demand, building each one
 * the first time its getter runs and reusing it after that. The cached textures are private fields
 * and are not serialized, so they are rebuilt after the asset reloads.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "UIToolkitSO/Nav Button Style")]
public class NavButtonStyle : ScriptableObject
{
    [Header("Gradients")]
    public Gradient activeGradient;
    public Gradient inactiveGradient;
    public Gradient selectedGradient;

    private Texture2D activeTex;
    private Texture2D inactiveTex;
    private Texture2D selectedTex;

    public Texture2D GetActiveTex() => GetOrCreate(ref activeTex, activeGradient);
    public Texture2D GetInactiveTex() => GetOrCreate(ref inactiveTex, inactiveGradient);
    public Texture2D GetSelectedTex() => GetOrCreate(ref selectedTex, selectedGradient);

    /// <summary>
    /// A changed gradient is not picked up while the cached texture still exists.
    /// </summary>
    private Texture2D GetOrCreate(ref Texture2D tex, Gradient gradient)
    {
        if (tex == null)
            tex = Generate(gradient);
        return tex;
    }
    private Texture2D Generate(Gradient gradient, int width = 256)
    {
        var tex = new Texture2D(width, 1);
        tex.wrapMode = TextureWrapMode.Clamp;

        for (int i = 0; i < width; i++)
        {
            // Spreads t evenly from 0 to 1: with width 256, pixel 0 gets t = 0 and pixel 255 gets
            // t = 1.
            float t = i / (float)(width - 1);
            tex.SetPixel(i, 0, gradient.Evaluate(t));
        }

        tex.Apply();
        return tex;
    }
}
