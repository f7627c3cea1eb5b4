using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Script.LoginFolder
{
    /// <summary>
    /// Registers this device for the account that signs in. Server.cs awaits it during sign-in when one
    /// is in the scene; a refusal stops the sign-in with the API's reason, or Server's own message where it gives none.
    /// </summary>
    public class DeviceRestriction : MonoBehaviour
    {
        [SerializeField] private string registerUrl;

        public static DeviceRestriction Instance { get; private set; }

        private void Awake() => Instance = this;

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        public async Task<(bool success, string message)> RegisterDeviceAsync(string authToken, string username)
        {
            var form = new WWWForm();
            form.AddField("username", username);
            form.AddField("deviceId", SystemInfo.deviceUniqueIdentifier);
            using (var www = UnityWebRequest.Post(registerUrl, form))
            {
                www.SetRequestHeader("Authorization", "Bearer " + authToken);
                www.timeout = Server.RequestTimeoutSeconds;
                var operation = www.SendWebRequest();
                while (!operation.isDone) await Task.Yield();

                if (www.result == UnityWebRequest.Result.Success) return (true, "");
                if (www.result == UnityWebRequest.Result.ConnectionError) return (false, Server.NoConnectionMessage);
                // The API's own reason ("This account is in use on another device"), which Server shows; a body
                // that holds none leaves "" for Server's own message.
                try { return (false, JsonUtility.FromJson<Refusal>(www.downloadHandler.text)?.message ?? ""); }
                catch (System.ArgumentException) { return (false, ""); }
            }
        }

        [System.Serializable]
        private class Refusal
        {
            public string message;
        }
    }
}
