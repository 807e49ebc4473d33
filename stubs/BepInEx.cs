// Stand-in for BepInEx, which no registry serves: the plugin attributes, BaseUnityPlugin's Config and Logger,
// and a ConfigFile that reads, binds and saves the .cfg as BepInEx does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;

namespace BepInEx
{
    /// <summary>
    /// The version argument is dropped here, while BepInEx keeps it as the attribute's Version.
    /// </summary>
    public sealed class BepInPlugin : Attribute { public string GUID, Name; public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; } }
    public sealed class BepInProcess : Attribute { public BepInProcess(string processName) { } }
    public sealed class BepInDependency : Attribute { public enum DependencyFlags { SoftDependency = 2 } public BepInDependency(string guid, DependencyFlags flags) { } }
    public sealed class ManualLogSource(string name)
    {
        /// <summary>
        /// Writes straight to the console, unlike BepInEx, which passes log events to its
        /// registered listeners.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{name}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error  :{name}] {data}");
    }
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin() { var info = GetType().GetCustomAttribute<BepInPlugin>(); Config = new(Path.Combine("BepInEx", "config", info.GUID + ".cfg")); Logger = new(info.Name); }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public sealed record ConfigDefinition(string Section, string Key);
    public abstract class ConfigEntryBase { public string Description; }
    /// <summary>
    /// Value is a plain field in this stub, so assigning it raises no SettingChanged event and
    /// saves nothing, unlike the BepInEx property.
    /// </summary>
    public sealed class ConfigEntry<T> : ConfigEntryBase { public T Value; public override string ToString() => Convert.ToString(Value, CultureInfo.InvariantCulture); }
    public sealed class ConfigFile
    {
        readonly string path;
        readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new();
        // The file's values that no Bind has taken; Save writes them back.
        readonly Dictionary<ConfigDefinition, string> orphans = new();

        public ConfigFile(string path)
        {
            this.path = path; if (!File.Exists(path)) return; string section = "";
            foreach (var line in File.ReadLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && l[0] != '#'))
                if (line[0] == '[') section = line.Trim('[', ']'); else if (line.Split('=', 2) is [var key, var value]) orphans[new(section, key.Trim())] = value.Trim();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var definition = new ConfigDefinition(section, key);
            if (entries.TryGetValue(definition, out var bound)) return (ConfigEntry<T>)bound;
            var entry = new ConfigEntry<T> { Description = description, Value = defaultValue };
            if (orphans.Remove(definition, out var text)) try { entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); } catch (FormatException) { }
            entries[definition] = entry; return entry;
        }

        public bool Remove(ConfigDefinition key) => entries.Remove(key);

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var lines = entries.Select(e => (e.Key, $"## {e.Value.Description}\n{e.Key.Key} = {e.Value}")).Concat(orphans.Select(o => (o.Key, $"{o.Key.Key} = {o.Value}")));
            File.WriteAllLines(path, lines.GroupBy(l => l.Key.Section, l => l.Item2).Select(g => $"[{g.Key}]\n\n{string.Join("\n\n", g)}\n"));
        }
    }
}
