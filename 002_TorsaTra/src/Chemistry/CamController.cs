/*
 * Points a Cinemachine camera at a configured target when ChangeCamView is called. The call sets
 * Follow and LookAt, retargets the optional CameraPanner, and sets the position composer's
 * distance to CameraDistance.
 */
using Script.NewInputSystem;
using Unity.Cinemachine;
using UnityEngine;

namespace Chemistry
{
    public class CamController : MonoBehaviour
    {
        public CinemachineCamera CinemachineCamera;
        public CameraPanner CameraPanner;
        public CinemachinePositionComposer CinemachinePositionComposer;
        public Transform Target;
        public float FOV;
        public float CameraDistance;
        public float CurrentDistance;

        void Start()
        {
            // Records the composer's distance at load, before any ChangeCamView call overwrites
            // it.
            CurrentDistance = CinemachinePositionComposer.CameraDistance;
        }

        // Update is called once per frame
        void Update()
        {
        }

        public void ChangeCamView()
        {
            CinemachineCamera.Follow = Target;
            CinemachineCamera.LookAt = Target;
            if (CameraPanner != null)
            {
                CameraPanner.target = Target;
            }
            CinemachinePositionComposer.CameraDistance = CameraDistance;
        }
    }
}
