/*
 * Draws the section layer with a separate URP overlay camera stacked on the main camera. Awake
 * makes sure a SectionFadeManager exists and removes the section layer from the main camera's
 * culling mask. It then creates a child camera that renders only that layer and uses the overlay
 * renderer when it is listed in the active URP asset. LateUpdate copies the main camera's lens
 * settings each frame, and OnDestroy restores the mask and removes the overlay camera.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

[RequireComponent(typeof(SectionFadeManager))]
[DisallowMultipleComponent]
[DefaultExecutionOrder(100)]
public class SectionOverlayCameraRig : MonoBehaviour
{
    [SerializeField] private LayerMask m_SectionLayer;
    [SerializeField] private ScriptableRendererData m_OverlayRendererData;

    private Camera _mainCam;
    private Camera _overlayCam;
    private int _originalCullingMask;

    private void Awake()
    {
        if (GetComponent<SectionFadeManager>() == null)
        {
            gameObject.AddComponent<SectionFadeManager>();
        }

        _mainCam = GetComponent<Camera>();
        if (_mainCam == null)
        {
            Debug.LogError("[SectionOverlayCameraRig] No Camera found on this GameObject.");
            return;
        }

        // Kept so that OnDestroy can put the main camera's mask back.
        _originalCullingMask = _mainCam.cullingMask;
        // Clearing the section bits keeps those objects from being drawn by both cameras. For
        // example, mask 0b1111 with section layer 0b0100 becomes 0b1011.
        _mainCam.cullingMask &= ~m_SectionLayer.value;

        CreateOverlayCamera();
    }

    private void CreateOverlayCamera()
    {
        var go = new GameObject("SectionOverlayCamera [runtime]");
        go.transform.SetParent(transform);
        go.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        go.transform.localScale = Vector3.one;

        _overlayCam = go.AddComponent<Camera>();
        _overlayCam.cullingMask = m_SectionLayer.value;

        var urp = go.AddComponent<UniversalAdditionalCameraData>();
        urp.renderType = CameraRenderType.Overlay;
        urp.renderPostProcessing = false;
        urp.renderShadows = false;

        // SetRenderer takes an index into the URP asset's renderer list, so the asset reference is
        // first turned into its index. A result of -1 means it wasn't found, and the camera keeps
        // its default renderer.
        int rendererIndex = FindRendererIndex(m_OverlayRendererData);
        if (rendererIndex >= 0)
        {
            urp.SetRenderer(rendererIndex);
        }
        else
        {
            Debug.LogWarning("[SectionOverlayCameraRig] Overlay renderer not found in the URP asset's Renderer List. " +
                             "Add it via Edit → Project Settings → Graphics → URP Asset.");
        }

        var mainUrp = _mainCam.GetComponent<UniversalAdditionalCameraData>();
        if (mainUrp != null)
        {
            // An overlay camera only renders when it is in a base camera's stack.
            mainUrp.cameraStack.Add(_overlayCam);
        }
        else
        {
            Debug.LogError("[SectionOverlayCameraRig] Main camera has no UniversalAdditionalCameraData.");
        }
    }

    private void LateUpdate()
    {
        if (_overlayCam == null || _mainCam == null) return;

        // Mirror the lens parameters so the capture frames the same cone as the main
        // camera. Perspective only (the game uses Camera.fieldOfView); aspect is handled
        // by the URP overlay camera type.
        _overlayCam.fieldOfView = _mainCam.fieldOfView;
        _overlayCam.nearClipPlane = _mainCam.nearClipPlane;
        _overlayCam.farClipPlane = _mainCam.farClipPlane;
    }

    private void OnDestroy()
    {
        if (_mainCam != null)
        {
            _mainCam.cullingMask = _originalCullingMask;
            _mainCam.GetComponent<UniversalAdditionalCameraData>()?.cameraStack.Remove(_overlayCam);
        }

        if (_overlayCam != null)
        {
            Destroy(_overlayCam.gameObject);
        }
    }

    private static int FindRendererIndex(ScriptableRendererData data)
    {
        if (data == null) return -1;

        // Uses the quality-level pipeline asset and falls back to the default one; only URP assets
        // are searched.
        var pipelineAsset = QualitySettings.renderPipeline as UniversalRenderPipelineAsset
                            ?? UnityEngine.Rendering.GraphicsSettings.defaultRenderPipeline as UniversalRenderPipelineAsset;
        if (pipelineAsset == null) return -1;

        // The renderer list is a non-public field read by reflection. If the field is missing or
        // isn't an array, the method returns -1.
        var field = typeof(UniversalRenderPipelineAsset).GetField("m_RendererDataList",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        if (field?.GetValue(pipelineAsset) is not ScriptableRendererData[] list) return -1;

        for (int i = 0; i < list.Length; i++)
        {
            if (list[i] == data) return i;
        }

        return -1;
    }
}
