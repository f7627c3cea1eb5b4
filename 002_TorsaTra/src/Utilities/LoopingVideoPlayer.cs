/*
 * Plays one clip on a looping VideoPlayer. Awake fetches the player from the same object if none
 * is assigned, then sets the clip and looping. Enabling the object plays when playOnEnable is set,
 * disabling it stops playback, and Play and Stop can also be called directly. Instance refers to
 * the last awakened copy.
 */
using UnityEngine;
using UnityEngine.Video;

namespace Utilities
{
    [RequireComponent(typeof(VideoPlayer))]
    public class LoopingVideoPlayer : MonoBehaviour
    {
        [SerializeField] private VideoPlayer player;
        [SerializeField] private VideoClip clip;

        [Tooltip("On: starts playing as soon as this object is enabled (a persistent background video, or a loading overlay that's normally off and gets SetActive(true) right when it's needed). Off: enabling does nothing - something else calls Play() at the exact moment it should start, e.g. a click handler that shows this object and immediately calls Play() itself.")]
        [SerializeField] private bool playOnEnable = true;

        public static LoopingVideoPlayer Instance { get; private set; }

        private void Awake()
        {
            Instance = this;

            if (player == null) player = GetComponent<VideoPlayer>();

            // The clip is assigned only when both the player and the clip exist. Play also returns
            // early without a clip, so the serialized clip is required for any playback.
            if (player != null && clip != null)
            {
                player.clip = clip;
                player.isLooping = true;
            }
        }

        private void OnEnable()
        {
            if (playOnEnable) Play();
        }

        private void OnDisable()
        {
            if (player != null) player.Stop();
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        public void Play()
        {
            if (player == null || clip == null) return;
            EnsurePlaying(player);
        }

        public void Stop()
        {
            if (player != null) player.Stop();
        }

        /// <summary>
        /// Plays at once when the clip is prepared. Otherwise a self-removing prepareCompleted
        /// handler, added before Prepare, starts playback once preparation finishes.
        /// </summary>
        private static void EnsurePlaying(VideoPlayer vp)
        {
            if (vp.isPrepared)
            {
                vp.Play();
                return;
            }

            vp.prepareCompleted += OnPrepared;
            void OnPrepared(VideoPlayer source)
            {
                vp.prepareCompleted -= OnPrepared;
                vp.Play();
            }
            vp.Prepare();
        }
    }
}
