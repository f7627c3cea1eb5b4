using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;



/// <summary>
/// Attach to any mesh with a flat surface (plane, floor quad, etc.).
/// A hidden camera is spawned that mirrors the main camera through
/// this object's plane, rendered through the full URP pipeline so
/// shadows, fog, lighting all appear correctly in the reflection.
/// </summary>
[RequireComponent(typeof(Renderer))]
[ExecuteAlways]
public class GlossyPlanarReflection : MonoBehaviour
{
    // ─────────────────────────────────────────────────────────────
    [Header("Quality")]
    [Range(0.25f, 1f)] public float resolutionScale = 0.5f;
    /// <summary>
    /// Mips are generated only when this is set and the texture was created with them; toggling it
    /// later takes effect only after the texture is recreated on a size change.
    /// </summary>
    public bool generateMipMaps = true;

    [Header("Reflection")]
    public LayerMask reflectLayers = ~0;   // everything
    /// <summary>
    /// Pushes the mirror plane and the oblique clip plane slightly along the normal so geometry
    /// touching the surface is not clipped or self-reflected.
    /// </summary>
    public float clipPlaneOffset = 0.01f;
    public Color clearColor = new Color(0.05f, 0.1f, 0.2f, 1f);

    public bool renderShadows;
    public bool renderSkybox;
    [Header("Frame Skipping")]
    [Range(1, 4)] public int renderEveryNthFrame = 1;

    [Header("Plane Orientation")]
    [Tooltip("If reflection appears on wrong side, flip this.")]
    public bool invertNormal = false;

    [Header("Shader Binding")]
    public string texturePropertyName = "_ReflectionTex";

    // ─────────────────────────────────────────────────────────────
    Camera       reflectionCamera;
    RenderTexture reflectionTexture;
    Renderer     rend;
    int          lastW, lastH;
    int          frameCounter;
    /// <summary>
    /// Static so a reflection render started by any instance blocks every other instance from
    /// nesting its own render inside it.
    /// </summary>
    static bool  isRendering;   // re-entrancy guard (static, shared)

    // ─────────────────────────────────────────────────────────────
    void OnEnable()
    {
        rend = GetComponent<Renderer>();
        RenderPipelineManager.beginCameraRendering += OnBeginCameraRendering;
    }

    void OnDisable()
    {
        RenderPipelineManager.beginCameraRendering -= OnBeginCameraRendering;
        Cleanup();
    }

    // ── Main pipeline callback ────────────────────────────────────
    void OnBeginCameraRendering(ScriptableRenderContext ctx, Camera cam)
    {
        // Guard: don't reflect during our own reflection render (infinite loop)
        if (isRendering) return;

        // Only process real player cameras
        if (rend == null || rend.sharedMaterial == null) return;
        // The reflection camera also raises beginCameraRendering; skipping it here prevents
        // recursion even if the static guard is bypassed.
        if (cam == reflectionCamera) return;
        if (cam.cameraType != CameraType.Game) return;
        // Frame skipping is counted only for cameras that reach this point, so N counts visible
        // game-camera renders, not frames.
        if (!IsVisibleFrom(rend, cam)) return;

        // Optional frame skipping for performance
        frameCounter++;
        // A missing texture forces a render regardless of the counter, so the material never
        // samples a null texture on the first frames.
        if ((frameCounter % renderEveryNthFrame != 0)
            && reflectionTexture != null)
            return;

        // If RenderReflection throws, isRendering stays true and all reflections stop until the
        // domain reloads.
        isRendering = true;
        RenderReflection(ctx, cam);
        isRendering = false;
    }

    // ── Core reflection rendering ─────────────────────────────────
    void RenderReflection(ScriptableRenderContext ctx, Camera src)
    {
        // Camera must exist before EnsureTexture, which writes lens settings onto it.
        EnsureCamera(src);
        EnsureTexture(src);

        // ── Build reflection plane in world space ─────────────────
        Vector3 pos    = transform.position;
        // Uses the object's local up as the surface normal; a mesh whose flat face is not along
        // local up needs invertNormal or a rotated transform.
        Vector3 normal = transform.up * (invertNormal ? -1f : 1f);

        // Reflection plane equation: dot(normal, P) + d = 0
        float   d = -Vector3.Dot(normal, pos) - clipPlaneOffset;
        // The plane is shifted by -clipPlaneOffset along the normal, so the mirror sits slightly
        // above the surface.
        Vector4 worldPlane = new Vector4(normal.x, normal.y, normal.z, d);

        // ── Reflection matrix (mirrors world space through plane) ──
        Matrix4x4 reflMat = Matrix4x4.zero;
        // Starts from zero so every element is written explicitly by the helper.
        CalculateReflectionMatrix(ref reflMat, worldPlane);

        // ── Set reflection camera view matrix ────────────────────
        reflectionCamera.worldToCameraMatrix = src.worldToCameraMatrix * reflMat;

        // ── Oblique near-clip projection ─────────────────────────
        // Clips geometry behind the reflector plane without scene-wide
        // stencil or depth tricks.
        Vector4 clipPlaneCam = CameraSpacePlane(reflectionCamera, pos, normal, 1f);
        // Replaces the near plane with the reflector plane so anything below the surface is not
        // drawn into the reflection.
        reflectionCamera.projectionMatrix = src.CalculateObliqueMatrix(clipPlaneCam);

        // ── Configure reflection camera ───────────────────────────
        reflectionCamera.cullingMask        = (int)reflectLayers & ~(1 << 4);  // exclude water layer if any
        reflectionCamera.targetTexture      = reflectionTexture;
        // The transform is set after the view matrix; worldToCameraMatrix stays overridden, so
        // position and rotation only affect things that read the transform, such as culling and
        // lighting.
        reflectionCamera.transform.position = reflMat.MultiplyPoint(src.transform.position);

        // Mirrored rotation: flip pitch (x), keep yaw and roll.
        Vector3 camEuler = src.transform.eulerAngles;
        // Mirrors pitch only, which matches a horizontal plane; for tilted planes the transform
        // rotation no longer matches the view matrix.
        reflectionCamera.transform.eulerAngles = new Vector3(-camEuler.x, camEuler.y, camEuler.z);

        // The reflection matrix flips triangle winding, so culling is inverted for this render and
        // must be restored straight after, or the main camera draws back faces.
        GL.invertCulling = true;
        UniversalRenderPipeline.RenderSingleCamera(ctx, reflectionCamera);
        GL.invertCulling = false;

        // ── Generate mip chain for roughness blur ─────────────────
        if (generateMipMaps && reflectionTexture.useMipMap)
            reflectionTexture.GenerateMips();

        // ── Push to material ──────────────────────────────────────
        rend.sharedMaterial.SetTexture(texturePropertyName, reflectionTexture);
    }

    // ── Camera management ─────────────────────────────────────────
    void EnsureCamera(Camera src)
    {
        // Created once; settings read here (MSAA, occlusion, HDR) are not updated if the source
        // camera changes later, except renderShadows, refreshed in EnsureTexture.
        if (reflectionCamera != null) return;

        var go = new GameObject(
            "ReflCam_" + GetInstanceID(),
            typeof(Camera)
        );
        go.hideFlags = HideFlags.HideAndDontSave;

        reflectionCamera         = go.GetComponent<Camera>();
        // Disabled so URP never renders it on its own; only RenderSingleCamera draws it.
        reflectionCamera.enabled = false;  // we drive it manually

        // URP per-camera settings
        var urpData = go.AddComponent<UniversalAdditionalCameraData>();
        urpData.renderShadows           = renderShadows;
        urpData.requiresColorOption     = CameraOverrideOption.Off;
        urpData.requiresDepthOption     = CameraOverrideOption.Off;
        urpData.renderPostProcessing    = false;
        urpData.dithering               = false;
        urpData.stopNaN                 = false;

        reflectionCamera.useOcclusionCulling = false;
        reflectionCamera.allowMSAA           = false;
        reflectionCamera.allowHDR            = src.allowHDR;
    }

    void EnsureTexture(Camera src)
    {
        // Minimum of 64 per side; e.g. a 1920x1080 camera at scale 0.5 gives 960x540, and a
        // 100-pixel-wide view gives 64, not 50.
        int w = Mathf.Max(64, (int)(src.pixelWidth  * resolutionScale));
        int h = Mathf.Max(64, (int)(src.pixelHeight * resolutionScale));

        if (reflectionTexture != null)
        {
            // A resize must destroy and recreate, since RenderTexture dimensions cannot change
            // after Create.
            if (w != lastW || h != lastH)
            {
                reflectionTexture.Release();
                DestroyImmediate(reflectionTexture);
                reflectionTexture = null;
            }
        }

        if (reflectionTexture == null)
        {
            // 16-bit depth buffer; HDR format follows the source camera at creation time only.
            reflectionTexture = new RenderTexture(w, h, 16,
                src.allowHDR
                    ? RenderTextureFormat.DefaultHDR
                    : RenderTextureFormat.Default)
            {
                name           = "GlossyReflRT_" + GetInstanceID(),
                useMipMap      = generateMipMaps,
                autoGenerateMips = false,
                filterMode     = FilterMode.Trilinear,
                wrapMode       = TextureWrapMode.Clamp,
                anisoLevel     = 0,
                hideFlags      = HideFlags.DontSave,
            };
            reflectionTexture.Create();
            // Stored after Create so the next call compares against the actual texture size.
            lastW = w;  lastH = h;
        }

        // Mirror camera lens settings
        reflectionCamera.clearFlags        = renderSkybox ? CameraClearFlags.Skybox
                                                          : CameraClearFlags.SolidColor;
        reflectionCamera.backgroundColor   = clearColor;
        // Copied every render so lens changes on the source camera (FOV, clip planes, aspect)
        // follow immediately.
        reflectionCamera.farClipPlane      = src.farClipPlane;
        reflectionCamera.nearClipPlane     = src.nearClipPlane;
        reflectionCamera.orthographic      = src.orthographic;
        reflectionCamera.fieldOfView       = src.fieldOfView;
        reflectionCamera.aspect            = src.aspect;
        reflectionCamera.orthographicSize  = src.orthographicSize;

        var urpData = reflectionCamera.GetComponent<UniversalAdditionalCameraData>();
        if (urpData != null) urpData.renderShadows = renderShadows;
    }

    // ── Planar reflection math ────────────────────────────────────
    /// <summary>
    /// Returns true if the renderer's bounds intersect the camera frustum.
    /// Avoids rendering reflections for off-screen reflectors.
    /// </summary>
    static bool IsVisibleFrom(Renderer r, Camera c)
    {
        var planes = GeometryUtility.CalculateFrustumPlanes(c);
        return GeometryUtility.TestPlanesAABB(planes, r.bounds);
    }

    /// <summary>
    /// Transform a world-space plane into camera-space.
    /// sideSign ensures the normal points toward the camera above the plane.
    /// </summary>
    Vector4 CameraSpacePlane(Camera cam, Vector3 pos, Vector3 normal, float sideSign)
    {
        // The clip plane is offset along the normal by the same clipPlaneOffset used for the
        // mirror plane.
        Vector3 offsetPos = pos + normal * clipPlaneOffset;
        Matrix4x4 m       = cam.worldToCameraMatrix;
        Vector3   csPos   = m.MultiplyPoint(offsetPos);
        Vector3   csNorm  = m.MultiplyVector(normal).normalized * sideSign;
        // The w term puts the offset point on the plane: dot(csNorm, csPos) + w = 0.
        return new Vector4(csNorm.x, csNorm.y, csNorm.z, -Vector3.Dot(csPos, csNorm));
    }

    /// <summary>
    /// Standard Unity planar reflection matrix.
    /// Maps any world point to its mirror through the given plane.
    /// </summary>
    static void CalculateReflectionMatrix(ref Matrix4x4 r, Vector4 p)
    {
        // For a unit normal n and plane offset d this is I - 2nnᵀ with translation -2dn; e.g.
        // plane y=0 (n=(0,1,0), d=0) maps (x,y,z) to (x,-y,z).
        r.m00 = 1f - 2f * p.x * p.x;
        r.m01 = -2f * p.x * p.y;
        r.m02 = -2f * p.x * p.z;
        r.m03 = -2f * p.w * p.x;

        r.m10 = -2f * p.y * p.x;
        r.m11 = 1f - 2f * p.y * p.y;
        r.m12 = -2f * p.y * p.z;
        r.m13 = -2f * p.w * p.y;

        r.m20 = -2f * p.z * p.x;
        r.m21 = -2f * p.z * p.y;
        r.m22 = 1f - 2f * p.z * p.z;
        r.m23 = -2f * p.w * p.z;

        r.m30 = 0f;
        r.m31 = 0f;
        r.m32 = 0f;
        r.m33 = 1f;
    }

    // ── Cleanup ───────────────────────────────────────────────────
    void Cleanup()
    {
        if (reflectionCamera != null)
        {
            // Destroy is deferred and only valid in play mode; edit mode (ExecuteAlways) needs
            // DestroyImmediate.
            if (Application.isPlaying)
                Destroy(reflectionCamera.gameObject);
            else
                DestroyImmediate(reflectionCamera.gameObject);
            reflectionCamera = null;
        }

        if (reflectionTexture != null)
        {
            // Releases GPU memory before destroying the object itself.
            reflectionTexture.Release();
            if (Application.isPlaying)
                Destroy(reflectionTexture);
            else
                DestroyImmediate(reflectionTexture);
            reflectionTexture = null;
        }
    }
}
