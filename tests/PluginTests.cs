/*
 * Runs the SteadyMusic plugin against the stub game in xUnit tests. Each test gets a new temporary
 * working folder and writes a config there. It then loads the plugin as a component and steps the
 * game's music loop one second at a time with Run. Between runs it changes the stub game's state
 * and asserts which track MusicMan plays. The expected times follow the defaults checked in the
 * first test: 10 s to enter home, 20 s to leave, at least 45 s per track, and a 15 s wait before a
 * biome change.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The plugin's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SteadyMusic.Tests
{
    // Loads the plugin as the host does, in a fresh working folder, and runs the game's music loop.
    public class PluginTests : IDisposable
    {
        private const string ConfigPath = "BepInEx/config/Teltara.SteadyMusic.cfg";
        /// <summary>
        /// The constructor makes this folder the working directory, so the relative ConfigPath and
        /// the stub loader's config path both land inside it.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly MusicMan _musicMan = new MusicMan();
        private readonly Player _player = new Player();
        private readonly StringWriter _output = new StringWriter();
        private Component _plugin;

        /// <summary>
        /// Resets the statics the stub game reads, since an earlier test may have left the theme,
        /// player, open inputs or clock changed; Input.pressed is cleared by Run instead.
        /// </summary>
        public PluginTests()
        {
            Directory.SetCurrentDirectory(_folder);
            System.Console.SetOut(_output);
            foreach (string name in new[] { "forest", "swamp", "home", "combat" })
                _musicMan.m_music.Add(new MusicMan.NamedMusic { m_name = name, m_ambientMusic = name != "home" && name != "combat", m_clip = new AudioClip { length = 120f } });
            EnvMan.instance = new EnvMan { ambientMusic = "forest" };
            Player.m_localPlayer = _player;
            Chat.instance = new Chat();
            Console.visible = TextInput.visible = false;
            Time.time = 0f;
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(_plugin);
            // Leaves the folder so it is not the working directory while it is deleted; Destroy
            // does nothing when a test has already set _plugin to null.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(_folder, true);
        }

        // Writes the given config lines first, as a user would, then loads the plugin.
        private void Load(params string[] config)
        {
            // With no arguments an empty file is written, so every setting takes its default.
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllLines(ConfigPath, config);
            _plugin = new GameObject("SteadyMusic").AddComponent<Plugin>();
        }

        // Runs a frame a second from one time to another, both included; returns what plays then.
        private string Run(int from, int to)
        {
            // The plugin's Update sees the frame's clock and key before the game asks for music,
            // and the key is cleared so a press lasts one frame; the audio source's time is never
            // advanced here.
            for (int time = from; time <= to; time++)
            {
                Time.time = time;
                _plugin?.SendMessage("Update");
                _musicMan.UpdateMusic();
                Input.pressed = KeyCode.None;
            }
            return _musicMan.m_currentMusic?.m_name;
        }

        private void Play(string name)
        {
            _musicMan.StartMusic(_musicMan.m_music.Find(m => m.m_name == name));
        }

        [Fact]
        public void LoadingSavesDefaultsMarksModdedAndPatches()
        {
            Load();
            string config = File.ReadAllText(ConfigPath);
            foreach (string line in new[] { "Enable = True", "Enter Home Delay = 10", "Exit Home Delay = 20", "Min Track Duration = 45", "Biome Transition Delay = 15", "Toggle Hotkey = F9", "Enable Debug Logging = False" })
                Assert.Contains(line, config);
            Assert.True(Game.isModded);
            Assert.Contains("SteadyMusic v1.0.1 loaded successfully. Hotkey: F9", _output.ToString());
            Assert.Equal("forest", Run(0, 0));
            EnvMan.instance.ambientMusic = "swamp";
            Assert.Equal("forest", Run(1, 1));
        }

        [Fact]
        public void BiomeChangeWaitsForMinimumTrackTimeAndBiomeDelay()
        {
            Load();
            Run(0, 9);
            EnvMan.instance.ambientMusic = "swamp";
            // Swamp is seen at 10, and its 15 s wait ends at 25. Forest started at 0 and must play
            // 45 s, so the switch is expected at 45.
            Assert.Equal("forest", Run(10, 44));
            Assert.Equal("swamp", Run(45, 45));
            Run(46, 99);
            EnvMan.instance.ambientMusic = "forest";
            // Forest returns at 100, after swamp's 45 s ended at 90, so only the 15 s wait counts,
            // giving 115.
            Assert.Equal("swamp", Run(100, 114));
            Assert.Equal("forest", Run(115, 115));
        }

        [Fact]
        public void HomeWaitsEnterDelayAndLeavingWaitsExitDelay()
        {
            Load();
            Run(0, 60);
            _player.safeInHome = true;
            Assert.Equal("forest", Run(61, 70));
            // Safe in home from 61, so home is expected after the 10 s enter delay, at 71.
            Assert.Equal("home", Run(71, 119));
            _player.safeInHome = false;
            Assert.Equal("home", Run(120, 139));
            // Leaving at 120 waits the 20 s exit delay, until 140.
            Assert.Equal("forest", Run(140, 140));
        }

        [Fact]
        public void HotkeyTogglesAndSavesEnableAndWhileOffTheGameChoosesAtOnce()
        {
            Load();
            Run(0, 60);
            Input.pressed = KeyCode.F9;
            EnvMan.instance.ambientMusic = "swamp";
            // F9 at 61 turns the plugin off, so the game's swamp plays in that same frame.
            Assert.Equal("swamp", Run(61, 61));
            Assert.Contains("Enable = False", File.ReadAllText(ConfigPath));
            Assert.Contains("[Center] SteadyMusic: DISABLED", _output.ToString());
            Input.pressed = KeyCode.F9;
            Run(62, 62);
            Assert.Contains("Enable = True", File.ReadAllText(ConfigPath));
        }

        [Fact]
        public void UnloadingRemovesThePatches()
        {
            Load();
            Run(0, 60);
            UnityEngine.Object.Destroy(_plugin);
            _plugin = null;
            EnvMan.instance.ambientMusic = "swamp";
            Assert.Equal("swamp", Run(61, 61));
        }

        [Fact]
        public void GoingBackCancelsTheChangeAndALaterChangeWaitsAFullDelay()
        {
            Load("[Diagnostics]", "Enable Debug Logging = true");
            Run(0, 60);
            EnvMan.instance.ambientMusic = "swamp";
            Run(61, 70);
            EnvMan.instance.ambientMusic = "forest";
            Run(71, 71);
            Assert.Contains("Transition cancelled.", _output.ToString());
            EnvMan.instance.ambientMusic = "swamp";
            // The swamp period from 61 does not count, so swamp seen again at 72 needs the full 15
            // s, until 87.
            Assert.Equal("forest", Run(72, 86));
            Assert.Equal("swamp", Run(87, 87));
        }

        [Fact]
        public void UrgentOrFadingTrackIsNotTakenAndAmbientStartResetsTrackTime()
        {
            Load();
            Run(0, 60);
            Play("combat");
            Assert.Equal("forest", Run(61, 61));
            Play("swamp");
            // Play runs while Time.time is still 61, so swamp is expected to hold over forest
            // until its 45 s end at 106.
            Assert.Equal("swamp", Run(62, 105));
            // The game asks again while it still fades swamp out.
            for (Time.time = 106f; Time.time <= 107f; Time.time++)
                Assert.Equal("forest", _musicMan.GetEnvironmentMusic().m_name);
        }

        [Fact]
        public void TeleportDeathAndResetLetTheNextThemePlayAtOnce()
        {
            Load();
            Run(0, 60);
            EnvMan.instance.ambientMusic = "swamp";
            _player.teleporting = true;
            Assert.Equal("swamp", Run(61, 61));
            _player.teleporting = false;
            EnvMan.instance.ambientMusic = "forest";
            _player.dead = true;
            Assert.Equal("forest", Run(62, 62));
            _player.dead = false;
            EnvMan.instance.ambientMusic = "swamp";
            _musicMan.Reset();
            Play("combat");
            Assert.Equal("swamp", Run(63, 63));
        }

        [Fact]
        public void FinishTrackBeforeSwitchWaitsForTheLastFourSeconds()
        {
            Load("[Features]", "Finish Track Before Switch = true");
            Run(0, 60);
            EnvMan.instance.ambientMusic = "swamp";
            _musicMan.m_musicSource.time = 115.5f;
            // The source stays at 115.5 of a 120 s clip, with 4.5 s left, so forest holds past the
            // wait that ended at 76.
            Assert.Equal("forest", Run(61, 80));
            _musicMan.m_musicSource.time = 116f;
            // At 116 exactly 4 s remain, and swamp is expected.
            Assert.Equal("swamp", Run(81, 81));
        }

        [Theory]
        [InlineData("Extend Home Music To Base = true", false, "home")]
        [InlineData("Extend Home Music To Base = false", false, "forest")]
        [InlineData("Disable Home Music = true", true, "forest")]
        public void HomeSettings(string setting, bool underRoof, string expected)
        {
            Load("[Features]", setting);
            Run(0, 60);
            _player.baseValue = 1;
            _player.safeInHome = underRoof;
            // The window from 61 to 71 covers the 10 s enter delay, so home is expected wherever
            // the setting allows it.
            Assert.Equal(expected, Run(61, 71));
        }

        [Fact]
        public void FirstAlternateBiomeWithForcedMusicWins()
        {
            Load();
            Run(0, 60);
            foreach (string music in new[] { null, "swamp", "home" })
                _player.biomeData.AltBiomes.Add(new BiomeSector.AltBiome { m_forceMusic = music });
            // The null entry is passed over, and swamp, the first forced theme, is expected once
            // its wait from 61 ends at 76.
            Assert.Equal("swamp", Run(61, 76));
        }

        [Fact]
        public void UnknownThemeGivesNoMusic()
        {
            Load();
            EnvMan.instance.ambientMusic = "unknown";
            // No track is named unknown, so Find gives null.
            Assert.Null(Run(0, 0));
        }

        [Fact]
        public void WithNoLocalPlayerTheAmbientThemePlays()
        {
            Load();
            _player.safeInHome = true;
            Player.m_localPlayer = null;
            Assert.Equal("forest", Run(0, 0));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void HotkeyDoesNothingWhileTyping(int open)
        {
            Load();
            // In each case exactly one of the console, the text input and the chat is open.
            Console.visible = open == 0;
            TextInput.visible = open == 1;
            Chat.instance.hasFocus = open == 2;
            Input.pressed = KeyCode.F9;
            Run(0, 0);
            Assert.Contains("Enable = True", File.ReadAllText(ConfigPath));
        }
    }
}
