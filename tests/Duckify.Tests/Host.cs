using System;
using System.IO;
using System.Linq;
using Alranix.Duckify;
using BepInEx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Duckify.Tests
{
    // A temporary game folder with a bundle and a .cfg, a manager object that the plugins are added
    // to as the mod loader does, and the level's objects, built with the stand-in engine.
    internal sealed class Host : IDisposable
    {
        public const string DuckBundle = "UnityFS\nassets/duck/duck.mat";

        private readonly TextWriter console = Console.Out;
        private readonly StringWriter output = new StringWriter();
        private readonly GameObject manager = new GameObject("Manager");
        private readonly string root = Directory.CreateTempSubdirectory().FullName;

        public Host(string bundle = DuckBundle, string cfg = "", string bundleFolder = "BepInEx/plugins")
        {
            Console.SetOut(output);
            Paths.GameRootPath = root;
            Write("BepInEx/config/com.alranix.duckify.cfg", cfg);
            if (bundle != null) Write(bundleFolder + "/duck", bundle);
            UnityEngine.Object.DontDestroyOnLoad(manager);
        }

        public string Log => output.ToString();

        public T Load<T>() where T : BaseUnityPlugin => manager.AddComponent<T>();

        public void Unload() => UnityEngine.Object.Destroy(manager);

        // Loads Duckify as the mod loader does, then the level scene, and builds the level.
        public LevelGenerator LoadDuckifyAndLevel()
        {
            Load<DuckifyPlugin>();
            SceneManager.LoadScene("Level");
            return Props.Level();
        }

        public static string Materials(GameObject root) =>
            string.Join(",", root.GetComponentsInChildren<Renderer>(true).SelectMany(r => r.sharedMaterials).Select(m => m?.name));

        private void Write(string relativePath, string text)
        {
            var path = Path.Combine(root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public void Dispose()
        {
            Unload();
            SceneManager.LoadScene("Empty");
            Console.SetOut(console);
            Directory.Delete(root, true);
        }
    }
}
