// Stand-in for the Unity engine: Application, Debug (with Application.logMessageReceived), SystemInfo and their
// enums (RuntimePlatform, NetworkReachability, LogType, SystemLanguage, DeviceType). Settings come from EngineHost.
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error = 0, Log = 3, Exception = 4 }

    public enum NetworkReachability { NotReachable = 0, ReachableViaLocalAreaNetwork = 2 }

    public enum RuntimePlatform
    {
        OSXPlayer = 1, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17,
    }

    public enum DeviceType { Handheld = 1, Desktop = 3 }

    public enum SystemLanguage
    {
        Chinese, Danish, Dutch, English, Finnish, French, German, Italian, Japanese, Korean, Norwegian, Portuguese, Russian,
        Spanish, Swedish,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        public static RuntimePlatform platform => EngineHost.Platform;
        /// <summary>
        /// Always false in this stub, unlike Unity, where isEditor is true while running inside the
        /// editor.
        /// </summary>
        public static bool isEditor => false;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static string persistentDataPath { get { Directory.CreateDirectory(EngineHost.DataPath); return EngineHost.DataPath; } }
        /// <summary>
        /// Derived only from whether EngineHost.ServerUrl is set, unlike Unity, which reports the
        /// device's actual network state.
        /// </summary>
        public static NetworkReachability internetReachability =>
            string.IsNullOrEmpty(EngineHost.ServerUrl) ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string unityVersion => "5.5.4f1";
        public static string bundleIdentifier => "com.example.puzzlegame";
        /// <summary>
        /// Fixed to English here, unlike Unity, which reports the device's language.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Only records the URL in EngineHost.OpenedUrls, where Unity opens it in a browser or
        /// handler.
        /// </summary>
        public static void OpenURL(string url) => EngineHost.OpenedUrls.Add(url);

        /// <summary>OnApplicationQuit to every active script, PlayerPrefs saved, then EngineHost.QuitRequested.</summary>
        public static void Quit()
        {
            // Sets a flag and returns instead of ending the player as Unity does; a second call is
            // ignored.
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
                        foreach (LogCallback h in handlers.GetInvocationList())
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
        static string Text(object o) => o == null ? "Null" : o.ToString();
        static string Stack() => new System.Diagnostics.StackTrace(2, true).ToString();

        public static void Log(object message) => Application.Log(Text(message), "", LogType.Log);
        public static void LogError(object message) => Application.Log(Text(message), Stack(), LogType.Error);
        public static void LogException(Exception exception) =>
            Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
    }

    /// <summary>
    /// Every value here is fixed or chosen from EngineHost.Platform, unlike Unity, which reads them
    /// from the device.
    /// </summary>
    public static class SystemInfo
    {
        static bool Mobile => Application.isMobilePlatform;
        public static string deviceModel => EngineHost.Platform switch
        {
            RuntimePlatform.IPhonePlayer => "iPhone10,4",
            RuntimePlatform.Android => "Generic Android Phone",
            _ => "Desktop PC",
        };
        public static DeviceType deviceType => Mobile ? DeviceType.Handheld : DeviceType.Desktop;
        public static int maxTextureSize => 8192;
        public static int systemMemorySize => Mobile ? 2048 : 8192;
        public static string operatingSystem => EngineHost.Platform switch
        {
            RuntimePlatform.IPhonePlayer => "iOS 12.0",
            RuntimePlatform.Android => "Android OS 9 / API-28",
            RuntimePlatform.OSXPlayer => "Mac OS X 10.14.0",
            _ => "Linux 5.0 64bit",
        };
    }
}
