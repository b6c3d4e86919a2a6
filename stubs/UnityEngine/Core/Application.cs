// Stand-in for UnityEngine.Application, Screen, QualitySettings and related enums; paths come from environment variables.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16,
        WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32, Stadia = 34,
        GameCoreXboxSeries = 36, GameCoreXboxOne = 37, PS5 = 38
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French,
        German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese,
        Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
        ChineseTraditional, Hindi, Unknown, Hungarian = 18
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ApplicationInstallMode { Unknown, Store, DeveloperBuild, Adhoc, Enterprise, Editor }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;

        public static string LastOpenedURL { get; private set; }
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isBatchMode => true;
        public static bool isMobilePlatform => false;
        public static bool isConsolePlatform => false;
        public static bool isFocused { get; set; } = true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string version => Env("UNITY_VERSION", "1.0");
        public static string unityVersion => "6000.0.0f1";
        public static string productName => Env("UNITY_PRODUCT_NAME", "Game");
        public static string companyName => Env("UNITY_COMPANY_NAME", "DefaultCompany");
        public static string identifier => "com." + companyName + "." + productName;
        public static string buildGUID => "";
        public static bool genuine => true;

        public static string persistentDataPath => Dir(Env("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "unity-standin", companyName, productName)));
        public static string dataPath => Env("UNITY_DATA_PATH", AppContext.BaseDirectory.TrimEnd('/', '\\'));
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string temporaryCachePath => Dir(Path.Combine(Path.GetTempPath(), "unity-standin-cache", productName));
        public static string consoleLogPath => "";

        private static string Env(string name, string fallback) { var v = Environment.GetEnvironmentVariable(name); return string.IsNullOrEmpty(v) ? fallback : v; }
        private static string Dir(string p) { try { Directory.CreateDirectory(p); } catch (Exception) { } return p; }

        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null) foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return;
            ExitCode = exitCode;
            if (!EngineLoop.QuitRequested) { EngineLoop.QuitRequested = true; quitting?.Invoke(); }
        }
        public static int ExitCode { get; private set; }
        public static void OpenURL(string url) { LastOpenedURL = url; }
        public static bool CanStreamedLevelBeLoaded(string levelName) => true;
        public static bool CanStreamedLevelBeLoaded(int levelIndex) => levelIndex >= 0;

        internal static void RaiseLog(string message, string stack, LogType type)
        {
            logMessageReceived?.Invoke(message, stack, type);
            logMessageReceivedThreaded?.Invoke(message, stack, type);
        }
        internal static void SetFocus(bool focus) { isFocused = focus; focusChanged?.Invoke(focus); }

        internal static void ResetState()
        {
            LastOpenedURL = null; ExitCode = 0; targetFrameRate = -1; runInBackground = false; isFocused = true;
            platform = RuntimePlatform.WindowsPlayer; systemLanguage = SystemLanguage.English;
            logMessageReceived = null; logMessageReceivedThreaded = null; quitting = null; wantsToQuit = null; focusChanged = null;
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public struct RefreshRate : IEquatable<RefreshRate>, IComparable<RefreshRate>
    {
        public uint numerator;
        public uint denominator;
        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
        public bool Equals(RefreshRate o) => value == o.value;
        public int CompareTo(RefreshRate o) => value.CompareTo(o.value);
        public override string ToString() => value.ToString("0.##");
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public RefreshRate refreshRateRatio { get; set; }
        public int refreshRate { get => (int)Math.Round(refreshRateRatio.value); set => refreshRateRatio = new RefreshRate { numerator = (uint)value, denominator = 1 }; }
        public override string ToString() => width + " x " + height + " @ " + refreshRateRatio + "Hz";
    }

    public static class Screen
    {
        private static int s_Width = 1920, s_Height = 1080;
        public static int width { get => s_Width; set => s_Width = value; }
        public static int height { get => s_Height; set => s_Height = value; }
        public static float dpi { get; set; } = 96f;
        public static bool fullScreen { get => fullScreenMode != FullScreenMode.Windowed; set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; }
        public static Rect safeArea => new Rect(0, 0, s_Width, s_Height);
        public static Resolution currentResolution => Res(s_Width, s_Height);
        public static Resolution[] resolutions => new[] { Res(1280, 720), Res(1600, 900), Res(1920, 1080), Res(2560, 1440), Res(3840, 2160) };
        private static Resolution Res(int w, int h) => new Resolution { width = w, height = h, refreshRate = 60 };
        public static void SetResolution(int w, int h, bool fullscreen) { s_Width = w; s_Height = h; fullScreen = fullscreen; }
        public static void SetResolution(int w, int h, FullScreenMode mode) { s_Width = w; s_Height = h; fullScreenMode = mode; }
        public static void SetResolution(int w, int h, FullScreenMode mode, RefreshRate preferredRefreshRate) => SetResolution(w, h, mode);
        public static void SetResolution(int w, int h, bool fullscreen, int preferredRefreshRate) => SetResolution(w, h, fullscreen);
        public static void SetResolution(int w, int h, FullScreenMode mode, int preferredRefreshRate) => SetResolution(w, h, mode);
        internal static void ResetState() { s_Width = 1920; s_Height = 1080; fullScreenMode = FullScreenMode.FullScreenWindow; dpi = 96f; }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static int GetQualityLevel() => qualityLevel;
        public static int qualityLevel { get; set; }
        public static string[] names => new[] { "Low", "Medium", "High" };
        public static void SetQualityLevel(int index) { qualityLevel = index; }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { qualityLevel = index; }
        internal static void ResetState() { vSyncCount = 1; antiAliasing = 0; qualityLevel = 0; }
    }

    public static class ScreenCapture
    {
        public static string LastScreenshotPath { get; private set; }
        public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 1);
        public static void CaptureScreenshot(string filename, int superSize)
        {
            LastScreenshotPath = filename;
            var t = new Texture2D(Math.Max(1, Screen.width / 8), Math.Max(1, Screen.height / 8));
            try { File.WriteAllBytes(Path.IsPathRooted(filename) ? filename : Path.Combine(Application.persistentDataPath, filename), t.EncodeToPNG()); } catch (Exception e) { Debug.LogException(e); }
        }
    }
}
