using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;

[DisallowMultipleComponent]
public class SectionManager : MonoBehaviour
{
    [Header("Status")]
    public bool isActive = true;
    public float DeactivationTime = 0.5f;
    public float ActivationTime = 0.5f;
    [Space]
    [Header("Properties")]
    public string sectionName;
    public int m_CameraIndex;
    public List<Transform> m_Transforms;
    public CinemachineCamera cameraReference;

    [Tooltip("Off (default): activating a subsection deactivates whichever one was previously " +
             "active, exactly like today — at most one active at a time. On: subsections act " +
             "independently — activating one never touches any other, and each one's own button " +
             "toggles just that subsection on or off.")]
    [SerializeField] private bool multiActiveSubSections;

    [Tooltip("Off (default): this section shows no timeline of its own — tick it where the " +
             "section needs one. On: this section's OWN timeline (a PlayableDirector, or a " +
             "component implementing ITimelineSource, that sits outside every subsection) is " +
             "shown in the shared timeline widget, as a fallback when no active subsection " +
             "resolves one. It does not gate subsections at all: a subsection's own " +
             "useTimelineWidget works regardless of this flag.")]
    public bool useTimelineWidget;

    /// <summary>Off (default): activating a subsection deactivates whichever was previously
    /// active, exactly like today. On: subsections are independent — activated or deactivated
    /// one at a time by the buttons beside each one.</summary>
    public bool MultiActiveSubSections => multiActiveSubSections;

    [Space]
    [Header("Sub Section System (new, decentralized)")]
    [Tooltip("Master switch for this section's subsections. Off = fully inert, nothing " +
             "collected or exposed. Does not read or write any flag on the old subsection " +
             "systems (ToggleSubsections / UIManagerSubSectionHandler) — those are switched " +
             "independently, by hand.")]
    [SerializeField] private bool useSubSectionSystem = true;

    public bool UsesSubSectionSystem => useSubSectionSystem;

    [SerializeField] private SubSectionManager subSectionManager = new SubSectionManager();

    public IReadOnlyList<SubSectionInfoHolder> SubSections => subSectionManager.SubSections;

    [System.Serializable]
    public class SubSectionManager
    {
        public IReadOnlyList<SubSectionInfoHolder> SubSections => _subSectionInfoHolder;

        public void Collect(Transform root) => _subSectionInfoHolder = SubSectionInfoHolder.CollectActiveOrdered(root);

        private List<SubSectionInfoHolder> _subSectionInfoHolder = new List<SubSectionInfoHolder>();
    }

    /// <summary>The visible subsections. More than one only in multi-active mode
    /// (<see cref="MultiActiveSubSections"/>); otherwise at most one.</summary>
    private readonly HashSet<SubSectionInfoHolder> _activeSubSections = new HashSet<SubSectionInfoHolder>();
    private float? _fadeIn;
    private float? _fadeOut;

    public void ActivateSubSection(int index)
    {
        IReadOnlyList<SubSectionInfoHolder> subSections = subSectionManager.SubSections;
        if (index < 0 || index >= subSections.Count)
        {
            return;
        }

        SubSectionInfoHolder target = subSections[index];

        if (multiActiveSubSections)
        {
            // In multi-active mode the same index toggles: a second call on an active subsection
            // fades it out.
            if (_activeSubSections.Remove(target))
            {
                FadeOutSubSection(target);
            }
            else
            {
                _activeSubSections.Add(target);
                FadeInSubSection(target);
            }
            return;
        }

        // Re-activating the already-active subsection is a no-op, so its fade-in does not restart.
        if (_activeSubSections.Contains(target))
        {
            return;
        }

        // Every active entry is faded out before the set is cleared, covering a set left holding
        // several from a multi-active state.
        foreach (SubSectionInfoHolder active in _activeSubSections)
        {
            FadeOutSubSection(active);
        }
        _activeSubSections.Clear();

        _activeSubSections.Add(target);
        FadeInSubSection(target);
    }

    /// <summary>Walks the visible subsections in declaration order and returns a timeline only
    /// when exactly one of them resolves one; two or more resolve to none. When none resolves,
    /// the section's own timeline is used if <see cref="useTimelineWidget"/> is on.</summary>
    public ITimelineSource ResolveActiveTimelineSource()
    {
        ITimelineSource resolved = null;
        int resolvedCount = 0;
        // Iterating the ordered list, not the unordered set, keeps declaration order when choosing
        // sources.
        foreach (SubSectionInfoHolder holder in subSectionManager.SubSections)
        {
            if (!_activeSubSections.Contains(holder))
            {
                continue;
            }
            ITimelineSource source = holder.ResolveTimelineSource();
            if (source != null)
            {
                resolved = source;
                resolvedCount++;
            }
        }
        if (resolvedCount == 1)
        {
            return resolved;
        }
        // Two or more resolving subsections yield no timeline at all and do not fall back to the
        // section's own, since none of them could be chosen over the others.
        if (resolvedCount >= 2)
        {
            return null;
        }
        if (!useTimelineWidget)
        {
            return null;
        }
        // The subsection list is passed so the section's own timeline search can skip directors
        // owned by subsections.
        return TimelineSourceFinder.FindOwn(gameObject, subSectionManager.SubSections);
    }

    // A Comparisons group can sit outside every subsection (directly under the section) —
    // scanned source-by-source so the widget and popup know whether one of those serves as a
    // whole-section fallback, independent of any Timeline fallback semantics.
    private readonly List<ComparisonSource> _comparisonSources = new List<ComparisonSource>();
    /// <summary>
    /// Starts dirty and is set dirty again on every enable, so the child scan runs lazily on the
    /// first resolve after enabling, not on each call.
    /// </summary>
    private bool _comparisonSourcesDirty = true;

    /// <summary>Union of the comparisons applicable right now: each visible subsection's own
    /// declaration order first (declaration order inside a multi-comparison group), then the
    /// section-level sources — a group counts as section-level exactly when its nearest
    /// enclosing SubSectionInfoHolder is not one of this SectionManager's subsections, even
    /// nested under inactive UI (a plain parent with no holder is skipped while scanning up).
    /// The same ComparisonData object is shown once; a deduplication survivor keeps its FIRST
    /// occurrence's position in the projection order.</summary>
    public void ResolveActiveComparisons(List<ComparisonData> result)
    {
        result.Clear();
        if (_comparisonSourcesDirty)
        {
            CollectComparisonSources();
        }

        foreach (SubSectionInfoHolder holder in subSectionManager.SubSections)
        {
            if (_activeSubSections.Contains(holder))
            {
                AppendComparisons(result, holder);
            }
        }

        // Null owner selects section-level groups, which always apply and always come after every
        // visible subsection's own comparisons.
        AppendComparisons(result, null);
    }

    private void AppendComparisons(List<ComparisonData> result, SubSectionInfoHolder owner)
    {
        foreach (ComparisonSource source in _comparisonSources)
        {
            // A null Holder means the ComparisonInfoHolder was destroyed after the scan; it is
            // skipped until the next rescan.
            if (source.Holder == null || source.Owner != owner)
            {
                continue;
            }
            foreach (ComparisonData data in source.Holder.Comparisons)
            {
                // Contains on a List is linear, so this dedup costs grow with the square of the
                // comparison count; fine for small sets.
                if (data != null && !result.Contains(data))
                {
                    result.Add(data);
                }
            }
        }
    }

    private void CollectComparisonSources()
    {
        _comparisonSourcesDirty = false;
        _comparisonSources.Clear();
        // true includes inactive children, so groups under currently hidden UI are still found and
        // tied to their owner.
        foreach (ComparisonInfoHolder holder in GetComponentsInChildren<ComparisonInfoHolder>(true))
        {
            _comparisonSources.Add(new ComparisonSource(holder, FindOwningSubSection(holder.transform)));
        }
    }

    private SubSectionInfoHolder FindOwningSubSection(Transform start)
    {
        for (Transform cursor = start; cursor != null; cursor = cursor.parent)
        {
            // A holder that is not one of this section's collected subsections is passed over, and
            // the walk keeps climbing to an outer one.
            if (cursor.TryGetComponent<SubSectionInfoHolder>(out SubSectionInfoHolder holder)
                && IsCountedSubSection(holder))
            {
                return holder;
            }
            // The walk stops at this section's own transform so a holder above the section is
            // never taken as the owner.
            if (cursor == transform)
            {
                break;
            }
        }
        return null;
    }

    private bool IsCountedSubSection(SubSectionInfoHolder candidate)
    {
        foreach (SubSectionInfoHolder holder in subSectionManager.SubSections)
        {
            if (holder == candidate)
            {
                return true;
            }
        }
        return false;
    }

    public void SetFadeTimes(float fadeIn, float fadeOut)
    {
        _fadeIn = fadeIn;
        _fadeOut = fadeOut;
    }

    private void FadeInSubSection(SubSectionInfoHolder holder)
    {
        // Looked up on each fade rather than cached; a missing SectionLabelController passes null
        // to the holder.
        TryGetComponent(out SectionLabelController sectionLabelController);
        // Times set through SetFadeTimes override the inspector values for every later fade.
        holder.Activate(_fadeIn ?? ActivationTime, sectionLabelController);
    }

    private void FadeOutSubSection(SubSectionInfoHolder holder)
    {
        TryGetComponent(out SectionLabelController sectionLabelController);
        holder.Deactivate(_fadeOut ?? DeactivationTime, sectionLabelController);
    }

    private void OnEnable()
    {
        _comparisonSourcesDirty = true;
        if (!useSubSectionSystem)
        {
            return;
        }

        subSectionManager.Collect(transform);
        // Single-active mode always restarts on the default subsection when the section is
        // enabled.
        if (!multiActiveSubSections)
        {
            ResetToFirstSubSection();
        }
        // Multi-active sections keep the subsections' authored initial state.
    }

    /// <summary>Deactivates ALL known subsections immediately (no fade), then activates the
    /// prioritized one — the one with a name, otherwise the first.</summary>
    private void ResetToFirstSubSection()
    {
        IReadOnlyList<SubSectionInfoHolder> subSections = subSectionManager.SubSections;
        if (subSections.Count == 0)
        {
            return;
        }

        // The active set is cleared and every subsection hidden without fading, so none from a
        // previous activation stays visible.
        _activeSubSections.Clear();
        foreach (SubSectionInfoHolder holder in subSections)
        {
            holder.DeactivateImmediate();
        }

        SubSectionInfoHolder target = FindDefaultSubSection(subSections);
        _activeSubSections.Add(target);
        FadeInSubSection(target);
    }

    /// <summary>Prioritizes the first subsection that has a name; otherwise the first one.</summary>
    private static SubSectionInfoHolder FindDefaultSubSection(IReadOnlyList<SubSectionInfoHolder> subSections)
    {
        foreach (SubSectionInfoHolder holder in subSections)
        {
            // A named subsection outranks position; with no named one the first collected
            // subsection is the default.
            if (holder.HasName)
            {
                return holder;
            }
        }
        return subSections[0];
    }

    private void OnValidate()
    {
        StatusCheck();
    }

    private void Start()
    {
    }

    private void StatusCheck()
    {
        if (!isActive)
        {
            Debug.LogError($"Log Error: {transform.name} is inactive Section", this);
        }
    }

    /// <summary>Active direct child SectionManagers, ordered by sibling index.</summary>
    public static List<SectionManager> CollectActiveOrdered(Transform root)
    {
        List<SectionManager> managers = new List<SectionManager>();
        for (int i = 0; i < root.childCount; i++)
        {
            // Only direct children are scanned; managers nested deeper, or with isActive off, are
            // skipped.
            if (root.GetChild(i).TryGetComponent<SectionManager>(out SectionManager manager) && manager.isActive)
            {
                managers.Add(manager);
            }
        }
        return managers;
    }

    // Comparison groups can live outside every subsection (directly under the section) — the
    // owning holder (nearest enclosing SubSectionInfoHolder, or null) gates applicability.
    private readonly struct ComparisonSource
    {
        public readonly ComparisonInfoHolder Holder;
        public readonly SubSectionInfoHolder Owner;

        public ComparisonSource(ComparisonInfoHolder holder, SubSectionInfoHolder owner)
        {
            Holder = holder;
            Owner = owner;
        }
    }
}
