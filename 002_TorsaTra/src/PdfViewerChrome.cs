/*
 * Builds the PDF reader's whole UI under the given root and switches it between three states:
 * loading (progress card), pages (scroll view, zoom and page controls) and problem (message card
 * with an optional retry). The constructor builds every part once, in a fixed order, and starts in
 * the loading state at 0%. Callers then drive it through ShowLoading, ShowPages or ShowProblem,
 * feed it page and zoom numbers, and set the top bar's autohide visibility. Which state is active
 * is not stored separately; it is read back from whether the scroll view's GameObject is active.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The reader's chrome, built procedurally over the reader's stretch: top bar, page area, page chip,
/// loading card and message card.
/// </summary>
public sealed class PdfViewerChrome
{
    private const string BackKey = "pdf.back";
    private const string LoadingKey = "pdf.loading";
    private const string FailedKey = "pdf.failed";
    private const string RetryKey = "pdf.retry";
    private const string OfflineKey = "pdf.offline";
    private const string UnsupportedKey = "pdf.unsupported";

    /// <summary>
    /// Builds the widgets and supplies the skin, bar height and helper functions used throughout.
    /// </summary>
    private readonly HudWidgets _ui;
    private readonly RectTransform _root;
    /// <summary>
    /// Kept so SetBarVisibility can fade the top bar after construction.
    /// </summary>
    private HudWidgets.TopBar _bar;
    /// <summary>
    /// Controls the bottom page chip's alpha; the chip never takes input.
    /// </summary>
    private CanvasGroup _chipGroup;
    private TextMeshProUGUI _chipLabel;

    /// <summary>
    /// Page area of the reader's canvas.
    /// </summary>
    public RectTransform Viewport;

    /// <summary>
    /// Holds the pages inside the viewport.
    /// </summary>
    public RectTransform Content;

    /// <summary>Space taken by the top bar above the pages.</summary>
    public float BarSpace
    {
        // The scrollbar layout reads this, so the scrollbar's top edge follows the bar height.
        get { return _ui.BarSpace; }
    }

    /// <summary>True between ShowPages and ShowLoading/ShowProblem - the pages are what the user sees.</summary>
    public bool ShowingPages
    {
        // Scroll is only switched on by ShowPages and off by ShowLoading/ShowProblem, so its
        // active flag is the state.
        get { return Scroll.gameObject.activeSelf; }
    }

    public enum Problem
    {
        Failed,
        Offline,
        Unsupported
    }

    public Button BackButton;

    /// <summary>Top right page zoom buttons.</summary>
    public Button ZoomInButton;

    /// <summary>Top right page zoom buttons.</summary>
    public Button ZoomOutButton;

    /// <summary>Top right page zoom buttons.</summary>
    public Button ZoomResetButton;

    public Button RetryButton;

    /// <summary>The current page of all pages, e.g. "২ / ১২", in the fixed top bar and on the bottom chip.</summary>
    public TextMeshProUGUI PageLabel;

    public TextMeshProUGUI ZoomLabel;

    public TextMeshProUGUI ProgressLabel;

    public TextMeshProUGUI MessageLabel;

    public RectTransform ProgressFill;

    public PdfScrollRect Scroll;

    public GameObject LoadingCard;

    public GameObject MessageCard;

    public GameObject PageWell;

    public GameObject ZoomGroup;

    /// <param name="skin">The hub's skin the chrome draws with.</param>
    public PdfViewerChrome(HudPanelSkin skin, RectTransform root, string title, bool handnote)
    {
        // The widgets are built on the root's layer so they render with the rest of the reader.
        _ui = new HudWidgets(skin, root.gameObject.layer);
        _root = root;
        HudWidgets.Stretch(root);

        // Dark field behind the pages.
        var field = root.gameObject.AddComponent<Image>();
        field.color = _ui.Skin.backdrop;
        // Catches clicks on the empty field so they do not reach UI behind the reader.
        field.raycastTarget = true;
        BuildPageArea();
        BuildPageChip();
        BuildTopBar(title, handnote);
        BuildLoadingCard();
        BuildMessageCard();
        // The reader opens in the loading state at 0%, which also hides the page controls.
        ShowLoading(0f);
    }

    public void ShowLoading(float progress)
    {
        LoadingCard.SetActive(true);
        MessageCard.SetActive(false);
        SetPageControlsVisible(false);
        // Out-of-range progress is clamped, so 1.3 reads as full and 100%.
        progress = Mathf.Clamp01(progress);
        // The fill covers this fraction of its track; for example, 0.456 gives anchorMax.x 0.456
        // and a label built from 46.
        ProgressFill.anchorMax = new Vector2(progress, 1f);
        ProgressLabel.text = HudWidgets.Digits(Mathf.RoundToInt(progress * 100f)) + "%";
    }

    public void ShowPages()
    {
        LoadingCard.SetActive(false);
        MessageCard.SetActive(false);
        SetPageControlsVisible(true);
    }

    public void ShowProblem(Problem problem)
    {
        LoadingCard.SetActive(false);
        MessageCard.SetActive(true);
        SetPageControlsVisible(false);
        // Each message is looked up by key, with built-in text as the fallback.
        MessageLabel.text = problem == Problem.Offline
            ? HudWidgets.Text(OfflineKey, "ইন্টারনেট সংযোগ নেই। সংযোগ চালু করে আবার চেষ্টা করুন।")
            : problem == Problem.Unsupported
                ? HudWidgets.Text(UnsupportedKey, "এই ডিভাইসে বইটি খোলা যাচ্ছে না।")
                : HudWidgets.Text(FailedKey, "বইটি খোলা যায়নি। আবার চেষ্টা করুন।");
        // Retry is offered for Failed and Offline, but not for Unsupported.
        RetryButton.gameObject.SetActive(problem != Problem.Unsupported);
    }

    public void SetPage(int current, int count)
    {
        // The top-bar label and the bottom chip always show the same text.
        PageLabel.text = _chipLabel.text = HudWidgets.Digits(current) + " / " + HudWidgets.Digits(count);
    }

    public void SetZoom(float zoom)
    {
        // A zoom of 1.25 is shown from 125, followed by "%".
        ZoomLabel.text = HudWidgets.Digits(Mathf.RoundToInt(zoom * 100f)) + "%";
    }

    /// <param name="visibility">0 hidden .. 1 shown — the autohide cycle.</param>
    public void SetBarVisibility(float visibility)
    {
        _ui.SetBarVisibility(_bar, visibility);

        // The chip fades in as the bar fades out: eased visibility 0 gives alpha 0.92, and 1 gives
        // 0. It stays at 0 whenever the pages are not showing.
        _chipGroup.alpha = ShowingPages ? (1f - HudWidgets.Ease(visibility)) * 0.92f : 0f;
    }

    private void SetPageControlsVisible(bool visible)
    {
        // Scroll is switched first, so ShowingPages is already false when SetBarVisibility runs
        // below and the chip ends up hidden.
        Scroll.gameObject.SetActive(visible);
        PageWell.SetActive(visible);
        ZoomGroup.SetActive(visible);
        // Outside the pages state, the bar is forced fully visible so the Back button stays
        // reachable.
        if (!visible) { SetBarVisibility(1f); }
    }

    private void BuildPageArea()
    {
        var skin = _ui.Skin;
        var area = _ui.Child("PageArea", _root);
        HudWidgets.Stretch(area);
        // The page area gets its own Canvas and raycaster, so page content is batched and
        // hit-tested apart from the chrome.
        area.gameObject.AddComponent<Canvas>();
        area.gameObject.AddComponent<GraphicRaycaster>();
        Scroll = area.gameObject.AddComponent<PdfScrollRect>();
        Scroll.horizontal = true;
        Scroll.vertical = true;
        // Elastic movement with a low elasticity and inertia lets pages overshoot slightly and
        // snap back.
        Scroll.movementType = ScrollRect.MovementType.Elastic;
        Scroll.elasticity = 0.08f;
        Scroll.inertia = true;
        Scroll.decelerationRate = 0.135f;
        Scroll.scrollSensitivity = 60f;

        Viewport = _ui.Child("Viewport", area);
        // The viewport leaves scrollbarWidth + 14 units free on the right, so pages never run
        // under the scrollbar.
        HudWidgets.Stretch(Viewport, Vector2.zero, new Vector2(-(skin.scrollbarWidth + 14f), 0f));
        // A clear Image gives the viewport a raycast target, so drags on empty space still scroll.
        Viewport.gameObject.AddComponent<Image>().color = Color.clear;
        Viewport.gameObject.AddComponent<RectMask2D>();
        Scroll.viewport = Viewport;
        Content = _ui.Child("Pages", Viewport);
        // Top-centre pivot and anchors keep the pages horizontally centred and growing downward
        // from the top.
        Content.pivot = Content.anchorMin = Content.anchorMax = new Vector2(0.5f, 1f);
        Scroll.content = Content;

        var bar = _ui.Child("Scrollbar", area);
        // Carved out of the right of the page area, below the top bar.
        bar.anchorMin = new Vector2(1f, 0f);
        bar.anchorMax = new Vector2(1f, 1f);
        bar.pivot = new Vector2(1f, 0.5f);
        // Example with bar space B and area height H: the height is H−B−24 and the centre sits
        // (B+6)/2 below the middle. The top edge is therefore B+15 below the top, and the bottom
        // is 9 above the bottom, 6 in from the right.
        bar.sizeDelta = new Vector2(skin.scrollbarWidth, -(BarSpace + 24f));
        bar.anchoredPosition = new Vector2(-6f, -(BarSpace + 6f) * 0.5f);
        HudWidgets.Sliced(bar.gameObject.AddComponent<Image>(), skin.solid, skin.scrollbarWidth, skin.track, false);
        var slide = _ui.Child("Slide", bar);
        HudWidgets.Stretch(slide);
        var handle = _ui.Child("Handle", slide);
        HudWidgets.Stretch(handle);
        var handleImage = handle.gameObject.AddComponent<Image>();
        HudWidgets.Sliced(handleImage, skin.solid, skin.scrollbarWidth, skin.accent, false);
        var scrollbar = bar.gameObject.AddComponent<Scrollbar>();
        scrollbar.direction = Scrollbar.Direction.BottomToTop;
        scrollbar.handleRect = handle;
        scrollbar.targetGraphic = handleImage;
        // With navigation off, keyboard and gamepad focus never lands on the scrollbar.
        scrollbar.navigation = new Navigation { mode = Navigation.Mode.None };
        Scroll.verticalScrollbar = scrollbar;
        Scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;

    }

    private void BuildTopBar(string title, bool handnote)
    {
        var skin = _ui.Skin;
        // The handnote flag only chooses the top bar's icon.
        _bar = _ui.BuildTopBar(_root, title, handnote ? skin.handnoteIcon : skin.textbookIcon, HudWidgets.Text(BackKey, "ফিরে যান"));
        BackButton = _bar.BackButton;
        var zoom = _ui.Child("Zoom", _bar.Right);
        ZoomGroup = zoom.gameObject;
        // The layout places the buttons left to right in creation order: minus, reset (which shows
        // the zoom percentage) and plus.
        var zoomLayout = zoom.gameObject.AddComponent<HorizontalLayoutGroup>();
        zoomLayout.spacing = 6f;
        zoomLayout.childAlignment = TextAnchor.MiddleCenter;
        zoomLayout.childControlWidth = zoomLayout.childControlHeight = true;
        zoomLayout.childForceExpandWidth = zoomLayout.childForceExpandHeight = false;
        ZoomOutButton = _ui.RoundKey(zoom, "ZoomOut", HudWidgets.Glyph.Minus);
        ZoomResetButton = _ui.TextKey(zoom, "ZoomReset", out ZoomLabel, 92f);
        ZoomInButton = _ui.RoundKey(zoom, "ZoomIn", HudWidgets.Glyph.Plus);
        // The page-number well sits in the bar's right region after the zoom group.
        PageWell = _ui.Well(_bar.Right, "PageNumber", 150f, out PageLabel).gameObject;
    }

    private void BuildPageChip()
    {
        var holder = _ui.Well(_root, "PageChip", 150f, out _chipLabel);
        // Anchored at bottom-centre and raised by the skin margin.
        holder.anchorMin = holder.anchorMax = holder.pivot = new Vector2(0.5f, 0f);
        holder.anchoredPosition = new Vector2(0f, _ui.Skin.margin);
        _chipGroup = holder.gameObject.AddComponent<CanvasGroup>();
        _chipGroup.alpha = 0f;
        // Starts invisible and lets taps pass through to the pages underneath.
        _chipGroup.blocksRaycasts = _chipGroup.interactable = false;
    }

    private void BuildLoadingCard()
    {
        var skin = _ui.Skin;
        var card = _ui.Card(_root, "Loading", 520f, 112f);
        LoadingCard = card.gameObject;
        var title = _ui.Label(card, HudWidgets.Text(LoadingKey, "বই খোলা হচ্ছে..."), skin.captionSize, skin.ink, true);
        // Positions are fractions of the card: the title takes the left part of the upper half and
        // the percentage label the right end.
        HudWidgets.Place(title.rectTransform, new Vector2(0.12f, 0.52f), new Vector2(0.74f, 0.9f));
        title.alignment = TextAlignmentOptions.Left;
        ProgressLabel = _ui.Label(card, "", skin.numberSize, skin.accent, false);
        HudWidgets.Place(ProgressLabel.rectTransform, new Vector2(0.74f, 0.52f), new Vector2(0.88f, 0.9f));
        ProgressLabel.alignment = TextAlignmentOptions.Right;
        ProgressFill = _ui.ProgressTrack(card, 14f);
        // ProgressTrack returns the fill, so its parent (the track itself) is the part that gets
        // placed.
        HudWidgets.Place((RectTransform)ProgressFill.parent, new Vector2(0.12f, 0.22f), new Vector2(0.88f, 0.42f));
    }

    private void BuildMessageCard()
    {
        var skin = _ui.Skin;
        var card = _ui.Card(_root, "Message", 640f, 170f);
        MessageCard = card.gameObject;
        MessageLabel = _ui.Label(card, "", skin.captionSize, skin.warning, true);
        HudWidgets.Place(MessageLabel.rectTransform, new Vector2(0.1f, 0.5f), new Vector2(0.9f, 0.9f));
        // Wrapping is on because the messages can be longer than one line at this width.
        MessageLabel.textWrappingMode = TextWrappingModes.Normal;
        var retryHolder = _ui.Child("RetryHolder", card);
        HudWidgets.Place(retryHolder, new Vector2(0.3f, 0.12f), new Vector2(0.7f, 0.45f));
        var layout = retryHolder.gameObject.AddComponent<HorizontalLayoutGroup>();
        layout.childAlignment = TextAnchor.MiddleCenter;
        layout.childControlWidth = layout.childControlHeight = true;
        layout.childForceExpandWidth = layout.childForceExpandHeight = false;
        // The holder's layout keeps the pill centred at its preferred size.
        RetryButton = _ui.PillButton(retryHolder, "Retry", null, HudWidgets.Text(RetryKey, "আবার চেষ্টা করুন"));
    }
}
