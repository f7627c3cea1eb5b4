using System.Collections.Generic;
using UnityEngine;

/// <summary>Finds shaders by name, falling back to the lab materials kept in
/// Resources and then to Sprites/Default.</summary>
public static class LabShaders
{
    static readonly Dictionary<string, Shader> Cache = new Dictionary<string, Shader>();
    static Material[] _keep;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Load()
    {
        // Keep the lab materials loaded so their shaders can be found by name.
        if (_keep == null || _keep.Length == 0)
        {
            _keep = Resources.LoadAll<Material>("LabShaders");
        }
    }

    public static Shader Find(string shaderName)
    {
        // A cached shader that has since been destroyed fails this test and is looked up again.
        if (Cache.TryGetValue(shaderName, out Shader cached) && cached) return cached;
        Shader shader = Shader.Find(shaderName);
        if (!shader)
        {
            Load();
            // Shaders that exist only through these materials may not be found by Shader.Find.
            foreach (Material material in _keep)
            {
                if (material && material.shader && material.shader.name == shaderName)
                {
                    shader = material.shader;
                    break;
                }
            }
        }
        // Sprites/Default is the last resort; a name that finds nothing at all is not cached.
        if (!shader && shaderName != "Sprites/Default") shader = Shader.Find("Sprites/Default");
        if (shader) Cache[shaderName] = shader;
        return shader;
    }
}
