/*
 * Runs a Unity login panel. It checks the typed username, then uses a coroutine to post a
 * password-grant token request. On success it saves the returned token and expiry in PlayerPrefs
 * and loads the configured scene. Start wires the password-visibility icon and the remember
 * toggle, then pre-fills any saved credentials. OnLoginButtonClicked locks the button and shows
 * the progress circle before Login runs, and Login restores both at the end of each attempt.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;
using UnityEngine.SceneManagement;
using System.Text.RegularExpressions;
using System.Collections;
using UnityEngine.Serialization;

namespace Script.LoginFolder
{
    public class PhysicServer : MonoBehaviour
    {
        [SerializeField] private TMP_InputField username;
        [SerializeField] private TMP_InputField password;
        [SerializeField] private TextMeshProUGUI errorMessage;
        [SerializeField] private GameObject progressCircle;
        [SerializeField] private Button loginButton;
        [SerializeField] private Button iconButton;
        [SerializeField] private Toggle rememberPasswordToggle;
        [FormerlySerializedAs("url")] [SerializeField] private string loginUrl;
        [SerializeField] private string sceneName;
        
        private string _authToken;
        private int _tokenExpiry;
        private WWWForm _form;
        private bool _isPasswordVisible;
        
        private const string AuthorizationHeader = "YOUR_BASIC_AUTH_CREDENTIALS";
        private const string ClientId = "YOUR_CLIENT_ID";
        private const string GrantType = "password";

        private void Start()
        {
            iconButton.onClick.AddListener(TogglePasswordVisibility);
            rememberPasswordToggle.onValueChanged.AddListener(OnRememberPasswordToggleChanged);
            
            LoadCredentials();
        }

        public void OnLoginButtonClicked()
        {
            // Validation runs before any network work, so an invalid entry only sets the error
            // text and leaves the button enabled.
            if (IsUsernameValid(username.text))
            {
                loginButton.interactable = false;
                progressCircle.SetActive(true);
                StartCoroutine(Login());
            }
            else
            {
                errorMessage.text = "Please enter a valid phone number or Gmail address";
            }
        }

        private static bool IsUsernameValid(string input)
        {
            return Regex.IsMatch(input, @"^\d{11}$") || Regex.IsMatch(input, @"^[a-zA-Z0-9._%+-]+@gmail\.com$");
        }

        private IEnumerator Login()
        {
            Debug.Log("Starting login process...");
            using (UnityWebRequest www = new UnityWebRequest(loginUrl, "POST"))
            {
                _form = new WWWForm();
                _form.AddField("username", username.text);
                // The password is sent under the field name held in GrantType, which is
                // "password".
                _form.AddField(GrantType, password.text);
                _form.AddField("grant_type", GrantType);
                _form.AddField("client_id", ClientId);
                
                // WWWForm data for text-only fields is URL-encoded, matching the Content-Type
                // header set below.
                www.uploadHandler = new UploadHandlerRaw(_form.data);
                www.downloadHandler = new DownloadHandlerBuffer();
                
                // হেডারে বেস-৬৪ এনকোডেড স্ট্রিং পাঠানো হচ্ছে
                www.SetRequestHeader("Authorization", $"Basic {AuthorizationHeader}");
                www.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
                
                yield return www.SendWebRequest();

                if (www.result == UnityWebRequest.Result.ConnectionError ||
                    www.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError("Login error: " + www.error);
                    errorMessage.text = "Error: " + www.error;
                }
                else
                {
                    // JsonUtility fills fields by name, so a body without access_token leaves it
                    // null and is reported as invalid credentials.
                    TokenResponse responseObj = JsonUtility.FromJson<TokenResponse>(www.downloadHandler.text);
                    
                    if (responseObj != null && responseObj.access_token != null)
                    {
                        _authToken = responseObj.access_token;
                        // Expiry is measured on the Time.time clock, in seconds since the app
                        // started, not wall-clock time. For example, Time.time 12.7 and expires_in
                        // 3600 give 12 + 3600 = 3612.
                        _tokenExpiry = Mathf.FloorToInt(Time.time) + responseObj.expires_in;
                        
                        PlayerPrefs.SetString("SavedAuthToken", _authToken);
                        PlayerPrefs.SetInt("TokenExpiry", _tokenExpiry);
                        PlayerPrefs.Save();

                        // Credentials are saved or cleared only after a token arrives, so a failed
                        // attempt never changes what was remembered.
                        if (rememberPasswordToggle.isOn)
                        {
                            SaveCredentials(username.text, password.text);
                        }
                        else
                        {
                            ClearCredentials();
                        }

                        SceneManager.LoadScene(sceneName);
                    }
                    else
                    {
                        Debug.LogError("Invalid username or password");
                        errorMessage.text = "Invalid username or password";
                    }
                }
                
                // Runs after every outcome, including after the scene load has been requested,
                // since LoadScene completes on a later frame.
                loginButton.interactable = true;
                progressCircle.SetActive(false);
            }
        }

        /// <summary>
        /// JsonUtility needs the Serializable attribute and public fields whose names match the
        /// JSON keys.
        /// </summary>
        [System.Serializable]
        public class TokenResponse
        {
            public string access_token;
            public int expires_in;
        }

        private void TogglePasswordVisibility()
        {
            _isPasswordVisible = !_isPasswordVisible;
            // Changing contentType alone does not redraw the existing text. ForceLabelUpdate
            // re-renders it masked or plain.
            password.contentType = _isPasswordVisible ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Password;
            password.ForceLabelUpdate();
        }

        private void OnRememberPasswordToggleChanged(bool isOn)
        {
            // Changes only the toggle's tint. What is saved is decided by isOn at login time.
            rememberPasswordToggle.targetGraphic.color = isOn ? Color.green : Color.white;
        }

        private static void SaveCredentials(string user, string pass)
        {
            PlayerPrefs.SetString("SavedUsername", user);
            PlayerPrefs.SetString("SavedPassword", pass);
            PlayerPrefs.Save();
        }

        private void LoadCredentials()
        {
            // Both keys must exist. Turning the toggle on keeps the next successful login saving
            // credentials again.
            if (PlayerPrefs.HasKey("SavedUsername") && PlayerPrefs.HasKey("SavedPassword"))
            {
                username.text = PlayerPrefs.GetString("SavedUsername");
                password.text = PlayerPrefs.GetString("SavedPassword");
                rememberPasswordToggle.isOn = true;
            }
        }

        private static void ClearCredentials()
        {
            PlayerPrefs.DeleteKey("SavedUsername");
            PlayerPrefs.DeleteKey("SavedPassword");
        }
    }
}
