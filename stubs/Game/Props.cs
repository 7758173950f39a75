// Part of the stand-in of the game (stubs/Game): how the host places renderers and spawns the
// game's objects, for the start and the tests.
using System.Linq;
using UnityEngine;

public static class Props
{
    // A LevelGenerator whose LevelParent holds a floor with one material and a wall with two.
    public static LevelGenerator Level()
    {
        var level = new GameObject("Level Generator").AddComponent<LevelGenerator>();
        level.LevelParent = new GameObject("Level");
        Put<Renderer>("Floor", level.LevelParent, "Concrete");
        Put<Renderer>("Wall", level.LevelParent, "Brick", "Trim");
        return level;
    }

    // An empty object under parent.
    public static GameObject Child(string name, GameObject parent)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    // A child object with a renderer of type T holding new materials of the given names.
    public static T Put<T>(string name, GameObject parent, params string[] materials) where T : Renderer
    {
        var r = Child(name, parent).AddComponent<T>();
        r.sharedMaterials = materials.Select(m => new Material { name = m }).ToArray();
        return r;
    }

    // An object of the game's kind T with a child renderer, its Awake running once the model is in place.
    public static GameObject Spawn<T>(string name, string material) where T : Component
    {
        var go = new GameObject(name);
        Put<Renderer>("Model", go, material);
        go.AddComponent<T>();
        return go;
    }
}
