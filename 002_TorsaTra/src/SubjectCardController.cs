using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

public class SubjectCardController : MonoBehaviour
{
//IMAGE
    public Image coverImage;

//TEXT
    public TextMeshProUGUI nameText;
    [Tooltip("Unicode Bangla; {0} becomes the chapter count in Bangla digits.")]
    public string chapterCountFormat = "{0} অধ্যায়";
    [Tooltip("Unicode Bangla; {0} becomes the days left in Bangla digits.")]
    public string daysLeftFormat = "{0} দিন বাকি";
    [Tooltip("The days-left label joins the rotation only when this many days or fewer remain.")]
    [Min(1)] public int showDaysLeftWithin = 45;
    [Tooltip("Seconds each message gets, from the moment it starts to appear to the moment "
        + "the next one does. Typing in, holding and typing out (or the wipe) all fit inside it, "
        + "so a long text and a short one take the same time; a text too long to type in and out "
        + "within it simply runs over. The loop lasts this long times the number of messages, then repeats.")]
    [Min(0.5f)] public float slotSeconds = 5f;
    [Tooltip("Seconds a wipe takes. It sits at the end of the slot of the message that hands "
        + "over, so the next message starts exactly when the slot does.")]
    [Min(0.1f)] public float wipeSeconds = 0.4f;
    [Tooltip("How far to the right, in canvas units, the content of a wiped-in message starts.")]
    public float wipeSlide = 30f;
    [Tooltip("Seconds a background takes to fade in over the previous one when the handover is "
        + "Type. Typing starts at the same moment, so it costs no slot time.")]
    [Min(0f)] public float fadeSeconds = 0.2f;
    [SerializeField] private Color bookTitleActiveColor;
    [SerializeField] private Color bookTitleInactiveColor;

//BUTTON
    public Button button;

//LOCKED DETAILS
    public GameObject lockedOverlay;
    [Tooltip("Parent of the detail labels below (SubscriptionDetailsBG); hidden while the book "
        + "is not subscribed. Assigned explicitly because a label's parent could be the card root.")]
    public GameObject detailsRoot;
    [Tooltip("The pill's messages while the book is subscribed, in this order, one at a time, "
        + "wrapping from the last back to the first. A TMPDynamicTextViewing on a label types it "
        + "in and out letter by letter (keep its Typing Mode on Instant so the OnEnable typewriter "
        + "stays out of the way); without one the label just swaps in and out.")]
    public TextMeshProUGUI[] subscriptionDetails;
    [Tooltip("One of the labels above. Receives the book's chapter count and drops out of the "
        + "rotation while the count is unknown.")]
    public TextMeshProUGUI chapterCountText;
    [Tooltip("One of the labels above. Receives the days left and is in the rotation only while "
        + "that is between 1 and Show Days Left Within.")]
    public TextMeshProUGUI daysLeftText;

//EXPIRED DETAILS
    [Header("Expired plan")]
    [Tooltip("Shown instead of the pill (and the locked look) for a book whose plan has ended. "
        + "Empty = an expired book keeps the look it has had.")]
    public GameObject expiredOverlay;
    [Tooltip("The expired card's messages, in this order, rotating like the pill. Each is a "
        + "layer with a background of its own, stacked in one strip (RectMask2D to be wiped in, "
        + "CanvasGroup to fade in).")]
    public RotationMessage[] expiredDetails;

    public enum Handover { Type, Wipe }

    [System.Serializable]
    public struct RotationMessage
    {
        public GameObject root;
        [Tooltip("How this message gives way to the next one. Wipe needs a RectMask2D on the next "
            + "message's root; a next message that also has a CanvasGroup fades its background in "
            + "over this one when the handover is Type.")]
        public Handover handover;
        [Tooltip("Optional. Slides in from the right while a wipe brings this message in.")]
        public RectTransform content;
    }

//CACHE
    private Coroutine _cycle;
    private Tween _wipe;
    private Tween _fade;
    private bool _subscribed;
    private bool _showExpired;
    private readonly List<RotationMessage> _messages = new List<RotationMessage>();

//FLIP
    [Tooltip("Optional. Turns away when this book is tapped, just before its menu scene opens, "
        + "and flips back open when the picker returns; put the FlipAnimator on whichever object "
        + "should flip. Empty = no flip.")]
    public FlipAnimator flip;


    void OnEnable()
    {
        // The cycle restarts at the first message, so whatever was showing when the card was
        // disabled is hidden first.
        if (_messages.Count > 0)
        {
            HideDetailLabels();
        }

        StartCycle();
    }

    void OnDisable()
    {
        StopCycle();
    }

//NAME

    public void SetName(string unicodeName)
    {
        CardText.Set(nameText, unicodeName);
    }

//SUBSCRIPTION

    public void SetSubscription(bool subscribed, int chapterCount, int daysLeft = -1, bool expired = false)
    {
        // Stop first so a running rotation cannot touch labels that are about to be rehidden and
        // rebuilt.
        StopCycle();
        // Every label starts hidden; the cycle activates only the one whose slot is current.
        HideDetailLabels();

        // An expired flag counts only when there is an expired overlay to show; otherwise the card
        // falls back to its subscribed or locked look.
        _showExpired = expired && expiredOverlay != null;
        // Subscribed and expired never rotate together: an expired book with an overlay uses the
        // expired messages, not the pill.
        _subscribed = subscribed && !_showExpired;
        if (lockedOverlay != null)
        {
            // Uses the raw subscribed flag, so an expired book without an overlay keeps whatever
            // lock state its subscription gives it.
            lockedOverlay.SetActive(!subscribed && !_showExpired);
        }

        if (expiredOverlay != null)
        {
            expiredOverlay.SetActive(_showExpired);
        }

        if (nameText != null)
        {
            // An expired card keeps the active title colour even though it is no longer
            // subscribed.
            nameText.color = (subscribed || _showExpired) ? bookTitleActiveColor : bookTitleInactiveColor;
        }

        BuildRotation(chapterCount, daysLeft);
        if (detailsRoot != null)
        {
            // An empty rotation hides the whole pill rather than showing an empty background.
            detailsRoot.SetActive(_subscribed && _messages.Count > 0);
        }

        StartCycle();
    }

    private void BuildRotation(int chapterCount, int daysLeft)
    {
        _messages.Clear();

        if (_showExpired)
        {
            if (expiredDetails == null)
            {
                return;
            }

            foreach (RotationMessage message in expiredDetails)
            {
                if (message.root != null)
                {
                    _messages.Add(message);
                }
            }

            // The wrap with modulo means the last message hands over to the first, so that pair is
            // checked too.
            for (int index = 0; index < _messages.Count; index++)
            {
                if (_messages[index].handover == Handover.Wipe &&
                    !CanWipeTo(_messages[(index + 1) % _messages.Count]))
                {
                    Debug.LogWarning(
                        "[SubjectCardController] '" + _messages[index].root.name
                        + "' hands over by Wipe but the next message has no RectMask2D, so it types out instead.",
                        this);
                }
            }

            return;
        }

        if (!_subscribed || subscriptionDetails == null)
        {
            return;
        }

        foreach (TextMeshProUGUI label in subscriptionDetails)
        {
            if (label == null)
            {
                continue;
            }

            if (label == chapterCountText)
            {
                // Zero or negative means the count is unknown, and the label drops out of the
                // rotation.
                if (chapterCount <= 0)
                {
                    continue;
                }

                // Replace rather than string.Format, so stray braces elsewhere in the Bangla text
                // cannot throw.
                CardText.Set(label, chapterCountFormat.Replace("{0}", CardText.BanglaDigits(chapterCount)));
            }
            else if (label == daysLeftText)
            {
                // With the default of 45, a book with 45 days left shows the label and one with 46
                // or 0 does not.
                if (daysLeft < 1 || daysLeft > showDaysLeftWithin)
                {
                    continue;
                }

                CardText.Set(label, daysLeftFormat.Replace("{0}", CardText.BanglaDigits(daysLeft)));
            }

            // Subscription labels always hand over by Type, the struct's default, with no content
            // to slide.
            _messages.Add(new RotationMessage { root = label.gameObject });
        }
    }

    private void HideDetailLabels()
    {
        if (subscriptionDetails != null)
        {
            foreach (TextMeshProUGUI label in subscriptionDetails)
            {
                if (label != null)
                {
                    label.gameObject.SetActive(false);
                }
            }
        }

        if (expiredDetails != null)
        {
            foreach (RotationMessage message in expiredDetails)
            {
                if (message.root != null)
                {
                    message.root.SetActive(false);
                }
            }
        }
    }

    private void StartCycle()
    {
        StopCycle();
        // isActiveAndEnabled guards calls from SetSubscription on an inactive card; OnEnable
        // starts it later.
        if ((!_subscribed && !_showExpired) || _messages.Count == 0 || !isActiveAndEnabled)
        {
            return;
        }

        _cycle = StartCoroutine(Cycle());
    }

    private void StopCycle()
    {
        if (_cycle != null)
        {
            StopCoroutine(_cycle);
            _cycle = null;
        }

        FinishTween(ref _wipe);
        FinishTween(ref _fade);
    }

    /// <summary>
    /// Completing rather than killing leaves the mask, content offset or alpha at their end values,
    /// so a stopped cycle never freezes a message half wiped or half faded.
    /// </summary>
    private static void FinishTween(ref Tween tween)
    {
        if (tween != null && tween.IsActive())
        {
            tween.Complete();
        }

        tween = null;
    }

    private static bool CanWipeTo(RotationMessage message)
    {
        // Only the next message's mask matters, since the wipe clips the incoming root.
        return message.root.TryGetComponent(out RectMask2D _);
    }

    /// <summary>
    /// k runs from 1 to 0: at 1 the mask hides the full width and the content sits wipeSlide to the
    /// right; at 0 both are at rest.
    /// </summary>
    private void SetWipe(RectMask2D mask, RectTransform content, Vector2 rest, float width, float k)
    {
        if (mask != null)
        {
            mask.padding = new Vector4(width * k, 0f, 0f, 0f);
        }

        if (content != null)
        {
            content.anchoredPosition = rest + new Vector2(wipeSlide * k, 0f);
        }
    }

    private IEnumerator Cycle()
    {
        // OnEnable may run before the labels were last updated; take a frame to settle.
        yield return null;

        // Always starts from the first message, so a rebuilt rotation restarts rather than
        // resuming.
        int step = 0;
        bool arrivedByWipe = false;
        GameObject outgoing = null;

        while (true)
        {
            RotationMessage message = _messages[step];
            // Slot end is taken before any fading or typing, so every message takes the same slot
            // time regardless of its length.
            float slotEnd = Time.time + slotSeconds;

            // Type fades its background in over the previous one while this message starts
            // typing (so no slot time is lost), but only on an arrival that brought no new
            // background of its own. A wipe brings its background from the right instead.
            CanvasGroup group = null;
            bool fading = outgoing != null && !arrivedByWipe && fadeSeconds > 0f
                          && message.root.TryGetComponent(out group);

            if (fading)
            {
                group.alpha = 0f;
                // Moved on top so its fading background covers the previous one, which stays
                // active until the fade ends.
                message.root.transform.SetAsLastSibling();
            }

            message.root.SetActive(true);

            if (fading)
            {
                _fade = group.DOFade(1f, fadeSeconds).SetLink(gameObject);
            }

            TMPDynamicTextViewing typer = message.root.GetComponentInChildren<TMPDynamicTextViewing>();
            // A wiped-in message is already fully shown, so it is not typed in again.
            Coroutine reveal = (typer != null && !arrivedByWipe) ? typer.Reveal() : null;

            // The fade ends inside the type-in, before the first letter can finish, so the
            // previous background is gone by the time deletion has erased the whole text.
            if (fading)
            {
                yield return _fade.WaitForCompletion();
            }

            if (outgoing != null)
            {
                // The previous message is kept visible under the fade and only disabled once the
                // new background fully covers it.
                outgoing.SetActive(false);
                outgoing = null;
            }

            if (reveal != null)
            {
                yield return reveal;
            }

            // A single message stays on screen with no handover, ending the coroutine.
            if (_messages.Count == 1)
            {
                yield break;
            }

            int next = (step + 1) % _messages.Count;
            // Wipe falls back to Type when the next root has no RectMask2D, matching the warning
            // logged when the rotation was built.
            bool wipe = message.handover == Handover.Wipe && CanWipeTo(_messages[next]);

            // Delete starts here so it ends with the slot: a text that types in and holds for
            // the exact slot length reaches the next message at the same moment a short one does.
            float erase = wipe ? wipeSeconds : (typer != null ? typer.EraseDuration : 0f);
            // If typing in ran past leaveAt, the loop is skipped and the erase starts at once, so
            // the slot overruns.
            float leaveAt = slotEnd - erase;
            while (Time.time < leaveAt)
            {
                yield return null;
            }

            if (wipe)
            {
                // The next content goes on top, starts at its right edge while the one on
                // screen starts vanishing from the left; where they meet, the window pins
                // itself to the new width, so the background tracks the text the way an
                // instant switch would, just one frame-stream long.
                RotationMessage incoming = _messages[next];
                incoming.root.TryGetComponent(out RectMask2D mask);
                // Width is read before activation; the root's rect comes from its layout at that
                // moment.
                float width = ((RectTransform)incoming.root.transform).rect.width;
                // The content's current position is its rest point, captured before the wipe
                // offsets it.
                Vector2 rest = incoming.content != null ? incoming.content.anchoredPosition : Vector2.zero;

                SetWipe(mask, incoming.content, rest, width, 1f);
                incoming.root.transform.SetAsLastSibling();
                incoming.root.SetActive(true);

                _wipe = DOVirtual.Float(1f, 0f, wipeSeconds, k => SetWipe(mask, incoming.content, rest, width, k))
                    .SetEase(Ease.OutCubic)
                    .SetLink(gameObject);
                yield return _wipe.WaitForCompletion();

                // The outgoing message goes only after the incoming one fully covers it.
                message.root.SetActive(false);
            }
            else
            {
                if (typer != null)
                {
                    yield return typer.Erase();
                }

                // When the next background fades in on top while the last letters clear, the
                // old one is left standing; the next arrival disables it. Without a group the
                // erase already wiped the background away and it just goes.
                if (_messages[next].root.TryGetComponent(out CanvasGroup _))
                {
                    outgoing = message.root;
                }
                else
                {
                    message.root.SetActive(false);
                }
            }

            // Tells the next iteration to skip its fade and type-in, since the wipe already showed
            // it fully.
            arrivedByWipe = wipe;

            // The hold after the erase ends at the slot boundary; with the handover itself
            // inside it, a combined wait would overshoot it by a frame.
            while (Time.time < slotEnd)
            {
                yield return null;
            }

            step = next;
        }
    }

//FLIP

    /// <summary>
    /// Turns the card away and returns how long the spin takes, so the caller can hold off
    /// loading the next screen until the card has left the screen.
    /// </summary>
    public float FlipAway()
    {
        if (flip == null)
        {
            return 0f;
        }

        flip.Collapse();
        // Returned so a caller can wait before loading the next scene; 0 when there is nothing to
        // flip.
        return flip.CollapseDuration;
    }

    /// <summary>
    /// Turns the card back open.
    /// </summary>
    public void FlipBack()
    {
        if (flip != null)
        {
            flip.Expand();
        }
    }

    /// <summary>
    /// Rests the card against the picker's cover, for a card that starts the screen already
    /// turned away.
    /// </summary>
    public void SetFlippedAway()
    {
        if (flip != null)
        {
            flip.SetCollapsed();
        }
    }

    /// <summary>
    /// Puts the card straight back in its open state.
    /// </summary>
    public void ResetFlip()
    {
        if (flip != null)
        {
            flip.SetOpen();
        }
    }
}
