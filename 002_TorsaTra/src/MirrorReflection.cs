/*
 * Each late frame, passes a reflection camera's render texture and its GPU-adjusted
 * view-projection matrix into the target renderer's material for the shader to sample.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class MirrorReflection : MonoBehaviour
{
    public Camera reflectionCamera;
    public Renderer targetRenderer;

    private static readonly int _ReflectionTexID = Shader.PropertyToID("_ReflectionTex");
    private static readonly int _ReflectionVPID  = Shader.PropertyToID("_ReflectionVP");

    private void LateUpdate()
    {
        if (!reflectionCamera || !targetRenderer) return;

        // Play mode writes to the per-renderer material instance, the editor to the shared
        // material.
        var matInstance = Application.isPlaying ? targetRenderer.material : targetRenderer.sharedMaterial;
        if (!matInstance) return;

        matInstance.SetTexture(_ReflectionTexID, reflectionCamera.targetTexture);

        var vp = GL.GetGPUProjectionMatrix(reflectionCamera.projectionMatrix, true) * reflectionCamera.worldToCameraMatrix;
        matInstance.SetMatrix(_ReflectionVPID, vp);
    }
}
