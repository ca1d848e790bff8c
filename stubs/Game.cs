// Plain stand-in for the game's own types that SteadyMusic uses. Its state is set by the host;
// MusicMan keeps the game's music choice in the plainest form: home while the player is safe in
// home, else the environment's ambient theme.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public class MusicMan
{
    public class NamedMusic
    {
        public string m_name;
        public bool m_ambientMusic;
        public AudioClip m_clip;
    }

    public List<NamedMusic> m_music = new List<NamedMusic>();
    public NamedMusic m_currentMusic;
    public AudioSource m_musicSource = new AudioSource();

    // The game's own choice. The patched methods are kept out of line so Harmony's patches apply.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public NamedMusic GetEnvironmentMusic()
    {
        Player player = Player.m_localPlayer;
        string name = player != null && player.IsSafeInHome() ? "home" : EnvMan.instance?.GetAmbientMusic();
        return m_music.Find(m => m.m_name == name);
    }

    // Plays the music's clip from its start, or stops on null.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartMusic(NamedMusic music)
    {
        m_currentMusic = music;
        m_musicSource.clip = music?.m_clip;
        m_musicSource.time = 0f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Reset()
    {
        StartMusic(null);
    }

    // The per-frame loop: starts the environment music when it differs from what plays.
    public void UpdateMusic()
    {
        NamedMusic music = GetEnvironmentMusic();
        if (music != m_currentMusic)
            StartMusic(music);
    }
}

public class Player
{
    public static Player m_localPlayer;

    public bool teleporting;
    public bool dead;
    public bool safeInHome;
    public int baseValue;
    public BiomeSector biomeData = new BiomeSector();

    public bool IsTeleporting() { return teleporting; }
    public bool IsDead() { return dead; }
    public int GetBaseValue() { return baseValue; }
    public bool IsSafeInHome() { return safeInHome; }
    public BiomeSector GetCurrentBiomeData() { return biomeData; }

    // Prints the message as the HUD shows it, without its rich-text tags.
    public void Message(MessageHud.MessageType type, string msg, int amount, Sprite icon)
    {
        System.Console.WriteLine($"[{type}] {Regex.Replace(msg, "<.*?>", "")}");
    }
}

public class BiomeSector
{
    public class AltBiome
    {
        public string m_forceMusic;
    }

    public List<AltBiome> AltBiomes = new List<AltBiome>();
}

public class EnvMan
{
    public static EnvMan instance;

    public string ambientMusic;

    public string GetAmbientMusic() { return ambientMusic; }
}

public static class Game
{
    public static bool isModded;
}

public static class Console
{
    public static bool visible;

    public static bool IsVisible() { return visible; }
}

public static class TextInput
{
    public static bool visible;

    public static bool IsVisible() { return visible; }
}

public class Chat
{
    public static Chat instance;

    public bool hasFocus;

    public bool HasFocus() { return hasFocus; }
}

public class MessageHud
{
    public enum MessageType
    {
        Center
    }
}
