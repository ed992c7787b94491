// A plain stand-in for the Unity engine, which cannot run here: only the members that the game's
// scripts and the console host call. There is no scene file, so objects are made as they are
// looked up; nothing is drawn and no sound is heard.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine {
    public class Object {
        public virtual string name { get; set; }

        /// <summary>
        /// Copies get fresh components of the same types with default field values; Unity's
        /// Instantiate copies the original's serialized values.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent) {
            GameObject copy = original.Copy();
            copy.name = original.name + "(Clone)";
            copy.transform.parent = parent;
            return copy;
        }
    }

    public class GameObject : Object {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene) {
            this.name = name;
            transform = AddComponent<Transform>();
            if (inScene) roots.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        /// <summary>
        /// Searches only root objects and makes a new root when none matches; Unity searches all
        /// active objects and returns null.
        /// </summary>
        public static GameObject Find(string name) => roots.FirstOrDefault(g => g.name == name) ?? new GameObject(name);

        /// <summary>
        /// A missing component is added and returned here; Unity's GetComponent returns null.
        /// </summary>
        public T GetComponent<T>() where T : Component, new() => TryGetComponent(out T c) ? c : AddComponent<T>();

        public bool TryGetComponent<T>(out T component) where T : Component {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }

        public T AddComponent<T>() where T : Component, new() => (T)AddComponent(typeof(T));

        Component AddComponent(Type type) {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            // As Unity's serializer does, null public fields of [Serializable] classes get an instance.
            foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance)) {
                if (f.FieldType.IsClass && f.FieldType.IsDefined(typeof(SerializableAttribute), false)
                    && f.FieldType.GetConstructor(Type.EmptyTypes) != null && f.GetValue(c) == null) {
                    f.SetValue(c, Activator.CreateInstance(f.FieldType));
                }
            }
            if (c is MonoBehaviour m) MonoBehaviour.all.Add(m);
            return c;
        }

        internal GameObject Copy() {
            var copy = new GameObject(name, false) { activeSelf = activeSelf };
            foreach (Component c in components.Skip(1)) copy.AddComponent(c.GetType());
            for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.Copy().transform.parent = copy.transform;
            return copy;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : Component, new() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>() where T : Component {
            for (Transform t = transform; t != null; t = t.parent) {
                if (t.gameObject.TryGetComponent(out T c)) return c;
            }
            return null;
        }
    }

    public class Transform : Component {
        readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector2 localPosition;

        public Transform parent {
            get => parentTransform;
            set {
                if (parentTransform != null) parentTransform.children.Remove(this);
                else GameObject.roots.Remove(gameObject);
                parentTransform = value;
                // A null parent throws here; Unity accepts null and makes the object a root.
                value.children.Add(this);
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetAsFirstSibling() {
            parentTransform.children.Remove(this);
            parentTransform.children.Insert(0, this);
        }

        // Walks the path by name, inactive children too, and makes any child that is missing.
        public Transform Find(string path) {
            Transform t = this;
            foreach (string part in path.Split('/')) {
                Transform next = t.children.FirstOrDefault(c => c.name == part);
                // Unity's Transform.Find returns null for a missing child instead.
                if (next == null) {
                    next = new GameObject(part, false).transform;
                    next.parent = t;
                }
                t = next;
            }
            return t;
        }
    }

    public class RectTransform : Component {
        public Vector2 anchoredPosition;
    }

    public class MonoBehaviour : Component {
        internal static readonly List<MonoBehaviour> all = new List<MonoBehaviour>();
        readonly List<(IEnumerator routine, double due)> routines = new List<(IEnumerator, double)>();
        bool started;

        public void StartCoroutine(IEnumerator routine) {
            // Any yielded value other than WaitForSeconds resumes on the next frame; Unity also
            // waits on a yielded coroutine or enumerator.
            if (routine.MoveNext()) routines.Add((routine, Time.now + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
        }

        void Call(string method) {
            MethodInfo m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try {
                m?.Invoke(this, null);
            } catch (TargetInvocationException e) {
                Debug.Log(e.InnerException);
            }
        }

        // One frame: Start once, then Update, then the due coroutines of each active behaviour.
        public static void RunFrame(float seconds) {
            Time.now += seconds * Time.timeScale;
            foreach (MonoBehaviour b in all.ToList()) {
                if (!all.Contains(b) || !b.gameObject.activeInHierarchy) continue;
                // Only Start and Update are sent; Unity also sends Awake, OnEnable and other
                // messages.
                if (!b.started) {
                    b.started = true;
                    b.Call("Start");
                }
                b.Call("Update");
                foreach (var r in b.routines.Where(r => r.due <= Time.now).ToList()) {
                    b.routines.Remove(r);
                    b.StartCoroutine(r.routine);
                }
            }
        }
    }

    public class WaitForSeconds {
        public readonly float seconds;

        public WaitForSeconds(float seconds) {
            this.seconds = seconds;
        }
    }

    public class HideInInspector : Attribute { }

    public struct Vector2 {
        public float x, y;
        public static readonly Vector2 zero = new Vector2(0, 0);

        public Vector2(float x, float y) {
            this.x = x;
            this.y = y;
        }
    }

    public static class Time {
        internal static double now;
        public static float time => (float)now;
        public static float timeScale = 1;
    }

    public static class Random {
        static readonly System.Random random = new System.Random();

        public static int Range(int min, int max) => random.Next(min, max);

        public static float Range(float min, float max) => min + (max - min) * random.Next(int.MaxValue) / (float)(int.MaxValue - 1);
    }

    public static class Debug {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application {
        public static event Action quitting;

        /// <summary>
        /// Only raises quitting; Unity's player also closes the application.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
    }

    public class TextAsset : Object {
        public string text;
    }

    public class Sprite : Object { }

    public class AudioClip : Object {
        public float length;
    }

    public class AudioSource : Component {
        // Each Play is noted here, for the host to show.
        public static readonly List<(AudioSource source, AudioClip clip)> started = new List<(AudioSource, AudioClip)>();
        public AudioClip clip;
        public bool mute;
        public bool isPlaying { get; private set; }

        public void Play() {
            isPlaying = true;
            started.Add((this, clip));
        }

        public void Stop() => isPlaying = false;
    }

    public class Animator : Component {
        string state;

        // There are no animation clips: the state is only recorded.
        public void Play(string stateName) => state = stateName;
    }

    public static class Resources {
        static readonly string root = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object {
            // Any path gives a new empty object here, even with no asset; Unity returns null for a
            // missing asset.
            if (typeof(T) == typeof(GameObject)) return new GameObject(Path.GetFileName(path), false) as T;
            string file = Path.Combine(root, path + Extension(typeof(T)));
            return File.Exists(file) ? (T)Read(typeof(T), file) : null;
        }

        public static T[] LoadAll<T>(string path) where T : Object =>
            Directory.GetFiles(Path.Combine(root, path), "*" + Extension(typeof(T))).Select(f => (T)Read(typeof(T), f)).ToArray();

        static string Extension(Type type) => type == typeof(TextAsset) ? ".txt" : type == typeof(Sprite) ? ".png" : ".wav";

        static Object Read(Type type, string file) {
            string name = Path.GetFileNameWithoutExtension(file);
            if (type == typeof(TextAsset)) return new TextAsset { name = name, text = File.ReadAllText(file) };
            if (type == typeof(Sprite)) return new Sprite { name = name };
            // A plain 44-byte WAV header: bytes per second at 28, the data's size at 40.
            byte[] wav = File.ReadAllBytes(file);
            return new AudioClip { name = name, length = BitConverter.ToInt32(wav, 40) / (float)BitConverter.ToInt32(wav, 28) };
        }
    }

    public static class PlayerPrefs {
        static readonly string file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");
        static readonly Dictionary<string, string> prefs = File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();

        public static string GetString(string key) => prefs.TryGetValue(key, out string value) ? value : "";

        public static void SetString(string key, string value) {
            prefs[key] = value;
            // Writes the file on every change; Unity writes PlayerPrefs to disk on quit or on
            // PlayerPrefs.Save.
            Save();
        }

        public static void DeleteAll() {
            prefs.Clear();
            Save();
        }

        static void Save() => File.WriteAllText(file, JsonSerializer.Serialize(prefs));
    }

    public static class JsonUtility {
        // Public fields only; fields that hold engine objects are left out.
        static readonly JsonSerializerOptions options = new JsonSerializerOptions {
            IncludeFields = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver {
                Modifiers = {
                    info => {
                        if (info.Kind != JsonTypeInfoKind.Object) return;
                        foreach (var p in info.Properties.Where(p => typeof(Object).IsAssignableFrom(p.PropertyType)).ToList()) info.Properties.Remove(p);
                    }
                }
            }
        };

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);

        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonSerializer.Deserialize<T>(json, options);
    }
}

namespace UnityEngine.Events {
    public class UnityEvent {
        readonly List<Action> calls = new List<Action>();

        public void AddListener(Action call) => calls.Add(call);

        public void RemoveAllListeners() => calls.Clear();

        public void Invoke() {
            foreach (Action call in calls.ToList()) call();
        }
    }
}

namespace UnityEngine.UI {
    public class Text : Component {
        public string text = "";
    }

    public class Image : Component {
        public Sprite sprite;
    }

    public class Button : Component {
        public readonly Events.UnityEvent onClick = new Events.UnityEvent();
    }

    public class InputField : Component {
        string value = "";

        // What is typed shows in the child "Text", as in Unity.
        public string text {
            get => value;
            set {
                this.value = value;
                transform.Find("Text").GetComponent<Text>().text = value;
            }
        }
    }
}

namespace UnityEngine.SceneManagement {
    public static class SceneManager {
        // The host's loader, which builds a scene's objects.
        public static Action<string> loader;

        public static void LoadScene(string sceneName) {
            // Loads at once; Unity's LoadScene completes the load on the next frame.
            GameObject.roots.Clear();
            MonoBehaviour.all.Clear();
            loader(sceneName);
        }
    }
}
