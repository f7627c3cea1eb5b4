/*
 * Switches which Cinemachine camera is live by giving the chosen camera priority 100 and every
 * other listed camera 10, so the highest priority wins. A camera can be chosen directly through
 * the public SetCamera, or by list index through SequenceController.OnSectionChanged, which the
 * component listens to only while enabled.
 */
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;

public class CameraController : MonoBehaviour
{
    [SerializeField] private List<CinemachineCamera> m_CinemachineVirtualCameras = new();
    private CinemachineCamera _currentCam;

    public CinemachineCamera CurrentCam => _currentCam;

    private void OnEnable()
    {
        // Subscribe to section changes
        SequenceController.OnSectionChanged += SetCamera;
    }

    private void OnDisable()
    {
        // Unsubscribe from section changes
        SequenceController.OnSectionChanged -= SetCamera;
    }

    public void SetCamera(CinemachineCamera vcam)
    {
        if (vcam is null)
        {
            // A null request leaves the priorities and CurrentCam unchanged.
            return;
        }

        // Remove null entries
        m_CinemachineVirtualCameras.RemoveAll(cam => cam == null);

        _currentCam = vcam;

        foreach (CinemachineCamera cam in m_CinemachineVirtualCameras)
        {
            cam.Priority = cam == vcam ? 100 : 10;
        }
    }

    // Private method for internal use via event subscription
    private void SetCamera(int index)
    {
        m_CinemachineVirtualCameras.RemoveAll(cam => cam == null);
        // The index counts positions after null entries are removed, and out-of-range indices are
        // ignored.
        if (index < 0 || index >= m_CinemachineVirtualCameras.Count)
        {
            return;
        }

        CinemachineCamera target = m_CinemachineVirtualCameras[index];
        _currentCam = target;

        foreach (CinemachineCamera cam in m_CinemachineVirtualCameras)
        {
            cam.Priority = cam == target ? 100 : 10;
        }
    }
}
