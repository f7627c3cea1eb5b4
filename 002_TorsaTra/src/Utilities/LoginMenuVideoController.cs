/*
 * Keeps every assigned VideoPlayer on the same login-screen video stage. Awake gives each player
 * the looping before-login clip. The Show methods and FinishLoginProcessAndWaitAsync switch clips
 * through PlayStage, which raises OnStageChanging for each player it changes. Every start of
 * playback goes through EnsurePlaying, which prepares a clip first when needed. Layout changes
 * restart whichever players are now active, and IsReady and NotifyWhenReady report on preparation
 * of the player that shares a panel's root.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Video;

namespace Utilities
{
    public class LoginMenuVideoController : MonoBehaviour
    {
        /// <summary>
        /// Each instance sets this in Awake, so the last one awakened wins; OnDestroy clears it
        /// only if it still refers to this instance.
        /// </summary>
        public static LoginMenuVideoController Instance { get; private set; }
        public VideoPlayer[] videoPlayers;
        public VideoClip beforeVideo;
        public VideoClip loginProcess;
        public event Action<Transform> OnStageChanging;
        private void Awake()
        {
            Instance = this;
            InitializeStages();
        }

        private void OnEnable()
        {
            ResponsiveLayoutSwitcher.OnLayoutChanged += OnLayoutChanged;
        }

        private void OnDisable()
        {
            ResponsiveLayoutSwitcher.OnLayoutChanged -= OnLayoutChanged;
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        private void InitializeStages()
        {
            if (videoPlayers == null) return;

            foreach (var vp in videoPlayers)
            {
                if (vp == null) continue;

                if (vp.clip != beforeVideo)
                    vp.clip = beforeVideo;

                vp.isLooping = true;

                if (vp.gameObject.activeInHierarchy)
                    EnsurePlaying(vp);
            }
        }

        private void OnLayoutChanged(bool isLandscape)
        {
            if (videoPlayers == null) return;

            foreach (var vp in videoPlayers)
            {
                if (vp != null && vp.gameObject.activeInHierarchy)
                {
                    EnsurePlaying(vp);
                }
            }
        }

        public bool IsReady(Transform panelRoot)
        {
            var vp = FindPlayer(panelRoot);
            return vp != null && vp.isPrepared;
        }

        /// <summary>
        /// This method only subscribes and never calls Prepare itself, so onReady fires when a
        /// preparation started elsewhere, such as by EnsurePlaying, completes. The callback runs
        /// immediately when no player matches or when the match is already prepared. The local
        /// handler removes itself, so the callback runs at most once per call.
        /// </summary>
        public void NotifyWhenReady(Transform panelRoot, Action onReady)
        {
            var vp = FindPlayer(panelRoot);
            if (vp == null) { onReady?.Invoke(); return; }

            if (vp.isPrepared) { onReady?.Invoke(); return; }

            vp.prepareCompleted += OnPrepared;
            void OnPrepared(VideoPlayer source)
            {
                vp.prepareCompleted -= OnPrepared;
                onReady?.Invoke();
            }
        }

        private VideoPlayer FindPlayer(Transform panelRoot)
        {
            if (videoPlayers == null || panelRoot == null) return null;

            foreach (var vp in videoPlayers)
            {
                if (vp != null && vp.transform.root == panelRoot.root)
                    return vp;
            }
            return null;
        }

        public void ShowBeforeLogin()
        {
            PlayStage(beforeVideo, loop: true);
        }

        public void ShowLoginProcess()
        {
            PlayStage(loginProcess, loop: true);
        }

        /// <summary>
        /// Plays the login-process clip once, without looping. The task completes when the first
        /// active player reaches its end or when the clip length plus one second has passed,
        /// whichever comes first. It returns at once if there are no players or no clip.
        /// </summary>
        public async Task FinishLoginProcessAndWaitAsync()
        {
            if (videoPlayers == null || loginProcess == null) return;

            VideoPlayer target = null;
            foreach (var vp in videoPlayers)
            {
                if (vp != null && vp.gameObject.activeInHierarchy)
                {
                    target = vp;
                    break;
                }
            }

            PlayStage(loginProcess, loop: false);
            var tcs = new TaskCompletionSource<bool>();

            if (target != null)
            {
                target.loopPointReached += OnDone;
            }

            // The timeout is in whole milliseconds, rounded up: a 4.5 s clip gives (4.5 + 1.0) *
            // 1000 = 5500 ms.
            var timeoutTask = Task.Delay(Mathf.CeilToInt((float)(loginProcess.length + 1.0) * 1000f));
            await Task.WhenAny(tcs.Task, timeoutTask);

            if (target != null)
                target.loopPointReached -= OnDone;

            return;

            void OnDone(VideoPlayer a) => tcs.TrySetResult(true);
        }


        /// <summary>
        /// Swaps every player to clip and applies loop. Only players whose clip differs are stopped
        /// and raise OnStageChanging, so repeating the current stage just updates the looping flag
        /// and calls Play again on active players.
        /// </summary>
        private void PlayStage(VideoClip clip, bool loop)
        {
            if (clip == null || videoPlayers == null) return;

            foreach (var vp in videoPlayers)
            {
                if (vp == null) continue;

                if (vp.clip != clip)
                {
                    OnStageChanging?.Invoke(vp.transform.root);
                    if (vp.gameObject.activeInHierarchy)
                        vp.Stop();

                    vp.clip = clip;
                }

                vp.isLooping = loop;

                if (vp.gameObject.activeInHierarchy)
                    EnsurePlaying(vp);
            }
        }

        private static void EnsurePlaying(VideoPlayer vp)
        {
            if (vp.isPrepared)
            {
                vp.Play();
                return;
            }

            // The handler is subscribed before Prepare is called so that a completion raised
            // during preparation is not missed; it removes itself before playing.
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
