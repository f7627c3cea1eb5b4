/*
 * Holds the main camera at myRef's pose at start, with orbiting and the CinemachineBrain disabled.
 * Once Fire1 is pressed, control goes back to both.
 */
using Unity.Cinemachine;
using UnityEngine;

namespace Chemistry
{
    public class CamPosRotWhenStart : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            CameraOrbitController = GetComponent<CameraOrbitController>();
            CameraOrbitController.enabled = false;
            Camera.main.transform.position = myRef.transform.position;
            Camera.main.transform.rotation = myRef.transform.rotation;
            // With the brain disabled, Cinemachine no longer drives the main camera's transform,
            // so the pose set above stays in place.
            Camera.main.GetComponent<CinemachineBrain>().enabled = false;
        }

        // Update is called once per frame
        void Update()
        {
            if(Input.GetButton("Fire1"))
            {
                // This runs on every frame the button is held, not only once.
                CameraOrbitController.enabled = true;
                //Start the cinemachine
                Camera.main.GetComponent<CinemachineBrain>().enabled = true;
            }
        }

        public CameraOrbitController CameraOrbitController;

        public Transform myRef;
    }
}
