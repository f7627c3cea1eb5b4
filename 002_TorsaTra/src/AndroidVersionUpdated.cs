/*
 * Holds the scene references for an update prompt (panels, message label, update and later
 * buttons, a click blocker) and a JSON address. Alongside it, VersionInfo is a serializable record
 * of the latest and minimum versions, store link, force flag and message.
 */
using System.Net.Http;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class AndroidVersionUpdated : MonoBehaviour
{
    public GameObject updatePanel;
    public TMP_Text messageText;
    public Button updateButton;
    public Button laterButton;
    public GameObject progressPanel;
    public GameObject updateContentPanel;
    public GameObject clickBlockerPanel; // Update Panel er baire click blocker

    public bool testInEditor;

    private string _playStoreUrl;

    public string jsonUrl = "https://storage.example/swift/v1/AUTH_PLACEHOLDER/versioncontrol/AndroidVersion.json";
}

[System.Serializable]
public class VersionInfo
{
    public string latestVersion;
    public string minRequiredVersion;
    public string playStoreUrl;
    public bool forceUpdate;
    public string updateMessage;
}
