/*
 * Keeps exactly one Cinemachine camera live among a list. The chosen camera gets priority 100 and
 * stays active, while every other one gets 10 and has its GameObject deactivated. The list comes
 * from the Inspector or, when useNewSystem is on, is rebuilt in OnEnable from the camera
 * references of SectionManagers under the ChapterInfoManager. While enabled,
 * SequenceController.OnSectionChanged switches cameras by list index. Start selects index 0 unless
 * the chapter manager is in DevMode.
 */
using Unity.Cinemachine;
using System.Collections.Generic;
using UnityEngine;

 // Manages a list of Cinemachine cameras, setting one active (high priority) while others are inactive (low priority).
     
public class CameraManager : MonoBehaviour
{
    [Header("Use new system for decentralization")] 
    [SerializeField] private bool useNewSystem;
    [SerializeField] private ChapterInfoManager chapterInfoManager;
    [SerializeField] private List<CinemachineCamera> m_CinemachineCameras = new();
    private CinemachineCamera _currentCam;

    public CinemachineCamera CurrentCam => _currentCam;
    private const int ActivePriority = 100;
    private const int InactivePriority = 10;

    private void Awake()
    {
        // Filling this in Awake lets OnEnable, which runs right after Awake on the same object,
        // use it.
        if (chapterInfoManager == null)
            chapterInfoManager = FindAnyObjectByType<ChapterInfoManager>();
    }

    private void OnEnable()
    {
        if (useNewSystem && chapterInfoManager != null)
        {
            // Replaces the Inspector list. SectionManagers without a camera are skipped, so
            // section index n selects the nth camera-bearing SectionManager in the order
            // CollectActiveOrdered returns.
            m_CinemachineCameras = BuildCamerasFromSectionManagers();
            if (m_CinemachineCameras.Count == 0)
                Debug.LogError($"[CameraManager] New system is enabled on '{chapterInfoManager.name}' but no SectionManager under it has a cameraReference assigned. Run the Section Manager Sync tool, or check each SectionManager's cameraReference.", this);
        }
        // Subscribed here and removed in OnDisable, so a disabled manager ignores section changes.
        SequenceController.OnSectionChanged += SetCamera;
    }

    private List<CinemachineCamera> BuildCamerasFromSectionManagers()
    {
        var cams = new List<CinemachineCamera>();
        foreach (var sm in SectionManager.CollectActiveOrdered(chapterInfoManager.transform))
        {
            if (sm.cameraReference != null)
                cams.Add(sm.cameraReference);
        }
        return cams;
    }
    private void OnDisable() => SequenceController.OnSectionChanged -= SetCamera;

    private void Start()
    {
        if (chapterInfoManager != null && chapterInfoManager.DevMode)
            return;
        SetCamera(0);
    }

    /// <summary>
    /// A camera that is not in the list still becomes CurrentCam, but it gets no priority change,
    /// and every listed camera is deactivated.
    /// </summary>
    public void SetCamera(CinemachineCamera vcam)
    {
        if (vcam == null) return;

        CleanNullCameras();
        ApplyPriority(vcam);
    }

    private void SetCamera(int index)
    {
        CleanNullCameras();

        // The index is checked against the list after destroyed cameras are pruned, so earlier
        // removals shift which camera an index picks.
        if (index < 0 || index >= m_CinemachineCameras.Count)
        {
            Debug.LogWarning($"[{nameof(CameraManager)}] Invalid camera index: {index}", this);
            return;
        }

        ApplyPriority(m_CinemachineCameras[index]);
    }

    private void ApplyPriority(CinemachineCamera activeCam)
    {
        _currentCam = activeCam;

        foreach (var cam in m_CinemachineCameras)
        {
            cam.Priority = cam == activeCam ? ActivePriority : InactivePriority;
            //only one camera is active at a time, disable others to avoid multiple active cameras
            cam.gameObject.SetActive(cam == activeCam);
        }
    }

    /// <summary>
    /// Unity's overloaded bool is false for destroyed objects as well as null references.
    /// </summary>
    private void CleanNullCameras() => m_CinemachineCameras.RemoveAll(cam => !cam);

}
