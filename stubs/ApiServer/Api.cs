// Stand-in of the app's web API: the paths and fields that the scripts call, with in-memory state. Accounts
// come from its sign-up path or a test's own call; a course list holds no purchase unless a test's own call
// (AddPurchase) adds one, with its expiry date. Files (version lists, question banks, PDFs...) are served from
// the folder named on the command line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;

namespace ApiServer
{
    public sealed class Account
    {
        public string Username, Password, NickName, Email, MobileNo, Address = "", InstituteName = "", Photo = "";
        public int UserType = 1, UserStatus, ThanaId;
        public string DeviceId;
        public readonly List<Purchase> Purchases = new List<Purchase>();
    }

    public sealed class Purchase
    {
        public int SubjectId;
        public string SubjectName, ClassName, ClassId;
        public DateTime ExpiryUtc;
    }

    public sealed class Api : IDisposable
    {
        public const int TokenSeconds = 3600;

        private readonly WebApplication _app;
        private readonly object _lock = new object();
        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();
        private readonly List<(string user, int score)> _scores = new List<(string, int)>();

        public string Url { get; }

        private Api(int port, string files)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            _app = builder.Build();
            Map(_app);
            if (files != null)
                _app.UseStaticFiles(new StaticFileOptions
                {
                    FileProvider = new PhysicalFileProvider(Path.GetFullPath(files)),
                    ServeUnknownFileTypes = true
                });
            // Started and stopped on the thread pool: a caller's thread may hold the player loop's synchronization
            // context, which runs continuations only between frames, so waiting on it there would never end.
            Task.Run(() => _app.StartAsync()).GetAwaiter().GetResult();
            Url = _app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        }

        /// <summary>Starts the API on 127.0.0.1 (port 0: a free one), serving files from the folder when one is named.</summary>
        public static Api Start(int port = 0, string files = null) => new Api(port, files);

        public void Dispose() => Task.Run(() => _app.StopAsync()).GetAwaiter().GetResult();

        // ---- a test's own calls ----

        public Account AddAccount(string username, string password, string nickName = "", int userType = 1)
        {
            var account = new Account { Username = username, Password = password, NickName = nickName, MobileNo = username, UserType = userType, Email = "" };
            lock (_lock) _accounts[username] = account;
            return account;
        }

        public void AddPurchase(string username, int subjectId, DateTime expiryUtc, string subjectName = "", string className = "", string classId = "")
        {
            lock (_lock)
                _accounts[username].Purchases.Add(new Purchase { SubjectId = subjectId, SubjectName = subjectName, ClassName = className, ClassId = classId, ExpiryUtc = expiryUtc });
        }

        /// <summary>A token for the account, as its sign-in would give.</summary>
        public string TokenFor(string username)
        {
            string token = Guid.NewGuid().ToString("N");
            lock (_lock) _tokens[token] = _accounts[username].Username;
            return token;
        }

        public Account Find(string username) { lock (_lock) return _accounts.TryGetValue(username, out var a) ? a : null; }

        public IReadOnlyList<(string user, int score)> Scores { get { lock (_lock) return _scores.ToList(); } }

        // ---- the paths the scripts call ----

        private Account Bearer(HttpRequest request)
        {
            string header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.Ordinal)) return null;
            lock (_lock)
                return _tokens.TryGetValue(header.Substring(7).Trim(), out var user) && _accounts.TryGetValue(user, out var a) ? a : null;
        }

        private static IResult Refused(string message) =>
            Results.Json(new { message, messageType = 0, responseCode = 401 }, statusCode: 401);

        private void Map(WebApplication app)
        {
            // Password grant: a token for a right username and password, a refusal otherwise.
            app.MapPost("/oauth/token", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                Account account = Find(form["username"]);
                if (form["grant_type"] != "password" || account == null || account.Password != form["password"])
                    return Results.Json(new { error = "invalid_grant", error_description = "Bad credentials" }, statusCode: 400);
                string token = Guid.NewGuid().ToString("N");
                lock (_lock) _tokens[token] = account.Username;
                return Results.Json(new { access_token = token, token_type = "bearer", expires_in = TokenSeconds });
            });

            // Device check: an account is bound to the first device that signs in with it.
            app.MapPost("/device/register", async (HttpRequest request) =>
            {
                var account = Bearer(request);
                if (account == null) return Refused("Unauthorized");
                var form = await request.ReadFormAsync();
                string device = form["deviceId"];
                lock (_lock)
                {
                    if (string.IsNullOrEmpty(device)) return Results.Json(new { message = "No device id", messageType = 0 }, statusCode: 400);
                    if (account.DeviceId != null && account.DeviceId != device)
                        return Results.Json(new { message = "This account is in use on another device", messageType = 0 }, statusCode: 403);
                    account.DeviceId = device;
                }
                return Results.Json(new { message = "Device registered", messageType = 1 });
            });

            app.MapGet("/user/view", (HttpRequest request) =>
            {
                var a = Bearer(request);
                if (a == null) return Refused("Unauthorized");
                return Results.Json(new
                {
                    message = "Success", messageType = 1, responseCode = 200,
                    item = new
                    {
                        userName = a.Username, nickName = a.NickName, mobileNo = a.MobileNo, email = a.Email, userType = a.UserType,
                        userPhoto = a.Photo, userStatus = a.UserStatus, address = a.Address, thanaId = a.ThanaId,
                        districtId = Locations.DistrictOf(a.ThanaId), divisionId = Locations.DivisionOf(a.ThanaId),
                        thanaName = Locations.Name(a.ThanaId), districtName = Locations.DistrictName(a.ThanaId), divisionName = Locations.DivisionName(a.ThanaId),
                        userInstituteName = a.InstituteName, roleList = new string[0]
                    }
                });
            });

            app.MapPost("/user/profile", async (HttpRequest request) =>
            {
                var a = Bearer(request);
                if (a == null) return Refused("Unauthorized");
                var form = await request.ReadFormAsync();
                lock (_lock)
                {
                    if (form.ContainsKey("newPassword"))
                    {
                        if (form["currentPassword"] != a.Password)
                            return Results.Json(new { message = "Current password is incorrect", messageType = 0 });
                        a.Password = form["newPassword"];
                    }
                    a.NickName = form["nickName"];
                    a.MobileNo = form["mobileNo"];
                    a.Email = form["email"];
                    a.Address = form["address"];
                    a.InstituteName = form["userInstituteName"];
                    if (int.TryParse(form["thanaId"], out int thana)) a.ThanaId = thana;
                    var photo = form.Files.GetFile("photo");
                    if (photo != null)
                    {
                        using var bytes = new MemoryStream();
                        photo.CopyTo(bytes);
                        a.Photo = "/user/photo/" + Uri.EscapeDataString(a.Username) + "?v=" + Guid.NewGuid().ToString("N");
                        _photos[a.Username] = bytes.ToArray();
                    }
                }
                return Results.Json(new { message = "Profile updated", messageType = 1 });
            });

            app.MapGet("/user/photo/{username}", (string username) =>
            {
                lock (_lock)
                    return _photos.TryGetValue(username, out var bytes) ? Results.Bytes(bytes, "image/jpeg") : Results.NotFound();
            });

            app.MapGet("/location/info/division-list", () => Results.Json(new { item = Locations.Divisions() }));
            app.MapGet("/location/info/district-list/by/division-id", (int divisionId) => Results.Json(new { item = Locations.Districts(divisionId) }));
            app.MapGet("/location/info/thana-list/by/district-id", (int districtId) => Results.Json(new { item = Locations.Thanas(districtId) }));

            // The course list: the subjects an account has bought, each with its expiry date. A billing
            // stand-in: nothing is bought unless a test's own call added it.
            app.MapGet("/my/course/list", (HttpRequest request, string username) =>
            {
                var a = Bearer(request);
                if (a == null) return Refused("Unauthorized");
                if (!string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase))
                    return Results.Json(new { message = "Forbidden", messageType = 0, responseCode = 403 }, statusCode: 403);
                lock (_lock)
                {
                    var subjects = a.Purchases.Select(p => new
                    {
                        subjectId = p.SubjectId, subjectName = p.SubjectName, className = p.ClassName, classId = p.ClassId,
                        courseExpairDate = new DateTimeOffset(p.ExpiryUtc).ToUnixTimeMilliseconds().ToString(),
                        myCoursePurchaseSubjectChapterResList = new object[0]
                    }).ToArray();
                    var item = subjects.Length == 0 ? new object[0] : new object[] { new { username = a.Username, myCoursePurchaseSubjectResList = subjects } };
                    return Results.Json(new { message = subjects.Length == 0 ? "No data found" : "Success", messageType = 1, responseCode = 200, item });
                }
            });

            app.MapPost("/public/user/signup", async (HttpRequest request) =>
            {
                SignUp body;
                try { body = await JsonSerializer.DeserializeAsync<SignUp>(request.Body, new JsonSerializerOptions { IncludeFields = true }); }
                catch (JsonException) { return Results.Json(new { message = "Failed", messageType = 0 }, statusCode: 400); }
                if (body == null || string.IsNullOrWhiteSpace(body.username) || string.IsNullOrEmpty(body.password))
                    return Results.Json(new { message = "Failed", messageType = 0 }, statusCode: 400);
                lock (_lock)
                {
                    if (_accounts.ContainsKey(body.username) || _accounts.Values.Any(x => !string.IsNullOrEmpty(body.email) && x.Email == body.email))
                        return Results.Json(new { message = "User already exists", messageType = 0 });
                    _accounts[body.username] = new Account
                    {
                        Username = body.username, Password = body.password, NickName = body.nickName ?? "", Email = body.email ?? "",
                        MobileNo = body.mobileNo ?? "", UserType = body.userType, UserStatus = body.userStatus
                    };
                }
                return Results.Json(new { message = "Success", messageType = 1 });
            });

            // The leaderboard: scores kept as submitted, the best first.
            app.MapGet("/leaderboard", (HttpRequest request, int page, int size) =>
            {
                if (Bearer(request) == null) return Refused("Unauthorized");
                lock (_lock)
                {
                    var rows = _scores.OrderByDescending(s => s.score).Skip(Math.Max(0, page) * Math.Max(1, size)).Take(Math.Max(1, size))
                        .Select(s => { var a = _accounts[s.user]; return new { userName = a.NickName == "" ? a.Username : a.NickName, instituteName = a.InstituteName, image = a.Photo, score = s.score }; })
                        .ToArray();
                    return Results.Json(new { item = rows });
                }
            });

            app.MapPost("/leaderboard", async (HttpRequest request) =>
            {
                var a = Bearer(request);
                if (a == null) return Refused("Unauthorized");
                using var json = await JsonDocument.ParseAsync(request.Body);
                if (!json.RootElement.TryGetProperty("score", out var score) || !score.TryGetInt32(out int value))
                    return Results.Json(new { message = "score is required", messageType = 0 }, statusCode: 400);
                lock (_lock) _scores.Add((a.Username, value));
                return Results.Json(new { message = "Score saved", messageType = 1 });
            });
        }

        private readonly Dictionary<string, byte[]> _photos = new Dictionary<string, byte[]>();

        private sealed class SignUp
        {
            public int userType, userStatus;
            public string nickName, username, email, password, mobileNo;
        }
    }
}
