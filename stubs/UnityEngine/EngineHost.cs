// Stand-in for the Unity engine: EngineHost, the handle the host program (and tests) use to do the engine's
// part: register and load scenes, run frames, give input, and read what the game asked of the platform.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class EngineHost
    {
        public const float FrameTime = 1f / 60f;

        // ---- scenes and frames ----
        /// <summary>A scene is a builder that creates its objects; Awake/OnEnable run after it returns, as on a load.</summary>
        public static void RegisterScene(string name, Action build) => Engine.scenes[name] = build ?? throw new ArgumentNullException(nameof(build));

        /// <summary>Loads a registered scene at once (outside a frame): destroys every root object not kept with
        /// DontDestroyOnLoad, sets the active scene, runs the builder, then Awake/OnEnable.</summary>
        public static void LoadScene(string name)
        {
            if (!Engine.scenes.ContainsKey(name)) throw new ArgumentException("No scene registered as '" + name + "'.", nameof(name));
            Engine.LoadSceneNow(name);
        }

        /// <summary>One frame of FrameTime: pointer input, a pending scene load, Start, Update, Invoke, coroutines,
        /// then WaitForEndOfFrame.</summary>
        public static void Frame() => Engine.Frame();

        /// <summary>Frames until that much game time has passed (at least one frame).</summary>
        public static void RunFor(float seconds)
        {
            int n = Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-4));
            for (int i = 0; i < n; i++) Frame();
        }

        /// <summary>Destroys every object, forgets coroutines, invokes, time, input, opened URLs, the quit flag, the
        /// PlayerPrefs cache and the log handlers. Registered scenes and resources are kept.</summary>
        public static void Reset()
        {
            Engine.Reset();
            Input.Reset();
            PointerInput.Reset();
            OpenedUrls.Clear();
            QuitRequested = false;
            PlayerPrefs.Reset();
            TouchScreenKeyboard.last = null;
            Application.ClearLogHandlers();
        }

        // ---- settings ----
        static string dataPath;
        /// <summary>Application.persistentDataPath (PlayerPrefs live there); default: "data" under the current directory.</summary>
        public static string DataPath
        {
            get => dataPath ??= Path.Combine(Directory.GetCurrentDirectory(), "data");
            set => dataPath = string.IsNullOrEmpty(value) ? null : Path.GetFullPath(value);
        }
        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.LinuxPlayer;
        /// <summary>Loopback base URL every WWW request is sent to; null/empty = offline. Default: $GAME_SERVER_URL.</summary>
        public static string ServerUrl { get; set; } = Environment.GetEnvironmentVariable("GAME_SERVER_URL");

        // ---- what the game asked for ----
        public static List<string> OpenedUrls { get; } = new List<string>();
        public static bool QuitRequested { get; set; }
        /// <summary>Every Debug.Log*/exception line after Application.logMessageReceived ("Error: ...", "Exception: ...").</summary>
        public static Action<string> LogSink { get; set; }
        /// <summary>WWW requests still on the network.</summary>
        public static int PendingRequests => WWW.Pending;

        // ---- objects ----
        /// <summary>Every live scene GameObject (active or not, prefabs excluded), in creation order.</summary>
        public static IEnumerable<GameObject> AllObjects => GameObject.Live.ToArray();

        /// <summary>A prefab: an object outside the scene (never active, no messages, not found by Find) to be given to
        /// the scripts' prefab fields; Instantiate makes live copies. Add children with SetParent before adding their
        /// components.</summary>
        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            var go = new GameObject(name) { asset = true };
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        /// <summary>An asset for Resources.Load(path, type) (e.g. data a script loads by path).</summary>
        public static void AddResource(string path, Object asset) => Resources.added[path] = asset;

        // ---- input ----
        /// <summary>The key goes down at the next frame and comes up the frame after.</summary>
        public static void PressKey(KeyCode k) => Input.pending.Add(k);
        /// <summary>Mouse button down at a screen point; with a target, its pointer handlers (IPointerDownHandler, found
        /// from the target upwards) and OnMouseDown get the press at the next frame start.</summary>
        public static void MouseDown(Vector3 screenPos, GameObject target = null) =>
            PointerInput.queue.Enqueue((PointerInput.Kind.Down, screenPos, target));
        /// <summary>Moves the mouse; while down on a target, a non-zero move drags (IDragHandler.OnDrag, dragging = true).</summary>
        public static void MouseMove(Vector3 screenPos) => PointerInput.queue.Enqueue((PointerInput.Kind.Move, screenPos, null));
        /// <summary>Releases: IPointerUpHandler, then IPointerClickHandler when it was not a drag, OnMouseUp.</summary>
        public static void MouseUp() => PointerInput.queue.Enqueue((PointerInput.Kind.Up, default, null));

        /// <summary>Completes the last opened TouchScreenKeyboard with that text (null cancels it); false if none is open.</summary>
        public static bool TypeText(string text) => TouchScreenKeyboard.Complete(text);

        /// <summary>The on-screen keyboard that waits for its text, or null.</summary>
        public static TouchScreenKeyboard OpenKeyboard =>
            TouchScreenKeyboard.last != null && !TouchScreenKeyboard.last.done ? TouchScreenKeyboard.last : null;

        /// <summary>Sends OnApplicationPause(paused) to every active script; going to the
        /// background writes PlayerPrefs, as the engine does on a device (an app in the background may be ended unasked).</summary>
        public static void ApplicationPause(bool paused)
        {
            Engine.SendToAll("OnApplicationPause", paused);
            if (paused) PlayerPrefs.Save();
        }
    }
}
