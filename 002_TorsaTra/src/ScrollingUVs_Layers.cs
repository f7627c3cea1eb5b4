/*
 * Scrolls a texture on this object's renderer by adding uvAnimationRate per second to the named
 * texture's offset.
 */
using UnityEngine;

public class ScrollingUVs_Layers : MonoBehaviour {
    public Vector2 uvAnimationRate = new Vector2( 1.0f, 0.0f );
    public string textureName = "_MainTex";

    Vector2 uvOffset = Vector2.zero;
    Renderer rend;
    Material materialInstance;

    void Awake()
    {
        rend = GetComponent<Renderer>();

        // Create a material instance to avoid modifying shared material
        materialInstance = rend.material;
    }

    void LateUpdate()
    {
        // The offset keeps growing while the renderer is disabled, so the scroll picks up further
        // along when it shows again.
        uvOffset += uvAnimationRate * Time.deltaTime;

        if( rend.enabled )
        {
            materialInstance.SetTextureOffset( textureName, uvOffset );
        }
    }

    void OnDestroy()
    {
        // Renderer.material handed back a per-renderer copy, so it is destroyed together with this
        // object.
        if (materialInstance != null)
        {
            Destroy(materialInstance);
        }
    }
}
