// Stand-in for the Unity engine: GameObject (active state, components, messages, Find).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroy;
        internal bool asset;   // a prefab made by EngineHost.CreatePrefab: never in the scene, never active
        bool active = true;
        string ownTag = "Untagged";

        public int layer;
        public string tag { get => ownTag; set => ownTag = value ?? "Untagged"; }
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { go = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }
        internal GameObject(string name, Transform copyFrom) : this(name)
        {
            transform.localPosition = copyFrom.localPosition;
            transform.localRotation = copyFrom.localRotation;
            transform.localScale = copyFrom.localScale;
        }

        public bool activeSelf { get => active; internal set => active = value; }
        public bool activeInHierarchy
        {
            get
            {
                if (!active || destroyed) return false;
                Transform p = transform.parentT;
                return p == null ? !asset : p.go.activeInHierarchy;
            }
        }
        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Engine.SyncTree(this);
        }
        public bool CompareTag(string t) => tag == t;

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transform;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb) Engine.behaviours.Add(mb);
            Engine.Sync(c);
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>()
        {
            foreach (Component c in components) if (!c.destroyed && c is T t) return t;
            return default;
        }
        public Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform ch in transform.children.ToArray())
                foreach (GameObject g in ch.go.Tree(includeInactive)) yield return g;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (GameObject g in Tree(includeInactive))
            {
                T t = g.GetComponent<T>();
                if (t != null) return t;
            }
            return default;
        }
        public Component GetComponentInChildren(Type type, bool includeInactive = false) =>
            Tree(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parentT)
            {
                if (!t.go.activeInHierarchy) continue;
                T c = t.go.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        // ---- messages ----
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Engine.SendMessage(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- finding ----
        internal static IEnumerable<GameObject> Live => Engine.objects.Where(g => !g.destroyed && !g.asset);

        /// <summary>An active object by name, or by path ("Parent/Child", "/Root/Child").</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.IndexOf('/') < 0)
                return Live.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
            bool rooted = name.StartsWith("/");
            string[] parts = name.Trim('/').Split(new[] { '/' }, 2);
            foreach (GameObject g in Live.ToArray())
            {
                if (g.name != parts[0] || (rooted && g.transform.parentT != null)) continue;
                Transform t = parts.Length > 1 ? g.transform.Find(parts[1]) : g.transform;
                if (t != null && t.go.activeInHierarchy) return t.go;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => Live.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Live.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
    }
}
