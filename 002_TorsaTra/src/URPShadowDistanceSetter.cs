/*
 * On enable, sets the shadow distance of the active URP asset, taking the quality level's pipeline
 * first and the graphics settings' default otherwise. If neither is a URP asset, it logs a warning
 * and changes nothing.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class URPShadowDistanceSetter : MonoBehaviour
{
    [SerializeField] private float shadowMaxDistance = 30f;

    void OnEnable()
    {
        var urpAsset = QualitySettings.renderPipeline as UniversalRenderPipelineAsset
                    ?? UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline
                       as UniversalRenderPipelineAsset;

        if (urpAsset == null)
        {
            Debug.LogWarning("No UniversalRenderPipelineAsset active.");
            return;
        }

        urpAsset.shadowDistance = shadowMaxDistance;
    }
}
