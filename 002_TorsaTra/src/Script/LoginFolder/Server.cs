using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Serialization;
using TMPro;
using Greetings;
using Profiles;
using Utilities;

namespace Script.LoginFolder
{
    /// <summary>
    /// Sign-in panel. It runs the full login chain and can be driven either by its own buttons or
    /// by an external view through the public methods.
    /// </summary>
    public class Server : MonoBehaviour
    {
        [SerializeField] private TMP_InputField username;
        [SerializeField] private TMP_InputField password;
        [SerializeField] private TextMeshProUGUI errorMessage;
        [SerializeField] private Button signInBtn, signUpBtn, passwordVisibilityBtn;
        [SerializeField] private Button forgotBtn;
        [SerializeField] private Sprite showIcon, hideIcon;
        [SerializeField] private Toggle rememberPasswordToggle;
        [SerializeField] private string website, forgotWebsitePage;
        
        // MyCourse/List API Endpoints
        [SerializeField] private string loginUrl;
        [SerializeField] private string courseListUrl = "https://apiservice.example/my/course/list?username=";
        [SerializeField] private string userViewUrl = "https://apiservice.example/user/view";
        [SerializeField] private string sceneName;

        [Tooltip("Artificial delay (seconds) after Sign In is pressed, before the actual login request starts. Keeps the login-process video visible for a minimum time even when the network responds quickly. 0 = no delay.")]
        [SerializeField] private float delayAfterSignInPressed;

        private string _authToken;
        private int _tokenExpiry;
        private WWWForm _form;
        private bool _isPasswordVisible;
        private bool _isLoggingIn;
        private bool _initialized;
        private string _deviceId;

        [Header("New View System (testing)")]
        [Tooltip("When enabled, this Server stops attaching its own button listeners directly and expects a LoginPanelView on this same panel to drive them instead, via the public Trigger*/Open* methods below. Credential autofill and the UI reset in InitializeUI() still run unconditionally either way. Leave off (default) for today's unchanged behavior.")]
        [SerializeField] private bool useExternalView;

        public static Server Instance { get; private set; }
        public bool UseExternalView => useExternalView;
        public bool IsSigningIn => _isLoggingIn;

        private const string AuthorizationHeader = "YOUR_BASIC_AUTH_CREDENTIALS";
        private const string ClientId = "YOUR_CLIENT_ID";
        private const string GrantType = "password";

        // Network timeout (seconds) for the login and course list requests below.
        public const int RequestTimeoutSeconds = 30;

        // User-facing messages for a failed login request: no connection vs. server-side trouble.
        public const string NoConnectionMessage = "Can't reach the server. Check your connection and try again.";
        public const string ServerProblemMessage = "Server problem, please try again in a moment.";
        // Shown for a wrong username/password.
        private const string WrongCredentialsMessage = "Invalid username or password.";

        public event System.Action<string> OnErrorOccurred;
        
        [Serializable]
        public class TokenResponse
        {
            public string access_token;
            public int expires_in;
        }

        [Serializable]
        public class CourseListResponse
        {
            public string message;
            public int messageType;
            public int responseCode;
            public CourseItem[] item;
        }

        [Serializable]
        public class CourseItem
        {
            public string username;
            public Subject[] myCoursePurchaseSubjectResList;
        }

        [Serializable]
        public class Subject
        {
            public int subjectId;
            public string subjectName;
            public string className;
            public string classId;
            public string courseExpairDate;
            public Chapter[] myCoursePurchaseSubjectChapterResList;
        }

        [Serializable]
        public class Chapter
        {
            public int chapterId;
            public string chapterName;
            public int serial;
            public string fileUrl;
        }

        private void Awake()
        {
            // Each Awake overwrites Instance, so the most recently awakened Server wins. Instance
            // is never cleared.
            Instance = this;
        }

        private void Start()
        {
            // InitializeUI() runs only once from here.
            if (_initialized) return;
            _initialized = true;
            InitializeUI();
        }

        private void InitializeUI()
        {
            // Skipped when an external view drives this panel instead -- otherwise the
            // RemoveAllListeners() calls would undo whatever that view attached.
            if (!useExternalView)
            {
                passwordVisibilityBtn?.onClick.RemoveAllListeners();
                rememberPasswordToggle?.onValueChanged.RemoveAllListeners();
                forgotBtn?.onClick.RemoveAllListeners();
                signInBtn?.onClick.RemoveAllListeners();

                passwordVisibilityBtn?.onClick.AddListener(TogglePasswordVisibility);
                rememberPasswordToggle?.onValueChanged.AddListener(OnRememberPasswordToggleChanged);
                forgotBtn?.onClick.AddListener(() => Application.OpenURL(forgotWebsitePage));
                signInBtn?.onClick.AddListener(OnSignInButtonClicked);

                // Unlike the null-conditional calls above, these lines require signInBtn and
                // errorMessage to be assigned.
                signInBtn.interactable = true;
                // Reset error message on load
                errorMessage.text = "";
            }

            // Runs in both modes. When nothing is saved, the fields are blanked and the toggle is
            // turned off.
            LoadCredentials();
        }

        // Each reactivation of the panel starts from a clean UI state.
        private void OnEnable()
        {
            // Skipped when an external view drives this panel instead.
            if (!useExternalView)
            {
                signInBtn.interactable = true;
                // Reset error message when panel is reopened
                errorMessage.text = "";
            }
        }

        /// <summary>
        /// Returns the phone number / password previously saved by the "Remember Password"
        /// toggle, or empty strings when nothing is saved, so an external view can pre-fill
        /// its own UI without duplicating these key names.
        /// </summary>
        public (string user, string password, bool remember) GetSavedCredentials()
        {
            // Both keys must exist. A lone username or password counts as nothing saved.
            if (PlayerPrefs.HasKey("SavedUsername") && PlayerPrefs.HasKey("SavedPassword"))
                return (PlayerPrefs.GetString("SavedUsername"), PlayerPrefs.GetString("SavedPassword"), true);
            return ("", "", false);
        }

        public void OpenForgotPasswordPage() => Application.OpenURL(forgotWebsitePage);

        // The panel's own Sign In button. A second click while a sign-in is already running
        // is ignored; the button is also disabled for the duration.
        private void OnSignInButtonClicked()
        {
            if (_isLoggingIn) return;
            signInBtn.interactable = false;
            errorMessage.text = "";
            // The task is discarded. Its continuation re-enables the button and shows the failure
            // message.
            _ = SignInFromButtonAsync();
        }

        private async Task SignInFromButtonAsync()
        {
            var (success, message) = await RequestSignInAsync(username.text, password.text, rememberPasswordToggle.isOn);
            if (!success) errorMessage.text = message;
            signInBtn.interactable = true;
        }

        /// <summary>
        /// Sign-in used both by this component's own button (via
        /// <see cref="OnSignInButtonClicked"/>) and by an external view. Returns success plus a
        /// user-facing message (an error string on failure, e.g. "Please enter your password")
        /// rather than mutating this component's errorMessage field directly.
        /// </summary>
        public async Task<(bool success, string message)> RequestSignInAsync(string usernameText,
            string passwordText, bool rememberMe)
        {
            // Guard against two overlapping calls.
            if (_isLoggingIn) return (false, "A sign-in attempt is already in progress.");

            // Set before the first await and reset in the finally block on every path, including
            // exceptions.
            _isLoggingIn = true;
            // Skipped when an external view drives this panel instead -- it renders its own
            // loading state around this same call.
            if (!useExternalView) LoadingVisualController.Instance?.Show();

            try
            {
                var result = await RunLoginFlowAsync(usernameText, passwordText, rememberMe);
                // On failure, report the error and bring the login form back instead of the
                // login-process video.
                if (!result.success)
                {
                    OnErrorOccurred?.Invoke(result.message);
                    // This also runs for validation failures, which return before ShowLoginProcess
                    // was ever called.
                    LoginMenuVideoController.Instance?.ShowBeforeLogin();
                }
                return result;
            }
            finally
            {
                _isLoggingIn = false;
                if (!useExternalView) LoadingVisualController.Instance?.Hide();
            }
        }

        /// <summary>
        /// The login chain: validation, token request, device registration, profile and
        /// course list, then saving state and loading the next scene.
        /// </summary>
        private async Task<(bool success, string message)> RunLoginFlowAsync(string usernameText,
            string passwordText, bool rememberMe)
        {
            try
            {
                // Normalized first, so validation, the requests and the saved username all use the
                // normalized form.
                usernameText = NormalizeUsername(usernameText);

                string validationError = ValidateInput(usernameText, passwordText);
                if (validationError != null)
                    return (false, validationError);

                LoginMenuVideoController.Instance?.ShowLoginProcess();

                // Seconds are converted to milliseconds, so 1.5 becomes a 1500 ms wait.
                if (delayAfterSignInPressed > 0)
                    await Task.Delay(Mathf.RoundToInt(delayAfterSignInPressed * 1000));

                var (loggedIn, loginMessage) = await LoginAsync(usernameText, passwordText);
                if (!loggedIn)
                    return (false, loginMessage);

                // The profile request runs while the device is being registered.
                Task<(string userName, string nickName, bool isTeacher, string imagePath)> profileTask
                    = FetchProfileAsync();

                // With no DeviceRestriction present, registration is skipped and login continues.
                if (DeviceRestriction.Instance != null)
                {
                    var (deviceIdOk, deviceIdMessage) = await DeviceRestriction.Instance
                        .RegisterDeviceAsync(_authToken, usernameText);
                    if (!deviceIdOk)
                        return (false, string.IsNullOrWhiteSpace(deviceIdMessage)
                            ? "This device could not be verified. Please try again." : deviceIdMessage);
                }

                var profile = await profileTask;

                AvatarStore.Prefetch(profile.imagePath);

                // The profile name can arrive blank -- the username signed in with then
                // identifies the account.
                string accountName = string.IsNullOrEmpty(profile.userName) ? usernameText : profile.userName;
                // The course list is keyed by the profile name when present, otherwise by the
                // typed username.
                var (courseOk, courseMessage) = await FetchCourseListAsync(accountName);

                if (!courseOk)
                    return (false, courseMessage);

                // Save credentials after entry
                if (rememberMe)
                {
                    SaveCredentials(usernameText, passwordText);
                }
                else
                {
                    ClearCredentials();
                }

                // Update UI Text Fields and Proceed to Next Scene
                await Task.Delay(100);

                // TokenExpiry is written only here. It falls back to one hour when the computed
                // expiry is not positive: at Time.time 0.4 with expires_in 0, the expiry truncates
                // to 0, so (int)(0.4 + 3600) = 3600 is stored.
                PlayerPrefs.SetString("SavedAuthToken", _authToken);
                PlayerPrefs.SetString("LoggedInUsername", accountName);
                PlayerPrefs.SetInt("TokenExpiry", _tokenExpiry > 0 ? _tokenExpiry : (int)(Time.time + 3600));
                PlayerPrefs.Save();
                // Checked after the token and credentials are already saved, so a missing scene
                // name leaves them stored.
                if (string.IsNullOrEmpty(sceneName))
                {
                    Debug.LogError("Scene name is not set in Server script!");
                    return (false, "Scene name is not configured.");
                }

                // Switch to landscape for the next scene, passing whether the layout already is.
                GlobalOrientationController.EnterLandscape(
                    ResponsiveLayoutSwitcher.CurrentIsLandscape == true);

                // With an external view, the loader is shown for the final wait. The finally block
                // in RequestSignInAsync does not hide it in that mode.
                if (useExternalView) LoadingVisualController.Instance?.Show();

                // Let the login-process video finish before the scene changes.
                if (LoginMenuVideoController.Instance != null)
                    await LoginMenuVideoController.Instance.FinishLoginProcessAndWaitAsync();

                // The greeting is only queued when a nickname is known.
                if (profile.nickName != "")
                    LoginGreeting.Queue(sceneName, profile.nickName, profile.isTeacher);

                SceneManager.LoadScene(sceneName);

                return (true, "Login successful");
            }
            catch (Exception ex)
            {
                // Any exception in the chain becomes one generic message. Its details go only to
                // the log.
                Debug.LogException(ex, this);
                return (false, "Something went wrong. Please try again.");
            }
        }

        private async Task<(bool success, string message)> LoginAsync(string usernameText, string passwordText)
        {
            // Check internet reachability first.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                return (false, "No internet connection.");
            }

            using (UnityWebRequest www = new UnityWebRequest(loginUrl, "POST"))
            {
                var form = new WWWForm();
                form.AddField("username", usernameText);
                // The password is sent under GrantType's value, as in the field above.
                form.AddField(GrantType, passwordText);
                form.AddField("grant_type", GrantType);// Standard OAuth field
                form.AddField("client_id", ClientId);

                www.uploadHandler = new UploadHandlerRaw(form.data);
                www.downloadHandler = new DownloadHandlerBuffer();

                // The timeout keeps a stalled network from leaving this await hanging forever.
                www.SetRequestHeader("Authorization", $"Basic {AuthorizationHeader}");
                www.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
                www.timeout = RequestTimeoutSeconds;
                var operation = www.SendWebRequest();
                while (!operation.isDone) await Task.Yield();

                if (www.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogWarning(
                        $"Login request failed for '{usernameText}': {www.result}, HTTP {www.responseCode}, {www.error}\n{www.downloadHandler.text}", this);
                    if (www.result == UnityWebRequest.Result.ConnectionError)
                        return (false, NoConnectionMessage);
                    long statusCode = www.responseCode;
                    // Any 4xx code, such as 400 or 401, is treated as wrong credentials. Every
                    // other failure, including a data-processing error, gets the server-problem
                    // message.
                    if (statusCode >= 400 && statusCode < 500)
                        return (false, WrongCredentialsMessage);
                    return (false, ServerProblemMessage);
                }

                var tokenResponse = JsonUtility.FromJson<TokenResponse>(www.downloadHandler.text);
                if (tokenResponse == null || tokenResponse.access_token == null)
                {
                    return (false, WrongCredentialsMessage);
                }

                _authToken = tokenResponse.access_token;
                // The token is persisted now, before device registration and the course list
                // succeed. A later failure leaves it saved.
                PlayerPrefs.SetString("SavedAuthToken", _authToken);
                // Track expiry: store UTC-ish "Time.time + expires_in"
                _tokenExpiry = (int)(Time.time + tokenResponse.expires_in);
                PlayerPrefs.Save();
                return (true, "Login successful");
            }
        }

        /// <summary>
        /// Best-effort read of the signed-in account's /user/view profile. Returns empty
        /// values rather than surfacing a message when anything goes wrong.
        /// </summary>
        private async Task<(string userName, string nickName, bool isTeacher, string imagePath)> FetchProfileAsync()
        {
            try
            {
                using (UnityWebRequest www = UnityWebRequest.Get(userViewUrl))
                {
                    www.SetRequestHeader("Authorization", "Bearer " + _authToken);
                    // Short by design (vs the 30s used elsewhere) -- bounds how long the login
                    // flow can wait on a best-effort call that's allowed to come back empty.
                    www.timeout = 4;
                    var operation = www.SendWebRequest();
                    while (!operation.isDone) await Task.Yield();

                    if (www.result != UnityWebRequest.Result.Success)
                        return ("", "", false, "");

                    // A null response or missing item yields the same empty result as a failed
                    // request.
                    var response = JsonUtility.FromJson<SesionManager.UserViewResponse>(www.downloadHandler.text);
                    var user = response?.item;
                    if (user == null)
                        return ("", "", false, "");
                    string nickName = (user.nickName ?? "").Trim();
                    Debug.Log($"[Greeting] /user/view gave userType {user.userType}, name {(nickName == "" ? "missing" : "found")}.", this);
                    // Every returned string is trimmed and non-null, so callers compare against ""
                    // rather than null.
                    return ((user.userName ?? "").Trim(), nickName, user.IsTeacher, (user.userPhoto ?? "").Trim());
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[Greeting] Could not read the user's profile: " + ex.Message, this);
                return ("", "", false, "");
            }
        }

        private async Task<(bool success, string message)> FetchCourseListAsync(string usernameText)
        {
            // Append username parameter
            string url = courseListUrl + UnityWebRequest.EscapeURL(usernameText);

            using (UnityWebRequest www = UnityWebRequest.Get(url))
            {
                // Token-based authentication: Send Authorization: Bearer {authToken} header
                www.SetRequestHeader("Authorization", "Bearer " + _authToken);
                www.timeout = RequestTimeoutSeconds;

                var operation = www.SendWebRequest();
                while (!operation.isDone) await Task.Yield();

                // A data-processing error is not caught here and goes on to parsing.
                if (www.result == UnityWebRequest.Result.ConnectionError ||
                    www.result == UnityWebRequest.Result.ProtocolError)
                {
                    return (false, "Couldn't load your courses. Check your connection and try again.");
                }

                var responseObj = JsonUtility.FromJson<CourseListResponse>(www.downloadHandler.text);

                // Recorded before the item check, together with the response's Date header.
                SubscriptionState.Record(responseObj, www.GetResponseHeader("Date"));

                // Only the first item's subjects are stored. Subject ids 3 and 7 are saved as
                // "3,7".
                if (responseObj is { item: { Length: > 0 } })
                {
                    var subjects = Array.ConvertAll(responseObj.item[0].myCoursePurchaseSubjectResList, subject => subject.subjectId.ToString());
                    string concatenatedSubjects = string.Join(",", subjects);
                    PlayerPrefs.SetString("PurchasedSubjects", concatenatedSubjects);
                    PlayerPrefs.Save();
                    return (true, "Courses loaded");
                }

                // An empty or missing item list still counts as success, with no purchased
                // subjects.
                PlayerPrefs.SetString("PurchasedSubjects", "");
                PlayerPrefs.Save();
                return (true, "No courses found.");
            }
        }

        private void TogglePasswordVisibility()
        {
            _isPasswordVisible = !_isPasswordVisible;
            password.contentType = _isPasswordVisible ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Password;
            password.ForceLabelUpdate();
            passwordVisibilityBtn.image.sprite = _isPasswordVisible ? showIcon : hideIcon;
        }

        private void OnRememberPasswordToggleChanged(bool isOn)
        {
        }

        private static void SaveCredentials(string user, string pass)
        {
            PlayerPrefs.SetString("SavedUsername", user);
            PlayerPrefs.SetString("SavedPassword", pass);
            PlayerPrefs.Save();
        }

        private void LoadCredentials()
        {
            var (savedUser, savedPass, savedRemember) = GetSavedCredentials();
            // When nothing is saved, the inputs are cleared rather than left as they were.
            username.text = savedUser;
            password.text = savedPass;
            rememberPasswordToggle.isOn = savedRemember;
        }

        private static void ClearCredentials()
        {
            PlayerPrefs.DeleteKey("SavedUsername");
            PlayerPrefs.DeleteKey("SavedPassword");
        }

        /// <summary>
        /// Normalizes what the user typed before validation/login: phone numbers go through
        /// SignUpManager.NormalizePhone, e-mail addresses are trimmed.
        /// </summary>
        private static string NormalizeUsername(string input)
        {
            // Any input without '@' is treated as a phone number.
            if (!input.Contains('@'))
                return SignUpManager.NormalizePhone(input);
            return input.Trim();
        }

        /// <summary>
        /// Null on success, error string otherwise.
        /// </summary>
        private static string ValidateInput(string usernameText, string passwordText)
        {
            // Empty input gets its own prompt rather than the format message.
            if (usernameText == "") return "Please enter your phone number or Gmail address";
            if (!IsUsernameValid(usernameText))
                return "Enter a valid 11-digit mobile number (01XXXXXXXXX) or a Gmail address";
            // A password is only checked for being blank; it is passed on untrimmed.
            if (string.IsNullOrWhiteSpace(passwordText))
                return "Please enter your password";
            return null;
        }

        private static bool IsUsernameValid(string input) =>
            Regex.IsMatch(input, @"^\d{11}$") || Regex.IsMatch(input, @"^[a-zA-Z0-9._%+-]+@gmail\.com$");
    }
}
