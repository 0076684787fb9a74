// Stand-in for the Unity engine (UnityEngine), not Unity itself: only the members that src/ calls,
// plus what the host in example/ needs to play the engine (scene objects, the frame loop, input).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Only null tests false here; in Unity a destroyed object also tests false.
        /// </summary>
        public static implicit operator bool(Object o) => o != null;

        /// <summary>Clones a GameObject with its children and components, field values included, into the scene.</summary>
        public static T Instantiate<T>(T original) where T : Object => (T)(Object)Clone((GameObject)(Object)original, null);

        static GameObject Clone(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(parent == null ? original.name + "(Clone)" : original.name) { activeSelf = original.activeSelf };
            copy.components.Clear();
            foreach (Component c in original.components)
            {
                Component k = (Component)c.MemberwiseClone();
                k.gameObject = copy;
                copy.components.Add(k);
            }
            copy.transform.children = new List<Transform>();
            copy.transform.parent = null;
            if (parent != null) copy.transform.SetParent(parent);
            foreach (Transform child in original.transform.children) Clone(child.gameObject, copy.transform);
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        public bool activeSelf = true;
        public List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new RectTransform { gameObject = this });
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => Below(transform).Select(t => t.GetComponent<T>()).FirstOrDefault(c => c != null);
        static IEnumerable<Transform> Below(Transform t) => new[] { t }.Concat(t.children.Where(c => c.gameObject.activeInHierarchy).SelectMany(Below));
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        /// <summary>Finds an active object of the scene by its name.</summary>
        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.activeInHierarchy && o.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInParent<T>()
        {
            T found = default;
            for (Transform t = transform; t != null && found == null; t = t.parent) found = t.GetComponent<T>();
            return found;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        public static void print(object message) => Debug.Log(message);
    }

    public class Transform : Component
    {
        public Transform parent;
        public List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        /// <summary>
        /// Kept as the world rotation with no parent term, so a child does not turn with its
        /// parent, unlike Unity.
        /// </summary>
        public Quaternion rotation = new Quaternion(0, 0, 0, 1);

        public Vector3 position
        {
            // Adds the parent's position only, with no parent rotation or scale, unlike Unity's
            // full parent transform.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public void SetParent(Transform p)
        {
            parent = p;
            // The old parent keeps this transform in its children list, and the local position is
            // kept rather than the world position, unlike Unity's SetParent.
            p.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(float d, Vector3 a) => new Vector3(d * a.x, d * a.y, d * a.z);
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        /// <summary>Rotates v: v + 2w(u x v) + 2u x (u x v), with u the vector part.</summary>
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = 2 * Vector3.Cross(u, v);
            return v + q.w * t + Vector3.Cross(u, t);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Math.Clamp(t, 0, 1);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
    }

    public class Material : Object
    {
        public Color color = new Color(1, 1, 1, 1);
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial = new Material();
        Material own;

        /// <summary>The renderer's own copy of sharedMaterial, made on first use.</summary>
        public Material material => own ??= new Material { color = sharedMaterial.color };
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class AudioClip : Object
    {
    }

    /// <summary>There is no speaker: Play prints the clip's name.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public void Play()
        {
            if (clip) Debug.Log("play " + clip.name);
        }
    }

    public enum KeyCode { Tab, Return, Escape, R, KeypadEnter, RightShift, LeftShift, RightAlt, LeftAlt }

    /// <summary>Answers from the keys pressed and held in this frame and the axes' values, which the host sets.</summary>
    public static class Input
    {
        public static HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static HashSet<KeyCode> held = new HashSet<KeyCode>();
        public static Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => down.Contains(key) || held.Contains(key);
        /// <summary>
        /// An axis the host never set gives 0 here, whereas Unity throws for an axis that is not
        /// set up.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0;
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        /// <summary>"&lt;working directory&gt;/&lt;name&gt;_Data", as beside a Unity player.</summary>
        public static string dataPath => Directory.GetCurrentDirectory().Replace('\\', '/') + "/" + Assembly.GetEntryAssembly()?.GetName().Name + "_Data";
        /// <summary>
        /// Only raises the flag: the current frame finishes and the host stops reading commands.
        /// </summary>
        public static void Quit() => Engine.quit = true;
    }

    /// <summary>Reads its file (a path or a file:// URL) at once.</summary>
    public class WWW
    {
        readonly string path;
        readonly byte[] bytes;

        public WWW(string url)
        {
            path = url.StartsWith("file://") ? url.Substring(7) : url;
            bytes = File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        /// <summary>
        /// The file has been read in the constructor already, unlike Unity's WWW, which loads over
        /// later frames.
        /// </summary>
        public bool isDone => true;

        /// <summary>A texture of the image's size; a blank 8x8 placeholder when it can't be read.</summary>
        public Texture2D textureNonReadable
        {
            get
            {
                StbImageSharp.ImageInfo? info = bytes == null ? null : StbImageSharp.ImageInfo.FromStream(new MemoryStream(bytes));
                return info == null ? new Texture2D(8, 8) : new Texture2D(info.Value.Width, info.Value.Height);
            }
        }

        public AudioClip GetAudioClip() => bytes == null ? null : new AudioClip { name = Path.GetFileName(path) };
    }

    /// <summary>The stand-in's frame loop, which the host runs with a time step.</summary>
    public static class Engine
    {
        public static List<GameObject> objects = new List<GameObject>();
        public static bool quit;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void RegisterCodePages() => System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

        static List<MonoBehaviour> Live() => objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();

        /// <summary>Starts what has not started, objects created meanwhile included, then updates
        /// each active behaviour; pressed keys are released and a scene load takes effect at the end.</summary>
        public static void Frame(float step)
        {
            Time.deltaTime = step;
            for (List<MonoBehaviour> fresh; (fresh = Live().Where(b => !b.started).ToList()).Count > 0;)
                foreach (MonoBehaviour b in fresh)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            foreach (MonoBehaviour b in Live())
                if (b.started && b.enabled && b.gameObject.activeInHierarchy) Send(b, "Update");
            Input.down.Clear();
            Input.held.Clear();
            SceneManager.Apply();
        }

        static void Send(MonoBehaviour b, string message)
        {
            MethodInfo m = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null) Call(() => m.Invoke(b, null));
        }

        /// <summary>Prints what a call throws and goes on, as the engine's console logs it.</summary>
        public static void Call(Action action)
        {
            try { action(); }
            catch (Exception e) { Console.WriteLine((e as TargetInvocationException)?.InnerException ?? e); }
        }
    }
}
