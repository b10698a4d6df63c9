// Stand-in for the Unity engine: Time, Input (keys and mouse set by EngineHost for a frame), KeyCode, Screen,
// SleepTimeout and the on-screen keyboard (TouchScreenKeyboard, completed by EngineHost.TypeText).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Time forwards the engine's clock, while Input answers from key sets that BeginFrame rebuilds
    /// once a frame from the queued keys, and from a mouse position and held flag that the host
    /// writes.
    /// </summary>
    public static class Time
    {
        public static float time => (float)Engine.time;
        public static float deltaTime => Engine.deltaTime;
        public static int frameCount => Engine.frameCount;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        internal static readonly List<KeyCode> pending = new List<KeyCode>();
        internal static Vector3 mousePos;
        internal static bool mouseHeld;

        public static Vector3 mousePosition => mousePos;
        /// <summary>
        /// Only button 0 can ever be held in this stub, whereas Unity also reports the right and
        /// middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);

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
            mousePos = Vector3.zero; mouseHeld = false;
        }
    }

    public enum KeyCode
    {
        Return = 13, Escape = 27,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightControl = 305, LeftControl = 306, RightCommand = 309, LeftCommand = 310,
        Menu = 319,
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 640;
        public static int height { get; internal set; } = 960;
        public static bool fullScreen { get; set; }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        /// <summary>
        /// The new size applies at once here, whereas Unity applies it when the current frame
        /// finishes.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width; Screen.height = height; fullScreen = fullscreen;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum TouchScreenKeyboardType { Default = 0 }

    /// <summary>The on-screen keyboard: Open shows one; EngineHost.TypeText fills in the last one shown and closes it.</summary>
    public class TouchScreenKeyboard
    {
        internal static TouchScreenKeyboard last;
        public string text { get; set; }
        public bool done { get; internal set; }
        public bool wasCanceled { get; internal set; }

        TouchScreenKeyboard(string text) { this.text = text ?? ""; }
        /// <summary>
        /// Every argument except the text is ignored in this stub.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default,
            bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
        {
            return last = new TouchScreenKeyboard(text);
        }

        internal static bool Complete(string typed)
        {
            TouchScreenKeyboard k = last;
            if (k == null || k.done) return false;
            if (typed == null) k.wasCanceled = true; else k.text = typed;
            k.done = true;
            return true;
        }
    }
}
