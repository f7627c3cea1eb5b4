using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sends clicks on the two older label buttons (labelButton in the toolbar,
/// subMenuLabelBtn in the parts menu) to the same visibility channel the new
/// Label toggle uses, and keeps the toolbar button's highlight in sync with it.
/// </summary>
public class LegacyLabelButtonBridge : MonoBehaviour
{
    [SerializeField] Button labelButton;
    [SerializeField] Button subMenuLabelBtn;
    [SerializeField] LabelVisibilityChannel channel;

    void Awake()
    {
        if (labelButton != null)
            labelButton.onClick.AddListener(OnClicked);
        if (subMenuLabelBtn != null)
            subMenuLabelBtn.onClick.AddListener(OnClicked);
    }

    void OnEnable()
    {
        if (channel == null)
            return;

        channel.OnChanged += SyncHighlight;
        // Sync immediately so the highlight matches a channel that changed while this object was
        // disabled.
        SyncHighlight(channel.IsVisible);
    }

    void OnDisable()
    {
        if (channel != null)
            channel.OnChanged -= SyncHighlight;
    }

    void OnDestroy()
    {
        if (labelButton != null)
            labelButton.onClick.RemoveListener(OnClicked);
        if (subMenuLabelBtn != null)
            subMenuLabelBtn.onClick.RemoveListener(OnClicked);
    }

    void SyncHighlight(bool visible)
    {
        // Only the toolbar button carries a highlight; the sub-menu button is never updated.
        if (labelButton != null && labelButton.TryGetComponent<HudKeyHighlight>(out var h))
            h.SetActive(visible);
    }

    void OnClicked()
    {
        if (channel != null)
            channel.Toggle();
    }
}
