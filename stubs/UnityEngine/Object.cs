// Stand-in for the Unity engine: UnityEngine.Object (names, ids, "destroyed equals null", Find, Instantiate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Gives each object a new id from a shared counter and treats a destroyed object as equal to
    /// null; Instantiate copies a GameObject tree with its components, then points the copies'
    /// fields from the original tree into the copy.
    /// </summary>
    public class Object
    {
        static int nextId;
        internal int id = NewId();
        internal static int NewId() => System.Threading.Interlocked.Increment(ref nextId);
        internal bool destroyed;
        string ownName = "";

        public virtual string name { get => ownName; set => ownName = value ?? ""; }
        public override bool Equals(object o) => ReferenceEquals(this, o) || (o == null && destroyed);
        public override int GetHashCode() => id;

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool la = Alive(a), lb = Alive(b);
            if (!la || !lb) return la == lb;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        /// <summary>
        /// Flags any GameObject, child or root, whereas Unity keeps only root objects this way and
        /// warns when given a child.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.dontDestroy = true;
        }

        // ---- finding ----
        public static Object FindObjectOfType(Type type) => FindAll(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindAll(typeof(T)).Cast<T>().ToArray();
        static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- instantiation ----
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original);

        static Object Clone(Object original)
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) { Object copy = (Object)original.MemberwiseClone(); copy.id = NewId(); return copy; }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            Engine.defer++;
            try
            {
                root = CopyTree(src, map);
                root.name = src.name + "(Clone)";
                foreach (var pair in map.ToArray())
                    if (pair.Value is Component c && !(c is Transform)) Remap(c, map);
                root.transform.localPosition = src.transform.position;
            }
            finally { Engine.defer--; }
            Engine.SyncTree(root);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform);
            go.activeSelf = src.activeSelf; go.tag = src.tag; go.layer = src.layer;
            map[src] = go; map[src.transform] = go.transform;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)c.MemberwiseClone();
                copy.ResetForClone(go);
                go.components.Add(copy);
                if (copy is MonoBehaviour mb) Engine.behaviours.Add(mb);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children)
                CopyTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] FieldsOf(Type t)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(t, out var f)) return f;
                var list = new List<FieldInfo>();
                for (Type k = t; k != null && !Engine.IsEngineBase(k); k = k.BaseType)
                    list.AddRange(k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                return fieldCache[t] = list.ToArray();
            }
        }

        /// <summary>Points every field of a cloned component that referred into the original hierarchy into the clone;
        /// arrays and lists get their own copies, as the engine's serialised copy would.</summary>
        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in FieldsOf(c.GetType()))
            {
                object v = f.GetValue(c);
                if (v is Object o) { if (map.TryGetValue(o, out var n)) f.SetValue(c, n); }
                else if (v is Array arr && arr.Rank == 1)
                {
                    Array copy = (Array)arr.Clone();
                    for (int i = 0; i < copy.Length; i++)
                        if (copy.GetValue(i) is Object e && map.TryGetValue(e, out var n)) copy.SetValue(n, i);
                    f.SetValue(c, copy);
                }
                else if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
                {
                    IList copy = (IList)Activator.CreateInstance(v.GetType(), list);
                    for (int i = 0; i < copy.Count; i++)
                        if (copy[i] is Object e && map.TryGetValue(e, out var n)) copy[i] = n;
                    f.SetValue(c, copy);
                }
            }
        }
    }
}
