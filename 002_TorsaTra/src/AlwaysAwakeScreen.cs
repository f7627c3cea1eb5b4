/*
 * Keeps the device screen from sleeping while the app runs, and restores the system sleep setting
 * when the app quits.
 */
using UnityEngine;

public class AlwaysAwakeScreen : MonoBehaviour
{
    private static AlwaysAwakeScreen _instance;

    private void Awake()
    {
        // A later copy destroys itself, so only the first instance stays across scene loads.
        if (_instance)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
        DontDestroyOnLoad(gameObject);

        Screen.sleepTimeout = SleepTimeout.NeverSleep; // always awake  
    }

    // ✨ restore system setting when app close
    private void OnApplicationQuit()
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }
}
