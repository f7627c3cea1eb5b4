/*
 * Makes one virtual camera from a list the live one by priority and remembers it as CurrentCam.
 */
using UnityEngine;
using Unity.Cinemachine;
using System.Collections.Generic;

namespace Script.Sampple
{
    public class CameraControllers : MonoBehaviour
    {
        [SerializeField] private List<CinemachineVirtualCamera> mCinemachineVirtualCameras = new();

        private CinemachineVirtualCamera _currentCam;

        public CinemachineVirtualCamera CurrentCam
        {
            get => _currentCam;
        }

        public void SetCamera(CinemachineVirtualCamera vcam)
        {
            _currentCam = vcam;
            foreach (var vCam in mCinemachineVirtualCameras)
            {
                // The chosen camera gets 100 and every other listed one 10, so it outranks the
                // rest; a camera not in the list is stored, but no priority is raised.
                if (vCam == vcam)
                    vCam.Priority = 100;
                else
                    vCam.Priority = 10;
            }
        }
    }
}
