using System;
using UnityEngine;
using UnityEngine.LowLevel;

/// <summary>
/// Desktop frame cap: when neither VSync nor a target frame rate is set, VSync is turned on with
/// an interval that keeps the frame rate near 60 Hz on high-refresh displays.
/// </summary>
public class DesktopFrameCap : MonoBehaviour
{
    private const float CheckInterval = 1f;
    private float _nextCheck;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Bootstrap()
    {
        // A hidden GameObject kept across scene loads re-checks the setting.
        var carrier = new GameObject("DesktopFrameCap") { hideFlags = HideFlags.HideInHierarchy };
        DontDestroyOnLoad(carrier);
        carrier.AddComponent<DesktopFrameCap>();
        Apply();
    }

    private static int VSyncForDisplay()
    {
        var refreshRate = Screen.currentResolution.refreshRateRatio.value;
        // Displays up to 75 Hz run one frame per refresh; faster ones divide toward 60, for
        // example 144 Hz gives 2 (72 fps) and 240 Hz gives 4.
        if (refreshRate <= 75d) return 1;
        return Mathf.Clamp((int)Math.Round(refreshRate / 60d), 1, 4);
    }

    private static void Apply()
    {
        // A VSync count or target frame rate set by anything else is left as it is.
        if (QualitySettings.vSyncCount == 0 && Application.targetFrameRate <= 0)
            QualitySettings.vSyncCount = VSyncForDisplay();
    }

    private void Update()
    {
        // Reacts to a setting changed mid-session, checked at a fixed slower rate.
        if (Time.unscaledTime < _nextCheck) return;
        _nextCheck = Time.unscaledTime + CheckInterval;
        Apply();
    }
}
