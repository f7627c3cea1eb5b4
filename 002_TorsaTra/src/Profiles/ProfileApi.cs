/*
 * Talks to the profile service: loads the signed-in user's profile, saves edits as a multipart
 * form with an optional JPEG, and loads division, district and thana lists. Every request is
 * awaited through SendAsync, which polls the UnityWebRequest until it finishes. JSON replies go
 * through TryParse, which turns an empty or malformed body into null. Profile calls send the
 * bearer token, which is read from PlayerPrefs on each use. Location lists are cached per key in a
 * static dictionary that ResetStatics empties at startup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using static SesionManager;
using UnityEngine;
using UnityEngine.Networking;

namespace Profiles
{
    /// <summary>One row of a location list: an id and its label.</summary>
    public readonly struct Choice
    {
        public readonly int Id;
        public readonly string Label;
        /// <summary>
        /// A null label is stored as an empty string, so Label is never null.
        /// </summary>
        public Choice(int id, string label) { Id = id; Label = label ?? ""; }
    }

    /// <summary>A save's outcome, already shaped for the screen.</summary>
    public readonly struct SaveResult
    {
        public readonly bool Success;
        public readonly string Message;
        public SaveResult(bool success, string message) { Success = success; Message = message; }
    }

    /// <summary>
    /// The profile view and save endpoints, plus the location lists.
    ///
    /// The save body is multipart/form-data, with or without a photo, built as one UnityWebRequest
    /// with an UploadHandlerRaw.
    /// </summary>
    public static class ProfileApi
    {
        public const string Host = "https://apiservice.example";
        /// <summary>
        /// 1 MiB; SaveAsync refuses larger photos without sending anything.
        /// </summary>
        public const int MaxPhotoBytes = 1024 * 1024;

        const string ViewUrl = Host + "/user/view";
        const string ProfileUrl = Host + "/user/profile";
        const string DivisionsUrl = Host + "/location/info/division-list";
        const string DistrictsUrl = Host + "/location/info/district-list/by/division-id?divisionId=";
        const string ThanasUrl = Host + "/location/info/thana-list/by/district-id?districtId=";
        const int UploadTimeoutSeconds = 60;

        /// <summary>
        /// Keyed by list type plus parent id, e.g. "district3"; only successfully parsed lists are
        /// stored, so a failed fetch is tried again on the next call.
        /// </summary>
        static readonly Dictionary<string, Choice[]> LocationCache = new Dictionary<string, Choice[]>();

        /// <summary>
        /// Empty when no token has been saved, in which case the header carries only "Bearer ".
        /// </summary>
        public static string Token => PlayerPrefs.GetString("SavedAuthToken", "");

        public static async Task<UserItem> FetchAsync()
        {
            using var request = UnityWebRequest.Get(ViewUrl);
            request.SetRequestHeader("Authorization", "Bearer " + Token);
            request.timeout = 30;

            if (!await SendAsync(request))
                return null;

            // Null on a failed request, a blank or unparseable body, or a reply without an item.
            return TryParse<UserViewResponse>(request.downloadHandler.text)?.item;
        }

        public static async Task<SaveResult> SaveAsync(ProfileForm form, byte[] photoJpeg)
        {
            // An oversized photo fails with a null message, leaving the caller to supply its own
            // text.
            if (photoJpeg != null && photoJpeg.Length > MaxPhotoBytes)
                return new SaveResult(false, null);

            // The random suffix makes a clash with form or photo bytes unlikely; the same string
            // must appear in every part delimiter and in the content type.
            string boundary = "----WellaLio" + Guid.NewGuid().ToString("N");
            using var body = new MemoryStream();

            // Each part is the delimiter line, a Content-Disposition header, a blank line, the
            // value and CRLF; a null value concatenates as an empty string.
            Field("nickName", form.NickName, body, boundary);
            Field("mobileNo", form.MobileNo, body, boundary);
            Field("email", form.Email, body, boundary);
            Field("address", form.Address, body, boundary);
            Field("userInstituteName", form.InstituteName, body, boundary);
            // The thana is sent only once one has been chosen, i.e. for a positive id.
            if (form.ThanaId > 0)
                Field("thanaId", form.ThanaId.ToString(), body, boundary);
            // Both password fields go together, and only when a new password was entered.
            if (!string.IsNullOrEmpty(form.NewPassword))
            {
                Field("currentPassword", form.CurrentPassword, body, boundary);
                Field("newPassword", form.NewPassword, body, boundary);
            }
            if (photoJpeg != null)
            {
                Write(body, "--" + boundary + "\r\n"
                    + "Content-Disposition: form-data; name=\"photo\"; filename=\"photo.jpg\"\r\n"
                    + "Content-Type: image/jpeg\r\n\r\n");
                body.Write(photoJpeg, 0, photoJpeg.Length);
                Write(body, "\r\n");
            }
            // The closing delimiter ends with two hyphens, as multipart requires.
            Write(body, "--" + boundary + "--\r\n");

            using var request = new UnityWebRequest(ProfileUrl, UnityWebRequest.kHttpVerbPOST);
            request.uploadHandler = new UploadHandlerRaw(body.ToArray()) { contentType = "multipart/form-data; boundary=" + boundary };
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Authorization", "Bearer " + Token);
            request.timeout = photoJpeg != null ? UploadTimeoutSeconds : 30;

            bool completed = await SendAsync(request);
            // The body is parsed even after a failed request, so a server error message can still
            // reach the screen.
            var reply = TryParse<Reply>(request.downloadHandler?.text);
            // Success needs a finished request, a parsed reply and messageType equal to 1;
            // anything else is a failure carrying whatever message was parsed.
            return completed && reply != null && reply.messageType == 1
                ? new SaveResult(true, reply.message)
                : new SaveResult(false, reply?.message);
        }

        public static Task<Choice[]> GetDivisionsAsync()
            => GetLocationAsync("division", DivisionsUrl, r => new Choice(r.divisionId, r.divisionName));

        public static Task<Choice[]> GetDistrictsAsync(int divisionId)
            => GetLocationAsync("district" + divisionId, DistrictsUrl + divisionId, r => new Choice(r.districtId, r.districtName));

        public static Task<Choice[]> GetThanasAsync(int districtId)
            => GetLocationAsync("thana" + districtId, ThanasUrl + districtId, r => new Choice(r.thanaId, r.thanaName));

        /// <summary>
        /// Shared by the three list getters; map picks the matching id and name fields out of
        /// LocationRow.
        /// </summary>
        static async Task<Choice[]> GetLocationAsync(string cacheKey, string url, Func<LocationRow, Choice> map)
        {
            if (LocationCache.TryGetValue(cacheKey, out var cached))
                return cached;

            using var request = UnityWebRequest.Get(url);
            request.timeout = 30;
            if (!await SendAsync(request))
                return null;

            var rows = TryParse<LocationReply>(request.downloadHandler.text)?.item;
            if (rows == null)
                return null;

            var choices = new Choice[rows.Length];
            for (int i = 0; i < rows.Length; i++)
                choices[i] = map(rows[i]);

            // Cached for the session rather than re-fetched.
            LocationCache[cacheKey] = choices;
            return choices;
        }

        /// <summary>
        /// Yields on each pass instead of blocking the caller's thread; only Result.Success counts,
        /// so HTTP error statuses and connection failures both return false.
        /// </summary>
        static async Task<bool> SendAsync(UnityWebRequest request)
        {
            var operation = request.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            return request.result == UnityWebRequest.Result.Success;
        }

        static T TryParse<T>(string json) where T : class
        {
            // JsonUtility throws ArgumentException on malformed JSON; both that and a blank body
            // become null.
            if (string.IsNullOrWhiteSpace(json))
                return null;
            try
            {
                return JsonUtility.FromJson<T>(json);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        static void Write(Stream stream, string text)
        {
            // Encoding.UTF8.GetBytes adds no byte-order mark, so nothing extra lands in the
            // multipart body.
            var bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Empties the location cache when the runtime starts, so a play session without a domain
        /// reload fetches the lists again.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics() => LocationCache.Clear();

        static void Field(string name, string value, Stream body, string boundary)
            => Write(body, "--" + boundary + "\r\n"
                + "Content-Disposition: form-data; name=\"" + name + "\"\r\n\r\n"
                + value + "\r\n");

        [Serializable]
        class Reply
        {
            public string message;
            public int messageType;
        }

        [Serializable]
        class LocationReply
        {
            public LocationRow[] item;
        }

        /// <summary>
        /// One row type serves all three lists; JsonUtility leaves fields missing from a reply at 0
        /// or null.
        /// </summary>
        [Serializable]
        class LocationRow
        {
            public int divisionId;
            public string divisionName;
            public int districtId;
            public string districtName;
            public int thanaId;
            public string thanaName;
        }
    }
}
