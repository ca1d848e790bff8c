// Stand-in for the one member of the mod loader's own Harmony build that src/ calls and
// Lib.Harmony lacks; it hands on to the real Lib.Harmony.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        // Removes only the patches made under this instance's id.
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
