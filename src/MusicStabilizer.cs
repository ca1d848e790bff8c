using UnityEngine;
using System.Collections.Generic;

namespace SteadyMusic
{
    // Stabilizes ambient music by waiting for sustained biome or home conditions before switching tracks
    internal static class MusicStabilizer
    {
        // Currently playing stable music theme name
        private static string s_currentStableMusicName = null;
        
        // Time when the current stable track started playing
        private static float s_trackStartTime = 0f;

        // Pending music theme name being evaluated for transition
        private static string s_pendingMusicName = null;
        
        // Time when pending transition condition was first met
        private static float s_pendingStartTime = 0f;

        // Theme the last switch left, which plays on until the game starts the new track
        private static string s_leftMusicName = null;

        /// <summary>
        /// Returns the theme that was last settled on until the new target has held for its delay,
        /// the current track has played its minimum time, and, if enabled, the song is near its
        /// end. Example: with default settings, moving from a biome theme to "home" at time 100
        /// switches no earlier than 110, and only if the biome track started by 65 (45 seconds
        /// minimum).
        /// </summary>
        public static MusicMan.NamedMusic GetStabilizedEnvironmentMusic(MusicMan musicMan)
        {
            if (musicMan == null)
                return null;

            // If player is teleporting or dead, reset state immediately to allow natural transition
            if (Player.m_localPlayer != null && (Player.m_localPlayer.IsTeleporting() || Player.m_localPlayer.IsDead()))
            {
                // Reset leaves the stable name null, so the initialization branch below adopts the
                // raw target at once and skips every delay.
                Reset();
            }

            string rawDesiredMusicName = GetRawDesiredMusicName();
            if (string.IsNullOrEmpty(rawDesiredMusicName))
                return null;

            MusicMan.NamedMusic currentGameMusic = musicMan.m_currentMusic;
            string currentGameMusicName = currentGameMusic?.m_name;

            // Initialize stable track if null or empty (e.g. at game startup or after logout/combat)
            if (string.IsNullOrEmpty(currentGameMusicName) || string.IsNullOrEmpty(s_currentStableMusicName))
            {
                s_currentStableMusicName = rawDesiredMusicName;
                s_pendingMusicName = null;
                s_trackStartTime = Time.time;
                return FindMusic(musicMan, rawDesiredMusicName);
            }

            // If the game plays another ambient theme of its own (e.g. one started while the mod was off),
            // update our stable track to reflect it and reset timers to prevent stale switches. An urgent
            // track (combat, boss, night raid) or the theme the last switch left while it fades out is not taken.
            if (!string.IsNullOrEmpty(currentGameMusicName) && currentGameMusicName != s_currentStableMusicName
                && (currentGameMusic.m_ambientMusic || currentGameMusicName == "home") && currentGameMusicName != s_leftMusicName)
            {
                s_currentStableMusicName = currentGameMusicName;
                s_pendingMusicName = null;
            }

            // Condition 1: If player has reverted back to current stable theme, cancel any pending change
            if (rawDesiredMusicName == s_currentStableMusicName)
            {
                // Going back to the stable theme cancels the pending timer, so leaving again later
                // starts a full new delay rather than continuing the old one.
                if (s_pendingMusicName != null)
                {
                    if (PluginConfig.EnableDebugLogging.Value)
                        Plugin.Log.LogInfo($"[SteadyMusic] Reverted to current stable music '{s_currentStableMusicName}' before delay elapsed. Transition cancelled.");
                    s_pendingMusicName = null;
                }
                
                // Return current stable track
                return FindMusic(musicMan, s_currentStableMusicName);
            }

            // Condition 2: New target theme differs from current stable track. Start or continue pending evaluation.
            if (s_pendingMusicName != rawDesiredMusicName)
            {
                s_pendingMusicName = rawDesiredMusicName;
                s_pendingStartTime = Time.time;
                if (PluginConfig.EnableDebugLogging.Value)
                    Plugin.Log.LogInfo($"[SteadyMusic] Pending change: '{s_currentStableMusicName}' -> '{rawDesiredMusicName}'. Waiting for transition delay...");
            }

            // Calculate delays and wait conditions
            float requiredDelay = GetRequiredDelay(s_currentStableMusicName, rawDesiredMusicName);
            float elapsedPending = Time.time - s_pendingStartTime;
            float elapsedTrack = Time.time - s_trackStartTime;

            bool delayElapsed = elapsedPending >= requiredDelay;
            bool trackMinDurationMet = elapsedTrack >= PluginConfig.MinTrackDuration.Value;

            // Check Finish Track Before Switch feature
            bool trackFinished = true;
            if (PluginConfig.FinishTrackBeforeSwitch.Value && musicMan.m_musicSource != null && musicMan.m_musicSource.clip != null)
            {
                // Only allow switching if current track has at most 4 seconds remaining
                float trackLength = musicMan.m_musicSource.clip.length;
                float trackTime = musicMan.m_musicSource.time;
                // A clip that loops or is replaced may never reach the last 4 seconds, and then
                // the switch waits on the other two conditions.
                trackFinished = (trackLength - trackTime) <= 4.0f;
            }

            // All three must hold on the same call; if the track delay is met before the minimum
            // play time, the switch happens as soon as the minimum is reached.
            if (delayElapsed && trackMinDurationMet && trackFinished)
            {
                // Transition complete!
                if (PluginConfig.EnableDebugLogging.Value)
                    Plugin.Log.LogInfo($"[SteadyMusic] Switching ambient music: '{s_currentStableMusicName}' -> '{rawDesiredMusicName}' (waited {elapsedPending:F1}s, track played {elapsedTrack:F1}s).");
                    
                s_leftMusicName = s_currentStableMusicName;
                s_currentStableMusicName = rawDesiredMusicName;
                s_pendingMusicName = null;
                s_trackStartTime = Time.time;

                return FindMusic(musicMan, s_currentStableMusicName);
            }

            // Conditions not yet met: return current stable track
            return FindMusic(musicMan, s_currentStableMusicName);
        }

        public static void OnTrackStarted(string musicName)
        {
            s_currentStableMusicName = musicName;
            s_trackStartTime = Time.time;
            s_pendingMusicName = null;
            s_leftMusicName = null;
        }

        public static void Reset()
        {
            s_currentStableMusicName = null;
            s_pendingMusicName = null;
            s_trackStartTime = 0f;
            s_pendingStartTime = 0f;
            s_leftMusicName = null;
        }

        /// <summary>
        /// The entry into home is checked first, so a switch from home to home-like targets never
        /// applies; home to biome uses the exit delay and biome to biome the border delay.
        /// </summary>
        private static float GetRequiredDelay(string fromMusic, string toMusic)
        {
            // Transitioning INTO home
            if (toMusic == "home")
                return PluginConfig.EnterHomeDelay.Value;
            
            // Transitioning OUT OF home
            if (fromMusic == "home")
                return PluginConfig.ExitHomeDelay.Value;
            
            // Transitioning BETWEEN biome tracks
            return PluginConfig.BiomeTransitionDelay.Value;
        }

        // Re-evaluates the raw music theme the game would want right now (ignoring stabilization)
        private static string GetRawDesiredMusicName()
        {
            // With no local player, such as on the menu, there is no home or forced-biome check
            // and only the environment's ambient music is used.
            if (Player.m_localPlayer == null)
                return EnvMan.instance != null ? EnvMan.instance.GetAmbientMusic() : null;

            // 1. Check for home music eligibility (under covered roof or within base if enabled)
            if (!PluginConfig.DisableHomeMusic.Value)
            {
                bool isSafeInHome = false;
                
                // When base extension is on, a base value of 1 or more counts as home even without
                // a roof.
                if (PluginConfig.ExtendHomeMusicToBase.Value && Player.m_localPlayer.GetBaseValue() >= 1)
                {
                    isSafeInHome = true;
                }
                else if (Player.m_localPlayer.IsSafeInHome())
                {
                    isSafeInHome = true;
                }

                if (isSafeInHome)
                {
                    return "home";
                }
            }

            // 2. Check for biome-specific forced music
            BiomeSector currentBiomeData = Player.m_localPlayer.GetCurrentBiomeData();
            if (currentBiomeData != null && currentBiomeData.AltBiomes != null)
            {
                // The first alternate biome with a forced theme wins; later entries are not looked
                // at.
                foreach (var alt in currentBiomeData.AltBiomes)
                {
                    if (!string.IsNullOrEmpty(alt.m_forceMusic))
                        return alt.m_forceMusic;
                }
            }

            // 3. Default to EnvMan's ambient music for current environment/biome
            if (EnvMan.instance != null)
                return EnvMan.instance.GetAmbientMusic();

            return null;
        }

        /// <summary>
        /// Returns the first entry whose name matches exactly, or null when the name is unknown, in
        /// which case the game gets no environment music for that call.
        /// </summary>
        public static MusicMan.NamedMusic FindMusic(MusicMan musicMan, string musicName)
        {
            if (musicMan == null || string.IsNullOrEmpty(musicName))
                return null;

            List<MusicMan.NamedMusic> musicList = musicMan.m_music;
            if (musicList == null)
                return null;

            for (int i = 0; i < musicList.Count; i++)
            {
                var m = musicList[i];
                if (m != null && m.m_name == musicName)
                    return m;
            }

            // Theme name not found: return null
            return null;
        }
    }
}
