using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Controls the visibility of all text labels within a section (chapter/subsection).
/// Place it on the root of a section's Label group. Labels are faded at CanvasGroup level.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class SectionLabelController : MonoBehaviour
{
    [SerializeField] private float m_FadeOutDuration = 1.5f;
    [SerializeField] private float m_FadeInDuration = 1.5f;

    [SerializeField] private CanvasGroup m_CanvasGroup;
    
    /// <summary>
    /// Tracks a CanvasGroup added at runtime for each label root we hide,
    /// so we don't repeatedly call AddComponent.
    /// </summary>
    private readonly Dictionary<Transform, CanvasGroup> _rootGroups = new();

    bool TryGetGroup(out CanvasGroup group)
    {
        // The serialized group is looked up lazily, so a missing Inspector reference falls back to
        // this object's own CanvasGroup.
        if (m_CanvasGroup == null) TryGetComponent(out m_CanvasGroup);
        group = m_CanvasGroup;
        return group != null;
    }

    private void Awake()
    {
        // With no CanvasGroup the component disables itself; its public methods still run but
        // return early.
        if (!TryGetGroup(out _)) enabled = false;
    }
    
    /// <summary>Fades all labels in this hierarchy out over the configured duration.</summary>
    public void FadeAllLabels() => FadeAllLabels(m_FadeOutDuration);

    /// <summary>Fades all labels in this hierarchy in over the configured duration.</summary>
    public void ActivateAllLabels() => ActivateAllLabels(m_FadeInDuration);

    /// <summary>Fades all labels in this hierarchy out, overriding the configured fade-out duration.</summary>
    public void FadeAllLabels(float duration)
    {
        if (!TryGetGroup(out CanvasGroup _group)) return;
        Fade(_group, 0f, duration);
    }

    /// <summary>Fades all labels in this hierarchy in, overriding the configured fade-in duration.</summary>
    public void ActivateAllLabels(float duration)
    {
        if (!TryGetGroup(out CanvasGroup _group)) return;
        Fade(_group, 1f, duration);
    }

    /// <summary>Hides everything under a single root immediately, with no fade.</summary>
    public void HideLabelsUnder(Transform root)
    {
        if (!TryGetRootGroup(root, out CanvasGroup _group)) return;
        // Kills a running fade on that group first so it cannot raise the alpha again after the
        // hide.
        DOTween.Kill(_group, false);
        _group.alpha = 0f;
    }

    /// <summary>Fades a single label root's labels in over the given duration.</summary>
    public void ActivateLabelsUnder(Transform root, float duration)
    {
        if (!TryGetRootGroup(root, out CanvasGroup _group)) return;
        Fade(_group, 1f, duration);
    }

    /// <summary>Fades a single label root's labels out over the given duration.</summary>
    public void FadeLabelsUnder(Transform root, float duration)
    {
        if (!TryGetRootGroup(root, out CanvasGroup _group)) return;
        Fade(_group, 0f, duration);
    }

    private bool TryGetRootGroup(Transform root, out CanvasGroup group)
    {
        group = null;
        if (root == null) return false;

        // A cached group that has been destroyed is looked up or added again.
        if (!_rootGroups.TryGetValue(root, out group) || group == null)
        {
            if (!root.TryGetComponent(out group))
            {
                // A root with no CanvasGroup gets one here, so the first call changes the
                // hierarchy.
                group = root.gameObject.AddComponent<CanvasGroup>();
            }

            _rootGroups[root] = group;
        }

        return true;
    }

    private void Fade(CanvasGroup group, float alpha, float duration)
    {
        // Killing the previous tween first lets a new fade take over from the current alpha
        // instead of fighting the old one.
        DOTween.Kill(group, false);
        // Linked to the group's GameObject, so the tween dies when that object is destroyed.
        group.DOFade(alpha, duration).SetLink(group.gameObject);
    }
}
