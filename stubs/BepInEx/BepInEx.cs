// Stand-in for BepInEx (BepInEx, BepInEx.Logging, BepInEx.Bootstrap): the plugin's base class and
// attribute, the paths below one folder (./BepInEx unless set), a logger that prints
// "[Info   : Name] text" lines, and the Chainloader that loads plugin assemblies and adds each
// [BepInPlugin] plugin to a GameObject of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.Parse(Version);
        }
    }

    public static class Paths
    {
        public static string BepInExRootPath { get; private set; } = Path.GetFullPath("BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
        public static string CachePath => Path.Combine(BepInExRootPath, "cache");
        public static string PluginPath => Path.Combine(BepInExRootPath, "plugins");
        public static void SetRoot(string root) => BepInExRootPath = Path.GetFullPath(root);
    }

    public sealed class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        public string Location { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Info = new PluginInfo { Metadata = meta, Instance = this, Location = GetType().Assembly.Location };
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), true);
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string name) { SourceName = name; }
        /// <summary>
        /// Prints straight to the console; the real ManualLogSource raises a log event that
        /// BepInEx's listeners, including its log file, pick up.
        /// </summary>
        void Write(string level, object data) => Console.WriteLine($"[{level,-7}: {SourceName}] {data}");
        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);
        public void LogDebug(object data) => Write("Debug", data);
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        // Every assembly in the plugins folder (and those given), each [BepInPlugin] plugin on a
        // GameObject of its own.
        public static void Start(params Assembly[] extra)
        {
            var assemblies = extra.ToList();
            if (Directory.Exists(Paths.PluginPath))
                foreach (var file in Directory.GetFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories))
                {
                    var name = AssemblyName.GetAssemblyName(file);
                    var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name) ?? Assembly.LoadFrom(file);
                    if (!assemblies.Contains(loaded)) assemblies.Add(loaded);
                }
            foreach (var assembly in assemblies)
                foreach (var type in assembly.GetTypes())
                {
                    var meta = type.GetCustomAttribute<BepInPlugin>();
                    if (meta == null || !typeof(BaseUnityPlugin).IsAssignableFrom(type) || PluginInfos.ContainsKey(meta.GUID)) continue;
                    // Each plugin gets a GameObject named after it; the real Chainloader adds
                    // every plugin to one shared manager object and orders plugins by their
                    // declared dependencies, which this stub does not do.
                    var host = new GameObject(meta.Name);
                    UnityEngine.Object.DontDestroyOnLoad(host);
                    var plugin = (BaseUnityPlugin)host.AddComponent(type);
                    PluginInfos[meta.GUID] = plugin.Info;
                }
        }
    }
}
