/*
 * Shows or hides this sprite and two of its child sprites by alpha, following whether the object
 * named "Compound" is active in the hierarchy. Each frame it copies this sprite's color, sets
 * alpha to 1 or 0, and writes that color to all three renderers, so the children also take this
 * sprite's RGB.
 */
using UnityEngine;

namespace Chemistry
{
    public class DestroyClone : MonoBehaviour
    {

        public SpriteRenderer[] SpriteRendererInChildren;
        private SpriteRenderer SpriteRenderer;

        public GameObject Compound;

        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {
            SpriteRenderer = GetComponent<SpriteRenderer>();
            // The result includes this object's own renderer first, so indexes 1 and 2 are the
            // next two renderers found. At least three are required.
            SpriteRendererInChildren = GetComponentsInChildren<SpriteRenderer>();
            Compound = GameObject.Find("Compound");
        }

        // Update is called once per frame
        void Update()
        {
            Color fadeTo;
            if (Compound.activeInHierarchy)
            {
                fadeTo = SpriteRenderer.color;
                fadeTo.a = Mathf.Clamp01(1);

                SpriteRendererInChildren[1].color = fadeTo;
                SpriteRendererInChildren[2].color = fadeTo;
                SpriteRenderer.color = fadeTo;
            }
            else
            {
                fadeTo = SpriteRenderer.color;
                fadeTo.a = Mathf.Clamp01(0);

                SpriteRendererInChildren[1].color = fadeTo;
                SpriteRendererInChildren[2].color = fadeTo;
                SpriteRenderer.color = fadeTo;
            }
        }


        public void destroyAllClone() { }
    }
}
