/*
 * Picks the live camera from a list of Cinemachine cameras by rewriting their priorities, and
 * eases the second camera's local yaw toward a tilt chosen by the sign of a velocity. SetupCamera
 * works by index, while CameraRotateController only ever touches index 1 and must be called every
 * frame to keep moving.
 */
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;
using _SSC.Script.Physic.Chapter2Motion;

namespace _TALTANOR.Script.Physic.Chapter2Motion
{
    public class CameraPiroritySetup : MonoBehaviour, ISetableCinemachineCamera
    {
        [SerializeField] private List<CinemachineCamera> cameras;

        [Header("--- Camera Settings ---")]
        public float camRotationAngle = 15f; // มุมที่ต้องการเอียง
        public float camSmoothSpeed = 5f;   // ความนุ่มนวลในการเอียงกล้อง

        /// <summary>
        /// Gives the camera at the index priority 20 and every other listed camera 100; an index
        /// outside the list throws before any priority is changed.
        /// </summary>
        public void SetupCamera(int index)
        {
            var selectCamera = cameras[index];

            foreach(var cam in cameras) 
                cam.Priority = cam == selectCamera ? 20 : 100;
        }

        public void CameraRotateController(float currentVel)
        {
            if (cameras.Count <= 1 || cameras[1] == null) return;

            CinemachineCamera camera = cameras[1];

            // Velocities within ±0.01 count as stopped, so the yaw eases back to 0.
            float targetRot = 0;
            if (currentVel > 0.01f) targetRot = camRotationAngle; // เอียงขวา
            else if (currentVel < -0.01f) targetRot = -camRotationAngle;  // เอียงซ้าย
            
            float currentZ = camera.transform.localEulerAngles.y;
            
            // แก้ปัญหา Euler Angle (เช่น -10 vs 350) เพื่อให้การ Lerp ราบรื่น
            if (currentZ > 180) currentZ -= 360;

            // Each call covers a fraction of the remaining gap: with speed 5 at 60 fps that is
            // about 0.083, so going from 0 toward 15 the first step reaches about 1.25 degrees.
            float newZ = Mathf.Lerp(currentZ, targetRot, Time.deltaTime * camSmoothSpeed);
            
            camera.transform.localEulerAngles = new Vector3(
                camera.transform.localEulerAngles.x, 
                newZ, // เอียงแกน Y (ตามรูป) อาจต้องเปลี่ยนเป็น Z ถ้าวางกล้องแนวตั้ง
                camera.transform.localEulerAngles.z
            );
        }
    }
}
