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

    public static class Application
    {
        public static string LastOpenedURL { get; private set; }
        public static bool isFocused { get; set; } = true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static string version => Env("UNITY_VERSION", "1.0");
        public static string productName => Env("UNITY_PRODUCT_NAME", "Game");
        public static string companyName => Env("UNITY_COMPANY_NAME", "DefaultCompany");

        public static string persistentDataPath => Dir(Env("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "unity-standin", companyName, productName)));
        public static string dataPath => Env("UNITY_DATA_PATH", AppContext.BaseDirectory.TrimEnd('/', '\\'));

        private static string Env(string name, string fallback) { var v = Environment.GetEnvironmentVariable(name); return string.IsNullOrEmpty(v) ? fallback : v; }
        private static string Dir(string p) { try { Directory.CreateDirectory(p); } catch (Exception) { } return p; }

        public static void Quit() => Quit(0);
        /// <summary>
        /// This only records the exit code and sets EngineLoop.QuitRequested; the process keeps
        /// running. Unity's player closes the application when Quit is called.
        /// </summary>
        public static void Quit(int exitCode) { ExitCode = exitCode; EngineLoop.QuitRequested = true; }
        public static int ExitCode { get; private set; }
        /// <summary>
        /// The URL is only stored in LastOpenedURL. Unity opens it with the system's browser or
        /// handler.
        /// </summary>
        public static void OpenURL(string url) { LastOpenedURL = url; }

        internal static void ResetState()
        {
            LastOpenedURL = null; ExitCode = 0; targetFrameRate = -1; runInBackground = false; isFocused = true;
            platform = RuntimePlatform.WindowsPlayer; systemLanguage = SystemLanguage.English;
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;
        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
        public override string ToString() => value.ToString("0.##");
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public RefreshRate refreshRateRatio { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRateRatio + "Hz";
    }

    public static class Screen
    {
        private static int s_Width = 1920, s_Height = 1080;
        private static RefreshRate s_Refresh = Hz(60);
        public static int width { get => s_Width; set => s_Width = value; }
        public static int height { get => s_Height; set => s_Height = value; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static Resolution currentResolution => new Resolution { width = s_Width, height = s_Height, refreshRateRatio = s_Refresh };
        /// <summary>
        /// This is a fixed list of four sizes at 60 and 120 Hz, whatever the display. Unity reports
        /// the monitor's supported modes.
        /// </summary>
        public static Resolution[] resolutions
        {
            get
            {
                var l = new System.Collections.Generic.List<Resolution>();
                foreach (var s in new[] { (1280, 720), (1600, 900), (1920, 1080), (2560, 1440) })
                    foreach (var hz in new uint[] { 60, 120 }) l.Add(new Resolution { width = s.Item1, height = s.Item2, refreshRateRatio = Hz(hz) });
                return l.ToArray();
            }
        }
        private static RefreshRate Hz(uint hz) => new RefreshRate { numerator = hz, denominator = 1 };
        public static void SetResolution(int w, int h, FullScreenMode mode, RefreshRate preferredRefreshRate) { s_Width = w; s_Height = h; fullScreenMode = mode; s_Refresh = preferredRefreshRate; }
        internal static void ResetState() { s_Width = 1920; s_Height = 1080; s_Refresh = Hz(60); fullScreenMode = FullScreenMode.FullScreenWindow; }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        internal static void ResetState() { vSyncCount = 1; }
    }

    public static class ScreenCapture
    {
        public static string LastScreenshotPath { get; private set; }
        public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 1);
        /// <summary>
        /// superSize is ignored. The saved PNG is a blank texture one eighth of the screen size,
        /// not the rendered frame that Unity captures.
        /// </summary>
        public static void CaptureScreenshot(string filename, int superSize)
        {
            LastScreenshotPath = filename;
            var t = new Texture2D(Math.Max(1, Screen.width / 8), Math.Max(1, Screen.height / 8));
            try { File.WriteAllBytes(Path.IsPathRooted(filename) ? filename : Path.Combine(Application.persistentDataPath, filename), t.EncodeToPNG()); } catch (Exception e) { Debug.LogException(e); }
        }
    }
}
