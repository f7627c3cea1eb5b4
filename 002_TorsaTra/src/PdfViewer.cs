using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Renders a PDF inside a panel. Pages live in one full-width column that scrolls vertically under
// a Google-Drive-style sticky bar: the chrome overlays the content and scrolling slides it off.
// Zoom is 10-100% (floating - / 70% / + buttons), anchored under the pinch or the click.
public sealed class PdfViewer : MonoBehaviour
{
    private const float PageGap = 0.014f;              // gap between pages, fraction of width
    private const float PageWidthFraction = 0.94f;     // pages keep a small margin on each side
    private const float DefaultZoom = 0.7f;            // opening just under full page width
    private const float DoubleTapZoom = 1f;            // a double click snaps back to full width
    private const float MinZoom = 0.1f;
    private const float MaxZoom = 1f;
    private const float ButtonZoomStep = 1.25f;        // +/- buttons scale from the centre
    private const float PrefetchScreens = 1f;          // rasterise 1 screen ahead of a fling
    private const int MaxTextureWidth = 2048;
    private const int MaxRequestsInFlight = 3;
    private const float SettleSeconds = 0.25f;         // no fresh raster until the pinch stops
    private const float BarSlideSeconds = 0.18f;
    private const float BarHideAfterScroll = 48f;      // page distance rubbed before the bar slides off
    private const float BarShowAfterScroll = 24f;      // ...and before sliding back on
    private const float DoubleTapWindow = 0.3f;

    private readonly List<Page> _pages = new List<Page>();
    private readonly List<Page> _wanted = new List<Page>();
    private static readonly float[] ZoomSteps = { 0.1f, 0.25f, 0.5f, 0.75f, 1f };
    private static readonly System.Comparison<Page> ByDistance = (a, b) => a.SortKey.CompareTo(b.SortKey);

    private string _url;
    private int _startPage;                            // 0-based, from a #page= fragment
    private PdfViewerChrome _chrome;
    private Canvas _canvas;
    private IPdfDocument _document;
    private Coroutine _loading;
    private float _layoutWidth;                        // viewport width pages were laid out for
    private float _pageWidth;
    private bool _startPageApplied;

    private float _zoom = DefaultZoom;
    private bool _pinching;
    private float _pinchStartDistance;
    private float _pinchStartZoom;
    private Vector2 _pinchAnchor;
    private float _lastZoomChangeTime;
    private Coroutine _zoomAnimation;

    private int _currentPage = -1;
    private float _barVisibility = 1f;                 // 0 hidden, 1 shown
    private bool _barWanted = true;
    private float _lastScrollY;
    private float _scrollRun;                          // signed distance since the last direction flip
    private Coroutine _pendingTap;

    private RectTransform Viewport => _chrome.Viewport;
    private RectTransform Content => _chrome.Content;

    public static PdfViewer Create(RectTransform parent, HudPanelSkin skin, string url, string title,
                                   bool handnote, System.Action onClose)
    {
        GameObject go = new GameObject("PdfViewer", typeof(RectTransform)) { layer = parent.gameObject.layer };
        RectTransform rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);

        PdfViewer viewer = go.AddComponent<PdfViewer>();
        viewer._canvas = parent.GetComponentInParent<Canvas>()?.rootCanvas;
        viewer._chrome = new PdfViewerChrome(skin, rt, title, handnote);
        viewer.Wire(onClose);
        viewer.Open(url);
        return viewer;
    }

    public void Open(string url)
    {
        // Trim stray whitespace around the link.
        _url = url.Trim();
        _startPage = ParsePageFragment(_url);
        _startPageApplied = false;

        // A new viewer starts comfortably zoomed out rather than remembering the last one.
        _zoom = DefaultZoom;
        Content.localScale = new Vector3(_zoom, _zoom, 1f);
        _chrome.SetZoom(_zoom);

        if (_loading != null)
        {
            StopCoroutine(_loading);
        }
        _loading = StartCoroutine(Load());
    }

    private void Wire(System.Action onClose)
    {
        _chrome.BackButton.onClick.AddListener(() => onClose?.Invoke());
        _chrome.RetryButton.onClick.AddListener(() => Open(_url));
        _chrome.ZoomInButton.onClick.AddListener(() => ZoomFromCenter(_zoom * ButtonZoomStep));
        _chrome.ZoomOutButton.onClick.AddListener(() => ZoomFromCenter(_zoom / ButtonZoomStep));
        _chrome.ZoomResetButton.onClick.AddListener(() => ZoomFromCenter(DefaultZoom));
        _chrome.Scroll.DoubleTapped = OnDoubleTap;
        _chrome.Scroll.Tapped = OnTap;

        _chrome.SetZoom(_zoom);
    }

    // A "#page=N" fragment names a start page, 1-based.
    private static int ParsePageFragment(string url)
    {
        int marker = url.IndexOf("#page=", System.StringComparison.OrdinalIgnoreCase);
        if (marker < 0)
        {
            return 0;
        }

        // 6 is the length of "#page=". Only the digits right after it are read, so "#page=12abc"
        // gives 12.
        int from = marker + 6;
        int to = from;
        while (to < url.Length && char.IsDigit(url[to]))
        {
            to++;
        }

        // Page numbers are 1-based in the link and 0-based here. A missing number, 0, or one too
        // large for an int all become the first page.
        return int.TryParse(url.Substring(from, to - from), out int page) ? Mathf.Max(0, page - 1) : 0;
    }

    // ---------------------------------------------------------------- loading

    private IEnumerator Load()
    {
        CloseDocument();
        _chrome.ShowLoading(0f);

        if (!PdfDocuments.IsSupported)
        {
            Debug.LogWarning("[PdfViewer] No PDF renderer on this platform. Android uses PdfRenderer;"
                             + " Windows needs Assets/Plugins/x86_64/PDFium/pdfium.dll (restart the"
                             + " Editor after adding it).");
            _chrome.ShowProblem(PdfViewerChrome.Problem.Unsupported);
            yield break;
        }

        // A cached book opens without the network at all; a missing one is the offline case.
        bool cached = PdfFileCache.IsCached(_url);
        if (!cached && Application.internetReachability == NetworkReachability.NotReachable)
        {
            _chrome.ShowProblem(PdfViewerChrome.Problem.Offline);
            yield break;
        }

        string path = null;
        string error = null;
        yield return PdfFileCache.Fetch(_url, _chrome.ShowLoading, (p, e) => { path = p; error = e; });
        if (error != null)
        {
            Debug.LogWarning($"[PdfViewer] Download failed: {error} | {_url}");
            _chrome.ShowProblem(PdfViewerChrome.Problem.Failed);
            yield break;
        }

        _document = PdfDocuments.Open(path);
        // The open is polled each frame until finished, yielding only while it is still pending,
        // so an open that finishes at once costs no extra frame.
        while (!_document.IsOpenFinished)
        {
            _document.PollOpen();
            if (!_document.IsOpenFinished)
            {
                yield return null;
            }
        }

        if (!string.IsNullOrEmpty(_document.OpenError))
        {
            Debug.LogWarning($"[PdfViewer] Could not open: {_document.OpenError} | {_url}");
            CloseDocument();
            _chrome.ShowProblem(PdfViewerChrome.Problem.Failed);
            yield break;
        }

        _chrome.ShowPages();
        CreatePages();
        // _loading is cleared only on success. An early yield break leaves it set, and the next
        // Open stops it anyway.
        _loading = null;

        // A book that was cached opens instantly and then quietly checks whether the file behind
        // the same address has changed.
        if (cached)
        {
            // The refresh is started outside _loading, so a later Open does not stop it.
            StartCoroutine(PdfFileCache.RefreshIfChanged(_url));
        }
    }

    private void CreatePages()
    {
        for (int i = 0; i < _document.PageCount; i++)
        {
            GameObject go = new GameObject($"Page {i + 1}", typeof(RectTransform), typeof(RawImage))
            {
                layer = gameObject.layer
            };

            RectTransform rect = (RectTransform)go.transform;
            rect.SetParent(Content, false);
            rect.pivot = new Vector2(0.5f, 1f);
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 1f);

            RawImage image = go.GetComponent<RawImage>();
            image.color = Color.white;
            image.uvRect = new Rect(0f, 1f, 1f, -1f);   // PDFium rows run top-down
            image.raycastTarget = false;                // drags and taps go to the scroll view

            _pages.Add(new Page { Index = i, Rect = rect, Image = image });
        }

        // A zero layout width never equals the viewport width, so the next Update lays the pages
        // out. It also makes LayoutPages skip restoring a position from the old layout.
        _layoutWidth = 0f;                              // force the first layout pass
    }

    private void LayoutPages()
    {
        float viewportWidth = Viewport.rect.width;
        if (viewportWidth <= 1f || _pages.Count == 0)
        {
            return;
        }

        // Keep the reader looking at the same page across a rotation or a bar appearing.
        int currentPage = Mathf.Clamp(_currentPage, 0, _pages.Count - 1);
        float fraction = 0f;
        if (_layoutWidth > 0f)
        {
            Page current = _pages[currentPage];
            // Records how far into the current page the view top sits, as 0..1, in the old
            // layout's unzoomed units. The new layout can then restore the same spot.
            fraction = Mathf.Clamp01((Content.anchoredPosition.y / _zoom - current.Top) / Mathf.Max(1f, current.Height));
        }

        _layoutWidth = viewportWidth;
        _pageWidth = viewportWidth * PageWidthFraction;
        float gap = viewportWidth * PageGap;

        // Content coordinates are unzoomed; the title bar height is divided by the default scale
        // to leave room for it above the first page.
        float y = _chrome.BarSpace / DefaultZoom + gap;
        for (int i = 0; i < _pages.Count; i++)
        {
            Page page = _pages[i];
            Vector2 size = _document.GetPageSize(i);
            page.Top = y;
            // Height follows the page's aspect ratio at the fixed layout width. For example, a
            // 612x792 page at a 940 px page width is about 1216 units tall.
            page.Height = _pageWidth * size.y / size.x;
            page.Rect.sizeDelta = new Vector2(_pageWidth, page.Height);
            page.Rect.anchoredPosition = new Vector2(0f, -y);
            y += page.Height + gap;
        }

        Content.sizeDelta = new Vector2(viewportWidth, y);

        // Only the first layout lands on #page= / the first page - resizing must not throw the
        // reader back to the start.
        if (!_startPageApplied)
        {
            _startPageApplied = true;
            ScrollToPage(Mathf.Clamp(_startPage, 0, _pages.Count - 1), 0f);
        }
        else
        {
            ScrollToPage(currentPage, fraction);
        }
    }

    private void ScrollToPage(int index, float fraction)
    {
        Page page = _pages[index];

        // fraction picks the point of the page to bring to the top of the view; 0 places the
        // page's top under the bar. Clamping keeps the result inside the scroll range.
        float target = (page.Top + page.Height * fraction) * _zoom - (fraction == 0f
            ? _chrome.BarSpace + _layoutWidth * PageGap : 0f);

        // The scroll range is the zoomed content height minus the viewport height, never below 0
        // when the content is shorter than the view.
        float maxY = Mathf.Max(0f, Content.sizeDelta.y * _zoom - Viewport.rect.height);
        Content.anchoredPosition = new Vector2(Content.anchoredPosition.x, Mathf.Clamp(target, 0f, maxY));
        _chrome.Scroll.StopMovement();
    }

    // ------------------------------------------------------------- rendering

    private void Update()
    {
        if (_document == null || _pages.Count == 0)
        {
            return;
        }

        // UI-driven panel opens settle the viewport one frame late, and resizes simply land here.
        if (!Mathf.Approximately(Viewport.rect.width, _layoutWidth))
        {
            LayoutPages();
        }
        // This stays 0 while the viewport is 1 px wide or less. Input, rendering and the bar all
        // wait for a real layout.
        if (_layoutWidth <= 0f)
        {
            return;
        }

        HandleZoomInput();
        UpdatePages();
        UpdatePageNumber();
        UpdateBar();
    }

    private void UpdateBar()
    {
        float y = Content.anchoredPosition.y;
        float delta = y - _lastScrollY;
        _lastScrollY = y;

        // While zoom changes the layout under the fingers the content jumps without the user
        // scrolling, and must not be mistaken for intent.
        if (_pinching || _zoomAnimation != null)
        {
            _scrollRun = 0f;
        }
        else if (y < _chrome.BarSpace)
        {
            _barWanted = true;
            _scrollRun = 0f;
        }
        else if (Mathf.Abs(delta) > 0.01f)
        {
            // The run keeps adding up while the direction holds and restarts from this frame's
            // delta on a flip. Hiding takes 48 units of steady downward travel; showing takes 24
            // upward.
            _scrollRun = Mathf.Sign(delta) == Mathf.Sign(_scrollRun) ? _scrollRun + delta : delta;
            if (_scrollRun > BarHideAfterScroll)
            {
                _barWanted = false;
            }
            else if (_scrollRun < -BarShowAfterScroll)
            {
                _barWanted = true;
            }
        }

        float target = _barWanted ? 1f : 0f;
        if (Mathf.Approximately(_barVisibility, target))
        {
            return;
        }

        // The bar slides at a fixed rate in unscaled time, so a full slide takes 0.18 s even while
        // the game's time scale is changed.
        _barVisibility = Mathf.MoveTowards(_barVisibility, target, Time.unscaledDeltaTime / BarSlideSeconds);
        _chrome.SetBarVisibility(_barVisibility);
    }

    // A click both toggles the bar and toggles the zoom, so the bar change is deferred until it
    // is clear a double click is not coming - otherwise every double click would slide the bar
    // away and back on top of the zoom animation.
    private void OnTap(PointerEventData data)
    {
        if (_pendingTap != null)
        {
            StopCoroutine(_pendingTap);
        }
        _pendingTap = StartCoroutine(ToggleBarAfterTap());
    }

    private IEnumerator ToggleBarAfterTap()
    {
        yield return new WaitForSecondsRealtime(DoubleTapWindow);
        _pendingTap = null;

        // A tap that turns into a pinch within the window leaves the bar alone. The scroll run is
        // reset either way, so the next scroll starts fresh.
        if (!_pinching)
        {
            _barWanted = !_barWanted;
        }
        _scrollRun = 0f;
    }

    private void UpdatePages()
    {
        Rect view = Viewport.rect;
        float viewHeight = view.height;
        float viewTop = Content.anchoredPosition.y;

        float prefetch = viewHeight * PrefetchScreens;
        // The view edges are in zoomed pixels and page Top/Height are unzoomed, so the edges are
        // divided by the zoom. At zoom 0.5, a 1000 px scroll offset is document y 2000.
        float keepTop = (viewTop - prefetch) / _zoom;
        float keepBottom = (viewTop + viewHeight + prefetch) / _zoom;
        float centreInDoc = (viewTop + viewHeight * 0.5f) / _zoom;

        // Re-rasters at a new width wait until the zoom has settled; meanwhile the old pixels are
        // scaled by the transform.
        bool stable = !_pinching && _zoomAnimation == null && Time.unscaledTime - _lastZoomChangeTime > SettleSeconds;
        int width = DesiredTextureWidth();

        bool delivered = false;
        int requestsInFlight = 0;

        foreach (var page in _pages)
        {
            if (page.Ticket == 0)
            {
                continue;
            }

            // Only one finished render is taken per frame, so at most one texture upload happens
            // each frame; other finished tickets wait and still count as in flight.
            if (!delivered && _document.IsDone(page.Ticket))
            {
                delivered = true;
                Texture2D texture = _document.TakeTexture(page.Ticket, out string error);
                page.Ticket = 0;

                if (texture != null)
                {
                    DestroyTexture(page);
                    page.Texture = texture;
                    page.Image.texture = texture;
                }
                else
                {
                    Debug.LogWarning($"[PdfViewer] Page failed: {error}");
                }
            }
            else
            {
                requestsInFlight++;
            }
        }

        _wanted.Clear();
        foreach (var page in _pages)
        {
            // Pages wholly outside the view plus one screen above and below lose both their
            // pending render and their texture, which bounds memory to the nearby pages.
            if (page.Top + page.Height < keepTop || page.Top > keepBottom)
            {
                if (page.Ticket != 0)
                {
                    _document.Cancel(page.Ticket);
                    page.Ticket = 0;
                    requestsInFlight--;
                }
                DestroyTexture(page);
                continue;
            }

            bool missing = page.Texture == null;
            // The 0.8x-1.6x band stops small zoom drifts from re-rastering. For example, at a
            // desired width of 1000, textures between 800 and 1600 pixels wide are kept.
            bool wrongSize = stable && !missing &&
                             (page.Texture.width < width * 0.8f || page.Texture.width > width * 1.6f);

            // A page with a ticket already pending is asked again only once zoom is stable and the
            // pending width differs. During a pinch the old request is left to finish.
            if ((missing || wrongSize) && (page.Ticket == 0 || stable && page.TicketWidth != width))
            {
                page.SortKey = Mathf.Abs(page.Top + page.Height * 0.5f - centreInDoc);
                _wanted.Add(page);
            }
        }

        _wanted.Sort(ByDistance);
        foreach (var page in _wanted)
        {
            // A stale ticket is cancelled before the cap check, so its slot goes to the nearest
            // page first. The page is then left without a ticket if the cap is already reached.
            if (page.Ticket != 0)
            {
                _document.Cancel(page.Ticket);
                page.Ticket = 0;
                requestsInFlight--;
            }

            // Pages are sorted nearest the view centre first, so the cap of 3 cuts off the
            // farthest pages. They are asked for again on a later frame.
            if (requestsInFlight >= MaxRequestsInFlight)
            {
                return;
            }

            page.Ticket = _document.RequestPage(page.Index, width);
            page.TicketWidth = width;
            // A zero ticket means no request was made and is never counted, because 0 is the "no
            // ticket" marker throughout.
            if (page.Ticket != 0)
            {
                requestsInFlight++;
            }
        }
    }

    // Rendered width for the current zoom: the page's layout width, multiplied by the nearest
    // zoom step and the display scale, so text stays sharp at every magnification. Quantised into a
    // small set of steps so a continuous pinch keeps asking for the same few textures.
    private int DesiredTextureWidth()
    {
        float screenScale = _canvas != null ? _canvas.scaleFactor : 1f;

        float step = ZoomSteps[0];
        foreach (float z in ZoomSteps)
        {
            // The strict less-than keeps the lower step on a tie. For example, zoom 0.375 picks
            // 0.25 rather than 0.5.
            if (Mathf.Abs(z - _zoom) < Mathf.Abs(step - _zoom))
            {
                step = z;
            }
        }

        // The width is clamped between 256 and the lower of 2048 and the GPU limit. For example, a
        // 940 px page on a 2x canvas at the 0.75 step gives 1410.
        return Mathf.Clamp(Mathf.RoundToInt(_pageWidth * screenScale * step), 256,
                           Mathf.Min(MaxTextureWidth, SystemInfo.maxTextureSize));
    }

    private void UpdatePageNumber()
    {
        float centre = (Content.anchoredPosition.y + Viewport.rect.height * 0.5f) / _zoom;
        // If the view centre is below every page, the last page is reported. The chrome is updated
        // only when the number changes.
        int current = _pages.Count - 1;
        for (int i = 0; i < _pages.Count; i++)
        {
            if (centre < _pages[i].Top + _pages[i].Height)
            {
                current = i;
                break;
            }
        }

        if (current != _currentPage)
        {
            _currentPage = current;
            _chrome.SetPage(current + 1, _pages.Count);
        }
    }

    // ---------------------------------------------------------------- zoom

    // Mouse wheel zooms while holding Control, like a browser. A plain wheel keeps scrolling the
    // document inside the scroll view, which is what the reader expects of a page.
    private void HandleZoomInput()
    {
        float wheel = Input.mouseScrollDelta.y;
        // Wheel zoom is ignored while any touch is down, so a touch pinch and the wheel never
        // compete.
        if (Input.touchCount == 0 && wheel != 0f &&
            (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)))
        {
            Vector2 mouse = Input.mousePosition;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(Content, mouse, EventCamera(), out Vector2 point))
            {
                StopZoomAnimation();
                _chrome.Scroll.StopMovement();
                SetZoom(_zoom * Mathf.Pow(1.15f, wheel), point, mouse);
            }
        }

        if (Input.touchCount < 2)
        {
            _pinching = false;
            return;
        }

        Vector2 a = Input.GetTouch(0).position;
        Vector2 b = Input.GetTouch(1).position;
        Vector2 centre = (a + b) * 0.5f;
        float distance = Vector2.Distance(a, b);

        if (!_pinching)
        {
            // Two touches at nearly the same point would give a near-zero start distance and a
            // huge zoom ratio, so the pinch waits until they separate.
            if (distance < 1f)
            {
                return;
            }

            _pinching = true;
            StopZoomAnimation();
            _chrome.Scroll.StopMovement();
            _pinchStartDistance = distance;
            _pinchStartZoom = _zoom;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(Content, centre, EventCamera(), out _pinchAnchor);
            return;
        }

        // Zoom follows the ratio to the starting distance, not frame-to-frame changes. The anchor
        // found at pinch start stays under the moving midpoint.
        SetZoom(_pinchStartZoom * distance / _pinchStartDistance, _pinchAnchor, centre);
    }

    private void OnDoubleTap(PointerEventData data)
    {
        // Double click takes over from the single click's bar toggle.
        if (_pendingTap != null)
        {
            StopCoroutine(_pendingTap);
            _pendingTap = null;
        }

        if (_pinching)
        {
            return;
        }

        RectTransformUtility.ScreenPointToLocalPointInRectangle(Content, data.position, data.pressEventCamera, out Vector2 point);
        // Below 0.95 a double tap goes to full width; at or above it, it goes back to 70%.
        AnimateZoomTo(_zoom < 0.95f ? DoubleTapZoom : DefaultZoom, point, data.position);
    }

    // The +/- buttons zoom around the middle of the visible area.
    private void ZoomFromCenter(float target)
    {
        if (_pages.Count == 0)
        {
            return;
        }

        Vector2 centreScreen = RectTransformUtility.WorldToScreenPoint(EventCamera(), Viewport.TransformPoint(Viewport.rect.center));
        RectTransformUtility.ScreenPointToLocalPointInRectangle(Content, centreScreen, EventCamera(), out Vector2 point);
        AnimateZoomTo(target, point, centreScreen);
    }

    private void AnimateZoomTo(float target, Vector2 anchor, Vector2 screenPoint)
    {
        StopZoomAnimation();
        _zoomAnimation = StartCoroutine(AnimateZoom(Mathf.Clamp(target, MinZoom, MaxZoom), anchor, screenPoint));
    }

    private IEnumerator AnimateZoom(float target, Vector2 anchor, Vector2 screenPoint)
    {
        float from = _zoom;
        _chrome.Scroll.StopMovement();

        // The layout is all UI geometry, so scaling Content's transform resizes it exactly like
        // the pinch path; pages re-raster once the final zoom settles and keep their current
        // textures meanwhile, so nothing goes blank mid-animation.
        const float duration = 0.2f;
        // Step time is unscaled, so the 0.2 s animation runs at the same speed when time is paused
        // or scaled. The final SetZoom lands exactly on the target.
        for (float t = 0f; t < 1f; t += Time.unscaledDeltaTime / duration)
        {
            SetZoom(Mathf.Lerp(from, target, Mathf.SmoothStep(0f, 1f, t)), anchor, screenPoint);
            yield return null;
        }

        SetZoom(target, anchor, screenPoint);
        _zoomAnimation = null;
    }

    private void StopZoomAnimation()
    {
        if (_zoomAnimation == null)
        {
            return;
        }

        StopCoroutine(_zoomAnimation);
        _zoomAnimation = null;
    }

    // Zooms while keeping contentPoint (a spot on the content) under screenPoint (where the
    // gesture is); the horizontal offset is clamped into the scroll range.
    private void SetZoom(float zoom, Vector2 contentPoint, Vector2 screenPoint)
    {
        _zoom = Mathf.Clamp(zoom, MinZoom, MaxZoom);
        // Every zoom change restarts the 0.25 s settle timer that holds back re-rastering.
        _lastZoomChangeTime = Time.unscaledTime;
        Content.localScale = new Vector3(_zoom, _zoom, 1f);

        RectTransformUtility.ScreenPointToLocalPointInRectangle(Viewport, screenPoint, EventCamera(), out Vector2 viewPoint);
        Rect view = Viewport.rect;

        // anchoredPosition is the scroll offset, measured from the top centre of the viewport.
        Vector2 target = viewPoint - new Vector2(view.center.x, view.yMax) - contentPoint * _zoom;
        target.x = _chrome.Scroll.ClampX(target.x);
        Content.anchoredPosition = target;
        _chrome.SetZoom(_zoom);
    }

    // Camera for pointer <-> rect conversions; null for an overlay canvas.
    private Camera EventCamera()
    {
        return _canvas == null || _canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _canvas.worldCamera;
    }

    // ------------------------------------------------------------- cleanup

    private static void DestroyTexture(Page page)
    {
        if (page.Texture == null)
        {
            return;
        }

        // The image's reference is dropped before the texture is destroyed, so the RawImage never
        // shows a destroyed texture.
        page.Image.texture = null;
        Destroy(page.Texture);
        page.Texture = null;
    }

    private void CloseDocument()
    {
        foreach (var page in _pages)
        {
            if (page.Ticket != 0)
            {
                // Pending tickets are cancelled before Dispose, while the document still exists.
                _document?.Cancel(page.Ticket);
            }
            DestroyTexture(page);
            if (page.Rect)
            {
                Destroy(page.Rect.gameObject);
            }
        }
        _pages.Clear();
        _currentPage = -1;

        _document?.Dispose();
        _document = null;
    }

    private void OnDestroy()
    {
        CloseDocument();
    }

    private sealed class Page
    {
        public int Index;
        public RectTransform Rect;
        public RawImage Image;

        // Layout, in unzoomed content coordinates: [Top, Top + Height] vertically from the scroll
        // origin, centred horizontally.
        public float Top;
        public float Height;
        public float SortKey;

        // Rasterised page, if it has been delivered and kept.
        public Texture2D Texture;
        /// <summary>
        /// 0 means no render is pending. TicketWidth records the width asked for, so a zoom change
        /// can tell the request is out of date.
        /// </summary>
        public int Ticket;
        public int TicketWidth;
    }
}
