/*
 * Stores a lighting mood in an editor-created asset: sky, equator and ground ambient colors with
 * an intensity, plus sun color, intensity and Euler rotation. Each group has its own override
 * flag; ambient defaults to off and sun to on.
 */
using UnityEngine;

namespace EnvironmentSystem
{
    [CreateAssetMenu(menuName = "Environment/Lighting Profile", fileName = "NewLightingProfile")]
    public class LightingProfile : ScriptableObject
    {
        [Tooltip("If off, the scene's existing ambient lighting settings are left untouched.")]
        public bool overrideAmbient;
        public Color ambientSkyColor = Color.white;
        public Color ambientEquatorColor = Color.gray;
        public Color ambientGroundColor = Color.black;
        [Range(0f, 8f)] public float ambientIntensity = 1f;

        [Tooltip("If off, the scene's existing directional light is left untouched.")]
        public bool overrideSunLight = true;
        public Color sunColor = Color.white;
        [Range(0f, 8f)] public float sunIntensity = 1f;
        public Vector3 sunRotationEuler = new Vector3(50f, -30f, 0f);
    }
}
