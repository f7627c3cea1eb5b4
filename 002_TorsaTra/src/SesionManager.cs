/*
 * Keeps one persistent session watcher across scenes that repeatedly asks the user-view endpoint
 * whether the saved token still belongs to the saved username. Awake enforces a single instance
 * and subscribes to scene loads; Start reads the token, username and expiry from PlayerPrefs and
 * either sends the player straight to login or starts the check loop. The loop skips rounds while
 * a check is running, a scene is loading, or the login scene is active. It retries connection
 * errors, and on an HTTP error, a missing user or a username mismatch it wipes the stored session
 * and loads the login scene.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using UnityEngine.SceneManagement;
using System;

public class SesionManager : MonoBehaviour
{
    [SerializeField] private string userViewUrl = "https://apiservice.learning.example/user/view";
    [SerializeField] private string loginSceneName = "LoginScene";
    [SerializeField] private float checkInterval = 30f;
    [SerializeField] private int maxRetries = 3;

    private string _authToken;
    private string _username;
    private int _tokenExpiry;
    private bool _isChecking;
    private bool _isSceneLoading;

    public static SesionManager Instance { get; private set; }

    void Awake()
    {
        // Unity's Object truthiness treats a destroyed instance as false, so a stale static
        // reference does not stop a new manager from taking over.
        if (Instance && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        SceneManager.sceneLoaded += OnSceneLoaded;
    }


    void OnDestroy()
    {
        // Removing a handler that was never added, as for a duplicate destroyed in Awake, has no
        // effect on a C# event.
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    void Start()
    {

        _authToken = PlayerPrefs.GetString("SavedAuthToken", "");
        _username = PlayerPrefs.GetString("LoggedInUsername", "");
        _tokenExpiry = PlayerPrefs.GetInt("TokenExpiry", 0);

        if (string.IsNullOrEmpty(_authToken) || string.IsNullOrEmpty(_username))
        {
            RedirectToLogin();
            return;
        }

        StartCoroutine(CheckSessionValidity());
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        _isSceneLoading = false;
    }



    private IEnumerator CheckSessionValidity()
    {
        while (true)
        {
            if (_isChecking || _isSceneLoading || SceneManager.GetActiveScene().name == loginSceneName)
            {
                yield return new WaitForSeconds(checkInterval);
                continue;
            }

            // The stored expiry is compared with Time.time, seconds since the game started; with
            // the default of 0 when the key is missing, the first eligible check clears the
            // session.
            if (Time.time >= _tokenExpiry)
            {
                ClearSessionData();
                RedirectToLogin();
                yield break;
            }

            _isChecking = true;
            int retryCount = 0;

            // A connection error is retried after 5 seconds; after the third failure (maxRetries
            // 3) the round waits one interval, the loop condition ends it, and the end of the
            // round waits another interval, so the session is kept.
            while (retryCount < maxRetries)
            {
                using (UnityWebRequest webRequest = UnityWebRequest.Get(userViewUrl))
                {
                    webRequest.SetRequestHeader("Authorization", $"Bearer {_authToken}");
                    webRequest.timeout = 30;

                    yield return webRequest.SendWebRequest();

                    // Only ConnectionError is retried; other non-success results that are not
                    // ProtocolError fall through to JSON parsing below.
                    if (webRequest.result == UnityWebRequest.Result.ConnectionError)
                    {
                        retryCount++;
                        Debug.LogWarning($"Network error, retrying... ({retryCount}/{maxRetries}): {webRequest.error}");

                        if (retryCount >= maxRetries)
                        {
                            Debug.LogWarning("Max retries reached, keeping session active to avoid premature logout");
                            _isChecking = false;
                            yield return new WaitForSeconds(checkInterval);
                        }
                        else
                        {
                            yield return new WaitForSeconds(5f);
                        }
                        continue;
                    }

                    // Any HTTP error status, server errors included, is treated as an invalid
                    // session.
                    if (webRequest.result == UnityWebRequest.Result.ProtocolError)
                    {
                        Debug.LogWarning($"Session invalid: {webRequest.error}");
                        ClearSessionData();
                        RedirectToLogin();
                        yield break;
                    }

                    // ---------------- HTTP 200 → valid user ----------------
                    var response = JsonUtility.FromJson<UserViewResponse>(webRequest.downloadHandler.text);

                   
                    // The server's userName must equal the saved username exactly, with ordinal
                    // case-sensitive comparison.
                    if (response == null || response.item == null || (response.item.userName != _username))
                    {
                        Debug.LogWarning($"Session invalid: User mismatch or no user data (saved '{_username}', server userName '{response?.item?.userName}', mobileNo '{response?.item?.mobileNo}')", this);
                        ClearSessionData();
                        RedirectToLogin();
                        yield break;
                    }

                    retryCount = 0;
                    // Leaves the retry loop after the first successful response.
                    break;
                }
            }

            _isChecking = false;
            yield return new WaitForSeconds(checkInterval);
        }
    }

    private void ClearSessionData()
    {
        PlayerPrefs.DeleteKey("SavedAuthToken");
        PlayerPrefs.DeleteKey("TokenExpiry");
        PlayerPrefs.DeleteKey("LoggedInUsername");
        // Also drops the purchase list that PurchaseSync.Store writes, so the next account starts
        // without it.
        PlayerPrefs.DeleteKey("PurchasedSubjects");
        // Leaves a SessionExpired flag of 1 after the session keys are gone.
        PlayerPrefs.SetInt("SessionExpired", 1);
        PlayerPrefs.Save();

        // Leaving the signed-in state: drop the photo fetched for the
        // account that just failed the session check.
        Profiles.AvatarStore.Clear();
    }

    private void RedirectToLogin()
    {
        // Single-mode load replaces the open scenes; this manager survives because of
        // DontDestroyOnLoad.
        SceneManager.LoadScene(loginSceneName);
    }

    // ---------------- Response Classes ----------------
    [Serializable]
    public class UserViewResponse
    {
        /// <summary>
        /// Field names must match the JSON keys, because JsonUtility maps by name.
        /// </summary>
        public string message;
        public int messageType;
        public int responseCode;
        public UserItem item;
    }

    [Serializable]
    public class UserItem
    {
        public int instituteId;
        public string userName;
        public string nickName;
        public string mobileNo;
        public string email;
        public int userType;
        public string userPhoto;
        public string[] roleList;
        public int userStatus;
        public string address;
        public int thanaId;
        public int districtId;
        public int? divisionId;
        public string thanaName;
        public string districtName;
        public string divisionName;
        public string instituteName;
        public string userInstituteName;
        /// <summary>
        /// Computed on read rather than parsed; a user counts as a teacher only when userType is 2.
        /// </summary>
        public bool IsTeacher => userType == 2;
    }
}
