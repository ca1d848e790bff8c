/*
 * Declares the mod's settings and binds them to one BepInEx config file, in General, Delays,
 * Features, Controls and Diagnostics sections. Every entry stays null until Bind runs, so
 * Plugin.Awake calls it before applying patches. After that, the patches, MusicStabilizer and the
 * hotkey handler read each entry's Value whenever they run, so a changed value, such as one set by
 * the hotkey toggle, is used on the next evaluation.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace SteadyMusic
{
    internal static class PluginConfig
    {
        internal static ConfigEntry<bool> ModEnabled { get; private set; }

        /// <summary>
        /// Which delay applies depends on the pair of themes: EnterHomeDelay when the target is
        /// home, otherwise ExitHomeDelay when leaving home, otherwise BiomeTransitionDelay. Each
        /// switch also needs MinTrackDuration since the current track started. With the defaults,
        /// stepping into home 5 seconds after a biome track began meets the 10 second delay at 15
        /// seconds, but the biome track still holds until 45 seconds.
        /// </summary>
        internal static ConfigEntry<float> EnterHomeDelay { get; private set; }
        internal static ConfigEntry<float> ExitHomeDelay { get; private set; }
        internal static ConfigEntry<float> MinTrackDuration { get; private set; }

        /// <summary>
        /// Counts any GetBaseValue of at least one as home, checked before IsSafeInHome; it has no
        /// effect when DisableHomeMusic is set, because the home check is then skipped.
        /// </summary>
        internal static ConfigEntry<bool> ExtendHomeMusicToBase { get; private set; }

        internal static ConfigEntry<float> BiomeTransitionDelay { get; private set; }

        /// <summary>
        /// Allows a switch only when the playing clip has at most four seconds left; with no music
        /// source or clip the check passes.
        /// </summary>
        internal static ConfigEntry<bool> FinishTrackBeforeSwitch { get; private set; }

        /// <summary>
        /// Skips the home check, so the desired theme comes from forced biome music or from EnvMan.
        /// </summary>
        internal static ConfigEntry<bool> DisableHomeMusic { get; private set; }

        internal static ConfigEntry<KeyboardShortcut> ToggleHotkey { get; private set; }
        internal static ConfigEntry<bool> ShowToggleMessage { get; private set; }

        /// <summary>
        /// Gates the info logs for pending, cancelled and completed ambient switches.
        /// </summary>
        internal static ConfigEntry<bool> EnableDebugLogging { get; private set; }

        internal static void Bind(ConfigFile config)
        {
            // When false, the GetEnvironmentMusic prefix lets the game's own method run and
            // StartMusic is not tracked, but the Reset postfix still clears the stabilizer state.
            ModEnabled = config.Bind(
                "General",
                "Enable",
                true,
                "Master switch for SteadyMusic. Set to false to disable all stabilization features."
            );

            // BepInEx clamps entries to their AcceptableValueRange; a delay of zero leaves only
            // the other switch conditions.
            EnterHomeDelay = config.Bind(
                "Delays",
                "Enter Home Delay",
                10.0f,
                new ConfigDescription(
                    "Seconds you must remain continuously inside a home before music transitions from biome to home music. Prevents music changes when briefly ducking inside.",
                    new AcceptableValueRange<float>(0f, 120f)
                )
            );

            ExitHomeDelay = config.Bind(
                "Delays",
                "Exit Home Delay",
                20.0f,
                new ConfigDescription(
                    "Seconds you must remain continuously outside before music transitions from home music back to biome music. Eliminates doorway cover flicker and brief yard trips.",
                    new AcceptableValueRange<float>(0f, 180f)
                )
            );

            MinTrackDuration = config.Bind(
                "Delays",
                "Min Track Duration",
                45.0f,
                new ConfigDescription(
                    "Minimum seconds an ambient track (home or biome) must play before another ambient track can replace it. Urgent tracks (combat, raids) still interrupt immediately.",
                    new AcceptableValueRange<float>(0f, 300f)
                )
            );

            ExtendHomeMusicToBase = config.Bind(
                "Features",
                "Extend Home Music To Base",
                false,
                "If enabled, home music continues playing anywhere within your base/workbench perimeter (where player structures exist), not just under covered roofs."
            );

            BiomeTransitionDelay = config.Bind(
                "Delays",
                "Biome Transition Delay",
                15.0f,
                new ConfigDescription(
                    "Seconds you must remain in a new biome before ambient music transitions to the new biome's theme. Prevents back-and-forth music switching on biome borders.",
                    new AcceptableValueRange<float>(0f, 120f)
                )
            );

            FinishTrackBeforeSwitch = config.Bind(
                "Features",
                "Finish Track Before Switch",
                false,
                "If enabled, ambient tracks will play until near the end of the song before transitioning to a new ambient theme."
            );

            DisableHomeMusic = config.Bind(
                "Features",
                "Disable Home Music",
                false,
                "If enabled, the 'home' music theme is disabled entirely and the current biome's music plays continuously even inside houses."
            );

            ToggleHotkey = config.Bind(
                "Controls",
                "Toggle Hotkey",
                new KeyboardShortcut(KeyCode.F9),
                "Keyboard shortcut to toggle SteadyMusic on or off while playing."
            );

            ShowToggleMessage = config.Bind(
                "Controls",
                "Show Toggle Message",
                true,
                "Show on-screen notification when toggling the mod on or off."
            );

            EnableDebugLogging = config.Bind(
                "Diagnostics",
                "Enable Debug Logging",
                false,
                "Print music transition evaluations and delay timers to BepInEx console."
            );
        }
    }
}
