/*
 * Stores background data in an editor-created asset: a skybox material, an optional backdrop
 * prefab, and that prefab's local offset. The tooltips describe how other code should use these,
 * and no placement logic lives here.
 */
using UnityEngine;

namespace EnvironmentSystem
{
    [CreateAssetMenu(menuName = "Environment/Background Profile", fileName = "NewBackgroundProfile")]
    public class BackgroundProfile : ScriptableObject
    {
        [Tooltip("Applied to RenderSettings.skybox. Leave empty to keep whatever skybox the scene already has.")]
        public Material skyboxMaterial;

        [Tooltip("Optional single backdrop/ground prefab (seabed, forest floor, lab wall) instantiated once at the EnvironmentAnchor.")]
        public GameObject backdropPrefab;

        [Tooltip("Local offset from the EnvironmentAnchor for the backdrop prefab.")]
        public Vector3 backdropLocalOffset;
    }
}
