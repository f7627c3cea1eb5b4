using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives a reusable loading visual - a bar (Slider) or an image (Image.fillAmount) - through a
/// uniform SetProgress(0..1) API, and shows/hides itself through a CanvasGroup on Show()/Hide().
/// Callers never care which visual is in play; each instance declares its own type via an
/// Inspector enum (loadingType), applied once at Awake().
///
/// Completely inert by default (participatesInLoadingSystem = off) until explicitly opted in, so
/// existing Loading.prefab placements keep their current behavior untouched.
/// </summary>
public class LoadingVisualController : MonoBehaviour
{
    public enum LoadingVisualMode { Bar, Image }

    [Header("Staged rollout - off by default so every existing Loading.prefab placement stays")]
    [Header("exactly as-is; flip this on a single instance to bring it under this system.")]
    [Tooltip("When disabled (default), this instance never claims Instance and every public method below is a no-op - the scene's existing loading UI keeps working untouched. Multiple instances can have this on (e.g. one per Landscape/Potrait panel) as long as at most one is ever visible at a time - Instance follows whichever is currently active in the hierarchy.")]
    [SerializeField] private bool participatesInLoadingSystem = false;
    [Tooltip("Which visual this instance shows. Callers never pick this - SetProgress() just takes a value and this decides where it goes. Applied once at Awake(); not a runtime-switchable setting.")]
    [SerializeField] private LoadingVisualMode loadingType = LoadingVisualMode.Bar;

    [Header("Bar Loading Fill Ref Section")]
    [SerializeField] private Slider barLoadingFillSlider;
    [Tooltip("The bar visual's grouping GameObject, shown/hidden as a whole by SetMode().")]
    [SerializeField] private GameObject barLoadingFillRoot;

    [Header("Image Loading Fill Image Ref Section")]
    [SerializeField] private Image imageLoadingFillImage;
    [Tooltip("The image-fill visual's grouping GameObject, shown/hidden as a whole by SetMode().")]
    [SerializeField] private GameObject imageLoadingFillRoot;

    // Show()-to-Hide() windows shorter than this are discarded rather than fed into
    // estimatedDurationSeconds.
    private const float MinDurationToCalibrate = 0.5f;

    /// <summary>
    /// -1 means no open Show() window, so Hide() without Show() never calibrates.
    /// </summary>
    private float _showStartTime = -1f;

    private CanvasGroup _canvasGroup;
    private Coroutine _progressRoutine;

    /// <summary>
    /// Static across scenes. Only participating, enabled instances are listed.
    /// </summary>
    private static readonly List<LoadingVisualController> _registered = new List<LoadingVisualController>();

    [Header("Automatic progress, for unknown-length waits (e.g. SplashManager's 'preparing lessons')")]
    [Tooltip("Estimated total wait this instance is typically shown for. Show() eases the fill toward this over real elapsed time, asymptotically - it keeps creeping for as long as Show() is active instead of ever freezing, and Hide() is what actually completes it. Self-calibrating: each completed Show()-to-Hide() window updates this toward the real duration it just measured (see estimateAdaptRate), so it converges on this device's real conditions after a few attempts instead of staying a fixed guess. Ignored if RunWithProgress() is used instead - that follows real progress.")]
    [SerializeField] private float estimatedDurationSeconds = 3.5f;
    [Tooltip("How much each completed attempt's real duration nudges the estimate above - 0 never adapts, 1 replaces it outright each time. 0.5 blends halfway, smoothing out one-off outliers while still converging within a few attempts.")]
    [SerializeField, Range(0f, 1f)] private float estimateAdaptRate = 0.5f;

    /// <summary>
    /// Process-wide entry point, so shared scripts can reach whichever instance is currently
    /// visible without a direct serialized reference. Scans every currently-registered instance
    /// rather than caching a single one.
    ///
    /// Returns null if no participating instance is active in the hierarchy.
    ///
    /// If more than one active instance exists at once, returns the first and logs a warning.
    /// </summary>
    public static LoadingVisualController Instance
    {
        get
        {
            LoadingVisualController found = null;
            // Inactive entries are skipped, so the result follows whichever panel is currently
            // active.
            for (int i = 0; i < _registered.Count; i++)
            {
                LoadingVisualController candidate = _registered[i];
                if (candidate == null || !candidate.gameObject.activeInHierarchy)
                {
                    continue;
                }

                if (found == null)
                {
                    found = candidate;
                    continue;
                }

                Debug.LogWarning($"[LoadingVisualController] Both '{found.name}' and '{candidate.name}' are active in hierarchy at once - only one should be visible at a time. Using the first one found.", candidate);
            }
            return found;
        }
    }

    // Fired by Show() (true) and Hide() (false) on a participating instance.
    public static event Action<bool> OnVisibilityChanged;

    private void Awake()
    {
        // Staged rollout bail-out first.
        if (!participatesInLoadingSystem)
        {
            return;
        }

        // Auto-resolve anything left null in the Inspector.
        if (barLoadingFillSlider == null)
        {
            // The search includes inactive children, because the mode roots may still be switched
            // off.
            barLoadingFillSlider = GetComponentInChildren<Slider>(true);
        }
        if (imageLoadingFillImage == null)
        {
            imageLoadingFillImage = ResolveDefaultFillImage();
        }

        _canvasGroup = GetComponent<CanvasGroup>();
        if (_canvasGroup == null)
        {
            _canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }

        // Starts hidden; Show() is the only path that makes it visible.
        SetVisible(false);
        SetMode(loadingType);
    }

    private void OnEnable()
    {
        if (!participatesInLoadingSystem)
        {
            return;
        }

        // Guards against double-adding when enable and disable repeat.
        if (!_registered.Contains(this))
        {
            _registered.Add(this);
        }

        // This instance can come up enabled after the login rotation transition started, so it
        // shows itself here to join that transition.
        if (GlobalOrientationController.IsLoginRotationTransitionActive)
        {
            Show();
        }
    }

    private void OnDisable()
    {
        // Unregistered but any running coroutine keeps its state; Unity stops coroutines on a
        // disabled object anyway.
        _registered.Remove(this);
        // Deliberately does NOT stop an in-progress Show().
    }

    private void OnDestroy()
    {
        _registered.Remove(this);
    }

    private Image ResolveDefaultFillImage()
    {
        Image[] allImages = GetComponentsInChildren<Image>(true);
        foreach (Image candidate in allImages)
        {
            // Prefers a Filled image, since fillAmount only affects that type. Otherwise it takes
            // the first Image, or null if there are none.
            if (candidate.type == Image.Type.Filled)
            {
                return candidate;
            }
        }

        return allImages.Length > 0 ? allImages[0] : null;
    }

    private void SetMode(LoadingVisualMode mode)
    {
        if (!participatesInLoadingSystem)
        {
            return;
        }

        if (barLoadingFillRoot != null)
        {
            barLoadingFillRoot.SetActive(mode == LoadingVisualMode.Bar);
        }
        if (imageLoadingFillRoot != null)
        {
            imageLoadingFillRoot.SetActive(mode == LoadingVisualMode.Image);
        }
    }

    public void SetProgress(float t)
    {
        if (!participatesInLoadingSystem)
        {
            return;
        }

        // Out-of-range input is clamped, so callers may pass raw ratios.
        t = Mathf.Clamp01(t);
        if (loadingType == LoadingVisualMode.Bar)
        {
            if (barLoadingFillSlider != null)
            {
                barLoadingFillSlider.value = t;
            }
        }
        else if (imageLoadingFillImage != null)
        {
            imageLoadingFillImage.fillAmount = t;
        }
    }

    public void Show()
    {
        if (!participatesInLoadingSystem)
        {
            return;
        }

        SetVisible(true);
        OnVisibilityChanged?.Invoke(true);

        // Restarts the estimate from 0 if Show() is called while one is already running.
        StopProgressRoutine();

        // Start of the Show()-to-Hide() window used for calibration in Hide().
        _showStartTime = Time.realtimeSinceStartup;

        // StartCoroutine throws on an inactive object, so the fill then stays put until Hide().
        if (gameObject.activeInHierarchy)
        {
            _progressRoutine = StartCoroutine(DriveTimedProgress());
        }
    }

    public void Hide()
    {
        if (!participatesInLoadingSystem)
        {
            return;
        }

        // Stopped before the forced 1f, so a late frame cannot pull the fill back down.
        StopProgressRoutine();

        // Measure/calibrate before forcing completion below.
        if (_showStartTime >= 0f)
        {
            float observedSeconds = Time.realtimeSinceStartup - _showStartTime;
            // Short flashes would drag the estimate toward zero, so they are ignored.
            if (observedSeconds >= MinDurationToCalibrate)
            {
                // Each attempt closes estimateAdaptRate of the remaining gap toward observedSeconds.
                estimatedDurationSeconds = Mathf.Lerp(estimatedDurationSeconds, observedSeconds, estimateAdaptRate);
            }
            _showStartTime = -1f;
        }

        // Completes the fill even though it becomes invisible at once, so the next Show() does not
        // flash a stale value.
        SetProgress(1f);

        SetVisible(false);
        OnVisibilityChanged?.Invoke(false);
    }

    private void StopProgressRoutine()
    {
        if (_progressRoutine == null)
        {
            return;
        }

        StopCoroutine(_progressRoutine);
        _progressRoutine = null;
    }

    // Asymptotic, never a hard cap: starts at 0, reaches 0.5 at elapsed == estimatedDurationSeconds
    // and keeps rising toward 1 without reaching it; Hide()'s SetProgress(1f) completes it.
    private IEnumerator DriveTimedProgress()
    {
        float startTime = Time.realtimeSinceStartup;
        
        while (true)
        {
            float elapsed = Time.realtimeSinceStartup - startTime;
            // factored form of (elapsed / estimatedDurationSeconds) / (1f + elapsed / estimatedDurationSeconds)
            float progress = estimatedDurationSeconds > 0f
                ? 1f - 1f / (1f + elapsed / estimatedDurationSeconds)
                : 1f;
            SetProgress(progress);
            yield return null;
        }
    }

    private void SetVisible(bool visible)
    {
        if (_canvasGroup == null)
        {
            return;
        }

        // Hidden through alpha rather than SetActive, so the object stays active and its
        // coroutines keep running.
        _canvasGroup.alpha = visible ? 1f : 0f;
        _canvasGroup.interactable = visible;
        _canvasGroup.blocksRaycasts = visible;
    }

    /// <summary>
    /// Optional: drives the visual off a real AsyncOperation's actual progress instead of Show()/
    /// Hide()'s internal estimate (e.g. SceneManager.LoadSceneAsync). AsyncOperation.progress tops
    /// out at 0.9f until allowSceneActivation flips, so this normalises that to 0..1 itself.
    /// </summary>
    public Coroutine RunWithProgress(AsyncOperation operation, bool hideOnComplete = true)
    {
        if (!participatesInLoadingSystem)
        {
            return null;
        }

        if (operation == null)
        {
            return null;
        }

        // Any Show() estimate is replaced here; _showStartTime is kept, so a following Hide()
        // still calibrates.
        StopProgressRoutine();
        if (!gameObject.activeInHierarchy)
        {
            return null;
        }

        _progressRoutine = StartCoroutine(TrackProgress(operation, hideOnComplete));
        return _progressRoutine;
    }

    private IEnumerator TrackProgress(AsyncOperation operation, bool hideOnComplete)
    {
        while (!operation.isDone)
        {
            // Example: progress 0.45 divided by 0.9 gives 0.5. The clamp caps the bar at 1 once
            // progress passes 0.9.
            SetProgress(Mathf.Clamp01(operation.progress / 0.9f));
            yield return null;
        }

        SetProgress(1f);

        if (hideOnComplete)
        {
            Hide();
        }
    }
}
