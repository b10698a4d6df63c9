// Stand-in for the Unity engine: Application, Debug (with Application.logMessageReceived), SystemInfo and their
// enums (RuntimePlatform, NetworkReachability, LogType, SystemLanguage, DeviceType). Settings come from EngineHost.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20,
        PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32,
    }

    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish,
        Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        public static RuntimePlatform platform => EngineHost.Platform;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static string persistentDataPath { get { Directory.CreateDirectory(EngineHost.DataPath); return EngineHost.DataPath; } }
        public static string temporaryCachePath => Path.Combine(persistentDataPath, "cache");
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static NetworkReachability internetReachability =>
            string.IsNullOrEmpty(EngineHost.ServerUrl) ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string unityVersion => "5.5.4f1";
        public static string version => "2.3.6";
        public static string bundleIdentifier => "com.example.puzzlegame";
        public static string identifier => bundleIdentifier;
        public static string productName => "Puzzle Game";
        public static string companyName => "Example";
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        public static void OpenURL(string url) => EngineHost.OpenedUrls.Add(url);

        /// <summary>OnApplicationQuit to every active script, PlayerPrefs saved, then EngineHost.QuitRequested.</summary>
        public static void Quit()
        {
            if (EngineHost.QuitRequested) return;
            Engine.SendToAll("OnApplicationQuit");
            PlayerPrefs.Save();
            EngineHost.QuitRequested = true;
        }

        static int logDepth;
        internal static void Log(string condition, string stackTrace, LogType type)
        {
            if (logDepth < 4)
            {
                logDepth++;
                try
                {
                    LogCallback handlers = logMessageReceived;
                    if (handlers != null)
                        foreach (LogCallback h in handlers.GetInvocationList().Cast<LogCallback>())
                            try { h(condition, stackTrace, type); } catch (Exception) { }
                }
                finally { logDepth--; }
            }
            Action<string> sink = EngineHost.LogSink;
            if (sink == null) return;
            string line = type == LogType.Log ? condition
                        : type == LogType.Exception ? "Exception: " + condition + "\n" + stackTrace
                        : type + ": " + condition;
            try { sink(line); } catch (Exception) { }
        }
        internal static void ClearLogHandlers() { logMessageReceived = null; }
    }

    public static class Debug
    {
        public static bool isDebugBuild => false;
        static string Text(object o) => o == null ? "Null" : o.ToString();
        static string Stack() => new System.Diagnostics.StackTrace(2, true).ToString();

        public static void Log(object message) => Application.Log(Text(message), "", LogType.Log);
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Application.Log(Text(message), Stack(), LogType.Warning);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Application.Log(Text(message), Stack(), LogType.Error);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) =>
            Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        public static void LogException(Exception exception, Object context) => LogException(exception);
    }

    public static class SystemInfo
    {
        static bool Mobile => Application.isMobilePlatform;
        public static string deviceModel => EngineHost.Platform switch
        {
            RuntimePlatform.IPhonePlayer => "iPhone10,4",
            RuntimePlatform.Android => "Generic Android Phone",
            _ => "Desktop PC",
        };
        public static string deviceName => Environment.MachineName;
        public static DeviceType deviceType => Mobile ? DeviceType.Handheld : DeviceType.Desktop;
        public static int maxTextureSize => 8192;
        public static int systemMemorySize => Mobile ? 2048 : 8192;
        public static int graphicsMemorySize => 1024;
        public static string operatingSystem => EngineHost.Platform switch
        {
            RuntimePlatform.IPhonePlayer => "iOS 12.0",
            RuntimePlatform.Android => "Android OS 9 / API-28",
            RuntimePlatform.OSXPlayer or RuntimePlatform.OSXEditor => "Mac OS X 10.14.0",
            RuntimePlatform.WindowsPlayer or RuntimePlatform.WindowsEditor => "Windows 10  (10.0.0) 64bit",
            _ => "Linux 5.0 64bit",
        };
        public static string deviceUniqueIdentifier
        {
            get
            {
                using var sha = SHA1.Create();
                byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes("device:" + Environment.MachineName));
                return string.Concat(h.Select(b => b.ToString("x2")));
            }
        }
    }
}
