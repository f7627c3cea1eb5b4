using UnityEngine;

namespace Chemistry
{
    /// <summary>
    /// Caps how many objects sit under this transform; put it on an ion spawn point.
    /// </summary>
    public class moleculeLimit : MonoBehaviour
    {
        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {

        }


        public void Check()
        {
            Transform[] transforms = GetComponentsInChildren<Transform>();

            // GetComponentsInChildren includes this transform itself at index 0, so 30 means 29
            // children; index 1 is the first child, the oldest spawn, and it is removed.
            if (transforms.Length > 30)
            {
                Destroy(transforms[1].gameObject);
            }
        }

    }
}
