/*
 * Theories over what the bundle and the .cfg decide. They cover where the duck material comes
 * from, which bundles leave the plugin inert, the [Filters] flags, skipping layers that only an
 * overlay camera draws, the [Targets] switches, and objects outside the level's scene. Each test
 * writes its bundle text and config through Host, loads Duckify and the level, calls GenerateDone
 * and compares material names.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Duckify.Tests
{
    public class RuleTests
    {
        private const int OverlayLayer = 30;

        /// <summary>
        /// Case one holds only a prefab whose renderer uses feathers.mat. Case two holds stone.mat
        /// and duck/yellow.mat, and the expected source names the second by its full path. Case
        /// three places the default bundle in the game root instead of the plugins folder.
        /// </summary>
        [Theory]
        [InlineData("UnityFS\nassets/duck.prefab assets/feathers.mat", "BepInEx/plugins", "Prefab renderer material", "feathers")]
        [InlineData("UnityFS\nassets/stone.mat\nassets/duck/yellow.mat", "BepInEx/plugins", "Material 'assets/duck/yellow.mat'", "yellow")]
        [InlineData(Host.DuckBundle, ".", "Material 'Duck'", "duck")]
        public void MaterialFallsBack(string bundle, string folder, string source, string material)
        {
            using var host = new Host(bundle, bundleFolder: folder);
            var level = host.LoadDuckifyAndLevel();
            level.GenerateDone();
            Assert.Contains("Duckify initialized. Source: " + source, host.Log);
            // Three slots on Floor and Wall, so the "feathers" case expects
            // "feathers,feathers,feathers".
            Assert.Equal(string.Join(",", Enumerable.Repeat(material, 3)), Host.Materials(level.LevelParent));
        }

        /// <summary>
        /// The first text lacks the UnityFS header, so LoadFromFile returns null. The second marks
        /// the shader's isSupported false through the "unsupported" word.
        /// </summary>
        [Theory]
        [InlineData("not a bundle", "Duck material not found.")]
        [InlineData("UnityFS\nassets/duck/duck.mat unsupported", "Duck material's shader unsupported on this platform.")]
        public void UnusableBundleLeavesPluginInert(string bundle, string error)
        {
            using var host = new Host(bundle);
            var level = host.LoadDuckifyAndLevel();
            level.GenerateDone();
            Assert.Contains("[Error : Duckify: One-Shot On Level Build] " + error, host.Log);
            Assert.Equal("Concrete,Brick,Trim", Host.Materials(level.LevelParent));
        }

        [Theory]
        [InlineData("particle", "", false)]
        [InlineData("particle", "IncludeParticles = true", true)]
        [InlineData("sprite", "", false)]
        [InlineData("sprite", "IncludeSprites = true", true)]
        [InlineData("tag", "", false)]
        [InlineData("layer", "", false)]
        [InlineData("avatar", "", false)]
        [InlineData("avatar", "ExcludePlayers = false", true)]
        [InlineData("camera", "ExcludePlayers = false", false)]
        [InlineData("overlay", "ExcludePlayers = false", false)]
        [InlineData("canvas", "ExcludePlayers = false", false)]
        public void FiltersDecideWhatIsTouched(string kind, string filter, bool touched)
        {
            // The config parser keys each line as section.key, so "IncludeParticles = true" is
            // read as Filters.IncludeParticles. An empty filter leaves every default.
            using var host = new Host(cfg: "[Filters]\n" + filter);
            var level = host.LoadDuckifyAndLevel();
            var parent = level.LevelParent;
            // For camera, overlay, canvas and avatar, the renderer goes under a child carrying
            // that component. Other kinds sit directly under LevelParent.
            var holder = kind switch
            {
                "camera" => Under<Camera>(parent),
                "overlay" => Under<CameraOverlay>(parent),
                "canvas" => Under<Canvas>(parent),
                "avatar" => Under<PlayerAvatar>(parent),
                _ => parent,
            };
            Renderer renderer = kind switch
            {
                "particle" => Props.Put<ParticleSystemRenderer>("Dust", holder, "Own"),
                "sprite" => Props.Put<SpriteRenderer>("Poster", holder, "Own"),
                _ => Props.Put<Renderer>("Model", holder, "Own"),
            };
            if (kind == "tag") renderer.gameObject.tag = "Player";
            // "Player" is index 8 in the stub's layer table.
            if (kind == "layer") renderer.gameObject.layer = LayerMask.NameToLayer("Player");
            level.GenerateDone();
            // sharedMaterial is the first slot; "Own" means the renderer was skipped.
            Assert.Equal(touched ? "duck" : "Own", renderer.sharedMaterial.name);
        }

        // A base camera at depth 0 with the given mask and an overlay camera above it drawing only
        // the overlay layer: that layer is skipped only when the base camera does not draw it.
        [Theory]
        [InlineData(~(1 << OverlayLayer), false)]
        [InlineData(~0, true)]
        public void OverlayOnlyLayersAreSkipped(int baseMask, bool touched)
        {
            using var host = new Host();
            var level = host.LoadDuckifyAndLevel();
            // The base camera keeps depth 0. With mask ~(1 << 30), layer 30 is drawn only by the
            // overlay camera at depth 1. With ~0, the base camera draws it too.
            new GameObject("Main Camera").AddComponent<Camera>().cullingMask = baseMask;
            var overlay = new GameObject("Overlay Camera").AddComponent<Camera>();
            overlay.depth = 1;
            overlay.cullingMask = 1 << OverlayLayer;
            var hologram = Props.Put<Renderer>("Hologram", level.LevelParent, "Glow");
            hologram.gameObject.layer = OverlayLayer;
            level.GenerateDone();
            Assert.Equal(touched ? "duck" : "Glow", hologram.sharedMaterial.name);
        }

        // Each target switched off keeps its kind's own materials, in the pass and the Awake patches.
        [Theory]
        [InlineData("IncludeMap", "Concrete,Brick,Trim|duck|duck|duck")]
        [InlineData("IncludeEnemies", "duck,duck,duck|Hide|duck|duck")]
        [InlineData("IncludeValuables", "duck,duck,duck|duck|Porcelain|duck")]
        [InlineData("IncludePhysObjects", "duck,duck,duck|duck|duck|Wood")]
        public void TargetSwitchedOffIsUntouched(string target, string expected)
        {
            // Writes, for example, "[Targets]" then "IncludeMap = false"; every other target stays
            // at its default.
            using var host = new Host(cfg: $"[Targets]\n{target} = false");
            var level = host.LoadDuckifyAndLevel();
            var spawned = new[] { Props.Spawn<Enemy>("Enemy", "Hide"), Props.Spawn<ValuableObject>("Vase", "Porcelain"), Props.Spawn<PhysGrabObject>("Crate", "Wood") };
            level.GenerateDone();
            // The order is map|enemy|vase|crate. With IncludeEnemies off, that gives
            // "duck,duck,duck|Hide|duck|duck".
            Assert.Equal(expected, string.Join("|", spawned.Prepend(level.LevelParent).Select(Host.Materials)));
        }

        [Fact]
        public void PassLeavesEnemiesInOtherScenes()
        {
            using var host = new Host();
            // Moved to the DontDestroyOnLoad scene before the level loads, so the Single load does
            // not destroy it.
            var kept = Props.Spawn<Enemy>("Kept Enemy", "Hide");
            Object.DontDestroyOnLoad(kept);
            host.LoadDuckifyAndLevel().GenerateDone();
            // Taken out of the live list so later tests cannot find it. Its own component list
            // still holds the renderer, so Materials can read it afterwards.
            Object.Destroy(kept);
            Assert.Equal("Hide", Host.Materials(kept));
        }

        /// <summary>
        /// A child of parent named after T and carrying T, so a renderer placed under it has T on
        /// its parent.
        /// </summary>
        private static GameObject Under<T>(GameObject parent) where T : Component
        {
            var go = Props.Child(typeof(T).Name, parent);
            go.AddComponent<T>();
            return go;
        }
    }
}
