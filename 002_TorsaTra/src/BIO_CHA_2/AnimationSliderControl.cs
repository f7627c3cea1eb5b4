using UnityEngine;
using UnityEngine.UI;

namespace BIO_CHA_2
{
    public class AnimationSliderControl : MonoBehaviour, ITimelineSource
    {
        public Animator animator;
        public Slider slider;
        public Button toggleButton; // Assign in Inspector
        public GameObject pauseImage; // Image to show when paused
        public GameObject playImage; // Image to show when playing
        private float lastSpeed = 1f;
        private bool isPaused = false;
        private void Start()
        {
            // Assign button click event
            if (toggleButton)
            {
                toggleButton.onClick.AddListener(TogglePauseResume);
            }

            if (slider)
            {
                slider.onValueChanged.AddListener(SetAnimationProgress);
            }

            UpdateButtonVisual();
        }

        private void Update()
        {
            if (!slider || !animator) return;

            // While paused the slider belongs to the user; following the animator here would
            // overwrite their scrub position.
            if (!isPaused)
            {
                // normalizedTime keeps counting past 1 on a looping state, so the modulo keeps the
                // slider inside the current cycle (2.3 becomes 0.3).
                float normalizedTime = animator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1f;
                // SetValueWithoutNotify keeps onValueChanged from firing, which would otherwise
                // call SetAnimationProgress and restart the state every frame.
                slider.SetValueWithoutNotify(normalizedTime);
            }
        }

        public void SetAnimationProgress(float value)
        {
            if (!animator) return;
            // Restarts the current layer-0 state at the given normalized time (0 = start, 1 =
            // end). With speed at 0 while paused, the pose jumps there and stays.
            animator.Play(animator.GetCurrentAnimatorStateInfo(0).fullPathHash, -1, value);
        }

        public void TogglePauseResume()
        {
            isPaused = !isPaused;

            if (isPaused)
            {
                // Stop animation and update slider visual
                lastSpeed = animator.speed;
                // Speed 0 freezes the state without leaving it. The previous speed is kept so that
                // resuming restores a speed other than 1.
                animator.speed = 0f;
            }
            else
            {
                // Resume animation
                animator.speed = lastSpeed;
            }

            UpdateButtonVisual();
            // Timeline listeners hear about every pause or resume, including those made through
            // Play and Pause.
            StateChanged?.Invoke();
        }

        private void UpdateButtonVisual()
        {
            if (pauseImage)
            {
                pauseImage.SetActive(!isPaused);
            }

            if (playImage)
            {
                playImage.SetActive(isPaused);
            }
        }

        private void OnDisable()
        {
            // Reset animation to initial state and speed to normal and slider value to 0
            if (animator)
            {
                // Rewinds the current state rather than the entry state, so the animator stays in
                // whichever state it was in.
                animator.Play(animator.GetCurrentAnimatorStateInfo(0).fullPathHash, -1, 0f); // Reset to start
                animator.speed = 1f; // Reset to normal speed
            }

            if (slider)
            {
                slider.value = 0f; // Reset slider value
            }

            isPaused = false; // Reset pause state
            UpdateButtonVisual(); // Update button visual to play state
            StateChanged?.Invoke();
        }

        #region ITimelineSource

        public event System.Action StateChanged;
        /// <summary>
        /// Uses Unity's overloaded null check, so this is false once the component has been
        /// destroyed.
        /// </summary>
        public bool IsValid => this != null;
        public bool IsPlaying => !isPaused;

        // Length of one cycle of the current state; 0 when it can't be measured.
        public float Duration
        {
            get
            {
                if (!IsAnimatorReady) return 0f;
                return StateDuration(animator.GetCurrentAnimatorStateInfo(0));
            }
        }

        public float CurrentTime
        {
            get
            {
                if (!IsAnimatorReady) return 0f;
                var info = animator.GetCurrentAnimatorStateInfo(0);
                // Position within the current cycle in seconds. For example, normalizedTime 1.5
                // with a 2 s duration gives 0.5 × 2 = 1 s.
                return info.normalizedTime % 1f * StateDuration(info);
            }
        }

        // One play cycle of the state's clip(s) at the state's applied playback
        // speed (base speed × multiplier). Blended states use the weight-averaged
        // clip length.
        private float StateDuration(AnimatorStateInfo info)
        {
            // Fills a reused list so the per-frame property reads allocate nothing.
            animator.GetCurrentAnimatorClipInfo(0, _clipBuffer);
            float weightedLength = 0f;
            float totalWeight = 0f;
            foreach (var entry in _clipBuffer)
            {
                if (entry.clip == null) continue;
                weightedLength += entry.clip.length * entry.weight;
                totalWeight += entry.weight;
            }
            // No clips, or only zero weights, returns 0 instead of dividing by zero.
            if (totalWeight <= 0f) return 0f;

            var actualSpeed = info.speed * info.speedMultiplier;
            // Written as !(> 0) so that NaN, zero and negative (reverse) speeds all return 0.
            if (!(actualSpeed > 0f)) return 0f;
            // For example, clips of 2 s and 4 s at weight 0.5 each, with speed 1 and multiplier 2,
            // give 3 / 1 / 2 = 1.5 s.
            return weightedLength / totalWeight / actualSpeed;
        }

        public void Play()
        {
            // Routed through the toggle so visuals and StateChanged stay in step; calling it when
            // already playing does nothing.
            if (isPaused) TogglePauseResume();
        }

        public void Pause()
        {
            if (!isPaused) TogglePauseResume();
        }

        public void Scrub(float time)
        {
            // Rejects NaN and infinity, which would reach Animator.Play through the division.
            if (!IsAnimatorReady || !float.IsFinite(time)) return;
            var duration = StateDuration(animator.GetCurrentAnimatorStateInfo(0));
            // Converts seconds to normalized time; times past the end clamp to 1, and a state with
            // no measurable length ignores the scrub.
            if (duration > 0f) SetAnimationProgress(Mathf.Clamp01(time / duration));
        }

        // The animator can be destroyed, disabled or not yet initialized
        // independently of this component.
        private bool IsAnimatorReady
        {
            get
            {
                return animator != null
                    && animator.isActiveAndEnabled
                    && animator.isInitialized;
            }
        }
        #endregion

        private readonly System.Collections.Generic.List<AnimatorClipInfo> _clipBuffer
            = new System.Collections.Generic.List<AnimatorClipInfo>();
    }
}
