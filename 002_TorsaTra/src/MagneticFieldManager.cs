/*
 * Acts as a scene-wide registry of field sources whose contributions are summed at any point.
 */
using UnityEngine;
using System.Collections.Generic;

public class MagneticFieldManager : MonoBehaviour
{
    public static MagneticFieldManager Instance;
    private readonly List<IMagneticFieldSource> sources = new();

    void Awake()
    {
        // The last instance to wake becomes Instance, and sources such as UniformMagneticField
        // need it set before they enable.
        Instance = this;
    }

    public void Register(IMagneticFieldSource src)
    {
        // Registering the same source twice has no effect, so it is never counted twice.
        if (!sources.Contains(src))
        {
            sources.Add(src);
        }
    }

    public void Unregister(IMagneticFieldSource src)
    {
        sources.Remove(src);
    }

    public Vector3 GetFieldAt(Vector3 position)
    {
        // The result stays zero when no source is registered.
        Vector3 total = Vector3.zero;
        foreach (var s in sources)
            total += s.GetFieldAt(position);

        return total;
    }
}
