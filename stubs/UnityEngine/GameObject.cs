// Stand-in for the Unity engine: GameObject (active state, components, messages).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each GameObject's components in one list that starts with its Transform, and adds the
    /// object and every MonoBehaviour added through AddComponent to the engine's lists; Tree walks
    /// the object and its children depth first, skipping inactive branches unless asked.
    /// </summary>
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroy;
        internal bool asset;   // a prefab made by EngineHost.CreatePrefab: never in the scene, never active
        bool active = true;
        string ownTag = "Untagged";

        /// <summary>
        /// A plain field with no range check, whereas Unity rejects a layer outside 0 to 31.
        /// </summary>
        public int layer;
        /// <summary>
        /// Any string is accepted here, whereas Unity throws for a tag that is not defined in its
        /// tag list.
        /// </summary>
        public string tag { get => ownTag; set => ownTag = value ?? "Untagged"; }
        public Transform transform { get; }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { go = this };
            components.Add(transform);
            Engine.objects.Add(this);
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

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transform;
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
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform ch in transform.children.ToArray())
                foreach (GameObject g in ch.go.Tree(includeInactive)) yield return g;
        }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (GameObject g in Tree(includeInactive))
            {
                T t = g.GetComponent<T>();
                if (t != null) return t;
            }
            return default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Engine.SendMessage(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- finding ----
        internal static IEnumerable<GameObject> Live => Engine.objects.Where(g => !g.destroyed && !g.asset);
    }
}
