/*
 * Wraps a Java PDF renderer behind IPdfDocument, reached through Unity's JNI bridge. Opening is
 * asynchronous: the constructor starts it, and PollOpen must be called until IsOpenFinished, after
 * which the page sizes are known. Each page render is a ticket: RequestPage starts it, IsDone
 * polls it, and TakeTexture or Cancel ends it. While IsSupported is false, the constructor only
 * records an error, so no Java object is ever created.
 */
using System;
using UnityEngine;

public sealed class AndroidPdfDocument : IPdfDocument
{
    private const string JavaClass = "com.wellalio.pdf.WellaLioPdfRenderer";

    public static bool IsSupported { get { return false; } }
    public bool IsOpenFinished { get; private set; }
    public string OpenError { get; private set; }
    /// <summary>
    /// Zero until PollOpen has read the page sizes, and stays zero after any open error.
    /// </summary>
    public int PageCount { get { return _pageSizes.Length; } }
    public Vector2 GetPageSize(int index) { return _pageSizes[index]; }

    private AndroidJavaObject _renderer;
    private IntPtr _copyIntoMethod;
    private Vector2[] _pageSizes = Array.Empty<Vector2>();

    public AndroidPdfDocument(string localPath)
    {
        // With no renderer created, every later call sees a null _renderer and returns 0, false,
        // null or "document closed".
        if (!IsSupported)
        {
            IsOpenFinished = true;
            OpenError = "The native PDF renderer exists on Android only.";
            return;
        }

        try
        {
            _renderer = new AndroidJavaObject(JavaClass);
            _renderer.Call("open", localPath);
        }
        catch (Exception err)
        {
            IsOpenFinished = true;
            OpenError = err.Message;
            Dispose();
        }
    }

    public void PollOpen()
    {
        // Once the open is finished it is never checked again, so repeated polling is cheap.
        if (IsOpenFinished || _renderer == null) return;
        if (!_renderer.Call<bool>("isOpenFinished")) return;

        IsOpenFinished = true;
        OpenError = _renderer.Call<string>("getOpenError");
        if (!string.IsNullOrEmpty(OpenError)) return;

        // The Java side returns width/height pairs in one flat array, so 5 floats yield 2 pages
        // and the odd value is dropped; each side is at least 1.
        float[] sizes = _renderer.Call<float[]>("getPageSizes") ?? Array.Empty<float>();
        _pageSizes = new Vector2[sizes.Length / 2];
        for (int i = 0; i < _pageSizes.Length; i++)
            _pageSizes[i] = new Vector2(Mathf.Max(1f, sizes[i * 2]), Mathf.Max(1f, sizes[i * 2 + 1]));
        if (_pageSizes.Length == 0)
            OpenError = "The PDF has no pages.";
    }

    /// <summary>
    /// Returns the render ticket, with 0 meaning nothing was requested; a width of 10000 becomes
    /// 4096 and 20 becomes 64.
    /// </summary>
    public int RequestPage(int pageIndex, int pixelWidth)
    {
        if (_renderer == null || pageIndex < 0 || pageIndex >= PageCount) return 0;
        return _renderer.Call<int>("requestPage", pageIndex, Mathf.Clamp(pixelWidth, 64, 4096));
    }

    public bool IsDone(int ticket) { return _renderer != null && ticket != 0 && _renderer.Call<bool>("isDone", ticket); }

    /// <summary>
    /// On success the caller owns the returned texture. In every path the finally block releases
    /// the ticket on the Java side, so a ticket can be taken only once.
    /// </summary>
    public Texture2D TakeTexture(int ticket, out string error)
    {
        error = null;
        if (_renderer == null || ticket == 0)
        {
            error = "document closed";
            return null;
        }

        Texture2D texture = null;
        try
        {
            int width = _renderer.Call<int>("getWidth", ticket);
            int height = _renderer.Call<int>("getHeight", ticket);
            if (width <= 0 || height <= 0)
            {
                error = _renderer.Call<string>("getError", ticket) ?? "page was not drawn";
                return null;
            }

            texture = new Texture2D(width, height, TextureFormat.ARGB32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "PdfPage"
            };

            // The Java side copies the drawn page straight into the texture's raw buffer.
            IntPtr buffer = AndroidJNI.NewDirectByteBuffer(texture.GetRawTextureData<byte>());
            bool ok;
            try
            {
                // The method ID is looked up once and reused for later pages.
                if (_copyIntoMethod == IntPtr.Zero)
                    _copyIntoMethod = AndroidJNIHelper.GetMethodID(_renderer.GetRawClass(), "copyInto", "(ILjava/nio/ByteBuffer;)Z");

                jvalue[] args =
                {
                    new jvalue { i = ticket },
                    new jvalue { l = buffer }
                };
                ok = AndroidJNI.CallBooleanMethod(_renderer.GetRawObject(), _copyIntoMethod, args);
                // A pending Java exception has to be cleared before any further JNI call, and it
                // counts as a failed copy.
                if (AndroidJNI.ExceptionOccurred() != IntPtr.Zero)
                {
                    AndroidJNI.ExceptionClear();
                    ok = false;
                }
            }
            finally
            {
                if (buffer != IntPtr.Zero) AndroidJNI.DeleteLocalRef(buffer);
            }

            if (!ok)
            {
                error = "page pixels were not available";
                return null;
            }

            // Uploads the pixels and drops the CPU-side copy, since the buffer is not needed
            // again.
            texture.Apply(false, true);
            Texture2D result = texture;
            // Nulling the local keeps the finally block from destroying the texture being
            // returned.
            texture = null;
            return result;
        }
        catch (Exception err)
        {
            error = err.Message;
        }
        finally
        {
            if (texture != null) UnityEngine.Object.Destroy(texture);
            _renderer?.Call("release", ticket);
        }
        return null;
    }

    public void Cancel(int ticket)
    {
        if (_renderer != null && ticket != 0) _renderer.Call("cancel", ticket);
    }

    /// <summary>
    /// Safe to call twice. A failing close is only logged, and the Java object is still disposed.
    /// </summary>
    public void Dispose()
    {
        if (_renderer == null) return;
        try
        {
            _renderer.Call("close");
        }
        catch (Exception err)
        {
            Debug.LogWarning("[AndroidPdfDocument] close: " + err.Message);
        }
        _renderer.Dispose();
        _renderer = null;
    }

}
