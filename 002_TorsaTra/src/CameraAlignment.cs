/*
 * Turns this object every frame to face the assigned Cinemachine camera.
 */
using Unity.Cinemachine;
using UnityEngine;

public class CameraAlignment : MonoBehaviour
{
    public CinemachineCamera cinemachineCamera;

    void Update()
    {
        if (cinemachineCamera)
            transform.LookAt(cinemachineCamera.transform);
    }
}
