/*
 * Collects the labels under this object and shows or hides them as the assigned channel's
 * visibility changes. While enabled, it listens to the channel and to the section events. The
 * first visible state after being armed reveals labels one by one through DOTween delayed calls. A
 * later visible state shows them at once, and a hidden state kills queued reveals and deactivates
 * every label. A section change only cancels queued reveals, while section-ready re-arms and
 * reapplies the channel. It also keeps one open description per group.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class SectionLabelGroup : MonoBehaviour
{
    [Header("Entrance Animation")]
    [SerializeField] private Ease _entranceEase = Ease.OutBack;
    [Tooltip("How long each label's text and arrowhead take to scale in.")]
    [SerializeField] private float _entranceDuration = 0.3f;
    [Tooltip("Delay between each label appearing in the stagger sequence.")]
    [SerializeField] private float _entranceStagger = 0.12f;
    [Header("Line Draw")]
    [Tooltip("Gap after entrance scale before the line starts drawing.")]
    [SerializeField] private float _drawDelay = 0.1f;
    [Tooltip("How long the line draws from endPoint toward startPoint.")]
    [SerializeField] private float _drawDuration = 0.5f;
    [SerializeField] private Ease _drawEase = Ease.OutQuad;
    [SerializeField]
    private LabelVisibilityChannel channel;

    /// <summary>
    /// One root per label, filled once in Awake; list order sets the stagger order.
    /// </summary>
    private readonly List<GameObject> _labels = new List<GameObject>();
    private readonly List<Tween> _pendingStagger = new List<Tween>();
    /// <summary>
    /// Labels queued for reveal whose callback has not finished yet; read through IsLabelPending.
    /// </summary>
    private readonly HashSet<GameObject> _pendingLabels = new HashSet<GameObject>();

    private LabelDescriptionToggle _openDescription;
    /// <summary>
    /// True once the staggered entrance has started, so later visible notices show labels
    /// immediately instead of replaying it.
    /// </summary>
    private bool _entrancePlayed;
    private int _pendingCallbackCount;

    /// <summary>
    /// True when the channel says this group's labels should be shown.
    /// </summary>
    public bool IsChannelVisible => channel != null && channel.IsVisible;

    /// <summary>
    /// True if the label's stagger callback hasn't fired yet and the group is
    /// still queued to reveal it.
    /// </summary>
    public bool IsLabelPending(GameObject label)
        => label != null && _pendingLabels.Contains(label);

    private void Awake() => DiscoverLabels();

    private void OnEnable()
    {
        // With no channel, nothing is subscribed and the group never changes label visibility;
        // OnDisable makes the same check, so the subscriptions stay paired.
        if (channel == null) return;
        channel.OnChanged += ApplyVisibility;
        LabelSectionEvents.SectionChanging += HandleSectionChanging;
        LabelSectionEvents.SectionReady += HandleSectionReady;
        OnSectionActivated();
    }

    /// <summary>
    /// Re-arms the entrance stagger and reapplies the channel's current
    /// visibility, so the entrance animation plays again when the labels
    /// are visible.
    /// </summary>
    public void OnSectionActivated()
    {
        // Clearing the flag first makes a visible channel take the stagger branch in
        // ApplyVisibility. Either branch calls CancelEntrance, so earlier delayed calls are
        // killed.
        _entrancePlayed = false;
        _pendingCallbackCount = 0;
        _pendingLabels.Clear();
        if (channel != null)
            ApplyVisibility(channel.IsVisible);
    }

    private void OnDisable()
    {
        if (channel == null) return;
        channel.OnChanged -= ApplyVisibility;
        LabelSectionEvents.SectionChanging -= HandleSectionChanging;
        LabelSectionEvents.SectionReady -= HandleSectionReady;
        _entrancePlayed = false;
        _pendingCallbackCount = 0;
        _pendingLabels.Clear();
    }

    /// <summary>
    /// Labels already revealed keep their state; only queued reveals stop until SectionReady
    /// re-arms the group.
    /// </summary>
    private void HandleSectionChanging() => CancelEntrance();
    private void HandleSectionReady() => OnSectionActivated();

    private void DiscoverLabels()
    {
        _labels.Clear();
        // Passing true includes inactive children, so labels that start hidden are still found.
        var decorations = GetComponentsInChildren<LabelArrowIndicator>(true);
        for (int i = 0; i < decorations.Length; i++)
        {
            var child = decorations[i];
            // A label root is the indicator's parent, and the indicator itself when it has no
            // parent. Two indicators under one parent yield a single entry.
            var labelRoot = child.transform.parent != null
                ? child.transform.parent.gameObject
                : child.gameObject;
            if (!_labels.Contains(labelRoot))
                _labels.Add(labelRoot);
        }
    }

    private void ApplyVisibility(bool visible)
    {
        if (visible && !_entrancePlayed)
        {
            _entrancePlayed = true;
            PlayEntrance();
        }
        else if (!visible)
        {
            _entrancePlayed = false;
            CancelEntrance();
            for (int i = 0; i < _labels.Count; i++)
            {
                var label = _labels[i];
                if (label != null) label.SetActive(false);
            }
        }
        else
        {
            // Subsequent transitions: respect each toggle's per-label state.
            for (int i = 0; i < _labels.Count; i++)
            {
                var label = _labels[i];
                if (label == null) continue;
                // A label whose toggle reports its local label as hidden stays off even though the
                // group is visible.
                if (label.TryGetComponent<LabelDescriptionToggle>(out var toggle) && !toggle.GetShowLocalLabelStatus())
                {
                    label.SetActive(false);
                    continue;
                }

                label.SetActive(true);
                var indicators = label.GetComponentsInChildren<LabelArrowIndicator>(true);
                for (int j = 0; j < indicators.Length; j++)
                    indicators[j].ShowImmediately();
            }
        }

        // Hiding the group closes the open description silently and forgets it.
        if (!visible && _openDescription != null)
        {
            _openDescription.CloseSilently();
            _openDescription = null;
        }
    }

    private void PlayEntrance()
    {
        // Killing earlier delayed calls first keeps a label from being revealed twice.
        CancelEntrance();

        int staggeredCount = 0;
        for (int i = 0; i < _labels.Count; i++)
        {
            var label = _labels[i];
            if (label == null) continue;
            var toggle = label.GetComponent<LabelDescriptionToggle>();
            bool showLabel = toggle == null || toggle.GetShowLocalLabelStatus();
            // Labels under an inactive parent skip the stagger; only their
            // own active state is synced to the toggle.
            if (label.transform.parent != null && !label.transform.parent.gameObject.activeInHierarchy)
            {
                if (label.activeSelf != showLabel)
                    label.SetActive(showLabel);
                continue;
            }

            var indicators = label.GetComponentsInChildren<LabelArrowIndicator>(true);
            if (!showLabel)
            {
                label.SetActive(false);
                continue;
            }

            // Only staggered labels advance the count. With a stagger of 0.12, three shown labels
            // start at 0, 0.12 and 0.24 seconds, even when a hidden label sits between them.
            float delay = staggeredCount * _entranceStagger;
            staggeredCount++;
            _pendingCallbackCount++;
            _pendingLabels.Add(label);
            _pendingStagger.Add(DOVirtual.DelayedCall(delay, () =>
            {
                _pendingCallbackCount--;
                // A destroyed label compares equal to null in Unity, so its reveal is skipped.
                if (label == null) return;
                label.SetActive(true);
                for (int j = 0; j < indicators.Length; j++)
                {
                    // Resetting before playing makes a replayed entrance start from the hidden
                    // pose.
                    indicators[j].ResetToHiddenState();
                    indicators[j].PlayEntrance(_entranceDuration, _entranceEase, _drawDelay, _drawDuration, _drawEase);
                }
                // Removed only after activation, so IsLabelPending stays true until the label is
                // actually shown.
                _pendingLabels.Remove(label);
            }));
        }
    }

    private void CancelEntrance()
    {
        for (int i = 0; i < _pendingStagger.Count; i++)
        {
            var tween = _pendingStagger[i];
            // Killing a delayed call stops its callback from firing, so the cancelled labels are
            // left as they are.
            if (tween != null) tween.Kill();
        }
        _pendingStagger.Clear();
        _pendingCallbackCount = 0;
        _pendingLabels.Clear();
    }

    public void NotifyDescriptionOpened(LabelDescriptionToggle opened)
    {
        // Reopening the description that is already tracked leaves it open; any other open one is
        // closed silently.
        if (_openDescription != null && _openDescription != opened)
            _openDescription.CloseSilently();
        _openDescription = opened;
    }

    public void NotifyDescriptionClosed(LabelDescriptionToggle closed)
    {
        // Clears only when the closing toggle is the tracked one, so a close from another toggle
        // keeps the current reference.
        if (_openDescription == closed)
            _openDescription = null;
    }
}
