using UnityEngine;

namespace Chemistry
{
    public class LookAtCam : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            myCam = Camera.main;
        }

        void LateUpdate()
        {
            // LateUpdate makes it face the camera after the camera has moved this frame.
            transform.LookAt(myCam.transform);
        }

        private Camera myCam;
    }
}
