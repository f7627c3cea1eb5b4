/*
 * Turns a profile photo URL, either absolute or relative to the API host, into a circular,
 * alpha-masked sprite held in Current. EnsureAsync resolves the URL and skips work when that URL
 * is already in memory. Otherwise it tries a disk cache made of a PNG plus a sidecar file holding
 * the URL. On a miss it downloads the photo, centre-crops it to a square on the GPU, fades
 * everything outside the inscribed circle, writes both cache files and swaps the sprite in.
 * Replace raises Changed and then destroys the old sprite and its texture, so listeners must not
 * keep the old one.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Profiles
{
    /// <summary>
    /// The profile avatar, square-cropped and already masked, downloaded once and cached.
    /// </summary>
    public static class AvatarStore
    {
        public const int UploadSize = 512;

        /// <summary>
        /// Side in pixels of the cached square; every downloaded photo is resampled to this size
        /// whatever its source dimensions.
        /// </summary>
        private const int BakedSize = 256;

        /// <summary>
        /// 1048576 bytes is 1 MiB, the inclusive limit EncodeUpload tests with &lt;=.
        /// </summary>
        private const int MaxUploadBytes = 1048576;

        private const string ApiBaseUrl = "https://api.example";

        /// <summary>
        /// Tried from highest to lowest, so EncodeUpload returns the best quality that fits.
        /// </summary>
        private static readonly int[] JpegQualities = { 88, 78, 68, 58, 48 };

        /// <summary>
        /// The resolved URL behind Current, compared in EnsureAsync to skip reloading.
        /// </summary>
        private static string _loadedUrl;

        /// <summary>Masked and ready to display, or null before the first successful load.</summary>
        public static Sprite Current { get; private set; }

        /// <summary>Raised whenever <see cref="Current"/> has been replaced.</summary>
        public static event Action Changed;

        private static string PngPath => Path.Combine(Application.persistentDataPath, "profile_avatar.png");

        /// <summary>
        /// The sidecar holds the resolved URL; the cached PNG counts only when both files exist and
        /// this text equals the requested URL.
        /// </summary>
        private static string KeyPath => Path.Combine(Application.persistentDataPath, "profile_avatar.url");

        /// <summary>
        /// Reaches <see cref="Current"/> for the URL, from the disk cache when it stores the same one.
        /// </summary>
        public static async Task EnsureAsync(string photoUrl, bool refresh = false)
        {
            var url = Resolve(photoUrl);
            // A null or blank URL clears both the cache files and Current rather than keeping an
            // old avatar.
            if (url == null)
            {
                Clear();
                return;
            }
            // refresh skips both the in-memory check and the disk cache and forces a download.
            if (!refresh && url == _loadedUrl && Current != null)
                return;

            if (!refresh && TryLoadCache(url))
                return;

            var raw = await DownloadAsync(url);
            // Any failed request leaves Current and the cache files as they were.
            if (raw == null)
                return;

            // The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded image.
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            if (!texture.LoadImage(raw))
            {
                Debug.LogWarning($"[Avatar] Could not decode the photo at {url}.");
                UnityEngine.Object.Destroy(texture);
                return;
            }

            // For an 800x600 photo, CoverUvSize gives (0.75, 1), so the middle 600x600 area is
            // resampled to 256x256.
            var square = CropToSquare(texture, new Vector2(0.5f, 0.5f), CoverUvSize(texture), BakedSize);
            UnityEngine.Object.Destroy(texture);

            var sprite = BakeCircle(square);
            // The masked result is what gets cached, so a later cache hit needs no crop or mask.
            Persist(sprite, url);
            Replace(sprite, url);
        }

        /// <summary>Warms the cache for a photo without anyone waiting on the result.</summary>
        public static async void Prefetch(string photoUrl)
        {
            try
            {
                // Prefetch is async void, so the exception is caught and logged here, because no
                // caller can await or observe it.
                await EnsureAsync(photoUrl);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[Avatar] Could not load the profile photo: {e.Message}");
            }
        }

        public static void Clear()
        {
            try
            {
                // An IOException from either delete is only logged, and Current is still cleared
                // below.
                if (File.Exists(PngPath)) File.Delete(PngPath);
                if (File.Exists(KeyPath)) File.Delete(KeyPath);
            }
            catch (IOException e)
            {
                Debug.LogWarning($"[Avatar] Could not remove the cached photo: {e.Message}");
            }

            Replace(null, null);
        }

        /// <summary>The largest centred square a texture holds, as a fraction of it.</summary>
        public static Vector2 CoverUvSize(Texture src)
        {
            var side = Mathf.Min(src.width, src.height);
            // For 800x600, side is 600, giving (0.75, 1.0): the full height and the middle three
            // quarters of the width.
            return new Vector2((float)side / src.width, (float)side / src.height);
        }

        /// <summary>
        /// Resamples the UV window centred at <paramref name="uvCenter"/> with extent
        /// <paramref name="uvSize"/> into an RGBA square.
        /// </summary>
        public static Texture2D CropToSquare(Texture src, Vector2 uvCenter, Vector2 uvSize, int outSize)
        {
            var rt = RenderTexture.GetTemporary(outSize, outSize, 0, RenderTextureFormat.ARGB32);
            var prev = RenderTexture.active;
            try
            {
                // Blit takes a scale and the window's lower-left offset: centre (0.5, 0.5) and
                // size (0.75, 1) give offset (0.125, 0).
                Graphics.Blit(src, rt, uvSize, uvCenter - uvSize * 0.5f);

                // ReadPixels copies from the active RenderTexture, so rt must be active first;
                // finally restores the previous one and releases rt even on failure.
                RenderTexture.active = rt;
                var square = new Texture2D(outSize, outSize, TextureFormat.RGBA32, false);
                square.ReadPixels(new Rect(0, 0, outSize, outSize), 0, 0);
                square.Apply(false);
                return square;
            }
            finally
            {
                RenderTexture.active = prev;
                RenderTexture.ReleaseTemporary(rt);
            }
        }

        /// <summary>
        /// Keeps the square's inscribed circle and clears everything outside it.
        /// </summary>
        public static Sprite BakeCircle(Texture2D square)
        {
            // Assumes a square input; the width serves as both dimensions.
            var size = square.width;
            var half = size * 0.5f;
            var pixels = square.GetPixels32();

            for (var y = 0; y < size; y++)
                for (var x = 0; x < size; x++)
                {
                    var dx = x + 0.5f - half;
                    var dy = y + 0.5f - half;
                    // Distances are measured from pixel centres. inside is 1 one pixel or more
                    // within the edge, 0 outside, and linear across that band. With size 256 (half
                    // 128), a centre at distance 127.6 keeps 0.4 of its alpha.
                    var inside = Mathf.Clamp01(half - Mathf.Sqrt(dx * dx + dy * dy));
                    var i = y * size + x;
                    // Multiplies rather than overwrites, so transparency already in the photo is
                    // kept.
                    pixels[i].a = (byte)(pixels[i].a * inside);
                }

            square.SetPixels32(pixels);
            square.Apply(false);
            // Clamp stops edge pixels from sampling the opposite side when scaled.
            square.wrapMode = TextureWrapMode.Clamp;

            return Sprite.Create(square, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>
        /// JPEG, dropping quality until the bytes fit under a one-megabyte limit.
        /// </summary>
        public static byte[] EncodeUpload(Texture2D square)
        {
            foreach (var quality in JpegQualities)
            {
                var bytes = square.EncodeToJPG(quality);
                if (bytes.Length <= MaxUploadBytes) return bytes;
            }
            // Returns null when even quality 48 exceeds the limit, so callers must handle a
            // missing encoding.
            return null;
        }

        // ---------------------------------------------------------------------
        // Compositing and I/O
        // ---------------------------------------------------------------------

        private static string Resolve(string photoUrl)
        {
            if (string.IsNullOrWhiteSpace(photoUrl))
                return null;

            photoUrl = photoUrl.Trim();
            // A relative path is joined with a single slash, so "/a/b.png" and "a/b.png" both
            // become the base followed by "/a/b.png".
            return Uri.IsWellFormedUriString(photoUrl, UriKind.Absolute)
                ? photoUrl
                : $"{ApiBaseUrl}/{photoUrl.TrimStart('/')}";
        }

        private static async Task<byte[]> DownloadAsync(string url)
        {
            using var request = UnityWebRequest.Get(url);
            // The timeout is in seconds.
            request.timeout = 30;
            // Requests to the API host carry the account's bearer token.
            if (url.StartsWith(ApiBaseUrl + "/", StringComparison.OrdinalIgnoreCase))
                request.SetRequestHeader("Authorization", $"Bearer {ProfileApi.Token}");

            var operation = request.SendWebRequest();
            // Yields until the request finishes so the caller is not blocked.
            while (!operation.isDone)
                await Task.Yield();

            // Any non-success result, including HTTP errors, yields null.
            return request.result == UnityWebRequest.Result.Success ? request.downloadHandler.data : null;
        }

        private static bool TryLoadCache(string url)
        {
            try
            {
                // The file holds exactly the URL text, so the comparison is exact and
                // case-sensitive.
                if (!File.Exists(PngPath) || !File.Exists(KeyPath) || File.ReadAllText(KeyPath) != url)
                    return false;

                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!texture.LoadImage(File.ReadAllBytes(PngPath)))
                {
                    UnityEngine.Object.Destroy(texture);
                    return false;
                }
                // The cached PNG is already masked, so it goes straight into a sprite with the
                // same pivot and scale as BakeCircle.
                texture.wrapMode = TextureWrapMode.Clamp;

                Replace(Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
                                      new Vector2(0.5f, 0.5f), 100f), url);
                return true;
            }
            catch (IOException e)
            {
                Debug.LogWarning($"[Avatar] Could not read the cached photo: {e.Message}");
                return false;
            }
        }

        private static void Persist(Sprite sprite, string url)
        {
            try
            {
                // The PNG is written before the key, so the key file only changes once the image
                // write has succeeded.
                File.WriteAllBytes(PngPath, sprite.texture.EncodeToPNG());
                File.WriteAllText(KeyPath, url);
            }
            catch (IOException e)
            {
                Debug.LogWarning($"[Avatar] Could not cache the photo: {e.Message}");
            }
        }

        private static void Replace(Sprite sprite, string url)
        {
            var previous = Current;
            Current = sprite;
            _loadedUrl = url;
            // Handlers run while the previous sprite still exists, and it is destroyed right after
            // they return.
            Changed?.Invoke();

            if (previous == null) return;
            UnityEngine.Object.Destroy(previous.texture);
            UnityEngine.Object.Destroy(previous);
        }

        /// <summary>
        /// Runs at subsystem registration, so each play session starts with no sprite, no URL and
        /// no subscribers.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            Current = null;
            _loadedUrl = null;
            Changed = null;
        }
    }
}
