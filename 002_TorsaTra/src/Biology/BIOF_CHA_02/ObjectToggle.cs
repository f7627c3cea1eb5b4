/*
 * Lets the user pick one of several scene parts and plays a video with a play/pause button and a
 * time readout. Each TouchActivate raycasts on a tap or click and, when it hits its own object,
 * calls ToggleObject on the static ObjectToggleManager instance with its objectIndex. The manager
 * then shows only that index's target object, makes its renderer glow and shows its text info. The
 * manager's arrays are matched by position, so entry i of each belongs to the same part. Instance
 * is assigned in Awake and must exist before the first click. The video controller works on its
 * own, driven by VideoPlayer events and the button.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Biology.BIOF_CHA_02
{
    public class ObjectToggleManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so if several managers exist, the last one to wake is the one that
        /// every TouchActivate calls.
        /// </summary>
        public static ObjectToggleManager Instance;
        [Header("Objects To Activate")]
        public GameObject[] targetObjects;

        [Header("Clickable Renderers")]
        public Renderer[] clickableRenderers;

        [Header("Text Info")]
        public GameObject[] textInfoGameObject;

        [Header("Glow Settings")]
        public Color[] glowColor;
        /// <summary>
        /// Multiplies the emission colour, so red (1,0,0) glows as (2.5,0,0).
        /// </summary>
        public float glowIntensity = 2.5f;

        private Quaternion[] _originalRotations;

        /// <summary>
        /// -1 means nothing is selected, because no array index can equal it.
        /// </summary>
        private int _currentIndex = -1;

        void Awake()
        {
            Instance = this;
           
            // Reading Renderer.material gives each renderer its own material copy, so the glow of
            // one part never changes another.
            for (int i = 0; i < clickableRenderers.Length; i++)
            {
                SetGlow(i, false);
            }

            foreach (var go in targetObjects)
                go.SetActive(false);

            for (int i = 0; i < textInfoGameObject.Length; i++)
            {
                // Every text info starts shown and stays shown until the first selection hides the
                // others.
                ActivateTextInfo(i);
            }
        }

        /// <summary>
        /// Selecting the current index again only removes its glow and clears the selection,
        /// leaving the object and its text visible. For example, tapping part 2 twice turns its
        /// glow off, and a third tap runs the full activation again.
        /// </summary>
        public void ToggleObject(int index)
        {
            if (_currentIndex == index)
            {
                SetGlow(index, false);
                _currentIndex = -1;

                return;
            }

            // The loop runs over targetObjects.Length, so clickableRenderers and
            // textInfoGameObject need at least that many entries, or the call throws.
            for (int i = 0; i < targetObjects.Length; i++)
            {
                targetObjects[i].SetActive(false);
                SetGlow(i, false);
                DeactivateTextInfo(i);
            }

            Activate(index);
            SetGlow(index, true);
            _currentIndex = index;
        }

        void Activate(int index)
        {
            targetObjects[index].SetActive(true);
            // Starting from zero makes the part grow to full size over one second with a bounce.
            targetObjects[index].transform.localScale = Vector3.zero;
            targetObjects[index].transform.DOScale(1f, 1f).SetEase(Ease.OutBounce);
            ActivateTextInfo(index);
        }

        static bool IsLabelObject(GameObject go)
        {
            // Passing true also finds the indicator on inactive children, so a hidden label is
            // still recognised.
            return go != null && go.GetComponentInChildren<LabelArrowIndicator>(true) != null;
        }

        void ActivateTextInfo(int index)
        {
            var go = textInfoGameObject[index];
            if (IsLabelObject(go))
            {
                // Label objects are shown through LabelToggleEvents instead of SetActive, and the
                // early return skips the scale tween.
                LabelToggleEvents.RequestToggle(go, true);
                return;
            }

            go.SetActive(true);
            go.transform.localScale = Vector3.one;
            go.transform.DOScale(1f, 1f).SetEase(Ease.OutBounce);
        }

        void DeactivateTextInfo(int index)
        {
            var go = textInfoGameObject[index];
            if (IsLabelObject(go))
            {
                LabelToggleEvents.RequestToggle(go, false);
                return;
            }

            go.SetActive(false);
        }

        void Deactivate(int index)
        {
            // Both objects shrink to zero over 0.8 s and are deactivated only when their tween
            // completes.
            targetObjects[index].transform.DOScale(0f, 0.8f)
                .SetEase(Ease.InBack)
                .OnComplete(() => targetObjects[index].SetActive(false));

            textInfoGameObject[index].transform.DOScale(0f, 0.8f)
                .SetEase(Ease.InBack)
                .OnComplete(() => textInfoGameObject[index].SetActive(false));
        }

        void SetGlow(int index, bool enable)
        {
            Material mat = clickableRenderers[index].material;

            if (enable)
            {
                mat.EnableKeyword("_EMISSION");
                Color color = glowColor.Length > index ? glowColor[index] : Color.cyan;
                mat.SetColor("_EmissionColor", color * glowIntensity);
            }
            else
            {
                // Only the colour is set to black here, and the emission keyword stays enabled.
                mat.SetColor("_EmissionColor", Color.black);
            }
        }
    }

    /// <summary>
    /// The collider must sit on this object, and objectIndex must match the manager's array
    /// position for this part.
    /// </summary>
    public class TouchActivate : MonoBehaviour
    {
        public int objectIndex;
        private Camera _camera;

        void Start()
        {
            // Cached once. With no camera tagged MainCamera it stays null, and RaycastCheck does
            // nothing.
            _camera = Camera.main;
        }

        void Update()
        {
            // While a touch is present only the touch raycasts, so a simulated mouse click cannot
            // toggle this part a second time in the same frame.
            if (Input.touchCount > 0)
            {
                Touch touch = Input.GetTouch(0);
                // Only the Began phase counts, so a held finger toggles once and not every frame.
                if (touch.phase == TouchPhase.Began)
                {
                    RaycastCheck(touch.position);
                }
            }

            else if (Input.GetMouseButtonDown(0))
            {
                RaycastCheck(Input.mousePosition);
            }
        }

        void RaycastCheck(Vector3 pos)
        {
            if (!_camera) return;

            Ray ray = _camera.ScreenPointToRay(pos);
            // Only the nearest hit is checked, so a collider in front of this part blocks the tap.
            if (Physics.Raycast(ray, out RaycastHit hit))
            {
                if (hit.transform == transform)
                {
                    ObjectToggleManager.Instance.ToggleObject(objectIndex);
                }
            }
        }
    }
    public class VideoPlayerController : MonoBehaviour
    {
        public VideoPlayer videoPlayer;
        public Button toggleButton;
        public Sprite playSprite;
        public Sprite pauseSprite;
        public TextMeshProUGUI timeDisplay;
        public TextMeshProUGUI totalTimeDisplay;

        private Image _buttonImage;
        /// <summary>
        /// Becomes true in prepareCompleted and false on errorReceived. It gates both playback and
        /// the time display.
        /// </summary>
        private bool isVideoPrepared = false; 

        void Start()
        {
            if (toggleButton) _buttonImage = toggleButton.GetComponent<Image>();

            if (!videoPlayer) return;

            // Playback therefore starts only through TogglePlayPause.
            videoPlayer.playOnAwake = false;

            videoPlayer.loopPointReached += OnVideoFinished;
            videoPlayer.prepareCompleted += OnVideoPrepared;
            videoPlayer.errorReceived += OnVideoError;

            // A player without a clip is not prepared here.
            if (videoPlayer.clip != null)
            {
                videoPlayer.Prepare();
            }
        }

        void Update()
        {
            if (isVideoPrepared)
            {
                UpdateTimeDisplay();
            }
        }

        void OnVideoPrepared(VideoPlayer vp)
        {
            isVideoPrepared = true;
            UpdateTimeDisplay();
        }

        void OnVideoError(VideoPlayer vp, string message)
        {
            isVideoPrepared = false;
        }

        public void TogglePlayPause()
        {
            if (!videoPlayer) return;

            if (videoPlayer.isPlaying)
            {
                videoPlayer.Pause();
                UpdateButtonImage(false);
            }
            else
            {
                // Mencegah error "Cannot seek while the player is not prepared..."
                if (isVideoPrepared && Mathf.Approximately((float)videoPlayer.time, (float)videoPlayer.length))
                {
                    // Rewinds a finished video, so pressing play at 30.0/30.0 restarts from 0.
                    videoPlayer.time = 0;
                }

                // While preparation is still running, a press only requests Prepare and leaves the
                // sprite unchanged. Playback needs a second press after prepareCompleted.
                if (isVideoPrepared)
                {
                    videoPlayer.Play();
                    UpdateButtonImage(true);
                }
                else if (videoPlayer.clip != null)
                {
                    // Jika klip sudah dipasang lewat script tapi belum di-prepare
                    videoPlayer.Prepare();
                }
            }
        }

        public void SetVideoPosition(float time)
        {
            if (!videoPlayer) return;
            videoPlayer.time = time;
        }

        public float GetVideoPosition()
        {
            if (!videoPlayer) return 0f;
            return (float)videoPlayer.time;
        }

        public float GetVideoDuration()
        {
            if (!videoPlayer || !videoPlayer.clip) return 0f;
            // The cast returns whole seconds: a 12.7 s clip reports 12.
            return (int)videoPlayer.clip.length;
        }

        void UpdateButtonImage(bool isPlaying)
        {
            if (_buttonImage)
            {
                _buttonImage.sprite = isPlaying ? pauseSprite : playSprite;
            }
        }

        void UpdateTimeDisplay()
        {
            if (!timeDisplay || !videoPlayer || !isVideoPrepared) return;

            string currentTime = FormatTime((float)videoPlayer.time);
            string totalTime = FormatTime((float)videoPlayer.length);

            // Elapsed and total time go to two separate text fields, the first one ending with the
            // slash.
            timeDisplay.text = $"{currentTime}/";
            totalTimeDisplay.text = $"{totalTime}";
        }

        private string FormatTime(float timeInSeconds)
        {
            // For example, 125.9 s gives 2 minutes and 5 seconds, shown as "02:05".
            int minutes = Mathf.FloorToInt(timeInSeconds / 60);
            int seconds = Mathf.FloorToInt(timeInSeconds % 60);
            return string.Format("{0:00}:{1:00}", minutes, seconds);
        }

        void OnVideoFinished(VideoPlayer vp)
        {
            // Only the sprite is reset at the end. The rewind happens on the next play press.
            UpdateButtonImage(false);
        }

        void OnDestroy()
        { 
            if (!videoPlayer) return;

            // Removes the three handlers added in Start.
            videoPlayer.prepareCompleted -= OnVideoPrepared;
            videoPlayer.errorReceived -= OnVideoError;
            videoPlayer.loopPointReached -= OnVideoFinished;
        }
    }
}
