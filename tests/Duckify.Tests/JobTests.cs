/*
 * Checks when Duckify swaps materials and when it leaves them alone. Each test builds a Host,
 * which makes a temporary game folder, captures the console and provides a manager object. Each
 * test then loads the plugin, builds the level and reads materials and log text back. The cases
 * cover the pass on GenerateDone, an enemy spawned later, a scene load after generation, unloading
 * the plugin and DUckTextures hiding its own object.
 */
using Alranix.Duckify;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Duckify.Tests
{
    public class JobTests
    {
        [Fact]
        public void LevelGetsDuckInEverySlotOnceGenerated()
        {
            using var host = new Host();
            var level = host.LoadDuckifyAndLevel();
            level.GenerateDone();
            Assert.Contains("Duckify initialized. Source: Material 'Duck'", host.Log);
            // The level has Floor (Concrete) and Wall (Brick, Trim), so three slots. Each expects
            // "duck", the file name of assets/duck/duck.mat, since the stub bundle lowercases
            // paths.
            Assert.Equal("duck,duck,duck", Host.Materials(level.LevelParent));
        }

        [Fact]
        public void MissingBundleLeavesPluginInert()
        {
            using var host = new Host(bundle: null);
            var level = host.LoadDuckifyAndLevel();
            // Spawned before GenerateDone, so the enemy is in the scene when the pass would run.
            var enemy = Props.Spawn<Enemy>("Enemy", "Hide");
            level.GenerateDone();
            // With no bundle file written, the error comes from the log source named in the
            // prefix, and nothing changes.
            Assert.Contains("[Error : Duckify: One-Shot On Level Build] Duck material not found.", host.Log);
            Assert.Equal("Concrete,Brick,Trim", Host.Materials(level.LevelParent));
            Assert.Equal("Hide", Host.Materials(enemy));
        }

        [Fact]
        public void EnemySpawnedAfterGenerationGetsDuckFromItsAwake()
        {
            using var host = new Host();
            host.LoadDuckifyAndLevel().GenerateDone();
            // Props.Spawn adds the model before the Enemy component, so the renderer already
            // exists when Enemy's Awake runs.
            Assert.Equal("duck", Host.Materials(Props.Spawn<Enemy>("Enemy", "Hide")));
        }

        [Fact]
        public void SceneLoadedAfterGenerationRunsThePass()
        {
            using var host = new Host();
            SceneManager.LoadScene("Level");
            var level = Props.Level();
            level.GenerateDone();
            host.Load<DuckifyPlugin>();
            // GenerateDone ran before the plugin was added, so nothing changes until a sceneLoaded
            // event arrives. The additive load keeps the level alive.
            Assert.Equal("Concrete,Brick,Trim", Host.Materials(level.LevelParent));
            SceneManager.LoadScene("Extra", LoadSceneMode.Additive);
            Assert.Equal("duck,duck,duck", Host.Materials(level.LevelParent));
        }

        [Fact]
        public void DestroyedPluginRemovesItsPatches()
        {
            using var host = new Host();
            host.LoadDuckifyAndLevel().GenerateDone();
            host.Unload();
            // Destroying the manager sends OnDestroy to the plugin. After that, a new Enemy's
            // Awake keeps its own material.
            Assert.Equal("Hide", Host.Materials(Props.Spawn<Enemy>("Enemy", "Hide")));
        }

        [Fact]
        public void DUckTexturesLoadsHidden()
        {
            using var host = new Host();
            var parent = new GameObject("Parent");
            var go = new GameObject("DUckTextures");
            go.transform.parent = parent.transform;
            go.AddComponent<DUckTextures.DUckTextures>();
            Assert.Contains("[Info : DUckTextures] Belririx.DUckTextures v1.0 has loaded!", host.Log);
            Assert.Equal(HideFlags.HideAndDontSave, go.hideFlags);
            // The plugin is expected to detach its object from Parent and mark it HideAndDontSave.
            Assert.Null(go.transform.parent);
        }
    }
}
