using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds one class card's parts; every flip call is a no-op when no FlipAnimator is set.
/// </summary>
public class ClassCardController : MonoBehaviour
{
    public Image coverImage;
    public TMPro.TextMeshProUGUI nameText;
    public TMPro.TextMeshProUGUI containsCaptionText;
    public Button button;

    [Tooltip("Optional. Turns away when this class opens its books and back when they close; put the FlipAnimator on whichever object should flip. Empty = no flip.")]
    public FlipAnimator flip;

    public void SetName(string unicodeName)
    {
        CardText.Set(nameText, unicodeName);
    }

    public void SetCaption(string unicodeCaption)
    {
        CardText.Set(containsCaptionText, unicodeCaption);
    }

    /// <summary>
    /// Flips this card's face away (which direction is the FlipAnimator's call). Does nothing when there
    /// is no flip wired up.
    /// </summary>
    public void FlipAway()
    {
        if (flip != null)
            flip.Collapse();
    }

    /// <summary>
    /// Turns this card back in when this class's books screen goes away. Does nothing when there is no
    /// flip wired up.
    /// </summary>
    public void FlipBack()
    {
        if (flip != null)
            flip.Expand();
    }

    /// <summary>
    /// Jumps straight to the away pose with no animation, for restoring state rather than reacting
    /// to a tap.
    /// </summary>
    public void SetFlippedAway()
    {
        if (flip != null)
            flip.SetCollapsed();
    }
}
