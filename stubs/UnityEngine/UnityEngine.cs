// Stand-in for the Unity engine (UnityEngine): no renderer, physics, sound device or editor. It holds the
// members the game's scripts call, runs their life cycle as Unity does, and gives the host (example/) what
// the Unity player does: Application.RunFrame, SceneManager.AddScene and Resources.Add.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class HideInInspector : Attribute
    {
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static float Distance(Vector3 a, Vector3 b)
        {
            var d = a - b;
            return MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
        public static Color blue => new Color(0, 0, 1);
        public static Color yellow => new Color(1, 0.92156863f, 0.015686275f);
        public static Color cyan => new Color(0, 1, 1);
        public static Color magenta => new Color(1, 0, 1);

        /// <summary>
        /// Exact comparison, unlike Unity, where Color equality goes through Vector4's approximate
        /// == and tolerates tiny differences.
        /// </summary>
        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public override bool Equals(object other) => other is Color c && this == c;
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public class Object
    {
        public string name;

        /// <summary>
        /// The copy keeps the original's name, unlike Unity, which adds "(Clone)" to it.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent) =>
            SceneManager.Build(() => Copy(original, parent));

        static GameObject Copy(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name);
            copy.activeSelf = original.activeSelf;
            copy.transform.parent = parent;
            copy.transform.localPosition = original.transform.localPosition;
            foreach (var component in original.components.Where(c => !(c is Transform)))
            {
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            foreach (var child in original.transform.children.ToList())
            {
                Copy(child, copy.transform);
            }
            return copy;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            (target as GameObject ?? ((Component)target).gameObject).kept = true;
        }

        /// <summary>The components of type T on the active objects of the loaded scenes.</summary>
        public static T[] FindObjectsOfType<T>() where T : Component =>
            SceneManager.roots.ToList().SelectMany(r => r.GetComponentsInChildren<T>()).Where(c => c.gameObject.activeInHierarchy).ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            SceneManager.roots.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Sends no OnEnable or OnDisable, unlike Unity; only a first Awake can follow here.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            SceneManager.Wake(this);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() =>
            components.OfType<T>().Concat(transform.children.SelectMany(c => c.GetComponentsInChildren<T>())).ToArray();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            SceneManager.Wake(this);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        /// <summary>Active in the hierarchy of a loaded scene.</summary>
        internal bool live => gameObject.activeInHierarchy && SceneManager.roots.Contains(transform.root.gameObject);

        /// <summary>Runs one of the script's messages (Awake, Start, Update...), private or not, if it has one.</summary>
        internal void Send(string message)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        /// <summary>Runs the routine to its first yield, then one step a frame until it ends.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            // Whatever the routine yields, it advances once a frame, unlike Unity, where yields
            // such as WaitForSeconds delay the next step. No Coroutine object is returned.
            if (routine.MoveNext())
            {
                SceneManager.coroutines.Add((this, routine));
            }
        }
    }

    public class Transform : Component
    {
        internal readonly List<GameObject> children = new List<GameObject>();
        Transform _parent;
        public Vector3 localPosition;

        public Transform parent
        {
            get => _parent;
            // Keeps localPosition, so the world position shifts with the new parent, unlike Unity,
            // whose parent setter keeps the world position.
            set
            {
                (_parent == null ? SceneManager.roots : _parent.children).Remove(gameObject);
                _parent = value;
                (_parent == null ? SceneManager.roots : _parent.children).Add(gameObject);
            }
        }

        public Transform root => _parent == null ? this : _parent.root;

        /// <summary>The world position: the local one added to the parent's (nothing rotates or scales here).</summary>
        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }

        public void Translate(float x, float y, float z)
        {
            localPosition += new Vector3(x, y, z);
        }
    }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
    }

    public struct Bounds
    {
        public Vector3 center;
    }

    public class PolygonCollider2D : Component
    {
        /// <summary>
        /// The centre is the transform's position, unlike Unity, where the bounds enclose the
        /// collider's shape.
        /// </summary>
        public Bounds bounds => new Bounds { center = transform.position };
    }

    /// <summary>No sound device: it only keeps its state.</summary>
    public class AudioSource : Component
    {
        bool paused;
        /// <summary>Playing from the start, as a source with Unity's default play on awake.</summary>
        public bool isPlaying { get; private set; } = true;

        public void Play()
        {
            isPlaying = true;
            paused = false;
        }

        public void Pause()
        {
            paused = paused || isPlaying;
            isPlaying = false;
        }

        public void UnPause()
        {
            isPlaying = isPlaying || paused;
            paused = false;
        }
    }

    /// <summary>No renderer: it only keeps its state.</summary>
    public class ParticleSystem : Component
    {
        float endTime = float.MinValue;
        public Color startColor = Color.white;
        public float duration = 1;
        public bool isPlaying => Time.time < endTime;

        public void Play()
        {
            endTime = Time.time + duration;
        }
    }

    /// <summary>A plain mapping: world and screen points are the same here.</summary>
    public class Camera : Component
    {
        /// <summary>
        /// Not tied to any object, unlike Unity, where Camera.main is the enabled camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main = new Camera();
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>The upper bound is excluded.</summary>
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Time
    {
        public static float deltaTime;
        public static float time;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Resources
    {
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        public static T Load<T>(string path) where T : Object => prefabs.GetValueOrDefault(path) as T;

        /// <summary>Host: builds a prefab under a Resources path. It stays out of every scene and never wakes.</summary>
        public static void Add(string path, Func<GameObject> build)
        {
            prefabs[path] = SceneManager.Build(() =>
            {
                var prefab = build();
                SceneManager.roots.Remove(prefab);
                return prefab;
            });
        }
    }

    /// <summary>Kept in prefs.json in the data folder, so that they last from one start to the next.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> prefs;
        static string file => Path.Combine(Application.persistentDataPath, "prefs.json");

        static Dictionary<string, string> all => prefs ??= File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
            : new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue = "") => all.GetValueOrDefault(key, defaultValue);
        public static int GetInt(string key, int defaultValue = 0) => int.Parse(GetString(key, defaultValue.ToString()));
        public static void SetInt(string key, int value) => SetString(key, value.ToString());

        public static void SetString(string key, string value)
        {
            // Each set writes the whole file at once, unlike Unity, which saves on quit or on
            // PlayerPrefs.Save.
            all[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(file, JsonSerializer.Serialize(all));
        }
    }

    public enum RuntimePlatform
    {
        WindowsEditor,
        IPhonePlayer,
        Android
    }

    public static class Application
    {
        /// <summary>Android, the game's store build, unless the host or a test sets it.</summary>
        public static RuntimePlatform platform = RuntimePlatform.Android;

        /// <summary>The data folder: COLOR_GAME_DATA, else color-game in the user's local data folder.</summary>
        public static string persistentDataPath => Environment.GetEnvironmentVariable("COLOR_GAME_DATA") ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "color-game");

        /// <summary>No browser or store here.</summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);

        /// <summary>Host: runs one frame; true when it ended by loading a scene.</summary>
        public static bool RunFrame(float deltaTime) => SceneManager.RunFrame(deltaTime);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new List<(MonoBehaviour, IEnumerator)>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static Scene active;
        static string pending;
        static int building;

        public static Scene GetActiveScene() => active;

        /// <summary>Host: the code that builds a scene's objects, as its scene file would.</summary>
        public static void AddScene(string sceneName, Action build) => scenes[sceneName] = build;

        /// <summary>The scene is loaded at the end of the frame.</summary>
        public static void LoadScene(string sceneName)
        {
            if (scenes.ContainsKey(sceneName))
            {
                pending = sceneName;
            }
            else
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
            }
        }

        /// <summary>Objects made in build wake only once it is done, with their fields set.</summary>
        internal static T Build<T>(Func<T> build)
        {
            building++;
            try
            {
                return build();
            }
            finally
            {
                building--;
                roots.ToList().ForEach(Wake);
            }
        }

        /// <summary>Awake for each script of the object and its children that has become active in a scene.</summary>
        internal static void Wake(GameObject gameObject)
        {
            foreach (var script in gameObject.GetComponentsInChildren<MonoBehaviour>())
            {
                if (building == 0 && !script.awoken && script.live)
                {
                    script.awoken = true;
                    script.Send("Awake");
                }
            }
        }

        internal static bool RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            var routines = coroutines.ToList();
            var scripts = Object.FindObjectsOfType<MonoBehaviour>().Where(s => s.awoken).ToList();
            foreach (var script in scripts.Where(s => !s.started && s.live))
            {
                script.started = true;
                script.Send("Start");
            }
            // FixedUpdate runs exactly once per frame whatever the frame time, unlike Unity's
            // fixed timestep, and no LateUpdate is sent.
            foreach (var message in new[] { "FixedUpdate", "Update" })
            {
                foreach (var script in scripts.Where(s => s.started))
                {
                    if (script.live)
                    {
                        script.Send(message);
                    }
                }
            }
            foreach (var coroutine in routines)
            {
                if (!coroutine.owner.live || !coroutine.routine.MoveNext())
                {
                    coroutines.Remove(coroutine);
                }
            }
            if (pending == null)
            {
                return false;
            }
            active = new Scene { name = pending };
            pending = null;
            // Dropped objects get no OnDisable or OnDestroy, unlike Unity, which destroys them
            // when a scene loads.
            roots.RemoveAll(r => !r.kept);
            Build(() => { scenes[active.name](); return 0; });
            return true;
        }
    }
}
