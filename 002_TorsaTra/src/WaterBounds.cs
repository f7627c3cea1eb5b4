/*
 * Publishes this renderer's world-space top and bottom Y as global shader values every LateUpdate,
 * in edit mode too. A flag is set to 1 while the component is enabled and reset to 0 on disable.
 */
using UnityEngine;

[ExecuteAlways]
[RequireComponent(typeof(Renderer))]
public class WaterBounds : MonoBehaviour
{
    /// <summary>
    /// Property IDs are looked up once instead of hashing the names on every push.
    /// </summary>
    static readonly int TopId = Shader.PropertyToID("_WaterTopY");
    static readonly int BottomId = Shader.PropertyToID("_WaterBottomY");
    static readonly int SetId = Shader.PropertyToID("_WaterBoundsSet");
    Renderer rend;
    void OnEnable() { rend = GetComponent<Renderer>(); Push(); }
    void LateUpdate() { Push(); }
    void OnDisable() { Shader.SetGlobalFloat(SetId, 0f); }
    void Push()
    {
        if (rend == null) rend = GetComponent<Renderer>();
        if (rend == null) return;
        Bounds b = rend.bounds;
        Shader.SetGlobalFloat(TopId, b.max.y);
        Shader.SetGlobalFloat(BottomId, b.min.y);
        Shader.SetGlobalFloat(SetId, 1f);
    }
}
