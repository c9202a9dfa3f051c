// Stand-in for BepInEx 5, the mod loader: plug-in attributes, BaseUnityPlugin with its logger and
// config file, and the config file's [Section] / Key = value format under BepInEx/config.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID; public DependencyFlags Flags;
        public BepInDependency(string guid, DependencyFlags flags) { DependencyGUID = guid; Flags = flags; }
    }

    public static class Paths
    {
        /// <summary>
        /// This path is relative and is resolved against the working directory, unlike BepInEx,
        /// where ConfigPath is an absolute folder under the game's BepInEx directory.
        /// </summary>
        public static string ConfigPath { get { return Path.Combine("BepInEx", "config"); } }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true, info);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        /// <summary>
        /// Writes straight to the console, unlike BepInEx, where a log source raises an event that
        /// its registered listeners handle.
        /// </summary>
        void Log(string level, object data) { Console.WriteLine("[{0,-7}:{1,10}] {2}", level, SourceName, data); }
        public void LogInfo(object data) { Log("Info", data); }
        public void LogWarning(object data) { Log("Warning", data); }
        public void LogError(object data) { Log("Error", data); }
        public void LogDebug(object data) { Log("Debug", data); }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public string Section { get; }
        public string Key { get; }
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public override bool Equals(object o) { return o is ConfigDefinition d && d.Section == Section && d.Key == Key; }
        public override int GetHashCode() { return (Section + "\n" + Key).GetHashCode(); }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public string Description { get; }
        public object DefaultValue { get; }
        public Type SettingType { get; }
        public abstract object BoxedValue { get; set; }
        protected ConfigEntryBase(ConfigFile file, ConfigDefinition def, Type type, object defaultValue, string description)
        {
            ConfigFile = file; Definition = def; SettingType = type; DefaultValue = defaultValue; Description = description;
        }
        /// <summary>
        /// Convert.ToString writes bools as True or False, unlike BepInEx, whose type converter
        /// writes them in lower case.
        /// </summary>
        public string GetSerializedValue() { return Convert.ToString(BoxedValue, CultureInfo.InvariantCulture); }
        public void SetSerializedValue(string value)
        {
            // Convert.ChangeType cannot convert to an enum type, so enum settings here always end
            // in the warning and keep their value, unlike BepInEx, which parses enums by name.
            try { BoxedValue = Convert.ChangeType(value.Trim(), SettingType, CultureInfo.InvariantCulture); }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            { Console.WriteLine("[{0,-7}:{1,10}] Config value of setting \"{2}\" could not be parsed and will be ignored. Value: {3}", "Warning", "BepInEx", Definition.Key, value); }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;
        internal ConfigEntry(ConfigFile file, ConfigDefinition def, T defaultValue, string description)
            : base(file, def, typeof(T), defaultValue, description) { value = defaultValue; }
        public T Value
        {
            get { return value; }
            set { this.value = value; if (ConfigFile.SaveOnConfigSet) ConfigFile.Save(); }
        }
        public override object BoxedValue { get { return Value; } set { Value = (T)value; } }
    }

    /// <summary>
    /// Loads the file when made; Bind reads an entry's value from it, or takes the default, and
    /// writes the file back with every entry and its description.
    /// </summary>
    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        readonly Dictionary<ConfigDefinition, string> orphans = new Dictionary<ConfigDefinition, string>();
        readonly BepInPlugin owner;
        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            owner = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public void Reload()
        {
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                var def = new ConfigDefinition(section, line.Substring(0, eq).Trim());
                var val = line.Substring(eq + 1).Trim();
                if (entries.TryGetValue(def, out var e)) e.SetSerializedValue(val); else orphans[def] = val;
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var def = new ConfigDefinition(section, key);
            if (entries.TryGetValue(def, out var old)) return (ConfigEntry<T>)old;
            var e = new ConfigEntry<T>(this, def, defaultValue, description);
            entries[def] = e;
            bool save = SaveOnConfigSet;
            SaveOnConfigSet = false;
            if (orphans.TryGetValue(def, out var text)) { e.SetSerializedValue(text); orphans.Remove(def); }
            SaveOnConfigSet = save;
            if (save) Save();
            return e;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            var w = new StringWriter { NewLine = "\n" };
            if (owner != null) { w.WriteLine("## Settings file was created by plugin " + owner.Name + " v" + owner.Version); w.WriteLine("## Plugin GUID: " + owner.GUID); w.WriteLine(); }
            var all = entries.Keys.Concat(orphans.Keys).OrderBy(d => d.Section, StringComparer.Ordinal);
            foreach (var g in all.GroupBy(d => d.Section))
            {
                w.WriteLine("[" + g.Key + "]"); w.WriteLine();
                foreach (var d in g.OrderBy(d => d.Key, StringComparer.Ordinal))
                {
                    if (entries.TryGetValue(d, out var e))
                    {
                        foreach (var l in (e.Description ?? "").Split('\n')) w.WriteLine("## " + l);
                        w.WriteLine("# Setting type: " + e.SettingType.Name);
                        w.WriteLine("# Default value: " + Convert.ToString(e.DefaultValue, CultureInfo.InvariantCulture));
                        w.WriteLine(d.Key + " = " + e.GetSerializedValue());
                    }
                    else w.WriteLine(d.Key + " = " + orphans[d]);
                    w.WriteLine();
                }
            }
            File.WriteAllText(ConfigFilePath, w.ToString());
        }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() { return entries.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
