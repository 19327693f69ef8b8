// Stand-in for the one HarmonyX member that Lib.Harmony lacks: Harmony.UnpatchSelf().
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        /// <summary>Removes exactly the patches made under this instance's id.</summary>
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
