/*
 * Sets the camera background from whichever child of this object is active. ApplyColors scans the
 * children in order and uses the colour at the same index. Update rescans whenever the remembered
 * child is null or inactive.
 */
using UnityEngine;

namespace Chemistry
{
    public class BackgroundColorManager : MonoBehaviour
    {
        public GameObject myCurrent;
        public Camera myCam;

        public Color[] colors = new Color[21];
        

        void Start()
        {
            
            ApplyColors();
        }

        void ApplyColors()
        {
            // Children beyond the colour array, and colours beyond the child count, are ignored.
            // If several children are active, the last one scanned wins, because the loop does not
            // stop early.
            int count = Mathf.Min(colors.Length, transform.childCount);

            for (int i = 0; i < count; i++)
            {
                GameObject child = transform.GetChild(i).gameObject;
                if (child.activeInHierarchy)
                {
                    myCurrent = child;
                    myCam.backgroundColor = colors[i];
                }
            }
        }

        void Update()
        {   
            if(myCurrent == null)
            {
                ApplyColors();
                return;
            }

            if(!myCurrent.activeInHierarchy)
            {
                ApplyColors();
            }
        }

    } 
}
