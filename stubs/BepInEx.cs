// Stand-in for BepInEx, the plug-in loader, not BepInEx: a plug-in knows its own file and logs to the console.
using System;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Drops its arguments; BepInEx's attribute keeps GUID, Name, Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { }
    }

    public class PluginInfo
    {
        public string Location { get; internal set; }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info => new PluginInfo { Location = GetType().Assembly.Location };
    }
}

namespace BepInEx.Logging
{
    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }

    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName) => this.sourceName = sourceName;

        public void LogInfo(object data) => Console.WriteLine($"[Info: {sourceName}] {data}");
    }
}
