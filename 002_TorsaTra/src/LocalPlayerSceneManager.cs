/*
 * Connects chapter card buttons to built-in scene loads. InitializeChapterButtons pairs each
 * button, by index, with a scene name read from the MenuSceneChapterInfoHolder on the same object.
 * A click starts a coroutine that saves the endpoint, token, chapter and book preferences, then
 * loads the scene in Single mode while updating a loading bar. Start looks up
 * AddressableAndroidSceneManager to get the ids; if it is absent, both ids are saved as 0. The
 * _isLoading flag and the disabled buttons stop a second click from starting another load while
 * one is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// An empty component that carries only an early execution order; it has no behaviour of its own.
/// </summary>
[DefaultExecutionOrder(-200)]
public class LocalBuildAddressableSkipper : MonoBehaviour { }

public class LocalPlayerSceneManager : MonoBehaviour
{
    [Header("Behavior")]
    [SerializeField] private bool forceLandscapeOnLoad = true;
    /// <summary>
    /// Only decides whether the loading UI is hidden after a failed scene lookup; no orientation is
    /// changed in this class.
    /// </summary>
    [SerializeField] private bool restorePortraitOnFailure = true;

    [Header("Loading UI")]
    [SerializeField] private GameObject loadingUI;
    [SerializeField] private Image loadingImage;
    [SerializeField] private TextMeshProUGUI loadingText;

    private const string PdfApiEndpoint =
        "https://api.wellalio.example/chaptertopics/list/withindex/by/chapterId?chapterId";

    private readonly List<Button> _buttons = new List<Button>();
    private bool _isLoading;
    private AddressableAndroidSceneManager _addressableManager; // for BookId

    // Resolved at init time from the MenuSceneChapterInfoHolder on this object.
    private List<string> _activeSceneNames;

    private void Start()
    {
        _addressableManager = FindAnyObjectByType<AddressableAndroidSceneManager>();
    }

    public void InitializeChapterButtons(List<Button> chapterCardList)
    {
        if (chapterCardList == null)
        {
            Debug.LogError("[LocalPlayerSceneManager] Chapter button list is null.");
            return;
        }

        // Names are read again on every call. With no holder, the list is empty, and any non-empty
        // button list then fails the count check below.
        _activeSceneNames = ResolveSceneNames();

        // Having fewer buttons than names is allowed; the extra scene names simply have no button.
        if (chapterCardList.Count > _activeSceneNames.Count)
        {
            Debug.LogError("[LocalPlayerSceneManager] More buttons than scene names. Check the book's chapter rows (localSceneName).");
            return;
        }

        _buttons.Clear();
        _buttons.AddRange(chapterCardList);

        for (int i = 0; i < _buttons.Count; i++)
        {
            // Copies the loop variable so each listener keeps its own index, because a for-loop
            // variable is shared across iterations.
            int index = i;
            if (_buttons[i] == null) continue;

            // Clearing the old listeners first stops repeated initialisation from stacking
            // duplicate click handlers.
            _buttons[i].onClick.RemoveAllListeners();
            _buttons[i].onClick.AddListener(() => OnChapterClicked(index));
        }
    }

    // single source per book, localSceneName filled in
    private List<string> ResolveSceneNames()
    {
        List<string> names = new List<string>();

        MenuSceneChapterInfoHolder holder;
        if (!TryGetComponent<MenuSceneChapterInfoHolder>(out holder) ||
            holder.SubjectData == null || holder.SubjectData.chapters == null)
            return names;

        // A null chapter still adds a null name, so button indices stay aligned with chapter
        // order.
        foreach (MenuSceneChapterInfo c in holder.SubjectData.chapters)
            names.Add(c != null ? c.localSceneName : null);

        return names;
    }

    private void OnChapterClicked(int index)
    {
        if (_isLoading) return;
        if (PointerTravelGuard.ShouldIgnoreClick()) return;
        StartCoroutine(LoadSceneCoroutine(index));
    }

    private IEnumerator LoadSceneCoroutine(int index)
    {
        // Checked again here because the coroutine indexes the name list directly.
        if (index < 0 || index >= _activeSceneNames.Count)
        {
            Debug.LogError($"[LocalPlayerSceneManager] Invalid scene index: {index}");
            yield break;
        }

        string sceneName = _activeSceneNames[index];

        int chapterId = 0;
        int bookId = 0;
        if (_addressableManager != null)
        {
            System.Collections.Generic.List<int> ids = _addressableManager.EffectiveChapterIds();
            // Chapter ids are matched to buttons by the same index; if the id list is shorter,
            // later buttons save chapterId 0.
            if (index < ids.Count) chapterId = ids[index];
            bookId = _addressableManager.EffectiveBookId;
        }

        _isLoading = true;
        SetButtonsInteractable(false);

        // Saved before the load starts, so the values are already stored when the new scene
        // begins.
        StoreUserPreferences(chapterId, bookId);
        ShowLoadingUI("Loading...", 0f);

        // Built-in scenes can't be addressables; load directly.
        AsyncOperation op = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Single);

        // A null operation means the name is not in Build Settings. This path clears the flag and
        // re-enables the buttons so another chapter can be chosen.
        if (op == null)
        {
            Debug.LogError("[LocalPlayerSceneManager] Scene '" + sceneName + "' not found in Build Settings. " +
                "Ensure it is added and enabled in File > Build Settings.");
            if (restorePortraitOnFailure) HideLoadingUI();
            _isLoading = false;
            SetButtonsInteractable(true);
            yield break;
        }

        float visualProgress = 0f;
        while (!op.isDone)
        {
            // The bar moves toward op.progress by at most 2 per unscaled second, so a jump from 0
            // to 0.9 is shown over about 0.45 s, even when the time scale is 0.
            visualProgress = Mathf.MoveTowards(visualProgress, op.progress, Time.unscaledDeltaTime * 2f);
            UpdateLoadingUI(visualProgress);
            yield return null;
        }

        // Forced to 100% once the load is done; the buttons stay disabled because the Single-mode
        // load replaces the current scene.
        UpdateLoadingUI(1f);
        _isLoading = false;
    }

    private void StoreUserPreferences(int chapterId, int bookId)
    {
        try
        {
            UserPreferences.SaveApiEndPoint(PdfApiEndpoint);
            // Copies the token from the SavedAuthToken PlayerPrefs key; if the key is absent, an
            // empty string is saved.
            UserPreferences.SaveAuthToken(PlayerPrefs.GetString("SavedAuthToken", string.Empty));
            UserPreferences.SaveChapterId(chapterId);
            UserPreferences.SaveBookId(bookId);
        }
        catch (Exception e)
        {
            // A save failure is only logged, and the scene load still goes ahead.
            Debug.LogError("[LocalPlayerSceneManager] Preference save error: " + e.Message);
        }
    }

    private void ShowLoadingUI(string message, float progress)
    {
        if (loadingUI != null) loadingUI.SetActive(true);
        if (loadingImage != null) loadingImage.fillAmount = Mathf.Clamp01(progress);
        if (loadingText != null) loadingText.text = message;
    }

    private void HideLoadingUI()
    {
        if (loadingUI != null) loadingUI.SetActive(false);
    }

    private void UpdateLoadingUI(float progress)
    {
        if (loadingImage != null) loadingImage.fillAmount = Mathf.Clamp01(progress);
        // Shows whole percents; for example, 0.456 displays as "Loading 46%".
        if (loadingText != null) loadingText.text = $"Loading {Mathf.Clamp01(progress) * 100f:F0}%";
    }

    private void SetButtonsInteractable(bool interactable)
    {
        foreach (Button btn in _buttons)
            if (btn != null) btn.interactable = interactable;
    }

}
