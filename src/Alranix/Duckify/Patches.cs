using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Alranix.Duckify
{
    [HarmonyPatch]
    internal static class Patches
    {
        // After level generation, recompute overlay masks and run one pass.
        [HarmonyPostfix, HarmonyPatch(typeof(LevelGenerator), nameof(LevelGenerator.GenerateDone))]
        private static void LevelGenDone_Postfix()
        {
            // The overlay masks are recomputed after generation because the level's cameras exist
            // only then, and they must be ready before the pass filters by layer.
            DuckCore.ComputeOverlayMasks();
            DuckCore.RunOneShotPass();
        }

        // Spawns of enemies at build time
        [HarmonyPostfix, HarmonyPatch(typeof(Enemy), "Awake")]
        private static void Enemy_Awake_Postfix(Enemy __instance)
        {
            // Awake runs during generation, before the full pass, so an early spawn is converted
            // right away. The de-duplication set keeps the later pass from writing to it again.
            if (__instance == null) return;
            if (!DuckCore.IncludeEnemies) return;
            DuckCore.DuckifyUnder(__instance.gameObject);
        }

        // Spawns of valuables at build time
        [HarmonyPostfix, HarmonyPatch(typeof(ValuableObject), "Awake")]
        private static void Valuable_Awake_Postfix(ValuableObject __instance)
        {
            if (__instance == null) return;
            if (!DuckCore.IncludeValuables) return;
            DuckCore.DuckifyUnder(__instance.gameObject);
        }

        // Spawns of PhysGrabObject types at build time
        [HarmonyPostfix, HarmonyPatch(typeof(PhysGrabObject), "Awake")]
        private static void Phys_Awake_Postfix(PhysGrabObject __instance)
        {
            if (__instance == null) return;
            if (!DuckCore.IncludePhysObjects) return;
            DuckCore.DuckifyUnder(__instance.gameObject);
        }
    }
}
