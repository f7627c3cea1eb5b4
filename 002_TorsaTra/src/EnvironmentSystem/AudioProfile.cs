/*
 * Stores an ambient loop clip, a volume that the Inspector limits to 0–1, and a spatialize flag as
 * an editor-created asset.
 */
using UnityEngine;

namespace EnvironmentSystem
{
    [CreateAssetMenu(menuName = "Environment/Audio Profile", fileName = "NewAudioProfile")]
    public class AudioProfile : ScriptableObject
    {
        public AudioClip ambientLoop;
        [Range(0f, 1f)] public float volume = 0.5f;
        public bool spatialize;
    }
}
