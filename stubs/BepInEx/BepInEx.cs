// Stand-in for BepInEx 5 (BepInEx, BepInEx.Configuration, BepInEx.Logging, BepInEx.Bootstrap):
// plugin attributes, a plugin base class with its config file and logger, config entries that
// read back and rewrite a .cfg file, a console logger, and a chainloader that adds each plugin to
// one manager object, dependencies first. Only the members its callers use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID) { this.DependencyGUID = DependencyGUID; }

        public string DependencyGUID { get; }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        /// <summary>
        /// Here every message goes straight to standard output; in BepInEx a log source hands its
        /// messages to the registered log listeners instead.
        /// </summary>
        private void Log(string level, object data) => Console.WriteLine("[" + level + ": " + SourceName + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueList<string> acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueList<string> AcceptableValues { get; }
    }

    public sealed class AcceptableValueList<T>
    {
        public AcceptableValueList(params T[] acceptableValues) { AcceptableValues = acceptableValues; }

        public T[] AcceptableValues { get; }

        /// <summary>A value outside the list becomes its first.</summary>
        public T Clamp(T value) => AcceptableValues.Contains(value) ? value : AcceptableValues[0];
    }

    public abstract class ConfigEntryBase
    {
        internal string Section, Key, Description;
        internal abstract string Text { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private readonly AcceptableValueList<string> _acceptable;
        private T _value;

        internal ConfigEntry(ConfigFile file, AcceptableValueList<string> acceptable, T value)
        {
            _file = file;
            _acceptable = acceptable;
            _value = Accept(value);
        }

        public event EventHandler SettingChanged;

        /// <summary>A change rewrites the file and raises SettingChanged.</summary>
        public T Value
        {
            get => _value;
            set
            {
                value = Accept(value);
                if (Equals(value, _value))
                {
                    return;
                }
                _value = value;
                _file.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override string Text => Convert.ToString(_value, CultureInfo.InvariantCulture);

        private T Accept(T value) => _acceptable != null && value is string s ? (T)(object)_acceptable.Clamp(s) : value;
    }

    /// <summary>The plugin's .cfg file: "[Section]" headers and "Key = Value" lines, "#" comments.</summary>
    public sealed class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private readonly Dictionary<string, string> _stored = new Dictionary<string, string>();

        public ConfigFile(string path)
        {
            ConfigFilePath = path;
            if (!File.Exists(path))
            {
                return;
            }
            string section = string.Empty;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith("#") && line.Contains("="))
                {
                    int eq = line.IndexOf('=');
                    _stored[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>The stored value when the file holds one that parses, else the default.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            T value = defaultValue;
            if (_stored.TryGetValue(section + "." + key, out string text))
            {
                try { value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) { }
            }
            var entry = new ConfigEntry<T>(this, description.AcceptableValues, value) { Section = section, Key = key, Description = description.Description };
            // Binding the same section and key twice adds a second entry in this stub, whereas
            // BepInEx returns the existing entry when the type matches.
            _entries.Add(entry);
            Save();
            return entry;
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            var lines = new List<string>();
            foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(e => e.Section))
            {
                lines.Add("[" + section.Key + "]");
                lines.Add(string.Empty);
                foreach (ConfigEntryBase e in section)
                {
                    lines.Add("## " + e.Description);
                    lines.Add(e.Key + " = " + e.Text);
                    lines.Add(string.Empty);
                }
            }
            // This stub writes only the bound entries with their descriptions. BepInEx also writes
            // each setting's type, default and acceptable values as comments, and it keeps keys
            // that nothing has bound, which this stub drops on save.
            File.WriteAllLines(ConfigFilePath, lines);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>The one object that carries every plugin, kept across scene loads.</summary>
        private static GameObject ManagerObject;

        /// <summary>Adds each [BepInPlugin] type of the assemblies, dependencies first; a plugin
        /// whose dependency is not among them is skipped with a log line.</summary>
        public static void LoadPlugins(IEnumerable<Assembly> assemblies)
        {
            var log = new ManualLogSource("BepInEx");
            Dictionary<string, Type> plugins = assemblies.SelectMany(a => a.GetTypes())
                .Where(t => t.GetCustomAttribute<BepInPlugin>() != null)
                .ToDictionary(t => t.GetCustomAttribute<BepInPlugin>().GUID);
            ManagerObject = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            var loaded = new HashSet<string>();
            var visiting = new HashSet<string>();

            bool Load(string guid)
            {
                if (loaded.Contains(guid))
                {
                    return true;
                }
                if (!plugins.TryGetValue(guid, out Type type) || !visiting.Add(guid))
                {
                    return false;
                }
                foreach (BepInDependency dependency in type.GetCustomAttributes<BepInDependency>())
                {
                    if (!Load(dependency.DependencyGUID))
                    {
                        log.LogError("Could not load [" + guid + "] because it has a missing dependency: " + dependency.DependencyGUID);
                        return false;
                    }
                }
                BepInPlugin info = type.GetCustomAttribute<BepInPlugin>();
                log.LogInfo("Loading [" + info.Name + " " + info.Version + "]");
                ManagerObject.AddComponent(type);
                loaded.Add(guid);
                return true;
            }

            foreach (string guid in plugins.Keys.ToList())
            {
                Load(guid);
            }
        }
    }
}
