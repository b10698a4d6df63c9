// Stand-in for the Unity engine: Time, Input (keys and mouse set by EngineHost for a frame), KeyCode, Screen,
// SleepTimeout and the on-screen keyboard (TouchScreenKeyboard, completed by EngineHost.TypeText).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time => (float)Engine.time;
        public static float deltaTime => Engine.deltaTime;
        public static float unscaledTime => (float)Engine.unscaledTime;
        public static float unscaledDeltaTime => Engine.frameCount > 0 ? EngineHost.FrameTime : 0f;
        public static float smoothDeltaTime => Engine.deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float realtimeSinceStartup => (float)Engine.unscaledTime;
        public static float timeSinceLevelLoad => (float)(Engine.time - Engine.sceneLoadTime);
        public static int frameCount => Engine.frameCount;
        public static float timeScale { get => Engine.timeScale; set => Engine.timeScale = value < 0 ? 0 : value; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        internal static readonly List<KeyCode> pending = new List<KeyCode>();
        internal static Vector3 mousePos;
        internal static bool mouseHeld;
        internal static int mouseDownFrame = -1, mouseUpFrame = -1;

        public static Vector3 mousePosition => mousePos;
        public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDownFrame == Engine.frameCount;
        public static bool GetMouseButtonUp(int button) => button == 0 && mouseUpFrame == Engine.frameCount;
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool anyKey => held.Count > 0 || mouseHeld;
        public static bool anyKeyDown => down.Count > 0 || GetMouseButtonDown(0);
        public static int touchCount => 0;
        public static bool touchSupported => false;
        public static bool multiTouchEnabled { get; set; }

        /// <summary>Keys pressed since the last frame go down now; keys that were down come up.</summary>
        internal static void BeginFrame()
        {
            up.Clear(); up.UnionWith(held);
            held.Clear(); down.Clear();
            held.UnionWith(pending); down.UnionWith(pending);
            up.ExceptWith(held);
            pending.Clear();
        }
        internal static void Reset()
        {
            held.Clear(); down.Clear(); up.Clear(); pending.Clear();
            mousePos = Vector3.zero; mouseHeld = false; mouseDownFrame = mouseUpFrame = -1;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
        Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 640;
        public static int height { get; internal set; } = 960;
        public static bool fullScreen { get; set; }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static float dpi => 160f;
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width; Screen.height = height; fullScreen = fullscreen;
        }
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) =>
            SetResolution(width, height, fullscreen);
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum TouchScreenKeyboardType
    {
        Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5,
        NamePhonePad = 6, EmailAddress = 7, Social = 9, Search = 10,
    }

    /// <summary>The on-screen keyboard: Open shows one; EngineHost.TypeText fills in the last one shown and closes it.</summary>
    public class TouchScreenKeyboard
    {
        internal static TouchScreenKeyboard last;
        public string text { get; set; }
        public bool done { get; internal set; }
        public bool wasCanceled { get; internal set; }
        public bool active { get; set; }
        public TouchScreenKeyboardType type { get; }
        public static bool isSupported => true;
        public static bool hideInput { get; set; }

        TouchScreenKeyboard(string text, TouchScreenKeyboardType type) { this.text = text ?? ""; this.type = type; active = true; }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default,
            bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
        {
            return last = new TouchScreenKeyboard(text, keyboardType);
        }

        internal static bool Complete(string typed)
        {
            TouchScreenKeyboard k = last;
            if (k == null || k.done) return false;
            if (typed == null) k.wasCanceled = true; else k.text = typed;
            k.done = true;
            k.active = false;
            return true;
        }
    }
}
