// Stand-in for UnityEngine (core module): Application and Screen. OpenURL prints the address; the
// screen is a fixed 1920x1080 landscape display.
using System;
using System.IO;
using UnityStandIn;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { English = 10, Unknown = 43 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        public static bool isFocused => true;
        public static bool isBatchMode => false;
        /// <summary>
        /// Always LinuxPlayer, whatever the host is; Unity reports the platform that is actually
        /// running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;
        public static string version => "1.0";
        public static string productName => "Program";
        public static string companyName => "Program";
        public static string identifier => "com.program.app";
        public static string unityVersion => "6000.0";
        public static string dataPath => Path.Combine(Directory.GetCurrentDirectory(), "Data");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string temporaryCachePath => Path.GetTempPath();
        public static string persistentDataPath
        {
            get
            {
                // Read from the UNITY_PERSISTENT_DATA environment variable, or else a folder under
                // the system temp path, and created on each read; Unity builds a per-platform
                // folder from the company and product names.
                var dir = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA") ?? Path.Combine(Path.GetTempPath(), "program-persistent");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;
        public static event Action lowMemory;
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }

        // A new player starts with no handlers and no quit asked for.
        internal static void ResetState()
        {
            quitting = null; wantsToQuit = null; focusChanged = null; lowMemory = null;
            logMessageReceived = null; logMessageReceivedThreaded = null;
            QuitRequested = false; targetFrameRate = -1;
            Screen.SetResolution(1920, 1080, true);
        }

        /// <summary>True once a script asked to quit; the Player stops there.</summary>
        public static bool QuitRequested { get; internal set; }
        public static void Quit() => Quit(0);
        /// <summary>
        /// Prints, raises quitting and sets QuitRequested, but never asks the wantsToQuit handlers;
        /// in Unity, any of those handlers returning false cancels the quit.
        /// </summary>
        public static void Quit(int exitCode)
        {
            Engine.Output?.Invoke("[Application.Quit] " + exitCode);
            quitting?.Invoke();
            QuitRequested = true;
        }

        public static void OpenURL(string url) => Engine.Output?.Invoke("[Application.OpenURL] " + url);
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public RefreshRate refreshRateRatio => new RefreshRate { numerator = (uint)refreshRate, denominator = 1 };
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;
        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
    }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi => 96f;
        public static bool fullScreen { get; set; } = true;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static Resolution[] resolutions => new[] { currentResolution };
        /// <summary>
        /// Width and height change at once in this stub; Unity applies a resolution change only
        /// after the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
        public static void SetResolution(int width, int height, FullScreenMode mode) { Screen.width = width; Screen.height = height; fullScreenMode = mode; }
    }
}
