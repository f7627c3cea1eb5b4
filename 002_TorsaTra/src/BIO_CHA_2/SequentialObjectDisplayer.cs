/*
 * Shows a list of GameObjects one after another by fade, scale or both, with a pause/resume button
 * and a progress slider. Start checks delays, records original scales, hides each non-null object
 * and wires the button; OnEnable starts the sequence when autoStart is set, and OnDisable stops it
 * and resets objects and UI. RunSequence waits one second on the first pass, then for each
 * non-null object runs a transition from the previously shown object followed by a delay,
 * repeating while loopSequence is set. Timers advance only while not paused, and the same elapsed
 * time feeds currentTime, which drives the slider as a fraction of totalDuration.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace BIO_CHA_2
{
    public class SequentialObjectDisplayer : MonoBehaviour
    {
        public enum TransitionType
        {
            Fade = 0,
            Scale = 1,
            Both = 2
        }

        [Header("Sequence Settings")]
        public GameObject[] objectsToDisplay;
        public TransitionType transitionType = TransitionType.Fade;
        public float transitionDuration = 0.5f;
        public bool loopSequence = true;

        [Header("Timing Settings")]
        public float defaultDelay = 1f;
        public float[] customDelays;

        [Header("Scaling Settings")]
        public Vector3 startScale = Vector3.zero;
        /// <summary>
        /// Filled by InitializeObjects at the same indices as objectsToDisplay; transitions lerp
        /// toward and away from these scales.
        /// </summary>
        private Vector3[] originalScales;

        [Header("Auto-Start")]
        public bool autoStart = true;

        [Header("UI Controls")]
        public Slider progressSlider;
        public Button pauseResumeButton;
        
        private Coroutine displayCoroutine;
        /// <summary>
        /// Index of the object currently shown, or -1 when none; it becomes the outgoing object of
        /// the next transition.
        /// </summary>
        private int currentIndex = -1;
        /// <summary>
        /// Expected length of the current pass in seconds, used as the denominator for the slider
        /// value.
        /// </summary>
        private float totalDuration;
        private float currentTime;
        private bool isPaused;
        /// <summary>
        /// Only while true does RunSequence wait the one-second initial delay and does
        /// CalculateTotalDuration count that second.
        /// </summary>
        private bool isFirstSequence = true;
        private Image resumeImage;
        private Image pauseImage;

        private void Start()
        {
            ValidateCustomDelays();
            InitializeObjects();
            SetupUI();
        }

        /// <summary>
        /// On the first enable OnEnable runs before Start, so the sequence starts before
        /// InitializeObjects; the first object is not reached until the one-second initial delay
        /// has passed.
        /// </summary>
        private void OnEnable()
        {
            if (autoStart)
            {
                StartSequence();
            }
        }

        private void OnDisable()
        {
            if (displayCoroutine != null)
            {
                StopCoroutine(displayCoroutine);
                displayCoroutine = null;
            }

            currentIndex = -1;
            currentTime = 0;
            isPaused = false;

            foreach (var obj in objectsToDisplay)
            {
                if (obj == null) continue;

                obj.SetActive(false);
                
                if (transitionType is TransitionType.Fade or TransitionType.Both)
                {
                    CanvasGroup cg = obj.GetComponent<CanvasGroup>();
                    if (cg != null) cg.alpha = 0f;
                }

                // For Fade alone the scale is left as it is; for Scale or Both objects return to
                // startScale so the next run grows them again.
                obj.transform.localScale = transitionType is TransitionType.Scale or TransitionType.Both
                    ? startScale : obj.transform.localScale;
            }

            if (progressSlider != null)
            {
                progressSlider.value = 0f;
            }
            
            UpdateButtonVisuals();
        }

        #region Initialization Methods
        private void ValidateCustomDelays()
        {
            // Lengths may differ: GetDelayForIndex uses customDelays where an entry exists and
            // defaultDelay for the rest.
            if (customDelays != null && customDelays.Length != objectsToDisplay.Length)
            {
                Debug.LogWarning($"Custom delays array ({customDelays.Length}) doesn't match objects array ({objectsToDisplay.Length}). Using hybrid delays.");
            }
        }

        private void InitializeObjects()
        {
            originalScales = new Vector3[objectsToDisplay.Length];
            for (int i = 0; i < objectsToDisplay.Length; i++)
            {
                if (objectsToDisplay[i] == null) continue;

                originalScales[i] = objectsToDisplay[i].transform.localScale;

                if (transitionType is TransitionType.Fade or TransitionType.Both)
                {
                    CanvasGroup cg = objectsToDisplay[i].GetComponent<CanvasGroup>();
                    // Fading needs a CanvasGroup on each object, so one is added when missing and
                    // set invisible.
                    if (cg == null) cg = objectsToDisplay[i].AddComponent<CanvasGroup>();
                    cg.alpha = 0f;
                }

                objectsToDisplay[i].transform.localScale = transitionType is TransitionType.Scale or TransitionType.Both
                    ? startScale : originalScales[i];

                objectsToDisplay[i].SetActive(false);
            }
        }

        private void SetupUI()
        {
            if (pauseResumeButton != null)
            {
                Transform buttonTransform = pauseResumeButton.transform;
                // Child 0 is used as the resume icon and child 1 as the pause icon;
                // UpdateButtonVisuals shows one of them based on isPaused.
                if (buttonTransform.childCount >= 2)
                {
                    resumeImage = buttonTransform.GetChild(0).GetComponent<Image>();
                    pauseImage = buttonTransform.GetChild(1).GetComponent<Image>();

                    if (resumeImage == null || pauseImage == null)
                    {
                        Debug.LogError("Pause/Resume button children must have Image components!");
                    }
                }
                else
                {
                    Debug.LogError("Pause/Resume button needs 2 child objects for images!");
                }

                pauseResumeButton.onClick.AddListener(TogglePauseResume);
                UpdateButtonVisuals();
            }
        }
        #endregion

        #region Sequence Control
        public void StartSequence()
        {
            // Stopping any running coroutine first keeps two sequences from driving the same
            // objects.
            if (displayCoroutine != null)
            {
                StopCoroutine(displayCoroutine);
            }

            currentIndex = -1;
            currentTime = 0;
            isFirstSequence = true;
            totalDuration = CalculateTotalDuration();
            displayCoroutine = StartCoroutine(RunSequence());
        }

        private IEnumerator RunSequence()
        {
            if (isFirstSequence)
            {
                yield return HandleInitialDelay();
            }

            do
            {
                for (int i = 0; i < objectsToDisplay.Length; i++)
                {
                    while (isPaused) yield return null;

                    // The previous object comes from currentIndex, so it is null for the first
                    // shown item of each pass and the next object simply fades or grows in alone.
                    GameObject currentObj = currentIndex >= 0 ? objectsToDisplay[currentIndex] : null;
                    GameObject nextObj = objectsToDisplay[i];
                    // Null entries are skipped without changing currentIndex, so the transition
                    // after a gap starts from the last real object.
                    if (nextObj == null) continue;

                    yield return HandleObjectTransition(currentObj, nextObj);
                    // Updated only after the transition completes, so during it currentIndex still
                    // names the outgoing object.
                    currentIndex = i;
                    yield return HandlePostTransitionDelay(i);
                }

                if (loopSequence)
                {
                    if (currentIndex >= 0)
                    {
                        // At the end of a looped pass the last shown object is hidden outright,
                        // since the next pass starts with no outgoing object.
                        objectsToDisplay[currentIndex].SetActive(false);
                    }
                    else
                    {
                        // Nothing was shown this pass, so wait a frame before looping again.
                        yield return null;
                    }
                    currentIndex = -1;
                    currentTime = 0;
                    isFirstSequence = false;
                    // Recomputed with isFirstSequence false, so later passes leave out the initial
                    // second.
                    totalDuration = CalculateTotalDuration();
                }

            } while (loopSequence);
        }
        #endregion

        #region Sequence Helpers
        private IEnumerator HandleInitialDelay()
        {
            float timer = 0;
            // The initial wait is a fixed one second, matching the 1f that CalculateTotalDuration
            // adds on the first pass.
            while (timer < 1f)
            {
                if (!isPaused)
                {
                    timer += Time.deltaTime;
                    currentTime += Time.deltaTime;
                    UpdateProgressSlider();
                }
                yield return null;
            }
        }

        private IEnumerator HandleObjectTransition(GameObject currentObj, GameObject nextObj)
        {
            // Activated first so the incoming object is visible while its alpha or scale changes.
            nextObj.SetActive(true);

            float timer = 0;
            while (timer < transitionDuration)
            {
                if (!isPaused)
                {
                    timer += Time.deltaTime;
                    currentTime += Time.deltaTime;
                    // Progress can overshoot 1 on the last frame; Vector3.Lerp clamps its factor,
                    // and FinalizeTransition then sets alpha to exactly 1.
                    float progress = timer / transitionDuration;
                    ApplyTransitionEffects(currentObj, nextObj, progress);
                    UpdateProgressSlider();
                }
                yield return null;
            }

            FinalizeTransition(nextObj);
            // The outgoing object is hidden only after the incoming one is fully in.
            if (currentObj != null) currentObj.SetActive(false);
        }

        private IEnumerator HandlePostTransitionDelay(int index)
        {
            float delay = GetDelayForIndex(index);
            float timer = 0;
            while (timer < delay)
            {
                if (!isPaused)
                {
                    timer += Time.deltaTime;
                    currentTime += Time.deltaTime;
                    UpdateProgressSlider();
                }
                yield return null;
            }
        }
        #endregion

        #region Transition Logic
        private void ApplyTransitionEffects(GameObject currentObj, GameObject nextObj, float progress)
        {
            if (transitionType is TransitionType.Fade or TransitionType.Both)
            {
                CanvasGroup currentCG = currentObj?.GetComponent<CanvasGroup>();
                CanvasGroup nextCG = nextObj.GetComponent<CanvasGroup>();

                if (currentCG != null) currentCG.alpha = 1 - progress;
                if (nextCG != null) nextCG.alpha = progress;
            }

            if (transitionType is TransitionType.Scale or TransitionType.Both)
            {
                if (currentObj != null)
                {
                    // Array.IndexOf returns the first matching slot, which is the index used into
                    // originalScales for this object.
                    int currentIndex = Array.IndexOf(objectsToDisplay, currentObj);
                    currentObj.transform.localScale = Vector3.Lerp(originalScales[currentIndex], startScale, progress);
                }

                int nextIndex = Array.IndexOf(objectsToDisplay, nextObj);
                nextObj.transform.localScale = Vector3.Lerp(startScale, originalScales[nextIndex], progress);
            }
        }

        private void FinalizeTransition(GameObject obj)
        {
            if (transitionType is TransitionType.Fade or TransitionType.Both)
            {
                CanvasGroup cg = obj.GetComponent<CanvasGroup>();
                if (cg != null) cg.alpha = 1f;
            }
        }
        #endregion

        #region Utility Methods
        /// <summary>
        /// Negative custom delays become 0. Example: customDelays {2, -1} with three objects and
        /// defaultDelay 1 gives delays 2, 0 and 1.
        /// </summary>
        private float GetDelayForIndex(int index) => 
            customDelays != null && index < customDelays.Length
                ? Mathf.Max(0, customDelays[index])
                : defaultDelay;

        private float CalculateTotalDuration()
        {
            // Example: three objects, transitionDuration 0.5 and all delays 1 give 1 + 3 * 1.5 =
            // 5.5 seconds on the first pass and 4.5 on later ones.
            float duration = isFirstSequence ? 1f : 0f;
            for (int i = 0; i < objectsToDisplay.Length; i++)
            {
                duration += transitionDuration + GetDelayForIndex(i);
            }
            return duration;
        }
        
        public void TogglePauseResume()
        {
            isPaused = !isPaused;
            
            // A new run starts on resume only when no coroutine reference is held, as before the
            // first StartSequence or after OnDisable cleared it.
            if (!isPaused && displayCoroutine == null)
            {
                displayCoroutine = StartCoroutine(RunSequence());
            }
            
            UpdateButtonVisuals();
        }

        private void UpdateButtonVisuals()
        {
            if (resumeImage != null && pauseImage != null)
            {
                resumeImage.gameObject.SetActive(isPaused);
                pauseImage.gameObject.SetActive(!isPaused);
            }
        }

        private void UpdateProgressSlider()
        {
            // SetValueWithoutNotify moves the slider from code without raising its change event.
            progressSlider?.SetValueWithoutNotify(currentTime / totalDuration);
        }
        #endregion
    }
}
