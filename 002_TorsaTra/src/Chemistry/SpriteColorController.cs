/*
 * Recolours every cached SpriteRenderer under this object each frame: renderers on objects named
 * ignoreName get backgroundColor, and all others get spriteColor.
 */
using UnityEngine;

namespace Chemistry
{
    public class SpriteColorController : MonoBehaviour
    {
        [Header("Color Settings")]
        public Color spriteColor = Color.white;
        public Color backgroundColor = Color.white;

        [Header("Ignore Settings")]
        public string ignoreName = "";

        private SpriteRenderer[] spriteRenderers;

        void Awake()
        {
            // Cache all SpriteRenderers (including children)
            spriteRenderers = GetComponentsInChildren<SpriteRenderer>(true);
        }

        void Update()
        {
            ApplyColor();

        }
        void ApplyColor()
        {
            foreach (var sr in spriteRenderers)
            {
                // The null check skips renderers destroyed since Awake.
                if (sr != null)
                {
                    if (sr.gameObject.name != ignoreName)
                    {
                        sr.color = spriteColor;
                    }
                    else
                    {
                        sr.color = backgroundColor; // Reset color if the name matches ignoreName
                    }
                }
            }
        }
    }
}
