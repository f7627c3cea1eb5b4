using Script.NewInputSystem;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Guides
{
    /// <summary>
    /// Detects which GuideFeature flags are present in a scene by inspecting it at open
    /// time, so the guide never needs a per-scene configuration and never goes stale.
    /// </summary>
    public static class GuideFeatures
    {
        public static GuideFeature Detect(Scene scene)
        {
            var result = GuideFeature.None;
            foreach (var root in scene.GetRootGameObjects())
            {
                // Looked for by component type, never by name, so a renamed or relocated
                // object in the scene cannot silently switch a card off.
                if (HasEnabled<CameraPanner>(root) || HasEnabled<NewCameraPanner>(root) || HasEnabled<ModelViewerController>(root))
                    result |= GuideFeature.FreeCamera;
                // Inactive objects are skipped, so hidden labels do not switch label cards on.
                if (root.GetComponentInChildren<LabelDescriptionToggle>(false) != null)
                    result |= GuideFeature.Labels;
            }
            return result;
        }

        private static bool HasEnabled<T>(GameObject root) where T : Behaviour
        {
            // Both the object and the component must be active, so a disabled panner does not
            // count.
            foreach (var behaviour in root.GetComponentsInChildren<T>(false))
                if (behaviour.enabled) return true;
            return false;
        }
    }
}
