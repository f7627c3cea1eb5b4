using System;
using System.Collections.Generic;
using UnityEngine;
using Utilities.TextRenderSystem;

/// <summary>
/// Builds the chapter's section list from active SectionManagers, publishes it, and feeds each
/// ready section's sub-sections and comparisons to SectionUIInteraction.
/// </summary>
public class ChapterInfoManager : MonoBehaviour
{
    [Header("Developer Mode")]
    [Tooltip("When ON, the whole chapter/section system (nav, section init, camera) is bypassed entirely — for testing a section directly without navigation interfering. Off by default. Has no effect outside the Editor, even if left checked — always off in a build.")]
    [SerializeField]
    private bool devMode = false;

    [Header("Use migration mediator for decentralization")]
    [SerializeField] protected bool useMigrationMediator = false;

    [SerializeField] private List<string> m_SectionsList;
    [Tooltip("Temporary for the migration to the unicode in place of ANSII")]
    [SerializeField] private List<string> temporaryUnocodeList;

    [Header("Sub Section UI (new, decentralized)")]
    [Tooltip("The one bridge to the new subsection system: ChapterInfoManager reads each active SectionManager's auto-collected SubSections and pushes them here on section-ready. Neither SectionManager nor SectionUIInteraction reference each other directly. Leave unassigned to auto-resolve from a sibling under this GameObject's parent.")]
    [SerializeField] private SectionUIInteraction sectionUIInteraction;
    private int _pendingSectionIndex;

    [Space]
    [Header("Nav Buttons Visual Settings")]
    [SerializeField] protected bool useDefaultColors = true;
    [SerializeField] private NavButtonColorSettings navButtonColorSettings;

    [Header("Nav Text Visual Settings")]
    [SerializeField] protected bool useDefaultTextColors = true;
    [SerializeField] private NavTextColorSettings navBtnTextColorSettings;

    [Space]
    [Header("Chapter Info")]
    [SerializeField] protected string ChapterName;
    [Tooltip("Address of this chapter's textbook PDF. The UI's Textbook key is shown only while this has an address, so leave it empty for a chapter without a textbook.")]
    [SerializeField] private string textbookUrl;
    [SerializeField] protected List<string> m_SectionList;

    private static ChapterInfoManager _running;
    private static ChapterInfoManager _devModeRunning;

    private ChapterData _cachedData;
    private bool _hasStarted;

    public bool UseMigrationMediator => useMigrationMediator;

    /// <summary>
    /// Checked in both OnEnable and Start, so developer mode skips the navigation wiring.
    /// </summary>
    public bool DevMode => devMode && Application.isEditor;

    /// <summary>Fires once at startup if devMode is on (Editor only).</summary>
    public static event Action OnDevModeActive;

    /// <summary>Fires once on startup, and again when a late re-enable changes the section list.</summary>
    public static event Action<ChapterData> OnChapterReady;

    public static ChapterData Current
    {
        get
        {
            // Null until a non-dev chapter has started, and in developer mode.
            if (_running == null)
                return null;

            return _running._cachedData;
        }
    }

    /// <summary>True once a chapter has started in developer mode.</summary>
    public static bool DevModeActive => _devModeRunning != null;

    /// <summary>Seconds the previous section's exit is announced to still take before the new
    /// section's entrance may start. Overlapping announcements share one window (max, not sum).</summary>
    public static float SectionTransitionSeconds { get; private set; }

    public static void ResetSectionTransition() => SectionTransitionSeconds = 0f;

    public static void AnnounceSectionTransition(float seconds) =>
        SectionTransitionSeconds = Mathf.Max(SectionTransitionSeconds, seconds);

    private void PublishChapter()
    {
        // Version rises even with no subscribers, so it counts publishes rather than deliveries.
        _cachedData.Version++;
        if (OnChapterReady == null)
            return;

        // Each subscriber is called separately, so one throwing handler is logged and the rest
        // still receive the chapter.
        foreach (var subscriber in OnChapterReady.GetInvocationList())
        {
            try
            {
                ((Action<ChapterData>)subscriber)(_cachedData);
            }
            catch (Exception e)
            {
                Debug.LogException(e, this);
            }
        }
    }

    protected virtual void OnEnable()
    {
        if (DevMode)
            return;

        // Keep the previous sections around so we can PublishChapter below ONLY if the
        // section list actually changed.
        var previousEnhanced = _hasStarted ? new List<string>(m_SectionsList) : null;

        // Section order here defines the indices used by _pendingSectionIndex and the published
        // list.
        _activeSectionManagers = SectionManager.CollectActiveOrdered(transform);
        m_SectionsList.Clear();
        foreach (var section in _activeSectionManagers)
            m_SectionsList.Add(MultiLangText.Process(section.sectionName));

        SequenceController.OnSectionChanged += HandleSectionChanged;
        SequenceController.OnSectionReady += HandleSectionReady;

        // A late re-enable that changed the section list republishes the chapter.
        if (_hasStarted && useMigrationMediator && !SameSections(previousEnhanced, m_SectionsList))
            PublishChapter();
    }

    static bool SameSections(List<string> a, List<string> b)
    {
        // A null list counts as different, so a missing previous list always republishes.
        if (a == null || b == null || a.Count != b.Count)
            return false;

        for (int i = 0; i < a.Count; i++)
        {
            if (a[i] != b[i])
                return false;
        }

        return true;
    }

    void OnDisable()
    {
        SequenceController.OnSectionChanged -= HandleSectionChanged;
        SequenceController.OnSectionReady -= HandleSectionReady;
    }

    private void HandleSectionChanged(int sectionIndex)
    {
        // Record the incoming section and clear the old comparisons; populating waits for
        // HandleSectionReady, once the incoming section has spawned.
        _pendingSectionIndex = sectionIndex;
        // Comparisons are cleared at once, but sub-section rows wait for the ready event, when the
        // new section exists.
        if (sectionUIInteraction != null)
            sectionUIInteraction.ClearComparisons();
    }

    /// <summary>Populates the sub-section UI for the first section one frame after start.</summary>
    private System.Collections.IEnumerator PopulateSubSectionUIAfterSceneStart()
    {
        // Waits one frame so sections and UI finish their own Start before the first populate;
        // index 0 is assumed.
        yield return null;
        HandleSectionReady();
    }

    private void HandleSectionReady()
    {
        if (sectionUIInteraction == null)
            return;

        // An index past the collected sections is ignored and leaves the UI as it is.
        if (_pendingSectionIndex < 0 || _pendingSectionIndex >= _activeSectionManagers.Count)
            return;

        var section = _activeSectionManagers[_pendingSectionIndex];
        var subSections = section.SubSections;
        var items = new List<SectionUIInteraction.SubSectionDisplayItem>(subSections?.Count ?? 0);
        if (subSections != null)
        {
            for (int i = 0; i < subSections.Count; i++)
            {
                // Entries without a name are skipped — each remaining item keeps its own original
                // index (DataIndex), so selection still addresses the right data slot even with gaps.
                if (!subSections[i].HasName) continue;
                // Passes i, the index in the full list, not the position among shown rows.
                items.Add(new SectionUIInteraction.SubSectionDisplayItem(
                    MultiLangText.Process(subSections[i].subSectionName),
                    i,
                    MultiLangText.Process(subSections[i].definition)));
            }
        }

        // No sub-sections authored: still need to WIPE whatever the PREVIOUS section left in the
        // modal - without this, a section that has nothing of its own would inherit the last
        // section's list, labels and selection.
        if (items.Count == 0)
        {
            // Clear comes before SetTimeline, so the section's own timeline is not wiped with the
            // old rows.
            sectionUIInteraction.Clear();
            // Without rows, the timeline and comparisons come straight from the section.
            sectionUIInteraction.SetTimeline(section.ResolveActiveTimelineSource());
            PushComparisons(section);
            return;
        }

        // With rows present, timeline and comparisons are pushed later when a row is picked.
        sectionUIInteraction.Populate(MultiLangText.Process(section.sectionName),
            items, section.MultiActiveSubSections);
    }

    /// <summary>Called when a sub-section is selected in the UI.</summary>
    private void HandleSubSectionSelected(int dataIndex)
    {
        if (_pendingSectionIndex < 0 || _pendingSectionIndex >= _activeSectionManagers.Count)
            return;

        var section = _activeSectionManagers[_pendingSectionIndex];
        // Activation comes first so the timeline and comparisons resolve against the newly active
        // sub-section.
        section.ActivateSubSection(dataIndex);
        if (sectionUIInteraction != null)
        {
            sectionUIInteraction.SetTimeline(section.ResolveActiveTimelineSource());
            PushComparisons(section);
        }
    }

    /// <summary>Resolves and pushes the comparison box rows for the active sub-section set.</summary>
    private void PushComparisons(SectionManager activeSection)
    {
        // Reuses one buffer to avoid allocating per selection; the UI sees the same list instance
        // each time.
        activeSection.ResolveActiveComparisons(_comparisonBuffer);
        sectionUIInteraction.SetComparisons(_comparisonBuffer);
    }

    /// <summary>Resolves <see cref="sectionUIInteraction"/> if it wasn't assigned in the Inspector:
    /// under this GameObject's parent, or, when this GameObject sits at the scene root, under the
    /// other root-level GameObjects of the same scene.</summary>
    private void ResolveSectionUIInteraction()
    {
        if (sectionUIInteraction != null) return;

        Transform parent = transform.parent;
        if (parent != null)
            sectionUIInteraction = parent.GetComponentInChildren<SectionUIInteraction>(true);
        else
        {
            var me = gameObject;
            var roots = me.scene.GetRootGameObjects();
            foreach (var root in roots)
            {
                if (root == me) continue;
                // Takes the first match among roots, in root order, skipping this object.
                sectionUIInteraction = root.GetComponentInChildren<SectionUIInteraction>(true);
                if (sectionUIInteraction != null) break;
            }
        }

        if (sectionUIInteraction == null)
            Debug.LogWarning($"[ChapterInfoManager] No {nameof(SectionUIInteraction)} assigned, found under parent '{(parent != null ? parent.name : "(none)")}', or found among root-level siblings in this scene — subsection UI will not populate for this chapter.", this);
    }

    protected virtual void Start()
    {
        if (DevMode)
        {
            _devModeRunning = this;
            OnDevModeActive?.Invoke();
            return;
        }

        // The base class resolves and subscribes sectionUIInteraction itself.
        ResolveSectionUIInteraction();

        if (sectionUIInteraction != null)
            sectionUIInteraction.OnSubSectionSelected += HandleSubSectionSelected;
        // Set before BuildChapterData, so Current can briefly return null cached data.
        _running = this;
        StartCoroutine(PopulateSubSectionUIAfterSceneStart());

        _cachedData = BuildChapterData();

        // An empty section list is logged but still published.
        if (_cachedData.Sections.Count <= 0)
            Debug.LogError(
                $"Log Error: Section list is {_cachedData.Sections.Count} please populate the list from old sectionlist under BottomTabControllers",
                this);

        _hasStarted = true;
        PublishChapter();
    }

    private ChapterData BuildChapterData()
    {
        var finalChapterName = (ChapterName);
        // The migration flag chooses between the live-collected list and the legacy serialized
        // one.
        var finalSectionList = useMigrationMediator ? m_SectionsList : m_SectionList;

        Color? activeColor =
            useDefaultColors ? null : navButtonColorSettings.ActiveColor;

        Color? inactiveColor =
            useDefaultColors ? null : navButtonColorSettings.InactiveColor;

        Color? interactableColor =
            useDefaultColors ? null : navButtonColorSettings.InteractableColor;

        Color? textActiveColor =
            useDefaultTextColors ? null : navBtnTextColorSettings.ActiveColor;

        Color? textInactiveColor =
            useDefaultTextColors ? null : navBtnTextColorSettings.InactiveColor;

        return new ChapterData(finalChapterName, finalSectionList, activeColor,  inactiveColor, 
            interactableColor, textActiveColor, textInactiveColor, textbookUrl);
    }

    [ContextMenu("PrintCurrentList")]
    public void PrintCurrentList()
    {
        Debug.Log(string.Join(", ", m_SectionList.ConvertAll(s => $"\"{s}\"")));
    }

    void OnDestroy()
    {
        if (sectionUIInteraction != null)
            sectionUIInteraction.OnSubSectionSelected -= HandleSubSectionSelected;

        // Static events outlive the scene - clear them so a re-entered chapter scene starts
        // with a fresh chain.
        OnChapterReady = null;
        OnDevModeActive = null;
    }


    /// <summary>
    /// Filled in OnEnable; indices must line up with those raised by SequenceController.
    /// </summary>
    private List<SectionManager> _activeSectionManagers = new List<SectionManager>();
    private readonly List<ComparisonData> _comparisonBuffer = new List<ComparisonData>();
}
