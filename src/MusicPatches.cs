using HarmonyLib;
using UnityEngine;

namespace SteadyMusic
{
    // Patch MusicMan.GetEnvironmentMusic() to return our stabilized music track
    [HarmonyPatch(typeof(MusicMan), "GetEnvironmentMusic")]
    internal static class MusicManGetEnvironmentMusicPatch
    {
        static bool Prefix(MusicMan __instance, ref MusicMan.NamedMusic __result)
        {
            // When the mod is off, the original method runs untouched and the stabilizer state is
            // left as it is.
            if (!PluginConfig.ModEnabled.Value)
                return true;

            // Compute stabilized music and return it to the game's UpdateMusic loop
            __result = MusicStabilizer.GetStabilizedEnvironmentMusic(__instance);
            // Returning false makes Harmony skip the game's own method, so __result must be set on
            // every path, including null when no theme is known.
            return false; // skip original GetEnvironmentMusic
        }
    }

    // Patch MusicMan.StartMusic to track when a new ambient/urgent track begins playing
    [HarmonyPatch(typeof(MusicMan), "StartMusic", new System.Type[] { typeof(MusicMan.NamedMusic) })]
    internal static class MusicManStartMusicPatch
    {
        static void Postfix(MusicMan.NamedMusic music)
        {
            if (!PluginConfig.ModEnabled.Value || music == null)
                return;

            // Only stabilize if it is an ambient track (music.m_ambientMusic is true)
            // or the "home" theme.
            if (music.m_ambientMusic || music.m_name == "home")
            {
                // Restarting the stable theme here also clears any pending switch, so a track the
                // game starts itself resets the minimum play timer.
                MusicStabilizer.OnTrackStarted(music.m_name);
            }
        }
    }

    // Patch MusicMan.Reset() to clear stabilization state
    [HarmonyPatch(typeof(MusicMan), "Reset")]
    internal static class MusicManResetPatch
    {
        static void Postfix()
        {
            // Runs after the game's own reset so the next evaluation starts again from the game's
            // raw choice.
            MusicStabilizer.Reset();
        }
    }
}
