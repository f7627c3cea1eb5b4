using UnityEngine;

/// <summary>
/// Opens a PDF inside the panel this component lives on as soon as it is enabled, hides the
/// chapter UI while the PDF is open and brings it back on close. The URL can be set in the
/// Inspector or handed over with SetUrl.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(RectTransform))]
public sealed class PdfViewerHub : MonoBehaviour
{
    [Tooltip("PDF address. Set at runtime by the chapter data (HudToolsController for the textbook, HandnotePageLink for the handnote); \"#page=N\" opens on page N.")]
    public string initialUrl;

    [Tooltip("Shown in the top bar, in Unicode Bangla.")]
    [SerializeField] private string title = "পাঠ্যবই";
    [Tooltip("Uses the handnote icon in the top bar instead of the book.")]
    [SerializeField] private bool handnote;
    [SerializeField] private HudPanelSkin skin = new HudPanelSkin();
    [Tooltip("Hidden on close; usually the panel this hub lives in. Empty = this GameObject.")]
    public GameObject DisableObject;
    [Tooltip("The chapter UI hidden while the PDF is open. Found in the scene when empty.")]
    public ChapterInfoManager manager;

    private PdfViewer _viewer;

    public static bool IsOpenableUrl(string url)
    {
        // A full address or drive path, or a path with an extension.
        return !string.IsNullOrWhiteSpace(url) && (url.Contains(':') || url.Contains('.'));
    }

    /// <summary>Hands over the PDF address.</summary>
    public void SetUrl(string url)
    {
        initialUrl = url;
    }

    private void OnEnable()
    {
        if (!IsOpenableUrl(initialUrl))
        {
            Debug.LogWarning("[PdfViewerHub] '" + initialUrl + "' is not an address that can be opened.", this);
            // Never leave the reader hidden over a panel with no way back.
            StartCoroutine(CloseNextFrame());
            return;
        }
        // The search also covers inactive objects, so a chapter UI that starts hidden is still
        // found.
        if (manager == null) manager = FindFirstObjectByType<ChapterInfoManager>(FindObjectsInactive.Include);
        if (manager != null) manager.gameObject.SetActive(false);
        _viewer = PdfViewer.Create((RectTransform)transform, skin, initialUrl, title, handnote, Close);
    }

    private void OnDisable()
    {
        // Disabling from the outside also destroys the viewer, so the next enable builds a fresh
        // one.
        DestroyViewer();
    }

    private void Update()
    {
        // Escape only closes while a viewer exists.
        if (_viewer != null && Input.GetKeyDown(KeyCode.Escape)) Close();
    }
    public void Close()
    {
        DestroyViewer();
        // The chapter UI comes back before this panel hides.
        if (manager != null) manager.gameObject.SetActive(true);
        (DisableObject != null ? DisableObject : gameObject).SetActive(false);
    }

    private System.Collections.IEnumerator CloseNextFrame()
    {
        yield return null;
        Close();
    }
    private void DestroyViewer()
    {
        if (_viewer != null) Destroy(_viewer.gameObject);
        _viewer = null;
    }
}
