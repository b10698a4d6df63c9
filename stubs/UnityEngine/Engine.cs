// Stand-in for the Unity engine: the player loop behind EngineHost (object registry, lifecycle messages,
// SendMessage, coroutines, Invoke, scene loading, one frame).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();        // creation order
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>(); // creation order
        internal static int defer;            // > 0 while a scene is built or a clone is wired: lifecycle waits
        internal static double time;
        internal static float deltaTime;
        internal static int frameCount;
        internal static bool inFrame, inEndOfFrame;
        internal static string activeScene = "";
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly Queue<(string name, AsyncOperation op)> sceneQueue = new Queue<(string, AsyncOperation)>();
        const double Eps = 1e-6;

        internal static bool IsEngineBase(Type t) =>
            t == typeof(MonoBehaviour) || t == typeof(Component) || t == typeof(Object) || t == typeof(object);

        // ---------------- lifecycle ----------------
        internal static void SyncTree(GameObject go)
        {
            if (defer > 0 || go == null || go.destroyed) return;
            foreach (Component c in go.components.ToArray()) Sync(c);
            foreach (Transform ch in go.transform.children.ToArray()) SyncTree(ch.go);
        }

        /// <summary>Brings one component in line with its object's state: Awake the first time it is active,
        /// OnEnable/OnDisable on changes, coroutines stopped when its object goes inactive.</summary>
        internal static void Sync(Component c)
        {
            if (defer > 0 || c.destroyed || !(c is MonoBehaviour mb)) return;
            bool active = mb.go.activeInHierarchy;
            if (active && !mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
                if (mb.destroyed) return;
                active = mb.go.activeInHierarchy;
            }
            if (active && !mb.live) { mb.live = true; Call(mb, "OnEnable"); }
            else if (!active && mb.live) { mb.live = false; Call(mb, "OnDisable"); }
            if (!mb.go.activeInHierarchy) StopCoroutines(mb, co => true);
        }

        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>A method of any visibility with that name and parameter count, most derived first.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name, argc), out var found)) return found;
                MethodInfo m = null;
                for (Type k = type; k != null && m == null && !IsEngineBase(k); k = k.BaseType)
                    m = k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                         .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc && !x.ContainsGenericParameters);
                return methods[(type, name, argc)] = m;
            }
        }

        internal static object Invoke(Object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }

        internal static object Call(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, args.Length);
            return m == null ? null : Invoke(mb, m, args.Length == 0 ? null : args);
        }

        /// <summary>GameObject.SendMessage: every component with a method of that name (0 or 1 parameter), any
        /// visibility; a method returning IEnumerator is started as a coroutine. False when nothing received it.</summary>
        internal static bool SendMessage(GameObject go, string name, object value)
        {
            if (go.destroyed || !go.activeInHierarchy) return false;
            bool any = false;
            foreach (Component c in go.components.ToArray())
            {
                if (c.destroyed || !(c is MonoBehaviour)) continue;
                Type t = c.GetType();
                MethodInfo m0 = FindMethod(t, name, 0), m1 = FindMethod(t, name, 1);
                MethodInfo m = value != null ? m1 ?? m0 : m0 ?? m1;
                if (m == null) continue;
                any = true;
                object[] args = null;
                if (m.GetParameters().Length == 1)
                {
                    Type pt = m.GetParameters()[0].ParameterType;
                    if (value != null && !pt.IsInstanceOfType(value))
                    {
                        Debug.LogError("Failed to call function " + name + " of class " + t.Name + ": wrong argument type");
                        continue;
                    }
                    args = new[] { value };
                }
                object r = Invoke(c, m, args);
                if (r is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e, null);
            }
            return any;
        }

        // ---------------- destroy ----------------
        static void Collect(GameObject g, List<GameObject> into)
        {
            into.Add(g);
            foreach (Transform c in g.transform.children) Collect(c.go, into);
        }

        internal static void DestroyNow(GameObject go)
        {
            if (go.destroyed) return;
            var tree = new List<GameObject>();
            Collect(go, tree);
            foreach (GameObject g in tree)
                foreach (Component c in g.components.ToArray())
                    if (c is MonoBehaviour mb && mb.live) { mb.live = false; Call(mb, "OnDisable"); }
            foreach (GameObject g in tree)
                foreach (Component c in g.components.ToArray())
                    if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.components) { c.destroyed = true; if (c is MonoBehaviour mb) StopCoroutines(mb, co => true); }
                g.destroyed = true;
            }
            go.transform.parentT?.children.Remove(go.transform);
            go.transform.parentT = null;
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        // ---------------- coroutines ----------------
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string method)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (mb.destroyed) return null;
            if (!mb.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = mb, method = method };
            co.stack.Push(routine);
            running.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in running)
                if (co.owner == (object)mb && !co.finished && which(co)) co.finished = true;
        }

        /// <summary>Runs a coroutine until it yields something to wait for (or ends); nested IEnumerators run
        /// as sub-routines on its stack.</summary>
        static void Step(Coroutine co)
        {
            while (!co.finished)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { co.finished = true; Debug.LogException(e); return; }
                if (co.finished) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { co.finished = true; return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.wait = y;
                co.yieldFrame = frameCount;
                if (y is WaitForSeconds ws) co.waitUntil = time + ws.seconds;
                else if (y is WaitForEndOfFrame) co.eofFrame = inFrame && !inEndOfFrame ? frameCount : frameCount + 1;
                return;
            }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            object w = co.wait;
            if (w is WaitForEndOfFrame) return endOfFrame && frameCount >= co.eofFrame;
            if (endOfFrame || frameCount <= co.yieldFrame) return false;
            switch (w)
            {
                case WaitForSeconds _: return time >= co.waitUntil - Eps;
                case Coroutine c: return c.finished;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                default: return true;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in running.ToArray())
                if (!co.finished && Ready(co, endOfFrame)) Step(co);
            running.RemoveAll(c => c.finished);
        }

        // ---------------- Invoke ----------------
        sealed class Invocation { public MonoBehaviour target; public MethodInfo method; public double due; public bool done; }
        static readonly List<Invocation> invokes = new List<Invocation>();

        internal static void AddInvoke(MonoBehaviour mb, string name, float delay)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 0);
            if (m == null) { Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called."); return; }
            invokes.Add(new Invocation { target = mb, method = m, due = time + Math.Max(0f, delay) });
        }

        static void RunInvokes()
        {
            foreach (Invocation i in invokes.ToArray())
            {
                if (i.done || time < i.due - Eps) continue;
                if (i.target.destroyed) { i.done = true; continue; }
                i.done = true;
                Invoke(i.target, i.method, null);
            }
            invokes.RemoveAll(i => i.done);
        }

        // ---------------- scenes ----------------
        internal static void LoadSceneNow(string name)
        {
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed && !g.asset && g.transform.parentT == null && !g.dontDestroy) DestroyNow(g);
            activeScene = name;
            defer++;
            // A scene is a registered delegate run in code, not a scene asset as in Unity; an
            // unregistered name throws KeyNotFoundException from the dictionary.
            try { scenes[name](); }
            finally { defer--; }
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed) foreach (Component c in g.components.ToArray()) Sync(c);
        }

        // ---------------- the frame ----------------
        static void ForEachLive(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.live && mb.started && !mb.destroyed && FindMethod(mb.GetType(), message, 0) != null) Call(mb, message);
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 20; pass++)
            {
                MonoBehaviour[] fresh = behaviours.Where(b => b.live && !b.started && !b.destroyed).ToArray();
                if (fresh.Length == 0) return;
                foreach (MonoBehaviour mb in fresh)
                    if (!mb.pauseSent && mb.live) { mb.pauseSent = true; Call(mb, "OnApplicationPause", false); }
                foreach (MonoBehaviour mb in fresh)
                {
                    if (!mb.live || mb.started || mb.destroyed) continue;
                    mb.started = true;
                    if (Call(mb, "Start") is IEnumerator e) StartCoroutine(mb, e, null);
                }
            }
        }

        /// <summary>
        /// Unlike Unity's player loop, a frame here has no physics step and no rendering.
        /// </summary>
        internal static void Frame()
        {
            if (inFrame) throw new InvalidOperationException("EngineHost.Frame() called from inside a frame.");
            inFrame = true;
            try
            {
                // deltaTime is always the fixed EngineHost.FrameTime, and time advances only by
                // frames, unlike Unity, which measures real elapsed time.
                deltaTime = EngineHost.FrameTime;
                time += deltaTime;
                frameCount++;
                Input.BeginFrame();
                PointerInput.Process();
                if (sceneQueue.Count > 0)
                {
                    var (name, op) = sceneQueue.Dequeue();
                    LoadSceneNow(name);
                    op.Complete();
                }
                RunStarts();
                // Only Update is sent here; the FixedUpdate and LateUpdate that Unity also calls
                // are never called.
                ForEachLive("Update");
                RunInvokes();
                RunCoroutines(false);
                inEndOfFrame = true;
                RunCoroutines(true);
                inEndOfFrame = false;
            }
            finally { inFrame = false; inEndOfFrame = false; }
        }

        internal static void SendToAll(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.destroyed && mb.awoken && mb.go.activeInHierarchy) Call(mb, message, args);
        }

        internal static void Reset()
        {
            defer = 0;
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed && g.transform.parentT == null) DestroyNow(g);
            objects.Clear(); behaviours.Clear(); running.Clear(); invokes.Clear();
            sceneQueue.Clear();
            time = 0; deltaTime = 0; frameCount = 0;
            activeScene = "";
        }
    }
}
