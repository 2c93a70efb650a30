// Stand-in for the Unity engine's core: object lifetime, the frame loop the host drives, time,
// input and the application. What a user would see or hear is printed to standard output.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] string objectName;
        [NonSerialized] internal bool destroyed;
        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;

        public static void Destroy(Object obj)
        {
            // A GameObject is destroyed at once, with OnDestroy sent to its awoken components,
            // where Unity waits until the end of the frame; a component passed here is ignored,
            // while Unity's Destroy removes it.
            if (obj is GameObject go && go)
            {
                Console.WriteLine("[destroy] " + go.name);
                go.DestroyNow();
            }
            else if (obj is Texture) obj.destroyed = true;
        }

        /// <summary>
        /// Does nothing here; Unity moves the object to a scene that survives scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        // Clones the hierarchy; references into it point at the clones, others stay.
        public static T Instantiate<T>(T original) where T : Object
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            // Only a GameObject can be cloned here; a component fails this cast, whereas Unity
            // clones its GameObject and returns the copied component.
            var source = (GameObject)(Object)original;
            GameObject clone = Copy(source, null, map);
            foreach (var (from, to) in map.Where(p => p.Key is Component).ToList())
            {
                for (Type type = from.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    // Every instance field without NonSerialized is copied, private or not, and
                    // arrays and other reference values are shared with the original, while Unity
                    // copies only serialized fields and gives the clone its own arrays.
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.IsDefined(typeof(NonSerializedAttribute))) continue;
                        object value = field.GetValue(from);
                        if (value is Object o && map.TryGetValue(o, out Object inside)) value = inside;
                        if (value is Events.UnityEventBase e) value = e.Clone(t => map.GetValueOrDefault(t, t));
                        field.SetValue(to, value);
                    }
                }
            }
            Console.WriteLine("[instantiate] " + clone.name);
            // The clone is always activated, unlike Unity, where it keeps the original's active
            // state; this is what wakes the clones of inactive prefabs.
            clone.SetActive(true);
            return (T)(Object)clone;
        }

        static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name) { tag = source.tag };
            clone.active = false;
            foreach (Component c in source.components) map[c] = clone.Add((Component)Activator.CreateInstance(c.GetType()));
            map[source] = clone;
            clone.transform.SetParent(parent);
            foreach (Transform child in source.transform.children) Copy(child.gameObject, clone.transform, map);
            clone.active = source.active;
            return clone;
        }
    }

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        internal bool active = true;
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            PlayerLoop.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool CompareTag(string tag) => this.tag == tag;
        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        internal Component Add(Component c)
        {
            c.gameObject = this;
            if (c is Transform t)
            {
                components.Remove(transform);
                transform = t;
            }
            components.Add(c);
            c.Awaken();
            return c;
        }

        public void SetActive(bool value)
        {
            active = value;
            // Only Awake is sent: activating sends no OnEnable and deactivating no OnDisable,
            // unlike Unity.
            if (activeInHierarchy) Awaken();
        }

        void Awaken()
        {
            foreach (Component c in components.ToList()) c.Awaken();
            foreach (Transform child in transform.children.ToList()) child.gameObject.Awaken();
        }

        internal void DestroyNow()
        {
            if (destroyed) return;
            destroyed = true;
            foreach (Component c in components)
            {
                c.destroyed = true;
                if (c.awoken) c.Message("OnDestroy");
            }
            foreach (Transform child in transform.children.ToList()) child.gameObject.DestroyNow();
            transform.SetParent(null);
            PlayerLoop.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        [NonSerialized] public GameObject gameObject;
        [NonSerialized] internal bool awoken, started;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal void Awaken()
        {
            if (awoken || !gameObject.activeInHierarchy) return;
            awoken = true;
            Message("Awake");
        }

        // Calls a message method as the engine does; an exception is logged and the frame goes on.
        internal void Message(string method, params object[] args)
        {
            try
            {
                GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                bool enabling = value && !isEnabled;
                isEnabled = value;
                // Disabling sends no OnDisable here, unlike Unity.
                if (enabling) Message("OnEnable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public void StartCoroutine(IEnumerator routine) => PlayerLoop.Step(new PlayerLoop.Routine { owner = this, body = routine });
    }

    public class Transform : Component
    {
        public Vector3 localPosition, localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;
        [NonSerialized] public Transform parent;
        [NonSerialized] internal List<Transform> children = new List<Transform>();

        // The stand-in keeps no hierarchy of positions: world and local values are the same.
        public Vector3 position { get => localPosition; set => localPosition = value; }
        public Quaternion rotation { get => localRotation; set => localRotation = value; }
        public Vector3 eulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward => localRotation * Vector3.forward;

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        // Screen rectangle, in pixels from the bottom left.
        public Rect rect;
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) => rect.rect.Contains(screenPoint);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    // The player loop that the host drives, one frame at a time on its own clock.
    public static class PlayerLoop
    {
        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public float until;
            public int frame;
        }

        public static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Routine> routines = new List<Routine>();
        static int frameCount;

        static List<Behaviour> Behaviours() => objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<Behaviour>()).Where(b => b.enabled).ToList();

        public static void RunFrame(float deltaTime)
        {
            frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            List<Behaviour> behaviours = Behaviours();
            foreach (Behaviour b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                b.Message("Start");
            }
            foreach (Behaviour b in behaviours.Where(b => b)) b.Message("Update");
            foreach (Routine r in routines.ToList())
            {
                if (!r.owner) routines.Remove(r);
                else if (r.frame < frameCount && Time.time >= r.until) Step(r);
            }
            foreach (Behaviour b in Behaviours()) b.Message("LateUpdate");
            Input.EndFrame();
        }

        internal static void Step(Routine r)
        {
            routines.Remove(r);
            try
            {
                if (!r.body.MoveNext()) return;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return;
            }
            // Any yield other than WaitForSeconds resumes on the next frame, so an async operation
            // is not waited on as Unity waits for it to finish.
            r.until = r.body.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
            r.frame = frameCount;
            routines.Add(r);
        }

        public static void SendFocus(bool hasFocus)
        {
            foreach (Behaviour b in Behaviours()) b.Message("OnApplicationFocus", hasFocus);
        }

        // Unloads everything, as the player does when it stops.
        public static void Unload()
        {
            foreach (GameObject o in objects.ToList()) o.DestroyNow();
            routines.Clear();
            Time.time = 0;
            Application.quitRequested = false;
        }
    }

    // Every clock follows the host's.
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime => time;
        public static float unscaledDeltaTime => deltaTime;
        public static float realtimeSinceStartup => time;
    }

    public static class Input
    {
        // Set by the host before each frame.
        public static Vector3 mousePosition;
        public static readonly bool[] mouseButtons = new bool[3];
        static readonly bool[] lastFrame = new bool[3];

        public static bool GetMouseButton(int button) => mouseButtons[button];
        public static bool GetMouseButtonDown(int button) => mouseButtons[button] && !lastFrame[button];
        public static bool GetMouseButtonUp(int button) => !mouseButtons[button] && lastFrame[button];
        internal static void EndFrame() => mouseButtons.CopyTo(lastFrame, 0);
    }

    public static class Application
    {
        public static string version = "";
        public static bool quitRequested;
        static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "mascot");

        public static string persistentDataPath
        {
            get => Directory.CreateDirectory(dataPath).FullName;
            // A setter, which Unity's persistentDataPath does not have.
            set => dataPath = value;
        }

        public static void OpenURL(string url) => Console.WriteLine("[open] " + url);

        public static void Quit()
        {
            Console.WriteLine("[quit]");
            quitRequested = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("[log] " + message);
        public static void LogError(object message) => Console.WriteLine("[error] " + message);
    }

    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json writes public properties too and skips private fields marked
        /// SerializeField, unlike Unity's JsonUtility.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint) => JsonSerializer.Serialize(obj, obj.GetType(), new JsonSerializerOptions { IncludeFields = true, WriteIndented = prettyPrint });
        // Empty text gives null, as the engine's does; other malformed text throws.
        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }

    public class SerializeField : Attribute { }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public class RequireComponent : Attribute
    {
        /// <summary>
        /// Records nothing: adding a component here never adds the one it requires, as Unity's
        /// AddComponent does.
        /// </summary>
        public RequireComponent(Type type) { }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType = RuntimeInitializeLoadType.AfterSceneLoad) => this.loadType = loadType;
    }
}
