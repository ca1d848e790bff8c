// Plain stand-in for the BepInEx mod loader: the plugin attribute and base class, the log source
// and the config file, with only the members that SteadyMusic calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }

        /// <summary>
        /// The version argument is ignored in this stub, unlike BepInEx, which keeps it as the
        /// plugin's Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        // Reads the plugin's attribute: the log is named after the plugin, and the config file is
        // BepInEx/config/<GUID>.cfg under the working directory.
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        public void LogInfo(object data)
        {
            // Writes straight to standard output in this stub, whereas BepInEx passes the entry to
            // its log listeners.
            System.Console.WriteLine($"[Info: {_sourceName}] {data}");
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string _path;
        // Values read from the file, by "Section/Key".
        private readonly Dictionary<string, string> _saved = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path))
                return;

            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (equals > 0 && !line.StartsWith("#"))
                    _saved[section + "/" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        // A value already in the file is read back in place of the default; binding saves the file.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, configDescription);
            _entries.Add(entry);
            // Each Bind adds a new entry even when the same section and key are already bound, and
            // saved text that cannot be parsed throws here; BepInEx returns the entry already
            // bound and keeps the default on unreadable text.
            entry.Value = _saved.TryGetValue(section + "/" + key, out string text) ? Parse<T>(text) : defaultValue;
            return entry;
        }

        private static T Parse<T>(string text)
        {
            if (typeof(T) == typeof(KeyboardShortcut))
                return (T)(object)new KeyboardShortcut(Enum.Parse<KeyCode>(text));
            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }

        // Writes every bound entry, grouped by section in the order they were bound.
        internal void Save()
        {
            List<string> lines = new List<string>();
            foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(e => e.Section))
            {
                lines.Add($"[{section.Key}]");
                foreach (ConfigEntryBase entry in section)
                {
                    // Only a header, a description line and the value are written for each entry,
                    // without the type and default-value notes that BepInEx writes.
                    lines.Add($"## {entry.Description.Description}");
                    lines.Add($"{entry.Key} = {Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture)}");
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, lines);
        }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; }

        protected ConfigEntryBase(ConfigFile configFile, string section, string key, ConfigDescription description)
        {
            ConfigFile = configFile;
            Section = section;
            Key = key;
            Description = description;
        }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, string section, string key, ConfigDescription description)
            : base(configFile, section, key, description)
        {
        }

        // Setting the value clamps it into the entry's acceptable range and saves the file.
        public T Value
        {
            get { return _value; }
            set
            {
                _value = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
                ConfigFile.Save();
            }
        }

        public override object BoxedValue => _value;
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T _minValue;
        private readonly T _maxValue;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            _minValue = minValue;
            _maxValue = maxValue;
        }

        public override object Clamp(object value)
        {
            if (_minValue.CompareTo(value) > 0)
                return _minValue;
            if (_maxValue.CompareTo(value) < 0)
                return _maxValue;
            return value;
        }
    }

    public struct KeyboardShortcut
    {
        public KeyCode MainKey { get; }

        public KeyboardShortcut(KeyCode mainKey)
        {
            MainKey = mainKey;
        }

        // True in the frame that its key is pressed.
        public bool IsDown()
        {
            return Input.GetKeyDown(MainKey);
        }

        public override string ToString()
        {
            return MainKey.ToString();
        }
    }
}
