/*
 * Loads the duck material from an asset bundle and wires DuckCore to apply it. Awake binds the
 * config entries, then loads and checks the material. Only when that succeeds does it copy the
 * settings into DuckCore's static fields, hook scene loads and apply the Harmony patches. On each
 * scene load the de-dupe set and overlay mask are reset, and a pass runs when the level is already
 * generated. Otherwise the level-generation postfix runs it later.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Alranix.Duckify
{
    [BepInPlugin("com.alranix.duckify", "Duckify: One-Shot On Level Build", "1.6.0")]
    public sealed class DuckifyPlugin : BaseUnityPlugin
    {
        private Harmony _harmony;

        /// <summary>
        /// Config entries are read once in Awake; later edits do not reach DuckCore.
        /// </summary>
        private ConfigEntry<string> _bundleName;
        private ConfigEntry<string> _materialName;
        private ConfigEntry<string> _prefabName;

        private ConfigEntry<bool> _includeMap;
        private ConfigEntry<bool> _includeEnemies;
        private ConfigEntry<bool> _includeValuables;
        private ConfigEntry<bool> _includePhysObjects;

        private ConfigEntry<bool> _includeParticles;
        private ConfigEntry<bool> _includeSprites;
        private ConfigEntry<bool> _excludePlayers;

        private void Awake()
        {
            _bundleName   = Config.Bind("DuckAsset", "BundleFileName", "duck", "AssetBundle filename (e.g., 'duck.bundle').");
            _materialName = Config.Bind("DuckAsset", "MaterialName", "Duck", "Material name inside the bundle.");
            _prefabName   = Config.Bind("DuckAsset", "PrefabName", "Duck", "Optional prefab that has a Renderer using the material.");

            _includeMap        = Config.Bind("Targets", "IncludeMap", true,  "Duckify LevelGenerator.LevelParent (walls/floors).");
            _includeEnemies    = Config.Bind("Targets", "IncludeEnemies", true, "Duckify Enemy renderers.");
            _includeValuables  = Config.Bind("Targets", "IncludeValuables", true, "Duckify ValuableObject renderers.");
            _includePhysObjects= Config.Bind("Targets", "IncludePhysObjects", true, "Duckify PhysGrabObject renderers.");

            _includeParticles = Config.Bind("Filters", "IncludeParticles", false, "Also replace ParticleSystemRenderer materials.");
            _includeSprites   = Config.Bind("Filters", "IncludeSprites", false, "Also replace SpriteRenderer materials.");
            _excludePlayers   = Config.Bind("Filters", "ExcludePlayers", true, "Never touch player visuals and cameras.");

            // On failure Awake returns before any hook or patch is installed, so DuckCore.Duck
            // stays null and every pass does nothing.
            var m = LoadDuckMaterial(out var source);
            if (m == null)
            {
                Logger.LogError("Duck material not found. Provide a bundle with a Material named 'Duck'.");
                return;
            }
            // A material whose shader cannot run here is rejected the same way as a missing one.
            if (m.shader == null || !m.shader.isSupported)
            {
                Logger.LogError("Duck material's shader unsupported on this platform.");
                return;
            }

            // DuckCore gets fixed copies of the config values, not the entries themselves.
            DuckCore.Log                 = Logger;
            DuckCore.Duck                = m;
            DuckCore.IncludeParticles    = _includeParticles.Value;
            DuckCore.IncludeSprites      = _includeSprites.Value;
            DuckCore.ExcludePlayers      = _excludePlayers.Value;
            DuckCore.IncludeMap          = _includeMap.Value;
            DuckCore.IncludeEnemies      = _includeEnemies.Value;
            DuckCore.IncludeValuables    = _includeValuables.Value;
            DuckCore.IncludePhysObjects  = _includePhysObjects.Value;

            SceneManager.sceneLoaded += OnSceneLoaded;

            _harmony = new Harmony("com.alranix.duckify.oneshot");
            // PatchAll applies every [HarmonyPatch] class in this assembly, including the
            // level-done and Awake postfixes.
            _harmony.PatchAll();

            Logger.LogInfo($"Duckify initialized. Source: {source}");
        }

        private void OnDestroy()
        {
            // Unpatching is best effort, and the scene hook is still removed if it fails.
            try { _harmony?.UnpatchSelf(); } catch { }
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        // On a fresh scene, clear cache and compute overlay-only layers
        private void OnSceneLoaded(Scene s, LoadSceneMode m)
        {
            // Order matters: the de-dupe set and overlay mask must be fresh before the pass below
            // reads them.
            DuckCore.ResetProcessed();
            DuckCore.ComputeOverlayMasks();

            // If the level is already generated, run one pass now.
            try
            {
                var lg = LevelGenerator.Instance;
                // If generation has not finished, the GenerateDone postfix runs the pass later.
                if (lg != null && lg.Generated)
                {
                    DuckCore.RunOneShotPass();
                }
            }
            catch { }
        }

        // ---------- Asset ----------
        private Material LoadDuckMaterial(out string source)
        {
            source = "<none>";
            try
            {
                string dir = Path.GetDirectoryName(Info.Location);
                var candidates = new List<string>();

                // Directory candidates come first; with bundle name "duck" they are dir/duck,
                // dir/duck.bundle and dir/duck.assets, followed by the same three names in the
                // plugin and game-root folders.
                if (!string.IsNullOrEmpty(dir))
                {
                    candidates.Add(Path.Combine(dir, _bundleName.Value));
                    candidates.Add(Path.Combine(dir, _bundleName.Value + ".bundle"));
                    candidates.Add(Path.Combine(dir, _bundleName.Value + ".assets"));
                }

                candidates.Add(Path.Combine(Paths.PluginPath, _bundleName.Value));
                candidates.Add(Path.Combine(Paths.PluginPath, _bundleName.Value + ".bundle"));
                candidates.Add(Path.Combine(Paths.PluginPath, _bundleName.Value + ".assets"));
                candidates.Add(Path.Combine(Paths.GameRootPath, _bundleName.Value));
                candidates.Add(Path.Combine(Paths.GameRootPath, _bundleName.Value + ".bundle"));
                candidates.Add(Path.Combine(Paths.GameRootPath, _bundleName.Value + ".assets"));

                // The first path that exists wins, even if it turns out not to be a loadable
                // bundle.
                string path = candidates.FirstOrDefault(File.Exists);
                if (string.IsNullOrEmpty(path)) return null;

                var bundle = AssetBundle.LoadFromFile(path);
                if (bundle == null) return null;

                // Lookup order: the material by its configured name, then a prefab's renderer
                // material, then any .mat asset whose path contains "duck".
                var mat = bundle.LoadAsset<Material>(_materialName.Value);
                if (mat != null) { source = $"Material '{_materialName.Value}'"; return mat; }

                var prefab = bundle.LoadAsset<GameObject>(_prefabName.Value);
                if (prefab != null)
                {
                    var r = prefab.GetComponentInChildren<Renderer>(true);
                    if (r != null)
                    {
                        // Prefers the renderer's first material and falls back to the first entry
                        // of its material array.
                        if (r.sharedMaterial != null) { source = "Prefab renderer material"; return r.sharedMaterial; }
                        if (r.sharedMaterials != null && r.sharedMaterials.Length > 0)
                        { source = "Prefab first sharedMaterial"; return r.sharedMaterials[0]; }
                    }
                }

                foreach (var name in bundle.GetAllAssetNames())
                {
                    // Asset names are full paths inside the bundle, so "duck" may match a folder
                    // name as well as the file name.
                    if (name.EndsWith(".mat", StringComparison.OrdinalIgnoreCase) &&
                        name.IndexOf("duck", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        var m2 = bundle.LoadAsset<Material>(name);
                        if (m2 != null) { source = $"Material '{name}'"; return m2; }
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                // Any exception ends the search and returns null, which Awake reports as a missing
                // material.
                Logger.LogError("Duck material load failed: " + ex);
                return null;
            }
        }
    }
}
