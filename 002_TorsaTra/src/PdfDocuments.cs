using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

// Picks the renderer for the current platform: the Android one where it exists, Pdfium otherwise.
public static class PdfDocuments
{
    public static bool IsSupported { get { return AndroidPdfDocument.IsSupported || PdfiumPdfDocument.IsSupported; } }

    public static IPdfDocument Open(string localPath)
    {
        if (AndroidPdfDocument.IsSupported) return new AndroidPdfDocument(localPath);
        return new PdfiumPdfDocument(localPath);
    }
}

// The selected issue PDF cached on disk. Android's renderer opens a file, so a remote document is
// downloaded once, and the cache is refreshed in the background when the server copy changes.
public static class PdfFileCache
{
    private static string Folder { get { return Path.Combine(Application.persistentDataPath, "PdfCache"); } }

    /// <summary>
    /// The fragment is removed, so "a.pdf#page=3" and "a.pdf" share one cache file and one request.
    /// </summary>
    public static string StripFragment(string url)
    {
        if (string.IsNullOrEmpty(url)) return url;
        int hash = url.IndexOf('#');
        return (hash < 0 ? url : url.Substring(0, hash)).Trim();
    }

    /// <summary>
    /// The file name is the 40-character hex SHA-1 of the URL without its fragment, so any URL maps
    /// to a safe, fixed-length name.
    /// </summary>
    public static string LocalPathFor(string url)
    {
        using (SHA1 sha = SHA1.Create())
        {
            byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(StripFragment(url)));
            StringBuilder sb = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash) sb.Append(b.ToString("x2"));
            return Path.Combine(Folder, sb + ".pdf");
        }
    }

    public static bool IsCached(string url)
    {
        return File.Exists(LocalPathFor(url));
    }

    // progress: 0..1 while downloading. done: local file path and null on success, null and the error otherwise.
    public static IEnumerator Fetch(string url, Action<float> progress, Action<string, string> done)
    {
        string path = LocalPathFor(url);
        if (File.Exists(path))
        {
            done(path, null);
            yield break;
        }

        string error = null;
        yield return Download(url, path, progress, delegate(string e) { error = e; });

        if (error != null) done(null, error);
        else done(path, null);
    }

    // When a copy is cached, the stored stamp (ETag, Last-Modified, length) is compared against a HEAD
    // request; a changed document is fetched now so the next open is current. No network means no check.
    public static IEnumerator RefreshIfChanged(string url)
    {
        string path = LocalPathFor(url);
        if (!File.Exists(path)) yield break;
        if (Application.internetReachability == NetworkReachability.NotReachable) yield break;

        string address = StripFragment(url);
        using (UnityWebRequest head = UnityWebRequest.Head(address))
        {
            head.timeout = 15;
            yield return head.SendWebRequest();
            if (head.result != UnityWebRequest.Result.Success) yield break;
            string etag = Stamp(head);
            string cached = ReadStamp(path);
            // A server that sends neither ETag nor Last-Modified gives no stamp, so such a
            // document is never re-downloaded here.
            if (string.IsNullOrEmpty(etag) || etag == cached) yield break;
            // No stamp stored yet: a cached copy of the same length is taken as current.
            long length;
            if (string.IsNullOrEmpty(cached) && long.TryParse(head.GetResponseHeader("Content-Length"), out length) && length == new FileInfo(path).Length)
            {
                WriteStamp(path, etag);
                yield break;
            }
        }

        // The HEAD request has been disposed by now. A failed refresh is only logged, and the
        // cached copy stays in place because Download replaces it only on success.
        yield return Download(address, path, null, delegate(string e) { Debug.LogWarning("[PdfFileCache] Refresh failed: " + e); });
    }

    // Downloads into a .part file and moves it in place on success, so an interrupted fetch never
    // leaves a truncated PDF for the renderer to open.
    private static IEnumerator Download(string url, string path, Action<float> progress, Action<string> fail)
    {
        Directory.CreateDirectory(Folder);
        string temp = path + ".part";
        // A .part file left by an earlier interrupted run is removed before downloading again.
        TryDelete(temp);

        using (UnityWebRequest request = new UnityWebRequest(StripFragment(url), UnityWebRequest.kHttpVerbGET))
        {
            request.downloadHandler = new DownloadHandlerFile(temp) { removeFileOnAbort = true };
            request.timeout = 120;

            UnityWebRequestAsyncOperation operation = request.SendWebRequest();
            while (!operation.isDone)
            {
                // Progress is reported once per frame while the request runs.
                if (progress != null) progress(request.downloadProgress);
                yield return null;
            }

            if (request.result != UnityWebRequest.Result.Success)
            {
                TryDelete(temp);
                fail(request.error + " (" + request.responseCode + ")");
                yield break;
            }

            try
            {
                if (!LooksLikePdf(temp))
                {
                    TryDelete(temp);
                    fail("The server did not send a PDF file.");
                    yield break;
                }
                // File.Move fails if the target exists, so the old copy is deleted first.
                TryDelete(path);
                File.Move(temp, path);
                // The stamp is taken from the GET response. If the response has none, any old
                // stamp file is deleted, so the next refresh falls back to the length check.
                WriteStamp(path, Stamp(request));
                if (progress != null) progress(1f);
            }
            catch (Exception err)
            {
                TryDelete(temp);
                fail(err.Message);
            }
        }
    }

    // A PDF starts with %PDF; anything else (an HTML error page, a redirect body) is rejected rather
    // than handed to the renderer.
    private static bool LooksLikePdf(string file)
    {
        using (FileStream header = File.OpenRead(file))
        {
            byte[] buffer = new byte[1024];
            int read = header.Read(buffer, 0, buffer.Length);
            // The test passes if %PDF appears anywhere in the first 1024 bytes, not only at byte
            // 0.
            return Encoding.ASCII.GetString(buffer, 0, read).Contains("%PDF");
        }
    }

    private static string Stamp(UnityWebRequest request)
    {
        string etag = request.GetResponseHeader("ETag");
        string modified = request.GetResponseHeader("Last-Modified");
        string length = request.GetResponseHeader("Content-Length");
        if (string.IsNullOrEmpty(etag) && string.IsNullOrEmpty(modified)) return null;
        // An ETag of "abc", no Last-Modified and a length of 1200 give the stamp "abc||1200".
        return etag + "|" + modified + "|" + length;
    }

    private static string StampPath(string path) { return path + ".stamp"; }

    private static string ReadStamp(string path)
    {
        // An unreadable stamp counts as absent.
        try { return File.Exists(StampPath(path)) ? File.ReadAllText(StampPath(path)) : null; }
        catch { return null; }
    }

    private static void WriteStamp(string path, string stamp)
    {
        try
        {
            if (string.IsNullOrEmpty(stamp)) TryDelete(StampPath(path));
            else File.WriteAllText(StampPath(path), stamp);
        }
        catch (Exception err) { Debug.LogWarning("[PdfFileCache] " + err.Message); }
    }

    private static void TryDelete(string file)
    {
        try { if (File.Exists(file)) File.Delete(file); }
        catch (Exception err) { Debug.LogWarning("[PdfFileCache] " + err.Message); }
    }
}

// ScrollRect for the page list. Dragging commits to one axis, so a slightly diagonal finger moves
// only the intended direction. SetContentAnchoredPosition clamps the horizontal position, so a page
// wider than the viewport never shows empty space beside it. Ctrl scrolling is reserved for zoom.
public sealed class PdfScrollRect : ScrollRect, IPointerClickHandler
{
    public Action<PointerEventData> DoubleTapped;
    public Action<PointerEventData> Tapped;

    /// <summary>
    /// Free moves both axes. Vertical and Horizontal pin the other axis to the press position.
    /// </summary>
    private enum Rail { Free, Vertical, Horizontal }

    private const float RailRatio = 2f;

    private bool _dragging;
    private Rail _rail;

    // More than one touch means a two-finger pinch.
    private static bool Pinching { get { return UnityEngine.Input.touchCount > 1; } }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        // A two-finger pinch belongs to zooming, not to scrolling.
        if (Pinching) return;

        _dragging = true;
        // The rail is chosen from the movement between the press and the first drag event, and it
        // holds for the whole drag.
        _rail = ChooseRail(eventData.position - eventData.pressPosition);
        base.OnBeginDrag(eventData);
    }

    public override void OnDrag(PointerEventData eventData)
    {
        // A drag that began during a pinch never set _dragging, so it is ignored until the next
        // begin.
        if (!_dragging) return;

        if (Pinching)
        {
            _dragging = false;
            // End the drag and stop the list from coasting while the fingers zoom.
            base.OnEndDrag(eventData);
            StopMovement();
            return;
        }

        if (_rail == Rail.Free) { base.OnDrag(eventData); return; }

        // ScrollRect reads delta from the live position, so the only way to confine it is to rewrite
        // that position before delegating.
        Vector2 actual = eventData.position;
        eventData.position = _rail == Rail.Vertical
            ? new Vector2(eventData.pressPosition.x, actual.y)
            : new Vector2(actual.x, eventData.pressPosition.y);
        base.OnDrag(eventData);
        // The real position is restored so that later handlers see where the pointer actually is.
        eventData.position = actual;
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        if (!_dragging) return;
        _dragging = false;
        base.OnEndDrag(eventData);
    }

    public override void OnScroll(PointerEventData data)
    {
        // Ctrl scrolling is reserved for zoom.
        if (UnityEngine.Input.GetKey(KeyCode.LeftControl) || UnityEngine.Input.GetKey(KeyCode.RightControl))
            return;
        base.OnScroll(data);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A release at the end of a drag is not a tap.
        if (eventData.dragging) return;
        if (eventData.clickCount == 2) { if (DoubleTapped != null) DoubleTapped(eventData); return; }
        if (eventData.clickCount == 1) { if (Tapped != null) Tapped(eventData); }
    }

    protected override void SetContentAnchoredPosition(Vector2 position)
    {
        float clamped = ClampX(position.x);
        // Stop the drag from pushing further once it reaches the empty side.
        if (clamped != position.x) velocity = new Vector2(0f, velocity.y);
        position.x = clamped;
        base.SetContentAnchoredPosition(position);
    }

    public float ClampX(float x)
    {
        if (content == null || viewport == null) return x;
        float overflow = content.rect.width * content.localScale.x - viewport.rect.width;
        // Content no wider than the viewport is held at x = 0. Otherwise the range is symmetric:
        // content 1200 wide in an 800 viewport allows -200..200.
        if (overflow <= 0f) return 0f;
        float limit = overflow * 0.5f;
        return Mathf.Clamp(x, -limit, limit);
    }

    // Axes are committed once per drag. A stroke more than RailRatio times as tall as wide scrolls
    // vertically; one more than RailRatio times as wide as tall pans horizontally. Strokes between the
    // two rails move both axes. When the content fits the width, the drag stays vertical.
    private Rail ChooseRail(Vector2 delta)
    {
        // The 1-pixel slack keeps rounding from enabling horizontal panning on content that fits.
        if (content == null || viewport == null || content.rect.width * content.localScale.x <= viewport.rect.width + 1f)
            return Rail.Vertical;

        float dx = Mathf.Abs(delta.x);
        float dy = Mathf.Abs(delta.y);
        if (dy > dx * RailRatio) return Rail.Vertical;
        if (dx > dy * RailRatio) return Rail.Horizontal;
        return Rail.Free;
    }
}
