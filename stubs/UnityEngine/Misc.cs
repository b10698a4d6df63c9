// Stand-in for the Unity engine: Camera, colliders and Physics (no physics: a ray only meets box colliders),
// materials and textures (no drawing), Resources/TextAsset (files under <program folder>/Resources) and the
// inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Camera converts between screen and world at a fixed scale, Physics walks the host's object
    /// list in order so the first matching box wins rather than the nearest, Texture2D keeps no
    /// image, and Resources looks in the host's added assets before the disk.
    /// </summary>
    public class Camera : Component
    {
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        /// <summary>One world unit per pixel, the screen centre at the camera's position.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 p) =>
            transform.position + new Vector3(p.x - Screen.width / 2f, p.y - Screen.height / 2f, p.z);
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 d = w - transform.position;
            return new Vector3(d.x + Screen.width / 2f, d.y + Screen.height / 2f, d.z);
        }
    }

    public class Collider : Component
    {
    }
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
    }

    /// <summary>No physics engine here: a ray hits the first active BoxCollider (of a layer in the
    /// mask) whose x/y extent holds the ray's origin, as a ray straight into the 2D screen would.</summary>
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out RaycastHit _, maxDistance, layerMask);
        /// <summary>
        /// Passes a mask of -1, so every layer counts, whereas Unity's default mask leaves out the
        /// Ignore Raycast layer.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) =>
            Raycast(origin, direction, out hitInfo, Mathf.Infinity, -1);
        /// <summary>
        /// The direction and maxDistance are never read, and the box's rotation and scale are
        /// ignored, whereas Unity follows the ray up to maxDistance and reports the nearest
        /// collider it meets.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            foreach (GameObject go in EngineHost.AllObjects)
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (BoxCollider box in go.GetComponents<BoxCollider>())
                {
                    Vector3 c = go.transform.position + box.center;
                    if (Mathf.Abs(origin.x - c.x) <= box.size.x / 2 && Mathf.Abs(origin.y - c.y) <= box.size.y / 2)
                    {
                        hitInfo = new RaycastHit { collider = box };
                        return true;
                    }
                }
            }
            return false;
        }
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
    }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public class Texture : Object
    {
    }

    /// <summary>No pixels: LoadImage only checks for a PNG or JPEG header with a size.</summary>
    public class Texture2D : Texture
    {
        /// <summary>
        /// All four arguments are dropped, whereas Unity allocates a texture of that size and
        /// format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { }

        public bool LoadImage(byte[] bytes) => bytes != null && ImageSize(bytes, out _, out _);

        static bool ImageSize(byte[] b, out int w, out int h)
        {
            w = h = 0;
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == (byte)'P' && b[2] == (byte)'N' && b[3] == (byte)'G')
            {
                w = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
                h = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
                return w > 0 && h > 0;
            }
            if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8) return false;
            for (int i = 2; i + 8 < b.Length;)
            {
                if (b[i] != 0xFF) { i++; continue; }
                byte m = b[i + 1];
                if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7) || m == 0xFF) { i += m == 0xFF ? 1 : 2; continue; }
                int len = b[i + 2] << 8 | b[i + 3];
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                {
                    h = b[i + 5] << 8 | b[i + 6];
                    w = b[i + 7] << 8 | b[i + 8];
                    return w > 0 && h > 0;
                }
                i += 2 + len;
            }
            return false;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(string name, byte[] data) { this.name = name; this.data = data; }
        /// <summary>The file as UTF-8, as stored (line endings untouched; a leading byte-order mark dropped).</summary>
        public string text
        {
            get
            {
                string s = Encoding.UTF8.GetString(data);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }
    }

    /// <summary>Assets given by the host (EngineHost.AddResource), else text files under
    /// &lt;program folder&gt;/Resources/&lt;path&gt;.txt (or .bytes, .json, ...), read raw; missing gives null.</summary>
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> added = new Dictionary<string, Object>();
        static readonly string[] textExtensions = { ".txt", ".bytes", ".json", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            if (added.TryGetValue(path, out Object o) && o && systemTypeInstance.IsInstanceOfType(o)) return o;
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
            string file = FindFile(path);
            return file == null ? null : new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
        }
        /// <summary>
        /// Frees nothing and returns an operation that is already done, whereas Unity unloads
        /// unreferenced assets over the following frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => AsyncOperation.Done();

        static string FindFile(string path)
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources");
            string[] parts = path.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                if (!Directory.Exists(dir)) return null;
                string exact = Path.Combine(dir, parts[i]);
                dir = Directory.Exists(exact) ? exact
                    : Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase));
                if (dir == null) return null;
            }
            if (!Directory.Exists(dir)) return null;
            string last = parts[parts.Length - 1];
            foreach (string ext in textExtensions)
                if (File.Exists(Path.Combine(dir, last + ext))) return Path.Combine(dir, last + ext);
            return Directory.GetFiles(dir).FirstOrDefault(f =>
                string.Equals(Path.GetFileNameWithoutExtension(f), last, StringComparison.OrdinalIgnoreCase)
                && textExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()));
        }
    }

    // ---- attributes (no effect here) ----
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute
    { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
}
