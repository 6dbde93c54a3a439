// Stand-in for the HarmonyX fork of Harmony that the mod loader ships: the one member the plug-in
// calls that Lib.Harmony 2.4.3 lacks.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        /// <summary>Removes the patches registered under this instance's id, and no others.</summary>
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
