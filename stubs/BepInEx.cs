// Stand-in for BepInEx, the mod loader: plug-in attributes and infos, config entries kept in
// memory, and a log to the console. Chainloader.Load starts plug-ins as the loader does.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public readonly string GUID, Name;
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }
    }

    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { SoftDependency = 2 }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
    }

    public class PluginInfo
    {
        public string Location { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin meta = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(meta.Name);
            Info = new PluginInfo { Location = GetType().Assembly.Location };
            Chainloader.PluginInfos[meta.GUID] = Info;
        }

        public ConfigFile Config { get; } = new ConfigFile();
        public ManualLogSource Logger { get; }
        public PluginInfo Info { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        public static void Load(Assembly assembly)
        {
            var manager = new GameObject("BepInEx_Manager");
            foreach (Type t in assembly.GetTypes())
                if (t.IsSubclassOf(typeof(BaseUnityPlugin)) && !t.IsAbstract) manager.AddComponent(t);
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        /// <summary>
        /// Section, key and description are ignored and nothing is read from a file, so every entry
        /// starts at its default here; BepInEx's ConfigFile loads the saved value from its config
        /// file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => new ConfigEntry<T>(defaultValue);
    }

    public class ConfigEntry<T>
    {
        private T _value;
        internal ConfigEntry(T value) { _value = value; }
        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _name;
        public ManualLogSource(string sourceName) { _name = sourceName; }
        public void LogInfo(object data) => Console.WriteLine("[Info   :" + _name + "] " + data);
        public void LogWarning(object data) => Console.WriteLine("[Warning:" + _name + "] " + data);
    }
}
