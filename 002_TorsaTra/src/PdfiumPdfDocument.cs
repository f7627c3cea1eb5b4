/*
 * Renders PDF pages with the native PDFium library on one background thread that all instances
 * share, and hands finished pixel buffers back to the frame loop. The constructor queues an open
 * job; the caller then polls PollOpen until IsOpenFinished, which publishes the page sizes or an
 * error. After that, RequestPage returns a ticket and queues a render into a recycled buffer. The
 * caller checks IsDone(ticket) and then calls TakeTexture, or drops the ticket with Cancel.
 * Dispose marks the document closed and queues the native cleanup behind any jobs already waiting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;

/// <summary>
/// PDFium (pdfium.dll) behind IPdfDocument.
/// Everything PDFium does happens on ONE dedicated background thread - PDFium is not
/// thread-safe and requires serialized access - and the frame loop only ever sees a
/// finished RGBA buffer.
/// </summary>
public sealed class PdfiumPdfDocument : IPdfDocument, IDisposable
{
    /// <summary>
    /// Shared by every instance and consumed in order by one thread, so an open job always runs
    /// before renders posted after it.
    /// </summary>
    private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
    private static Thread _worker;
    /// <summary>
    /// Only touched on the worker thread; FPDF_InitLibrary runs once per process.
    /// </summary>
    private static bool _libraryReady;
    /// <summary>
    /// Set on the worker and read on the main thread. Once set, every later document fails at once
    /// in its constructor.
    /// </summary>
    private static volatile bool _libraryMissing;
    /// <summary>False once pdfium.dll turned out to be missing.</summary>
    public static bool IsSupported { get { return !_libraryMissing; } }

    private static void Post(Action job)
    {
        // The worker starts on the first post and then loops forever. As a background thread it
        // does not keep the process alive, and a job that throws is logged without stopping the
        // loop.
        if (_worker == null)
        {
            _worker = new Thread(() =>
            {
                foreach (var job2 in Work.GetConsumingEnumerable())
                    try { job2(); } catch (Exception ex) { Debug.LogException(ex); }
            }) { IsBackground = true, Name = "PDFium" };
            _worker.Start();
        }
        Work.Add(job);
    }

    /// <summary>
    /// On failure, Pixels is null and Error holds the message.
    /// </summary>
    private sealed class Result
    {
        public byte[] Pixels;
        public int Width;
        public int Height;
        public string Error;
    }

    /// <summary>
    /// Filled by the worker under the request's ticket; emptied by TakeTexture, Cancel and Dispose.
    /// </summary>
    private readonly ConcurrentDictionary<int, Result> _results = new ConcurrentDictionary<int, Result>();
    /// <summary>
    /// Tickets cancelled before their result was stored. The worker removes each entry when it sees
    /// it.
    /// </summary>
    private readonly ConcurrentDictionary<int, bool> _cancelled = new ConcurrentDictionary<int, bool>();
    private readonly List<byte[]> _spare = new List<byte[]>(); // recycled page buffers

    /// <summary>
    /// The first ticket issued is 1, so 0 can mean "no request" in IsDone and Cancel.
    /// </summary>
    private int _nextTicket;
    // Worker-thread state (native handles are IntPtr - never dereferenced on the main thread).
    private IntPtr _document;
    private GCHandle _fileBytes;

    /// <summary>
    /// Empty until an open succeeds, so PageCount reads 0 before that and after a failure.
    /// </summary>
    private Vector2[] _pageSizes = Array.Empty<Vector2>();
    /// <summary>
    /// Written last, in the open job's finally. As a volatile write, seeing it true on the main
    /// thread also makes the page sizes and error visible.
    /// </summary>
    private volatile bool _openDone;
    private volatile bool _closed;
    private string _openError;
    public bool IsOpenFinished { get; private set; }
    public string OpenError { get; private set; }

    public int PageCount { get { return _pageSizes.Length; } }

    /// <summary>
    /// There is no range check: the index must lie in 0..PageCount−1.
    /// </summary>
    public Vector2 GetPageSize(int index)
    {
        return _pageSizes[index];
    }

    public PdfiumPdfDocument(string localPath)
    {
        // When the library is already known to be missing, the document finishes immediately with
        // an error and nothing is queued.
        if (!IsSupported)
        {
            IsOpenFinished = true;
            OpenError = "PDFium is only included in the 64-bit Windows build and Editor.";
            return;
        }
        Post(() =>
        {
            try
            {
                if (!_libraryReady)
                {
                    Native.FPDF_InitLibrary();
                    _libraryReady = true;
                }
                // Copied wholly into memory: no reader reads the source file afterwards, so it is
                // renameable/deletable the moment this returns.
                var bytes = File.ReadAllBytes(localPath);
                // The array is pinned so PDFium can keep reading this memory for the document's
                // lifetime; CloseOnWorker frees the pin.
                _fileBytes = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                _document = Native.FPDF_LoadMemDocument64(_fileBytes.AddrOfPinnedObject(),
                    (UIntPtr)bytes.Length, null);
                // A zero handle means the load failed; PDFium's last error code goes into the
                // message.
                if (_document == IntPtr.Zero)
                    throw new InvalidDataException("PDFium could not read the file (error " +
                        Native.FPDF_GetLastError() + ").");
                var count = Native.FPDF_GetPageCount(_document);
                // A negative page count becomes zero pages, which PollOpen then reports as an
                // error.
                var sizes = new Vector2[Math.Max(0, count)];
                for (var i = 0; i < sizes.Length; i++)
                {
                    double width, height;
                    Native.FPDF_GetPageSizeByIndex(_document, i, out width, out height);
                    // Sizes are clamped to at least 1 so the aspect ratio in RequestPage never
                    // divides by zero.
                    sizes[i] = new Vector2(Mathf.Max(1f, (float)width), Mathf.Max(1f, (float)height));
                }
                _pageSizes = sizes;
            }
            catch (DllNotFoundException ex)
            {
                // Marks PDFium unsupported for all later instances, not just this one.
                _libraryMissing = true;
                _openError = "pdfium.dll is missing: " + ex.Message;
                Debug.LogError("[PdfiumPdfDocument] " + _openError);
                CloseOnWorker();
            }
            catch (Exception ex)
            {
                _openError = ex.GetType().Name + ": " + ex.Message;
                CloseOnWorker();
            }
            finally { _openDone = true; }
        });
    }

    public void PollOpen()
    {
        // Does nothing until the worker has finished; after that, it publishes the result exactly
        // once.
        if (IsOpenFinished || !_openDone) return;
        IsOpenFinished = true;
        OpenError = _openError;
        if (string.IsNullOrEmpty(OpenError) && _pageSizes.Length == 0) OpenError = "The PDF has no pages.";
    }

    public int RequestPage(int pageIndex, int pixelWidth)
    {
        // Each rejected case returns 0 instead of a ticket.
        if (_closed || !IsOpenFinished || OpenError != null || pageIndex < 0 || pageIndex >= PageCount) return 0;
        var ticket = Interlocked.Increment(ref _nextTicket);
        // A request of 5000 becomes 4096, and a request of 20 becomes 64.
        var width = Mathf.Clamp(pixelWidth, 64, 4096);
        var size = _pageSizes[pageIndex];
        // The height is capped too: a taller page is drawn squeezed and stretched back to its
        // aspect by the viewer, at the width asked for.
        var height = Mathf.Max(1, Mathf.RoundToInt(Mathf.Min(4096f, width * size.y / size.x)));
        Post(() =>
        {
            // Checked before rendering so cancelled work is skipped.
            if (_closed || _cancelled.TryRemove(ticket, out _)) return;
            var result = new Result { Width = width, Height = height };
            try
            {
                // At 1000×1415 this is 5,660,000 bytes.
                result.Pixels = TakeBuffer(width * height * 4);
                Render(pageIndex, width, height, result.Pixels);
            }
            catch (Exception ex)
            {
                result.Error = ex.Message;
                result.Pixels = null;
            }
            // Checked again after rendering, because a Cancel or Dispose may have arrived during
            // the render.
            if (_closed || _cancelled.TryRemove(ticket, out _))
            {
                GiveBack(result.Pixels);
                return;
            }
            _results[ticket] = result;
            // A Cancel that raced the completion between the check above and this store.
            if (_cancelled.TryRemove(ticket, out _) && _results.TryRemove(ticket, out var stranded))
                GiveBack(stranded.Pixels);
        });
        // The ticket is returned at once; the page is drawn later on the worker.
        return ticket;
    }

    private void Render(int pageIndex, int width, int height, byte[] pixels)
    {
        if (_document == IntPtr.Zero) throw new InvalidOperationException("document is closed");
        // The buffer is pinned only for this render.
        var pin = GCHandle.Alloc(pixels, GCHandleType.Pinned);
        var page = IntPtr.Zero;
        var bitmap = IntPtr.Zero;
        try
        {
            page = Native.FPDF_LoadPage(_document, pageIndex);
            if (page == IntPtr.Zero)
                throw new InvalidDataException("page " + (pageIndex + 1) + " could not be read");
            // Drawn straight into the pinned buffer, top-down, four bytes per pixel.
            bitmap = Native.FPDFBitmap_CreateEx(width, height, Native.FPDFBitmap_BGRA, pin.AddrOfPinnedObject(),
                width * 4);
            if (bitmap == IntPtr.Zero) throw new OutOfMemoryException("PDFium could not create the page bitmap");
            // The buffer may be a recycled one, so it is filled white first; otherwise an earlier
            // page's pixels could show through blank areas.
            Native.FPDFBitmap_FillRect(bitmap, 0, 0, width, height, 0xFFFFFFFFu);
            Native.FPDF_RenderPageBitmap(bitmap, page, 0, 0, width, height, 0,
                Native.FPDF_ANNOT | Native.FPDF_REVERSE_BYTE_ORDER);
        }
        finally
        {
            // The bitmap points into the pinned buffer, so it is destroyed before the pin is
            // freed.
            if (bitmap != IntPtr.Zero) Native.FPDFBitmap_Destroy(bitmap);
            if (page != IntPtr.Zero) Native.FPDF_ClosePage(page);
            pin.Free();
        }
    }

    public bool IsDone(int ticket)
    {
        // Ticket 0 is never done.
        return ticket != 0 && _results.ContainsKey(ticket);
    }

    public Texture2D TakeTexture(int ticket, out string error)
    {
        error = null;
        // Reached when the ticket was never issued, was cancelled, or was already taken.
        if (!_results.TryRemove(ticket, out var result))
        {
            error = "page was not drawn";
            return null;
        }
        if (result.Pixels == null)
        {
            error = result.Error ?? "page was not drawn";
            return null;
        }
        try
        {
            // RGBA32 matches the byte order requested with FPDF_REVERSE_BYTE_ORDER; no mipmaps are
            // created.
            var texture = new Texture2D(result.Width, result.Height, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "PdfPage"
            };
            texture.LoadRawTextureData(result.Pixels);
            // Uploads the pixels and drops the texture's CPU-side copy, which also makes it
            // unreadable from script.
            texture.Apply(false, true);
            return texture;
        }
        catch (Exception ex)
        {
            error = ex.Message;
            return null;
        }
        finally
        {
            // The texture already holds its own copy of the data, so the buffer goes back to the
            // pool whether or not the upload succeeded.
            GiveBack(result.Pixels);
        }
    }

    public void Cancel(int ticket)
    {
        if (ticket == 0) return;
        // A finished result is discarded immediately; otherwise the ticket is flagged for the
        // worker to skip or discard.
        if (_results.TryRemove(ticket, out var stale))
        {
            GiveBack(stale.Pixels);
            return;
        }
        _cancelled[ticket] = true;
    }

    public void Dispose()
    {
        // A second call does nothing.
        if (_closed) return;
        _closed = true;
        // GiveBack ignores buffers once _closed is set, so these buffers are simply released to
        // the garbage collector.
        foreach (var pair in _results) GiveBack(pair.Value.Pixels);
        _results.Clear();
        // Cleanup is queued behind any pending jobs, and those jobs return early because _closed
        // is set.
        if (IsSupported || _document != IntPtr.Zero) Post(CloseOnWorker);
    }

    private void CloseOnWorker()
    {
        // Runs on the worker, either after a failed open or from Dispose.
        if (_document != IntPtr.Zero)
        {
            try { Native.FPDF_CloseDocument(_document); }
            catch (Exception ex) { Debug.LogWarning("[PdfiumPdfDocument] close: " + ex.Message); }
            _document = IntPtr.Zero;
        }
        if (_fileBytes.IsAllocated) _fileBytes.Free();
        lock (_spare) _spare.Clear();
    }

    // --- page buffer recycling (up to three spare buffers) ---------------------------------------
    private byte[] TakeBuffer(int size)
    {
        // Only a buffer of exactly the requested size is reused, so a change in page size
        // allocates a new one.
        lock (_spare)
            for (var i = 0; i < _spare.Count; i++)
                if (_spare[i].Length == size)
                {
                    var buffer = _spare[i];
                    _spare.RemoveAt(i);
                    return buffer;
                }
        return new byte[size];
    }

    private void GiveBack(byte[] buffer)
    {
        // At most three buffers are kept, and none after close.
        if (buffer == null || _closed) return;
        lock (_spare)
            if (_spare.Count < 3) _spare.Add(buffer);
    }

    // --- pdfium.dll ------------------------------------------------------------------------------
    private static class Native
    {
        private const string Lib = "pdfium";
        public const int FPDFBitmap_BGRA = 4;
        public const int FPDF_ANNOT = 0x01;                 // render annotations (form fields, etc.)
        public const int FPDF_REVERSE_BYTE_ORDER = 0x10;    // RGBA byte order: a Unity RGBA32 texture directly

        [DllImport(Lib)] public static extern void FPDF_InitLibrary();
        [DllImport(Lib)] public static extern uint FPDF_GetLastError();
        /// <summary>
        /// The password is passed as null.
        /// </summary>
        [DllImport(Lib)] public static extern IntPtr FPDF_LoadMemDocument64(IntPtr data, UIntPtr size, string password);
        [DllImport(Lib)] public static extern void FPDF_CloseDocument(IntPtr document);
        [DllImport(Lib)] public static extern int FPDF_GetPageCount(IntPtr document);
        [DllImport(Lib)] public static extern int FPDF_GetPageSizeByIndex(IntPtr document, int index,
            out double width, out double height);
        [DllImport(Lib)] public static extern IntPtr FPDF_LoadPage(IntPtr document, int index);
        [DllImport(Lib)] public static extern void FPDF_ClosePage(IntPtr page);
        [DllImport(Lib)] public static extern IntPtr FPDFBitmap_CreateEx(int width, int height, int format,
            IntPtr firstScan, int stride);
        [DllImport(Lib)] public static extern int FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width,
            int height, uint color);
        [DllImport(Lib)] public static extern void FPDFBitmap_Destroy(IntPtr bitmap);
        [DllImport(Lib)] public static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int x, int y,
            int width, int height, int rotate, int flags);
    }
}
