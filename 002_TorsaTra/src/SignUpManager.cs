using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

// Sign-up (create account) screen.
//
// Inspector setup:
//   fullNameInput, phoneInput, emailInput, passwordInput, confirmPasswordInput -> your 5 inputs
//   userTypeDropdown  -> TMP_Dropdown with 3 options: "Select" (index 0), "Student" (index 1), "Teacher" (index 2)
//   messageText       -> a Text label that shows success / error messages
//
// Register button setup:
//   On the Register button's OnClick(), add the listener:
//   SignUpManager -> Register()
public class SignUpManager : MonoBehaviour
{
    public TMP_InputField fullNameInput, phoneInput, emailInput, passwordInput, confirmPasswordInput;
    public TMP_Dropdown userTypeDropdown;          // Student / Teacher
    public TMP_Text messageText;                // shows "Please wait...", errors, etc.
    public GameObject Hub;
    public GameObject checkMark;
    public Color successColor = new Color32(0x22, 0xC5, 0x5E, 0xFF); // emerald green
    public Color errorColor   = new Color32(0xEF, 0x44, 0x44, 0xFF);   // red
    public Color waitColor    = new Color32(0xF5, 0x9E, 0x0B, 0xFF);   // orange
    public Utilities.TMPro_EditTextSystem loginKeyboard;

    /// <summary>
    /// Sign-up endpoint receiving the JSON body built in Register.
    /// </summary>
    const string SignupUrl = "https://api.learnapp.example/public/user/signup";
    /// <summary>
    /// Eleven digits: 01, a third digit 3 to 9, then eight more, e.g. 01712345678.
    /// </summary>
    const string BdMobilePattern = @"^01[3-9][0-9]{8}$"; // 01 + 13-19 + 8 digits = 11 total

    void OnEnable()
    {
        // Reset every field when the panel opens (e.g. after signing out)
        // so the user can register a different account without closing the app.
        
        fullNameInput.text        = "";
        phoneInput.text           = "";
        emailInput.text           = "";
        passwordInput.text        = "";
        confirmPasswordInput.text = "";
        // Index 0 is the "Select" placeholder, which Validate rejects.
        userTypeDropdown.value    = 0;   // back to "Select"
        messageText.text          = "";
        Hub.SetActive(true);
        checkMark.SetActive(false);
    }

    public  void Register()
    {
        // The on-screen keyboard is closed first so messages are not hidden behind it.
        if (loginKeyboard != null) loginKeyboard.HideKeyboard();
        
        string name     = fullNameInput.text.Trim();
        // Normalised before both validation and sending, so the server gets the bare 01 form.
        string phone    = NormalizePhone(phoneInput.text);
        string email    = emailInput.text.Trim();
        string password = passwordInput.text;
        string error = Validate(name, phone, email, password);
        if (error != null) { Show(error, errorColor); return; }
        // --- build the request body ---
        SignUpData body = new SignUpData
        {
            userType   = 1,              // fields defined by their API
            nickName   = name,
            username   = phone,
            email      = email,
            password   = password,
            mobileNo   = phone,
            userStatus = userTypeDropdown.value - 1   // 0 = "Student", 1 = "Teacher"
        };

        // The phone number is sent as both username and mobileNo.
        StartCoroutine(Send(JsonUtility.ToJson(body)));
    }
    
// Normalize a raw phone input: strip spaces & dashes, then drop a "+88" /"88" country code.
// "88-01700000000" -> "01700000000" ; "+8801700000000" / "8801700000000" -> "01700000000"
// Indian numbers have no 01… prefix, so the BD pattern rejects them.
public static string NormalizePhone(string raw)
{
    string s = Regex.Replace(raw, @"[\s-]", "");
    // The lookahead removes the country code only when 01 follows, so "8801712345678" becomes
    // "01712345678" but a bare "88" prefix elsewhere stays.
    return Regex.Replace(s, @"^\+?88(?=01)", "");
}

// Pure validation (no UI, no web call).
// Returns null when everything's valid, otherwise the error text.
// `phone` is expected to be already normalized via NormalizePhone().
string Validate(string name, string phone, string email, string password)
{
    if (name == "")       return "Please enter your full name";
    if (phone == "")      return "Please enter your phone number";
    // Checked after the empty test so a blank field gets its own message.
    if (!Regex.IsMatch(phone, BdMobilePattern)) return "Enter a valid mobile number, e.g. 01XXXXXXXXX";
    if (email == "")      return "Please enter your email";
    // Only Student (1) or Teacher (2) pass; the placeholder and any other index fail.
    int t = userTypeDropdown.value;
    if (t != 1 && t != 2) return "Please select Student or Teacher";
    if (password == "")   return "Please enter a password";
    // Confirmation is read raw, untrimmed, matching the untrimmed password.
    if (confirmPasswordInput.text == "") return "Please confirm your password";
    if (password != confirmPasswordInput.text) return "Passwords do not match";
    return null;
}
    // -------------------------------------------------------------
    IEnumerator Send(string json)
    {
        Show("Please wait...", waitColor);

        using (UnityWebRequest req = new UnityWebRequest(SignupUrl, "POST"))
        {
            req.uploadHandler   = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json));
            req.downloadHandler = new DownloadHandlerBuffer();
            req.SetRequestHeader("Content-Type", "application/json");

            yield return req.SendWebRequest();
            string reply = req.downloadHandler.text;

            Debug.Log("Signup reply " + req.responseCode + ": " + reply);

            // The API returns { "message": "Failed", ... } instead of an HTTP 400 when the
            // email/username is already registered, so inspect the body's "message" field.
            string message = "";
            // An empty or non-JSON body leaves message as "", so success then rests on the HTTP
            // result alone.
            try { message = JsonUtility.FromJson<ServerResponse>(reply).message ?? ""; }
            catch { /* body may be plain text; fall back to the HTTP status below */ }

            // Any message containing "exist", in any case, counts as a rejection even with HTTP
            // success.
            bool accepted = req.result == UnityWebRequest.Result.Success
                            && !message.ToLower().Contains("exist")
                            && message != "Failed";

            if (accepted)
            {
                Show("Registration successful!", successColor);
                Hub.SetActive(false);
                checkMark.SetActive(true);

                // Wait 3 seconds before closing
                yield return new WaitForSeconds(3f);
                
                // Hiding the panel ends this coroutine; OnEnable clears all fields when it
                // reopens.
                gameObject.SetActive(false);
            }
            else
            {
                // A server message is shown as-is unless it is empty or the bare "Failed", which
                // get a generic text.
                Show(message != "" && message != "Failed" ? message : "Registration failed", errorColor);
            }
        }
    }

    void Show(string text, Color color)
    {
        messageText.text  = text;
        messageText.color = color;
    }

    [Serializable] class SignUpData { public int userType; public int userStatus; public string nickName, username, email, password, mobileNo; }
    [Serializable] class ServerResponse { public string message; }
}
