// Stand-in for UnityEngine.Networking (UnityWebRequest module): real HTTP through HttpClient. When the
// environment variable UNITY_WEB_BASE is set, every request goes to that base with its own path and
// query, so that no run calls the hosts the scripts name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityStandIn;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbDELETE = "DELETE";

        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }) { Timeout = Timeout.InfiniteTimeSpan };
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
        private Dictionary<string, string> _responseHeaders;
        private CancellationTokenSource _cancel;

        public string url { get; set; }
        public Uri uri { get => new Uri(url); set => url = value.ToString(); }
        public string method { get; set; } = kHttpVerbGET;
        public int timeout { get; set; }
        /// <summary>
        /// The stub never reads redirectLimit, so redirects follow the shared HttpClient handler's
        /// own settings, whereas Unity stops following redirects after this many.
        /// </summary>
        public int redirectLimit { get; set; } = 32;
        /// <summary>
        /// The stub stores chunkedTransfer and the useHttpContinue value below but never reads
        /// them, whereas Unity applies both to the outgoing request.
        /// </summary>
        public bool chunkedTransfer { get; set; }
        public bool useHttpContinue { get; set; } = true;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool disposeCertificateHandlerOnDispose { get; set; } = true;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>
        /// The stub never consults certificateHandler, so ValidateCertificate is not called for
        /// HTTPS requests as it is in Unity.
        /// </summary>
        public CertificateHandler certificateHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        /// <summary>
        /// Progress stays 0 until the request is done and then jumps to 1, whereas Unity reports
        /// partial progress during the transfer.
        /// </summary>
        public float downloadProgress => isDone ? 1f : 0f;
        public float uploadProgress => isDone ? 1f : 0f;
        public ulong downloadedBytes => (ulong)(downloadHandler?.data?.Length ?? 0);
        public ulong uploadedBytes => (ulong)(uploadHandler?.data?.Length ?? 0);
        /// <summary>
        /// isModifiable turns false once the request is sent, but the stub's property setters never
        /// check it, whereas Unity throws when a sent request is changed.
        /// </summary>
        public bool isModifiable => !_sent;
        private bool _sent;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(Uri uri) { url = uri.ToString(); }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Get(Uri uri) => Get(uri.ToString());
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData));
        public static UnityWebRequest Put(string uri, byte[] bodyData) =>
            new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
            foreach (var h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
            return r;
        }
        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")));
            r.SetRequestHeader("Content-Type", contentType);
            return r;
        }
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var form = new WWWForm();
            foreach (var kv in formFields) form.AddField(kv.Key, kv.Value);
            return Post(uri, form);
        }
        public static UnityWebRequest PostWwwForm(string uri, string form) => Post(uri, form, "application/x-www-form-urlencoded");

        public static string EscapeURL(string s) => s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+");
        public static string UnEscapeURL(string s) => s == null ? null : Uri.UnescapeDataString(s.Replace("+", " "));

        public void SetRequestHeader(string name, string value) => _headers[name] = value;
        public string GetRequestHeader(string name) => _headers.TryGetValue(name, out var v) ? v : null;
        public string GetResponseHeader(string name) =>
            _responseHeaders != null && _responseHeaders.TryGetValue(name, out var v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => _responseHeaders;

        /// <summary>The address a request really goes to: UNITY_WEB_BASE with the request's path and query, when set.</summary>
        public static string Route(string address)
        {
            var web = Environment.GetEnvironmentVariable("UNITY_WEB_BASE");
            if (string.IsNullOrEmpty(web) || !Uri.TryCreate(address, UriKind.Absolute, out var u)) return address;
            return web.TrimEnd('/') + u.PathAndQuery;
        }

        /// <summary>
        /// The stub does not check _sent here, so a second call starts another request, whereas
        /// Unity throws InvalidOperationException when a request is sent twice.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation(this);
            WebRequests.Ensure();
            _sent = true;
            _cancel = new CancellationTokenSource();
            if (timeout > 0) _cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            Task.Run(() => Run(_cancel.Token)).ContinueWith(_ => WebRequests.Finished(op));
            return op;
        }

        private async Task Run(CancellationToken token)
        {
            try
            {
                using (var message = new HttpRequestMessage(new HttpMethod(method), Route(url)))
                {
                    if (uploadHandler?.data != null)
                    {
                        message.Content = new ByteArrayContent(uploadHandler.data);
                        var type = GetRequestHeader("Content-Type") ?? uploadHandler.contentType ?? "application/octet-stream";
                        message.Content.Headers.TryAddWithoutValidation("Content-Type", type);
                    }
                    foreach (var h in _headers)
                        if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null && h.Key != "Content-Type")
                            message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using (var response = await Client.SendAsync(message, token).ConfigureAwait(false))
                    {
                        responseCode = (long)response.StatusCode;
                        _responseHeaders = response.Headers.Concat(response.Content.Headers)
                            .GroupBy(h => h.Key).ToDictionary(g => g.Key, g => string.Join(", ", g.SelectMany(x => x.Value)));
                        var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        downloadHandler?.Receive(bytes);
                        if (responseCode >= 400) { result = Result.ProtocolError; error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}"; }
                        else result = downloadHandler != null && downloadHandler.failed != null ? Result.DataProcessingError : Result.Success;
                        if (result == Result.DataProcessingError) error = downloadHandler.failed;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                result = Result.ConnectionError;
                error = _aborted ? "Request aborted" : "Request timeout";
            }
            catch (Exception ex)
            {
                result = Result.ConnectionError;
                error = ex is HttpRequestException ? "Cannot connect to destination host" : ex.Message;
            }
        }

        private bool _aborted;
        public void Abort() { _aborted = true; _cancel?.Cancel(); }
        internal void MarkDone() => isDone = true;
        /// <summary>
        /// The stub ignores disposeCertificateHandlerOnDispose and never disposes
        /// certificateHandler, unlike Unity.
        /// </summary>
        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public UnityWebRequest webRequest { get; }
    }

    // Finished requests are handed to the player loop, where isDone turns true and completed fires.
    internal static class WebRequests
    {
        private static readonly List<UnityWebRequestAsyncOperation> Done = new List<UnityWebRequestAsyncOperation>();
        static WebRequests() { Engine.FrameTickers.Insert(0, Tick); }
        internal static void Ensure() { }
        internal static void Finished(UnityWebRequestAsyncOperation op) { lock (Done) Done.Add(op); }
        private static void Tick()
        {
            UnityWebRequestAsyncOperation[] ready;
            lock (Done) { ready = Done.ToArray(); Done.Clear(); }
            foreach (var op in ready) { op.webRequest.MarkDone(); op.Complete(); }
        }
    }

    public abstract class DownloadHandler : IDisposable
    {
        internal string failed;
        public virtual byte[] data { get; protected set; }
        public virtual string text => data == null ? "" : Encoding.UTF8.GetString(data);
        public virtual bool isDone => data != null;
        public string error => failed;
        internal virtual void Receive(byte[] bytes) => data = bytes;
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string _path;
        /// <summary>
        /// The stub never reads removeFileOnAbort, whereas Unity deletes the partly written file on
        /// abort when it is set.
        /// </summary>
        public bool removeFileOnAbort { get; set; }
        public DownloadHandlerFile(string path) { _path = path; }
        /// <summary>
        /// The stub ignores append and always overwrites the file, whereas Unity appends to an
        /// existing file when it is true.
        /// </summary>
        public DownloadHandlerFile(string path, bool append) { _path = path; }
        internal override void Receive(byte[] bytes)
        {
            base.Receive(bytes);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
                File.WriteAllBytes(_path, bytes);
            }
            catch (Exception ex) { failed = ex.Message; }
        }
        public override string text => "";
    }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        /// <summary>
        /// Upload progress is fixed at 1 in the stub, whereas Unity reports it while the body is
        /// being sent.
        /// </summary>
        public float progress => 1f;
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public abstract class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) => false;
        public void Dispose() { }
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<(string name, byte[] data, string file, string type)> _fields = new List<(string, byte[], string, string)>();
        private readonly string _boundary = "----StandInBoundary" + Guid.NewGuid().ToString("N");
        private bool Multipart => _fields.Any(f => f.file != null);

        public void AddField(string fieldName, string value) => _fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));
        public void AddField(string fieldName, string value, Encoding e) => _fields.Add((fieldName, e.GetBytes(value ?? ""), null, null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public void AddBinaryData(string fieldName, byte[] contents) => AddBinaryData(fieldName, contents, "file.dat", "application/octet-stream");
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) => AddBinaryData(fieldName, contents, fileName, "application/octet-stream");
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) => _fields.Add((fieldName, contents, fileName ?? "file.dat", mimeType));

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = Multipart ? "multipart/form-data; boundary=\"" + _boundary + "\"" : "application/x-www-form-urlencoded"
        };

        // URL-encoded fields, or multipart when a file is among them.
        public byte[] data
        {
            get
            {
                if (!Multipart)
                    return Encoding.UTF8.GetBytes(string.Join("&", _fields.Select(f =>
                        Networking.UnityWebRequest.EscapeURL(f.name) + "=" + Networking.UnityWebRequest.EscapeURL(Encoding.UTF8.GetString(f.data)))));
                var ms = new MemoryStream();
                void Write(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                foreach (var f in _fields)
                {
                    Write("--" + _boundary + "\r\n");
                    Write(f.file == null ? $"Content-Disposition: form-data; name=\"{f.name}\"\r\n\r\n"
                        : $"Content-Disposition: form-data; name=\"{f.name}\"; filename=\"{f.file}\"\r\nContent-Type: {f.type}\r\n\r\n");
                    ms.Write(f.data, 0, f.data.Length);
                    Write("\r\n");
                }
                Write("--" + _boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}
