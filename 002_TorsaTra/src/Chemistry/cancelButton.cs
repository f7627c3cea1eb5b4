using UnityEngine;

namespace Chemistry
{
    /// <summary>
    /// Hides the assigned window; assigning it is required, or the call throws.
    /// </summary>
    public class cancelButton : MonoBehaviour
    {
        public GameObject subWindow;
        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void cancel()
        {
            subWindow.SetActive(false);
        }
    }
}
