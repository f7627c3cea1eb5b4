using UnityEngine;
using UnityEngine.UI;

namespace Chemistry
{
    /// <summary>
    /// Hides the mask image while emptyPan is active and shows it otherwise, checked every frame.
    /// </summary>
    public class enableMask : MonoBehaviour
    {
        public GameObject mask;
        public GameObject emptyPan;
        Image maskImage;

        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {
            maskImage = mask.GetComponent<Image>();
        }

        // Update is called once per frame
        void Update()
        {
            if (emptyPan.activeInHierarchy) maskImage.enabled = false;
            else maskImage.enabled = true;
        }
    }
}
