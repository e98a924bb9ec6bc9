/*
 * Stand-in for the BepInEx 5 mod loader, which can't be had here: the plug-in attribute and base
 * class, config files under BepInEx/config, log sources, and a chainloader that the host calls to
 * load plug-ins from assemblies. Only what the mod and the example call.
 */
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
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = new Version(Version); }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", meta.GUID + ".cfg"));
            Logger = new ManualLogSource(meta.Name);
        }
    }

    public class PluginInfo
    {
        public BaseUnityPlugin Instance { get; internal set; }
        public BepInPlugin Metadata { get; internal set; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        // The host's call: every plug-in class of the assemblies is added to one hidden manager
        // object, which runs its Awake.
        public static void Start(params Assembly[] assemblies)
        {
            var manager = new GameObject("BepInEx_Manager") { hideFlags = HideFlags.HideAndDontSave };
            foreach (var t in assemblies.SelectMany(a => a.GetTypes()))
            {
                var meta = t.GetCustomAttribute<BepInPlugin>();
                if (meta == null) continue;
                var p = (BaseUnityPlugin)manager.AddComponent(t);
                PluginInfos[meta.GUID] = new PluginInfo { Instance = p, Metadata = meta };
            }
        }
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        internal string Section, Key, Description;
        internal abstract object Boxed { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        /// <summary>
        /// Setting Value here only stores it, unlike BepInEx, whose setter raises SettingChanged
        /// and by default saves the file.
        /// </summary>
        public T Value { get; set; }
        internal override object Boxed => Value;
    }

    // Settings kept in a text file: [section] headers, "## description" comments and "key = value".
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> read = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> bound = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var l in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (l.StartsWith("[") && l.EndsWith("]")) section = l.Substring(1, l.Length - 2);
                else if (!l.StartsWith("#") && l.Contains("="))
                    read[section + "\n" + l.Substring(0, l.IndexOf('=')).Trim()] = l.Substring(l.IndexOf('=') + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (TryGetEntry(section, key, out ConfigEntry<T> e)) return e;
            e = new ConfigEntry<T> { Section = section, Key = key, Description = description, Value = defaultValue };
            if (read.TryGetValue(section + "\n" + key, out var text))
                e.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            bound.Add(e);
            Save();
            return e;
        }

        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
        {
            entry = bound.OfType<ConfigEntry<T>>().FirstOrDefault(b => b.Section == section && b.Key == key);
            return entry != null;
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var lines = new List<string>();
            foreach (var g in bound.GroupBy(b => b.Section))
            {
                lines.Add("[" + g.Key + "]");
                // Booleans are written as True or False here, while BepInEx writes them in lower
                // case and adds setting-type and default-value comment lines.
                foreach (var b in g) lines.AddRange(new[] { "", "## " + b.Description, b.Key + " = " + Convert.ToString(b.Boxed, CultureInfo.InvariantCulture) });
                lines.Add("");
            }
            File.WriteAllLines(path, lines);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string source;
        public ManualLogSource(string source) { this.source = source; }
        public void LogInfo(object data) { Console.WriteLine("[Info:" + source + "] " + data); }
        public void LogWarning(object data) { Console.WriteLine("[Warning:" + source + "] " + data); }
        public void LogError(object data) { Console.WriteLine("[Error:" + source + "] " + data); }
    }
}
