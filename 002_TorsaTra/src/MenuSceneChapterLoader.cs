using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Utilities;
using Utilities.TextRenderSystem;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using Transform = UnityEngine.Transform;

/// <summary>
/// Builds one card per chapter of the resolved subject, then applies the maintenance lock and the
/// per-subject purchase gate to each card. Cards are built once, and later visits reuse them.
/// </summary>
public class MenuSceneChapterLoader : MonoBehaviour
{
    [SerializeField] MenuSceneChapterInfoHolder infoHolder;
    [SerializeField] AddressableAndroidSceneManager sceneManager;
    [SerializeField] Transform chapterCardPrefab;
    [SerializeField] Image backgroundImage;

    [Header("Purchase gate (staged rollout - flip per subject once verified)")]
    [Tooltip("When enabled, chapters after the first are gated behind purchase state for this subject (PurchaseState.IsPurchased). When disabled, only the existing maintenance isLocked flag applies, same as before this feature existed.")]
    [SerializeField] bool useSubjectPurchaseGate = false;
    /// <summary>
    /// The subject id is appended as a number. For id 12 the page is this value followed by "12".
    /// </summary>
    [SerializeField] string purchaseUrlLink = "https://courses.example/all-courses/24/subject-overview/";
    [SerializeField] string currentToken;

    // Resolved snapshot of the subject's chapters, taken in Initialize().
    List<MenuSceneChapterInfo> _chapterInfo;
    readonly List<Button> _chapterCardButtons = new List<Button>();
    readonly List<ChapterCardController> _chapterCardControllers = new List<ChapterCardController>();

    bool _initialized;

    // Resolved in Initialize() and updated by ApplyPurchaseState() once a purchase is confirmed.
    bool _isSubjectPurchased;

    // Resolved once per Initialize(), drives the promotion / free-demo render / link click below.
    int _demoChapterIndex;

    [Space]
    [SerializeField] NoticePopUP noticePopUP;

    [Tooltip("When enabled, pressing OK on the 'Redirecting to Purchase Page' notice checks the student's purchase with the server, shows the result, and unlocks the chapter cards in place on success.")]
    [SerializeField] bool refreshPurchaseAfterNotice = true;

    [Tooltip("When enabled, a locked subject quietly checks with the server once when this scene loads and unlocks in place if the purchase is there. Purchased subjects never check.")]
    [SerializeField] bool refreshPurchaseOnLoad = true;

    [Header("Purchase choice (this book or the combo)")]
    [Tooltip("When enabled, tapping a purchase-locked chapter opens a popup offering this book or the combo. When disabled, it goes straight to this book's purchase page, as before.")]
    [SerializeField] bool useComboChoice = false;
    [Tooltip("The combo page, the same for every book. Opened with the student's token like the book's own page.")]
    [SerializeField] string comboUrlLink = "https://courses.example/purchase-now";
    [SerializeField] PurchaseChoicePopup purchaseChoicePopup;

    /// <summary>
    /// The "Checking" notice stays up at least this long, so a fast reply doesn't make it flash.
    /// </summary>
    const float CheckingNoticeMinSeconds = 0.7f;

    // Shared fetch. While the scene-load check is still in flight, a tap that lands within that
    // window joins the same request instead of sending a second one.
    Task<HashSet<int>> _purchaseFetch;
    bool _checkingAfterNotice;

    /// <summary>
    /// Unity calls Start after the first OnEnable, so Initialize has already run here. If it bailed
    /// out early, _initialized is false and the load-time check is skipped.
    /// </summary>
    void Start()
    {
        // The scene-load check runs only for a subject that is still locked.
        if (refreshPurchaseOnLoad && _initialized && useSubjectPurchaseGate && !_isSubjectPurchased)
            SafeRun(CheckPurchaseOnLoadAsync());
    }

    void OnEnable()
    {
        if (_initialized)
        {
            // Coming back through the back stack: just restore state, skip the whole card rebuild.
            WireButtons();
            SubscribeToEvents();
            // Locked flags can change between visits, so the purchase-link clicks are re-applied
            // to the existing cards since Initialize()'s build loop only ran once.
            ReapplyPurchaseLinkClicks();
            return;
        }
        Initialize();
    }

    void OnDisable() { UnsubscribeFromEvents(); }

    void Initialize()
    {
        // OnEnable only calls this when not yet initialized, so a rebuild never happens on a later
        // visit.
        if (_initialized) return;

        if (infoHolder == null)
            infoHolder = FindAnyObjectByType<MenuSceneChapterInfoHolder>();

        if (sceneManager == null)
        {
            sceneManager = FindAnyObjectByType<AddressableAndroidSceneManager>();
            if (sceneManager == null)
                LogX.Error<GameObject>("AddressableAndroidSceneManager is not assigned. Please assign: ",
                    "Addressable_SceneLoader_Menu");
        }

        if (chapterCardPrefab == null)
        {
            // The key only names which asset to assign in the error. A root name containing
            // "Potrait" points to the portrait prefab.
            string prefabKey = transform.root.name.Contains("Potrait")
                ? "ChapterCardPrefab_Potrait"
                : "ChapterCardPrefab_Landscape";
            LogX.Error<GameObject>(
                $"chapterCardPrefab is not assigned on '{gameObject.name}'. Assign based on orientation. ",
                prefabKey);
            // Leaves _initialized false, so every later OnEnable retries the build.
            return;
        }

        var resolvedBackground = infoHolder.EffectiveBackground;
        if (resolvedBackground != null && backgroundImage != null)
            backgroundImage.sprite = resolvedBackground;

        // Titled from the same resolved subject as the cards below, so the two can't disagree
        // about which subject is showing.
        string subjectName = infoHolder.EffectiveSubjectName;
        if (!string.IsNullOrEmpty(subjectName))
        {
            var topBar = transform.root.GetComponentInChildren<MenuSceneTopBarInfoController>(true);
            if (topBar != null) topBar.SetTitle(subjectName);
        }

        _chapterInfo = infoHolder.EffectiveChapterInfo;

        var resolvedSubjectId = infoHolder.EffectiveSubjectId;
        // _chapterInfo and _isSubjectPurchased must be set before the demo index and the build
        // loop, because ApplyLockedState and IsPurchaseLocked read both.
        _isSubjectPurchased = PurchaseState.IsPurchased(resolvedSubjectId);

        _demoChapterIndex = ComputeDemoChapterIndex();

        // Nothing resolved: flag it and leave the gate's deny-by-default in effect.
        if (resolvedSubjectId == SubjectId.None)
        {
            Debug.LogWarning(
                $"[MenuSceneChapterLoader] '{name}' resolved no subject (nothing was picked), " +
                "so purchase checks deny by default.", this);
        }

        _chapterCardButtons.Clear();
        _chapterCardControllers.Clear();

        for (int i = 0; i < _chapterInfo.Count; i++)
        {
            var eachChapter = _chapterInfo[i];
            var card = Instantiate(chapterCardPrefab, transform);
            card.name = eachChapter.chapterTitle;

            var ctrl = card.GetComponent<ChapterCardController>();
            if (ctrl == null)
            {
                Debug.LogError(
                    $"[MenuSceneChapterLoader] ChapterCardController not found on prefab root '{card.name}'. " +
                    $"Check that the prefab has ChapterCardController on its root GameObject.", card);
                continue;
            }

            if (!string.IsNullOrEmpty(eachChapter.chapterNumberText))
                ctrl.chapterNumberText.text = MultiLangText.Process(eachChapter.chapterNumberText);
            if (!string.IsNullOrEmpty(eachChapter.chapterName))
                ctrl.chapterName.text = MultiLangText.Process(eachChapter.chapterName);

            var btn = card.GetComponent<Button>();
            CardTapGate.Attach(btn);
            _chapterCardButtons.Add(btn);
            _chapterCardControllers.Add(ctrl);

            // The demo badge starts hidden. ApplyLockedState turns it back on only for the
            // unlocked card while the gate is active.
            if (ctrl.freeDemoVisHolder != null) ctrl.freeDemoVisHolder.gameObject.SetActive(false);
            ApplyLockedState(i, ctrl, btn);

            // An unlisted card is hidden rather than skipped, so card positions keep matching
            // chapter indices.
            card.gameObject.SetActive(eachChapter.IsListed);
        }

        // Runs after the loop because it moves a card that must already exist.
        PromoteDemoChapterToFront();

        // Set before the steps below, since RefreshPurchaseState and the other callers check it.
        _initialized = true;
        SubscribeToEvents();
        SafeRun(QueryDownloadStatusAsync());
        WireButtons();
        // Runs after WireButtons, so its RemoveAllListeners clears every runtime handler a locked
        // card has at that point.
        ReapplyPurchaseLinkClicks();
    }

    /// Re-evaluated on every visit while the purchase gate is active, since this
    /// screen's cards are built exactly once in Initialize()'s loop above.
    void ReapplyPurchaseLinkClicks()
    {
        for (int i = 0; i < _chapterCardButtons.Count; i++)
            ApplyPurchaseLinkClick(i);
    }

    void ApplyLockedState(int index, ChapterCardController ctrl, Button btn)
    {
        var chapterInfo = _chapterInfo[index];
        // IsPurchaseLocked excludes maintenance-locked chapters, so the maintenance branch always
        // wins.
        bool purchaseLocked = IsPurchaseLocked(index);

        if (chapterInfo.isLocked)
        {
            ctrl.chapterCoverImage.sprite = ctrl.maintenanceSprite;
            btn.interactable = false;
            ctrl.chapterStatusIndicatorImage.gameObject.SetActive(false);

            // maintenanceSprite owns the visual for this state; the purchase banner would clash with it.
            if (ctrl.purchaseLockedBanner != null) ctrl.purchaseLockedBanner.gameObject.SetActive(false);
        }
        else
        {
            if (chapterInfo.chapterCoverImage != null)
                ctrl.chapterCoverImage.sprite = chapterInfo.chapterCoverImage;

            // Shown regardless of whether this card has a purchase-link click attached,
            // so the lock always has a visible explanation, not just a greyed-out card.
            if (ctrl.purchaseLockedBanner != null)
                ctrl.purchaseLockedBanner.gameObject.SetActive(purchaseLocked);

            // A purchase-locked card stays tappable so the tap can open the purchase flow.
            btn.interactable = true;

            if (purchaseLocked)
            {
                ctrl.chapterStatusIndicatorImage.gameObject.SetActive(false);
                if (ctrl.chapterCardImage != null) ctrl.chapterCardImage.sprite = ctrl.unavailableChapterCardSprite;
                if (ctrl.freeDemoVisHolder != null) ctrl.freeDemoVisHolder.gameObject.SetActive(false);
            }
            else
            {
                if (ctrl.chapterCardImage != null) ctrl.chapterCardImage.sprite = ctrl.availableChapterCardSprite;
                // Reachable only on the chapter being shown without a purchase: the publisher's pick,
                // or the first listed chapter when none was picked.
                if (ctrl.freeDemoVisHolder != null)
                    ctrl.freeDemoVisHolder.gameObject.SetActive(useSubjectPurchaseGate && !_isSubjectPurchased);
            }
        }
    }

    /// <summary>
    /// Example: gate on, subject not bought, five chapters, demo index 2. Chapters 0, 1, 3 and 4
    /// are locked unless they are in maintenance.
    /// </summary>
    bool IsPurchaseLocked(int index)
    {
        return useSubjectPurchaseGate
            && !_isSubjectPurchased
            && index != _demoChapterIndex
            && !_chapterInfo[index].isLocked;
    }

    /// The publisher's marked chapter when one is marked and eligible, otherwise the first eligible one in
    /// display order. 0 when nothing qualifies, which only reads elsewhere when nothing got rendered either.
    int ComputeDemoChapterIndex()
    {
        for (int i = 0; i < _chapterInfo.Count; i++)
            if (IsEligibleForDemo(i) && _chapterInfo[i].useAsDemo) return i;

        for (int i = 0; i < _chapterInfo.Count; i++)
            if (IsEligibleForDemo(i)) return i;

        // With an empty list this still returns 0. No card exists, so nothing reads it.
        return 0;
    }

    bool IsEligibleForDemo(int index) => _chapterInfo[index].IsListed && !_chapterInfo[index].isLocked;

    // Children are built in display order, so sitting first makes the free demo what the student sees at once.
    void PromoteDemoChapterToFront()
    {
        if (!useSubjectPurchaseGate || _isSubjectPurchased) return;
        // Index 0 is already first. The upper bound covers fewer controllers than chapters.
        if (_demoChapterIndex <= 0 || _demoChapterIndex >= _chapterCardControllers.Count) return;
        _chapterCardControllers[_demoChapterIndex].transform.SetSiblingIndex(0);
    }


    /// If the purchase gate is active and this chapter is still locked by it, the card's
    /// click is replaced so it opens the purchase flow instead of its normal handler.
    void ApplyPurchaseLinkClick(int index)
    {
        if (index < 0 || index >= _chapterCardButtons.Count) return;
        var btn = _chapterCardButtons[index];
        if (btn == null) return;

        // An unlocked card is left as it is. After a purchase, ApplyPurchaseState calls
        // WireButtons again to hand the cards back to the scene manager.
        if (IsPurchaseLocked(index))
        {
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(() =>
            {
                // The card travelled this finger, so the page under it was being scrolled.
                if (PointerTravelGuard.ShouldIgnoreClick()) return;
                if (CanOfferCombo) ShowPurchaseChoice();
                else StartPurchase(SubjectPurchasePage());
            });
        }
    }

    /// <summary>
    /// The choice needs both the popup and a non-blank combo link. Otherwise a tap goes straight to
    /// this book's page.
    /// </summary>
    bool CanOfferCombo => useComboChoice && purchaseChoicePopup != null && !string.IsNullOrWhiteSpace(comboUrlLink);

    string SubjectPurchasePage() => purchaseUrlLink + (int)infoHolder.EffectiveSubjectId;

    void StartPurchase(string pageUrl)
    {
        // The notice goes up before the page opens, so its OK is waiting when the student comes
        // back.
        ShowPurchaseRedirectNotice();
        WebsiteLink.OpenSignedIn(pageUrl);
    }

    void ShowPurchaseChoice()
    {
        purchaseChoicePopup.Show(
            infoHolder.EffectiveSubjectName,
            CountPurchaseLockedChapters(),
            () => StartPurchase(SubjectPurchasePage()),
            () => StartPurchase(comboUrlLink));
    }

    int CountPurchaseLockedChapters()
    {
        int count = 0;
        for (int i = 0; i < _chapterInfo.Count; i++)
            if (_chapterInfo[i].IsListed && IsPurchaseLocked(i)) count++;
        return count;
    }

    void ShowPurchaseRedirectNotice()
    {
        if (noticePopUP == null) return;

        noticePopUP.gameObject.SetActive(true);
        noticePopUP.SetPopUpNoticeTextContents(
            "Notice",
            "Redirecting to Purchase Page",
            null,
            null,
            "Ok",
            refreshPurchaseAfterNotice ? () => SafeRun(CheckPurchaseAfterNoticeAsync()) : null,
            null
        );
    }

    /// Scene-load and notice checks share one request while it is in flight, otherwise each starts its own.
    Task<HashSet<int>> FetchPurchasedIds()
    {
        // A completed task, faulted ones included, is never reused, so a failed fetch gets a fresh
        // request.
        if (_purchaseFetch == null || _purchaseFetch.IsCompleted)
            _purchaseFetch = PurchaseSync.FetchPurchasedIdsAsync();
        return _purchaseFetch;
    }

    SubjectId CurrentSubjectId() => infoHolder.EffectiveSubjectId;

    /// Silent. A failure or an expired session leaves the locked state exactly as it was.
    async Task CheckPurchaseOnLoadAsync()
    {
        try
        {
            var ids = await FetchPurchasedIds();
            // A destroyed MonoBehaviour compares equal to null after the await. Only a list that
            // contains this subject changes anything.
            if (this == null || ids == null || !ids.Contains((int)CurrentSubjectId())) return;

            // The ids are stored first, because RefreshPurchaseState rereads
            // PurchaseState.IsPurchased.
            PurchaseSync.Store(ids);
            RefreshPurchaseState();
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[MenuSceneChapterLoader] Load-time purchase check failed, keeping the current state: {e.Message}", this);
        }
    }

    async Task CheckPurchaseAfterNoticeAsync()
    {
        // Blocks a second OK tap while a check is running. The finally clause always clears the
        // flag.
        if (_checkingAfterNotice || !_initialized) return;
        _checkingAfterNotice = true;
        try
        {
            // The request starts before the yield. The yield lets the current popup callback
            // finish before the same popup is filled again.
            var fetch = FetchPurchasedIds();
            await Task.Yield();
            if (this == null) return;

            float shownAt = Time.realtimeSinceStartup;
            ShowPurchaseNotice("Checking", "Checking your purchase...", null);

            var ids = await fetch;

            // Example: a reply after 0.2 seconds leaves 0.5 seconds, so the wait is 500 ms. A
            // reply after a full second means no wait.
            float remaining = CheckingNoticeMinSeconds - (Time.realtimeSinceStartup - shownAt);
            if (remaining > 0f) await Task.Delay(Mathf.CeilToInt(remaining * 1000f));
            if (this == null) return;

            // A null list is treated as an unreachable server, and nothing is stored.
            if (ids == null)
            {
                ShowPurchaseNotice("Couldn't check", "Couldn't reach the server. Check your connection and try again.", "Ok");
                return;
            }

            // An expired plan keeps the subject locked even when the server still lists it.
            if (SubscriptionState.IsLockedByExpiry(CurrentSubjectId()))
            {
                ShowPurchaseNotice("Still expired", "Your plan hasn't been renewed yet. A renewal can take a minute to appear, so try again shortly.", "Ok");
                return;
            }

            if (ids.Contains((int)CurrentSubjectId()))
            {
                PurchaseSync.Store(ids);
                RefreshPurchaseState();
                ShowPurchaseNotice("Purchase confirmed", "This subject is unlocked and every chapter is open. Pick one and get started.", "Start studying");
                return;
            }

            // Compared against the stored set, which this branch leaves unchanged.
            if (HasUnseenSubject(ids))
            {
                ShowPurchaseNotice("Still locked", "Your other course has been added, but this subject is still locked.", "Ok");
                return;
            }

            ShowPurchaseNotice("Not showing yet", "This subject isn't on your account yet. A new purchase can take a minute to appear, so try again shortly.", "Ok");
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[MenuSceneChapterLoader] Purchase check failed, keeping the current state: {e.Message}", this);
        }
        finally { _checkingAfterNotice = false; }
    }

    /// True when the server lists a subject that isn't stored on this phone yet.
    static bool HasUnseenSubject(HashSet<int> serverIds)
    {
        var seen = PurchaseState.ParsePurchasedSubjectIds();
        foreach (var id in serverIds)
            if (!seen.Contains(id)) return true;
        return false;
    }

    void ShowPurchaseNotice(string title, string info, string middleButtonText)
    {
        if (noticePopUP == null) return;

        noticePopUP.gameObject.SetActive(true);
        noticePopUP.SetPopUpNoticeTextContents(title, info, null, null, middleButtonText, null, null);
    }

    /// Best-effort and self-contained, so nothing thrown here unwinds into the caller. The gate's state
    /// is snapshotted so a failure midway can hand back a consistent screen instead of a half-built one.
    public void RefreshPurchaseState()
    {
        // Redraws only when the stored state differs from what the screen shows.
        if (!_initialized) return;

        bool before = _isSubjectPurchased;
        try
        {
            bool now = PurchaseState.IsPurchased(CurrentSubjectId());
            if (now == before) return;

            ApplyPurchaseState(now);
        }
        catch (Exception e)
        {
            // Restore the previous state so the screen keeps the unlocks already on it.
            Debug.LogWarning($"[MenuSceneChapterLoader] Purchase refresh could not redraw, restoring the previous state: {e.Message}", this);
            // A second failure is swallowed, so nothing escapes to the caller.
            try { ApplyPurchaseState(before); } catch (Exception) { }
        }
    }

    // Redraws the existing cards for the new purchase state, puts them back in their original
    // order and re-promotes the demo chapter if the gate still applies.
    void ApplyPurchaseState(bool purchased)
    {
            // Set before the redraw, because ApplyLockedState and IsPurchaseLocked read this
            // field.
            _isSubjectPurchased = purchased;

            for (int i = 0; i < _chapterCardControllers.Count; i++)
            {
                var ctrl = _chapterCardControllers[i];
                if (ctrl == null) continue;

                ApplyLockedState(i, ctrl, _chapterCardButtons[i]);

                // A chapter that is neither in maintenance nor purchase-locked gets its download dot back.
                if (!_chapterInfo[i].isLocked && !IsPurchaseLocked(i) && ctrl.chapterStatusIndicatorImage != null)
                    ctrl.chapterStatusIndicatorImage.gameObject.SetActive(true);
            }

        // Undoes an earlier demo promotion before promoting again. Once the subject is bought,
        // promotion is skipped and the original order stays.
        RestoreCardOrder();
        PromoteDemoChapterToFront();
        WireButtons();
        ReapplyPurchaseLinkClicks();
    }

    void RestoreCardOrder()
    {
        // Example: cards at sibling indices 4, 3 and 5 give a lowest index of 3. Card i then goes
        // to 3 + i, which gives 3, 4 and 5 in list order.
        int first = int.MaxValue;
        foreach (var ctrl in _chapterCardControllers)
            if (ctrl != null) first = Mathf.Min(first, ctrl.transform.GetSiblingIndex());
        if (first == int.MaxValue) return;

        for (int i = 0; i < _chapterCardControllers.Count; i++)
            if (_chapterCardControllers[i] != null)
                _chapterCardControllers[i].transform.SetSiblingIndex(first + i);
    }


    /// <summary>
    /// The demo index and the card order are computed elsewhere and are not redone here.
    /// </summary>
    public void SetChapterLocked(int index, bool locked)
    {
        if (index < 0 || index >= _chapterInfo.Count) return;
        _chapterInfo[index].isLocked = locked;
        if (_initialized)
        {
            ApplyLockedState(index, _chapterCardControllers[index], _chapterCardButtons[index]);
            ApplyPurchaseLinkClick(index);
        }
    }

    /// <summary>
    /// Only visibility changes. The demo index and purchase clicks stay as they were.
    /// </summary>
    public void SetChapterShown(int index, bool show)
    {
        if (index < 0 || index >= _chapterInfo.Count) return;
        _chapterInfo[index].showChapter = show;
        if (_initialized)
            _chapterCardControllers[index].gameObject.SetActive(_chapterInfo[index].IsListed);
    }

    // Subscribed while this screen is enabled, unsubscribed in OnDisable().
    void SubscribeToEvents()
    {
        if (sceneManager != null)
            sceneManager.OnChapterDownloaded += HandleChapterDownloaded;
    }

    void UnsubscribeFromEvents()
    {
        if (sceneManager != null)
            sceneManager.OnChapterDownloaded -= HandleChapterDownloaded;
    }

    /// <summary>
    /// The index is treated as a position in the card list.
    /// </summary>
    void HandleChapterDownloaded(int index)
    {
        if (index < 0 || index >= _chapterCardControllers.Count) return;
        ApplyDownloadStatus(_chapterCardControllers[index], true);
    }

    async Task QueryDownloadStatusAsync()
    {
        if (sceneManager == null) return;
        // Polls once per frame until the manager is ready, and stops if this object is destroyed.
        while(sceneManager.IsReady == false)
        {
            if (this == null) return;
            await Task.Yield();
        }

        for (int i = 0; i < _chapterCardControllers.Count; i++)
        {
            if (this == null) return;
            if (_chapterCardControllers[i] == null) continue;

            // Checked one chapter at a time, each awaited before the next.
            bool isDownloaded = await sceneManager.IsChapterDownloadedAsync(i);
            ApplyDownloadStatus(_chapterCardControllers[i], isDownloaded);
        }
    }

    void ApplyDownloadStatus(ChapterCardController ctrl, bool isDownloaded)
    {
        if (ctrl.chapterStatusIndicatorImage == null) return;
        ctrl.chapterStatusIndicatorImage.sprite = isDownloaded
            ? ctrl.downloadedStatusSprite
            : ctrl.notDownloadedStatusSprite;
    }

    /// <summary>
    /// Lets fire-and-forget tasks report failures in the log instead of losing them. Cancellation
    /// stays silent.
    /// </summary>
    static async void SafeRun(Task task)
    {
        try { await task; }
        catch (OperationCanceledException) { /* scene teardown, no-op */ }
        catch (Exception exMessage) { Debug.LogException(exMessage); }
    }

    /// Hands the current chapter cards to the scene manager.
    void WireButtons()
    {
        if (sceneManager != null)
            sceneManager.InitializeChapterButtons(_chapterCardButtons);
    }
}
