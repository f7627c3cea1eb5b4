using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

/// <summary>
/// One cell of the comparison box — a TMP label on a solid background Image, both assigned
/// in the Unity Inspector. Pure view.
/// </summary>
public class ComparisonCellView : MonoBehaviour
{
    [SerializeField] private Image background;
    [SerializeField] private TextMeshProUGUI text;

    // In play mode, the first SetText clears the text's MultiLangTextAdapterAttachment once,
    // so the value assigned here is what the label shows.
    private bool _previewReleased;

    /// <summary>
    /// Expects text already processed for display; the adapter is cleared first, on the first call
    /// only, so it does not replace it.
    /// </summary>
    public void SetText(string displayReady)
    {
        if (Application.isPlaying)
            ReleasePreview();

        text.text = displayReady;
    }

    public void SetBackgroundColor(Color color) => background.color = color;

    private void ReleasePreview()
    {
        if (_previewReleased)
            return;

        _previewReleased = true;
        // Clears the adapter's own text once, leaving the label to hold the value set here.
        if (text.TryGetComponent<MultiLangTextAdapterAttachment>(out var adapter))
            adapter.SetText(string.Empty);
    }
}
