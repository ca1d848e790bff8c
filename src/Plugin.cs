/*
 * Entry point loaded by BepInEx: Awake stores the logger, marks the game as modded, binds the
 * settings and applies every Harmony patch in this assembly, which routes the game's ambient music
 * choice through MusicStabilizer. Update flips the master switch when the hotkey is pressed, and
 * OnDestroy removes the patches.
 */
using BepInEx;
using HarmonyLib;

namespace SteadyMusic
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "Teltara.SteadyMusic";
        public const string PluginName = "SteadyMusic";
        public const string PluginVersion = "1.0.1";

        internal static Plugin Instance { get; private set; }
        internal static BepInEx.Logging.ManualLogSource Log { get; private set; }
        internal static Harmony Harmony { get; private set; }

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            Game.isModded = true;

            // Bind configuration
            PluginConfig.Bind(Config);

            // Apply Harmony patches
            Harmony = new Harmony(PluginGuid);
            // Binding runs before patching because the patches and the hotkey log line read config
            // entries, which stay null until Bind has run.
            Harmony.PatchAll(System.Reflection.Assembly.GetExecutingAssembly());

            Log.LogInfo($"{PluginName} v{PluginVersion} loaded successfully. Hotkey: {PluginConfig.ToggleHotkey.Value}");
        }

        private void Update()
        {
            // Don't trigger hotkey while typing in console or chat
            if (Console.IsVisible() || TextInput.IsVisible() || (Chat.instance != null && Chat.instance.HasFocus()))
                return;

            if (PluginConfig.ToggleHotkey.Value.IsDown())
            {
                bool newState = !PluginConfig.ModEnabled.Value;
                // Turning the mod off keeps the stabilizer state. After it is turned back on, the
                // stabilizer adopts any ambient theme the game started in the meantime, unless it
                // is the theme the last switch left.
                PluginConfig.ModEnabled.Value = newState;
                
                string status = newState ? "SteadyMusic: <color=green>ENABLED</color>" : "SteadyMusic: <color=red>DISABLED</color>";
                if (PluginConfig.ShowToggleMessage.Value && Player.m_localPlayer != null)
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.Center, status, 0, null);
                }
                Log.LogInfo($"SteadyMusic toggled: {newState}");
            }
        }

        private void OnDestroy()
        {
            Harmony?.UnpatchSelf();
            Instance = null;
        }
    }
}
