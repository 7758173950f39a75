// Stand-in of the UnityEngine engine, which is not on this machine: only the members that the
// plugins, the start and the tests call, doing the engine's part in plain C#.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum HideFlags { HideAndDontSave = 61 }

    public class Object
    {
        private static int lastId;
        private readonly int id = ++lastId;

        public string name { get; set; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;

        /// <summary>
        /// Unlike Unity, the flag is ignored, and prefabs loaded from a bundle are returned as
        /// well, since every GameObject joins the live list.
        /// </summary>
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            GameObject.live.SelectMany(g => g.components.OfType<T>()).ToArray();

        // Destroying a GameObject destroys its children too; each component hears OnDestroy.
        public static void Destroy(Object obj)
        {
            // Unlike Unity, which destroys at the end of the frame, this happens at once. Any
            // argument other than a GameObject fails the cast here.
            var go = (GameObject)obj;
            foreach (var child in go.transform.children.ToArray()) Destroy(child.gameObject);
            GameObject.live.Remove(go);
            foreach (var c in go.components) SendMessage(c, "OnDestroy");
        }

        public static void DontDestroyOnLoad(Object target) => ((GameObject)target).scene = SceneManager.dontDestroyOnLoad;

        // Runs a message such as Awake, public or private, as the engine does.
        internal static void SendMessage(Component target, string message) =>
            target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(target, null);
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private Scene ownScene = SceneManager.GetActiveScene();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            live.Add(this);
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)components[0];
        public Scene scene { get => transform.parent?.gameObject.scene ?? ownScene; internal set => ownScene = value; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            components.Add(c);
            SendMessage(c, "Awake");
            return c;
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
                foreach (var c in t.gameObject.components.OfType<T>()) return c;
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            components.OfType<T>().Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public T GetComponentInParent<T>(bool includeInactive) => gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Transform parent
        {
            get => parentTransform;
            set { parentTransform?.children.Remove(this); parentTransform = value; value?.children.Add(this); }
        }
    }

    public class Renderer : Component
    {
        private Material[] slots = new Material[0];

        public Material[] sharedMaterials { get => (Material[])slots.Clone(); set => slots = (Material[])value.Clone(); }

        public Material sharedMaterial
        {
            get => slots.FirstOrDefault();
            set { if (slots.Length == 0) slots = new Material[1]; slots[0] = value; }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer { }
    public sealed class SpriteRenderer : Renderer { }
    public sealed class Canvas : Behaviour { }

    public sealed class Camera : Behaviour
    {
        public static Camera[] allCameras => FindObjectsOfType<Camera>(true).Where(c => c.enabled).ToArray();
        public float depth { get; set; }
        public int cullingMask { get; set; } = ~0;
    }

    public sealed class Material : Object
    {
        public Shader shader { get; set; }
    }

    public sealed class Shader : Object
    {
        public bool isSupported { get; internal set; }
    }

    public struct LayerMask
    {
        // The engine's built-in layers, then the game's own.
        private static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Player" };
        public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);
    }

    // A bundle file here is plain text: "UnityFS", then one asset path a line. A .mat line may add
    // "unsupported"; a .prefab line may add the .mat path its renderer uses.
    public sealed class AssetBundle : Object
    {
        private readonly List<(string path, Object asset)> assets = new List<(string, Object)>();

        public static AssetBundle LoadFromFile(string path)
        {
            var lines = File.ReadAllLines(path);
            if (lines.Length == 0 || lines[0] != "UnityFS") return null;
            var bundle = new AssetBundle();
            foreach (var line in lines.Skip(1))
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                var assetPath = words[0].ToLowerInvariant();
                var extra = words.Length > 1 ? words[1] : null;
                if (assetPath.EndsWith(".mat")) bundle.assets.Add((assetPath, MakeMaterial(assetPath, extra != "unsupported")));
                else if (assetPath.EndsWith(".prefab"))
                {
                    // Unlike assets in a real bundle, each prefab here is a live object in the
                    // active scene, so scene loads and FindObjectsOfType see it.
                    var prefab = new GameObject(Path.GetFileNameWithoutExtension(assetPath));
                    var renderer = prefab.AddComponent<Renderer>();
                    if (extra != null) renderer.sharedMaterial = MakeMaterial(extra, true);
                    bundle.assets.Add((assetPath, prefab));
                }
            }
            return bundle;
        }

        private static Material MakeMaterial(string assetPath, bool supported) =>
            new Material { name = Path.GetFileNameWithoutExtension(assetPath), shader = new Shader { isSupported = supported } };

        public T LoadAsset<T>(string name) where T : Object =>
            assets.Where(a => a.asset is T && (a.path.Equals(name, StringComparison.OrdinalIgnoreCase) ||
                                               Path.GetFileNameWithoutExtension(a.path).Equals(name, StringComparison.OrdinalIgnoreCase)))
                  .Select(a => (T)a.asset).FirstOrDefault();

        public string[] GetAllAssetNames() => assets.Select(a => a.path).ToArray();
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public sealed class Scene
    {
        public bool isLoaded { get; internal set; } = true;
        public bool IsValid() => true;
    }

    public static class SceneManager
    {
        internal static readonly Scene dontDestroyOnLoad = new Scene();
        private static Scene active = new Scene();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        // Single unloads the active scene, destroying its objects; Additive loads beside it.
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // Unlike Unity, which finishes a load in a later frame, the old scene is torn down and
            // sceneLoaded fires before this call returns.
            var scene = new Scene();
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in GameObject.live.Where(g => g.transform.parent == null && g.scene == active).ToList()) Object.Destroy(go);
                active.isLoaded = false;
                active = scene;
            }
            sceneLoaded?.Invoke(scene, mode);
        }
    }
}
