// Example host: does the mod loader's and the game's part. It loads the plugin, then runs the
// game's music loop a frame a second over steps read from standard input, one a line:
// "<seconds> [event [value]]", and prints each change of the track that plays.
using System;
using System.Globalization;
using UnityEngine;

MusicMan musicMan = new MusicMan();
foreach (string name in new[] { "forest", "swamp", "mountain", "plains", "ocean", "home", "combat", "boss" })
{
    bool ambient = name != "home" && name != "combat" && name != "boss";
    musicMan.m_music.Add(new MusicMan.NamedMusic { m_name = name, m_ambientMusic = ambient, m_clip = new AudioClip { length = 120f } });
}
EnvMan.instance = new EnvMan();
Player player = new Player();
player.biomeData.AltBiomes.Add(new BiomeSector.AltBiome());
Player.m_localPlayer = player;
Chat.instance = new Chat();

// As the loader does: Awake binds the config, applies the patches and logs the load line.
Component plugin = new GameObject("SteadyMusic").AddComponent<SteadyMusic.Plugin>();

float lastFrame = -1f;
string playing = "(none)";

void Frame(float time)
{
    AudioSource source = musicMan.m_musicSource;
    if (source.clip != null)
        source.time = (source.time + time - lastFrame) % source.clip.length;
    lastFrame = time;
    Time.time = time;
    plugin?.SendMessage("Update");
    musicMan.UpdateMusic();
    Input.pressed = KeyCode.None;

    string now = musicMan.m_currentMusic?.m_name ?? "(none)";
    if (now != playing)
        System.Console.WriteLine($"{time.ToString(CultureInfo.InvariantCulture)}: {now}");
    playing = now;
}

// The event of a step as an action, or null when it can't be read.
Action ReadEvent(string[] step)
{
    string value = step.Length == 3 ? step[2] : null;
    bool on = value == "on";
    bool onOff = on || value == "off";
    if (step.Length == 1)
        return () => { };
    switch (step[1])
    {
        case "ambient" when value != null: return () => EnvMan.instance.ambientMusic = value;
        case "home" when onOff: return () => player.safeInHome = on;
        case "base" when int.TryParse(value, out int baseValue): return () => player.baseValue = baseValue;
        case "force" when value != null: return () => player.biomeData.AltBiomes[0].m_forceMusic = value == "none" ? null : value;
        case "teleport" when onOff: return () => player.teleporting = on;
        case "dead" when onOff: return () => player.dead = on;
        case "player" when onOff: return () => Player.m_localPlayer = on ? player : null;
        case "play" when musicMan.m_music.Find(m => m.m_name == value) is MusicMan.NamedMusic music: return () => musicMan.StartMusic(music);
        case "reset" when step.Length == 2: return musicMan.Reset;
        case "key" when Enum.TryParse(value, out KeyCode key): return () => Input.pressed = key;
        case "console" when onOff: return () => Console.visible = on;
        case "text" when onOff: return () => TextInput.visible = on;
        case "chat" when onOff: return () => Chat.instance.hasFocus = on;
        case "unload" when step.Length == 2: return () => { UnityEngine.Object.Destroy(plugin); plugin = null; };
    }
    return null;
}

string line;
while ((line = System.Console.ReadLine()) != null)
{
    string[] step = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (step.Length == 0)
        continue;
    Action stepEvent = null;
    if (!float.TryParse(step[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float time) || (stepEvent = ReadEvent(step)) == null)
    {
        System.Console.WriteLine($"error: cannot read step '{line}'");
        continue;
    }
    for (float second = MathF.Floor(lastFrame) + 1f; second < time; second++)
        Frame(second);
    stepEvent();
    Frame(time);
}
