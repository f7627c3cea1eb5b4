using UnityEngine;
using DG.Tweening;

namespace Utilities
{
    public class ResponsiveLayoutSwitcher : MonoBehaviour
    {
        public static ResponsiveLayoutSwitcher Instance { get; private set; }
        public bool IsLandscape { get { return currentLandscapeState; } }
        /// <summary>
        /// Null until the first layout commit, so readers can tell "not yet decided" apart from
        /// portrait.
        /// </summary>
        public static bool? CurrentIsLandscape { get; private set; }

        [Header("Assign the two root UI layouts")]
        public GameObject portraitLayout;
        public GameObject landscapeLayout;

        [Header("Aspect Settings")]
        [Tooltip("Aspect ratio (width/height) at which we consider it landscape/TV. 1.2 ≈ 5:4, 1.33 ≈ 4:3, 1.77 ≈ 16:9")]
        public float landscapeThreshold = 1.2f;

        private bool currentLandscapeState;
        private bool? lastRawReading;
        private bool contentLoadingState = false;

        public static event System.Action<bool> OnLayoutChanged;

        void Awake()
        {
            // The most recently awakened instance wins. CurrentIsLandscape is reset so the next
            // Update commits a layout and raises the event.
            Instance = this;
            CurrentIsLandscape = null;
        }

        void Start()
        {
            // Initial layout check is handled within Update's debounce loop
            // so OnLayoutChanged fires once on start.
        }

        void Update()
        {
            if (contentLoadingState)
                return;

            // Safety check for invalid dimensions (e.g., backgrounded mobile app)
            if (Screen.width <= 0 || Screen.height <= 0)
                return;

            // Step 1: Read live raw status
            bool rawIsLandscape = ComputeIsLandscape();

            // Step 2: Skip processing if we are already in the exact same state (no change)
            if (CurrentIsLandscape.HasValue && rawIsLandscape == currentLandscapeState)
            {
                lastRawReading = rawIsLandscape;
                return;
            }

            // Step 3: Debounce flickering screen boundaries
            if (lastRawReading.HasValue && lastRawReading.Value == rawIsLandscape)
            {
                ApplyAndCommit(rawIsLandscape);
            }

            lastRawReading = rawIsLandscape;
        }

        /// <summary>
        /// Computes whether current physical screen dimensions qualify as landscape/desktop.
        /// </summary>
        bool ComputeIsLandscape()
        {
            float aspect = (float) Screen.width / Screen.height;
            // With the default of 1.2, a 1920×1080 screen (1.78) is landscape and a 1024×768
            // screen (1.33) is landscape too.
            return aspect >= landscapeThreshold;
        }

        void ApplyAndCommit(bool isLandscapeLike)
        {
            currentLandscapeState = isLandscapeLike;
            CurrentIsLandscape = isLandscapeLike;

            ApplyLayout(isLandscapeLike);
            // Listeners run after the layouts are swapped, so they see the new active objects.
            OnLayoutChanged?.Invoke(isLandscapeLike);
        }

        void ApplyLayout(bool landscape)
        {
            if (portraitLayout != null) portraitLayout.SetActive(!landscape);
            if (landscapeLayout != null) landscapeLayout.SetActive(landscape);

            // Fade in the newly active layout
            CanvasGroup cg = (landscape ? landscapeLayout : portraitLayout)?.GetComponent<CanvasGroup>();
            if (cg)
            {
                // The fade restarts from zero on every switch, and an earlier fade on the same
                // group is not killed.
                cg.alpha = 0f;
                cg.DOFade(1f, 0.25f);
            }
        }
    }
}
