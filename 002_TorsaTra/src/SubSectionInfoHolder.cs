/*
 * Manages the GameObjects one subsection owns (its own object plus the hook objects) and fades
 * them in and out through their MaterialControllers and any labels under them. The controllers are
 * collected once, lazily, so Activate and Deactivate work even if they are called before Awake.
 * Activate turns the targets on right away and fades them in, while Deactivate fades them out and
 * only turns them off through a delayed tween, which any later call cancels. Fade durations come
 * from the caller's section times unless overrideTiming is set. The static CollectActiveOrdered
 * picks out the top-level active subsections under a root.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

[DisallowMultipleComponent]
public class SubSectionInfoHolder : MonoBehaviour
{
    [Header("Status")]
    public bool isActive = true;
    [Tooltip("Extra objects to activate/deactivate alongside this subsection's own GameObject.")]
    public List<GameObject> m_ActiveHooks = new();

    [Space]
    [Header("Properties")]
    public string subSectionName;
    [TextArea]
    public string definition;

    [Space]
    [Header("Timing")]
    [Tooltip(
        "Off (default): this subsection fades with its section's times, " +
        "the sequence controller's included (its fade override too). " +
        "On: it fades with the two times below instead.")]
    public bool overrideTiming;
    public float ActivationTime = 0.5f;
    public float DeactivationTime = 0.5f;

    [Space]
    [Header("Timeline (optional)")]
    [Tooltip(
        "Off (default): this subsection contributes no timeline, so a decorative " +
        "director stays out of the widget — tick it where the subsection needs " +
        "one. " +
        "On: SectionManager looks on this subsection's own ActiveTargets() for a " +
        "PlayableDirector, or failing that a component implementing " +
        "ITimelineSource (e.g. AnimationSliderControl), and shows it in the shared " +
        "timeline widget while this is the (sole) active subsection. A timeline " +
        "found here is never shown for the section itself.")]
    [SerializeField] private bool useTimelineWidget;

    /// <summary>
    /// Filled by InitSubSectionData. The own object's controller always comes first, since one is
    /// added if missing; a hook contributes only if it already has a MaterialController. The field
    /// is readonly, but its contents are rebuilt on init.
    /// </summary>
    public readonly List<MaterialController> MaterialControllers = new();

    /// <summary>
    /// Holds the pending delayed deactivation from Deactivate. Every entry point kills it first, so
    /// the callback of an older fade-out can't switch targets off after a newer Activate.
    /// </summary>
    private Tween _fadeTween;
    private bool _initialized;

    public bool HasName => !string.IsNullOrWhiteSpace(subSectionName);

    /// <summary>
    /// OnValidate runs in the editor whenever the inspector changes, so the error shows as soon as
    /// isActive is unticked.
    /// </summary>
    private void OnValidate()
    {
        StatusCheck();
    }

    private void Awake()
    {
        StatusCheck();
        // Unity only calls Awake once the object is active, which is why Activate and Deactivate
        // call EnsureInitialized as well.
        EnsureInitialized();
    }

    private void StatusCheck()
    {
        if (!isActive && Application.isEditor)
        {
            Debug.LogError("Log Error: " + transform.name + " is inactive SubSection", this);
        }
    }

    private void OnDestroy()
    {
        _fadeTween?.Kill();
    }

    /// <summary>
    /// Lazy initialization so the list of MaterialControllers is ready
    /// whenever this subsection is first used.
    /// </summary>
    private void EnsureInitialized()
    {
        if (_initialized)
        {
            return;
        }
        _initialized = true;
        InitSubSectionData();
    }

    private void InitSubSectionData()
    {
        MaterialControllers.Clear();
        // With this, the own GameObject always yields a controller in CollectFrom. Hooks are never
        // given one.
        if (!TryGetComponent<MaterialController>(out _))
        {
            gameObject.AddComponent<MaterialController>();
        }
        CollectFrom(gameObject);
        foreach (var hook in m_ActiveHooks)
        {
            if (hook != null)
            {
                CollectFrom(hook);
            }
        }
    }

    private void CollectFrom(GameObject source)
    {
        if (source.TryGetComponent<MaterialController>(out var controller))
        {
            controller.GetAllMaterials();
            MaterialControllers.Add(controller);
        }
    }

    public void Activate(float parentActivationTime, SectionLabelController labels)
    {
        EnsureInitialized();
        _fadeTween?.Kill();
        // For example, with overrideTiming off and a section time of 1.2, the fade lasts 1.2; with
        // it on, it lasts ActivationTime (0.5 by default).
        float time = GetActivationTime(parentActivationTime);

        // Nothing of this subsection is shown yet, so snap its pieces invisible
        // on the frame it turns on — otherwise everything flashes at full alpha
        // for a frame before its fade tween first applies. Re-activating an
        // already-visible subsection keeps the pieces where they are and only
        // plays the fade-in, avoiding a visible pop.
        if (!AllTargetsActive())
        {
            // Labels and renderers are hidden before SetTargetsActive(true), so the first visible
            // frame is already at zero alpha.
            HideLabels(labels);
            foreach (var controller in MaterialControllers)
            {
                controller.HideRenderers();
            }
            SetTargetsActive(true);
        }

        FadeInLabels(labels, time);
        foreach (var controller in MaterialControllers)
        {
            controller.ActivateAllRenderers(time);
        }
    }

    public void Deactivate(float parentDeactivationTime, SectionLabelController labels)
    {
        EnsureInitialized();
        _fadeTween?.Kill();
        float time = GetDeactivationTime(parentDeactivationTime);

        FadeOutLabels(labels, time);
        foreach (var controller in MaterialControllers)
        {
            controller.DissolveMeshRenderers(time);
            // Line renderers get no duration here, unlike the mesh renderers above.
            controller.DissolveLineRenderers();
        }

        // Only actually deactivate once the fade-out completes, so the
        // visual doesn't snap away before the animation has played.
        _fadeTween = DOVirtual.DelayedCall(time, () => SetTargetsActive(false));
    }

    public void DeactivateImmediate()
    {
        _fadeTween?.Kill();
        // Skips every fade, label and renderer call and only kills the pending tween and turns the
        // targets off.
        SetTargetsActive(false);
    }

    private void HideLabels(SectionLabelController labels)
    {
        if (labels == null)
        {
            return;
        }
        foreach (var target in ActiveTargets())
        {
            labels.HideLabelsUnder(target.transform);
        }
    }

    private void FadeInLabels(SectionLabelController labels, float duration)
    {
        if (labels == null)
        {
            return;
        }
        foreach (var target in ActiveTargets())
        {
            labels.ActivateLabelsUnder(target.transform, duration);
        }
    }

    private void FadeOutLabels(SectionLabelController labels, float duration)
    {
        if (labels == null)
        {
            return;
        }
        foreach (var target in ActiveTargets())
        {
            labels.FadeLabelsUnder(target.transform, duration);
        }
    }

    private void SetTargetsActive(bool active)
    {
        foreach (var target in ActiveTargets())
        {
            target.SetActive(active);
        }
    }

    /// <summary>
    /// Checks activeSelf, not activeInHierarchy, so a target under an inactive parent still counts
    /// as active. The own GameObject is always yielded, so the check never runs on an empty set.
    /// </summary>
    private bool AllTargetsActive()
    {
        foreach (var target in ActiveTargets())
        {
            if (!target.activeSelf)
            {
                return false;
            }
        }
        return true;
    }

    public float GetActivationTime(float parentActivationTime)
    {
        return overrideTiming ? ActivationTime : parentActivationTime;
    }

    public float GetDeactivationTime(float parentDeactivationTime)
    {
        return overrideTiming ? DeactivationTime : parentDeactivationTime;
    }

    /// <summary>
    /// Single source of truth for "the set of GameObjects this SubSection is
    /// responsible for" — its own GameObject plus every assigned hook.
    /// </summary>
    public IEnumerable<GameObject> ActiveTargets()
    {
        // The own object comes first and null hook entries are skipped, so callers never see a
        // null.
        yield return gameObject;
        foreach (var hook in m_ActiveHooks)
        {
            if (hook != null)
            {
                yield return hook;
            }
        }
    }

    /// <summary>
    /// The timeline this subsection contributes, or null when the widget is
    /// not enabled for it.
    /// </summary>
    public ITimelineSource ResolveTimelineSource()
    {
        if (!useTimelineWidget)
        {
            return null;
        }
        return TimelineSourceFinder.Find(ActiveTargets());
    }

    /// <summary>
    /// Every active subsection under root in hierarchy order, skipping those
    /// nested inside another active subsection.
    /// </summary>
    public static List<SubSectionInfoHolder> CollectActiveOrdered(Transform root)
    {
        var result = new List<SubSectionInfoHolder>();
        // The true argument includes inactive objects. The result also includes root itself and
        // follows depth-first hierarchy order.
        foreach (var holder in root.GetComponentsInChildren<SubSectionInfoHolder>(true))
        {
            // If active holder A contains active holder B, only A is listed. If A has isActive
            // off, B is listed instead.
            if (holder.isActive && holder.FindCountedAncestor() == null)
            {
                result.Add(holder);
            }
        }
        return result;
    }

    private SubSectionInfoHolder FindCountedAncestor()
    {
        // The walk continues past root up to the scene root, so an active holder above root also
        // excludes this one. Holders with isActive off are passed over as if they were absent.
        for (var parent = transform.parent; parent != null; parent = parent.parent)
        {
            if (parent.TryGetComponent<SubSectionInfoHolder>(out var holder) && holder.isActive)
            {
                return holder;
            }
        }
        return null;
    }
}
