using UnityEngine;

namespace Chemistry
{
    /// <summary>
    /// Scrolls the main texture offset as a function of total time, not by accumulating steps.
    /// </summary>
    public class TextureScroller : MonoBehaviour
    {
        public float scrollSpeedX = 0.5f; // Speed for horizontal scrolling
        public float scrollSpeedY; // Speed for vertical scrolling

        private Renderer rend;
        private Vector2 currentOffset;

        void Start()
        {
            // Store reference to the renderer and material
            rend = GetComponent<Renderer>();
            // This starting offset is overwritten on the first Update.
            currentOffset = rend.material.mainTextureOffset;
        }

        void Update()
        {
            // Calculate new offset based on time
            float offsetX = Mathf.Repeat(Time.time * scrollSpeedX, 1f); // Wrap between 0 and 1
            float offsetY = Mathf.Repeat(Time.time * scrollSpeedY, 1f); // Wrap between 0 and 1

            // Apply the offset to the material
            currentOffset = new Vector2(offsetX, offsetY);
            rend.material.mainTextureOffset = currentOffset;
        }
    }
}
