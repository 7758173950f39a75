// Stand-in of HarmonyX's Harmony.UnpatchSelf, which Lib.Harmony lacks: hands on to Lib.Harmony.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
