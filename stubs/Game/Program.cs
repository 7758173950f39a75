// Stand-in of the game and of the mod loader's part, which are not on this machine: loads both
// plugins as the mod loader does, plays one level and prints each renderer's materials.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

const int OverlayLayer = 30;

Paths.GameRootPath = Path.GetFullPath(args.Length > 0 ? args[0] : ".");

// The mod loader's manager object, with each plugin class added to it.
var manager = new GameObject("BepInEx_Manager");
Object.DontDestroyOnLoad(manager);
var plugins = new[] { typeof(Alranix.Duckify.DuckifyPlugin), typeof(DUckTextures.DUckTextures) }
    .SelectMany(t => t.Assembly.GetTypes()).Where(t => t.IsDefined(typeof(BepInPlugin), false));
foreach (var plugin in plugins) manager.AddComponent(plugin);

SceneManager.LoadScene("Level");
var level = Props.Level();
Props.Put<ParticleSystemRenderer>("Dust", level.LevelParent, "Smoke");
Props.Put<SpriteRenderer>("Poster", level.LevelParent, "Paper");
Props.Put<Renderer>("Hologram", level.LevelParent, "Glow").gameObject.layer = OverlayLayer;

var mainCamera = Props.Child("Main Camera", level.LevelParent).AddComponent<Camera>();
mainCamera.cullingMask = ~(1 << OverlayLayer);
Props.Put<Renderer>("Flashlight", mainCamera.gameObject, "Lens");
var overlayCamera = Props.Child("Overlay Camera", level.LevelParent).AddComponent<Camera>();
overlayCamera.depth = 1;
overlayCamera.cullingMask = 1 << OverlayLayer;
Props.Put<Renderer>("Health Bar", Props.Child("Canvas", level.LevelParent).AddComponent<Canvas>().gameObject, "Panel");
var player = Props.Child("Player", level.LevelParent);
player.tag = "Player";
player.AddComponent<PlayerAvatar>();
Props.Put<Renderer>("Body", player, "Suit");

Props.Spawn<Enemy>("Enemy", "Hide");
Props.Spawn<ValuableObject>("Vase", "Porcelain");
Props.Spawn<PhysGrabObject>("Crate", "Wood");
level.GenerateDone();
Props.Spawn<Enemy>("Late Enemy", "Scales");

foreach (var r in Object.FindObjectsOfType<Renderer>(true))
    Console.WriteLine($"{PathOf(r.gameObject.transform)}: {string.Join(", ", r.sharedMaterials.Select(m => m.name))}");

Object.Destroy(manager);

static string PathOf(Transform t) => t.parent == null ? t.gameObject.name : PathOf(t.parent) + "/" + t.gameObject.name;
