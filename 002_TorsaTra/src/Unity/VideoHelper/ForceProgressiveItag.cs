using UnityEngine;
using UnityEngine.Video;

namespace Unity.VideoHelper {
    /// <summary>
    /// Forces YouTube googlevideo URL itag to a stable value (e.g., 22).
    /// Attach to a GameObject with a VideoPlayer (or with one in its children).
    /// </summary>
    public class ForceProgressiveItag : MonoBehaviour {
        [Header("Prefer progressive MP4 itags")]
        public int forceItag = 22; // 720p MP4
        public int fallbackItag = 18; // 360p MP4
        [Header("If true, will try fallback itag if Prepare fails")]
        
        public bool tryFallbackOnError = true;
        private VideoPlayer vp;
        private string lastForcedUrl;

        /// <summary>
        /// A VideoPlayer on this object is preferred. A child's is used only when none is here.
        /// </summary>
        void Awake() {
            vp = GetComponent<VideoPlayer>();
            if (vp == null) vp = GetComponentInChildren<VideoPlayer>();
        }

        void OnEnable() {
            if (vp == null) return;
            // Subscribed in OnEnable and removed in OnDisable, so the handler is not registered
            // twice across enable cycles.
            vp.errorReceived += OnError;
        }

        void OnDisable() {
            if (vp == null) return;
            vp.errorReceived -= OnError;
        }

        void Update() {
            if (vp == null) return;

            // Only modify direct URL sources
            if (vp.source != VideoSource.Url) return;
            if (string.IsNullOrEmpty(vp.url)) return;

            // YouTube googlevideo urls include itag=
            if (!vp.url.Contains("googlevideo.com/videoplayback")) return;
            if (!vp.url.Contains("itag=")) return;

            // Leave a url alone that was already forced (including a fallback)
            if (vp.url == lastForcedUrl) return;

            string forced = ForceItag(vp.url, forceItag);
            // The player restarts only when the url actually changes. Stop followed by Prepare
            // makes it load the new url.
            if (forced != vp.url && forced != lastForcedUrl) {
                lastForcedUrl = forced;
                vp.url = forced;

                // Reprepare to use forced url
                vp.Stop();
                vp.Prepare();
            }
        }

        void OnError(VideoPlayer source, string message) {
            if (!tryFallbackOnError) return;
            if (string.IsNullOrEmpty(source.url)) return;

            // If the forced itag fails, try fallback itag
            if (source.url.Contains("itag=" + forceItag)) {
                string fallback = ForceItag(source.url, fallbackItag);
                if (fallback != source.url) {
                    lastForcedUrl = fallback;
                    source.url = fallback;
                    source.Stop();
                    source.Prepare();
                }
            }
        }

        /// <summary>
        /// Replaces the digits after the first "itag=" only. Example: "a?itag=251&amp;x" with 22
        /// gives "a?itag=22&amp;x". A url without "itag=" is returned unchanged.
        /// </summary>
        static string ForceItag(string url, int newItag) {
            // Replace itag=#### with newItag
            // Handles patterns like itag=251, itag=18, itag=22
            int idx = url.IndexOf("itag=");
            if (idx < 0) return url;

            int start = idx + 5; // after "itag="
            int end = start;
            while (end < url.Length && char.IsDigit(url[end])) end++;

            string prefix = url.Substring(0, start);
            string suffix = url.Substring(end);
            return prefix + newItag + suffix;
        }
    }
}
