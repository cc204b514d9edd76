// Stand-in for BepInEx's BepInEx.Bootstrap.Chainloader (the game's plug-in loader): finds the
// [BepInPlugin] classes of the given assemblies and puts each plug-in on a GameObject kept across
// scenes; dependencies are not ordered or checked (one plug-in is loaded).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

        /// <summary>Loaded (and host-registered) plug-ins by GUID.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>Host entry: registers another plug-in as installed, without an instance.</summary>
        public static void RegisterForeignPlugin(string guid, string name, string version)
        {
            PluginInfos[guid] = new PluginInfo();
        }

        /// <summary>Host entry: loads the [BepInPlugin] classes of the assemblies, each entered in
        /// PluginInfos before it is made.</summary>
        public static void Start(params Assembly[] assemblies)
        {
            foreach (Type type in assemblies.SelectMany(a => a.GetTypes()))
            {
                BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
                if (metadata == null || type.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(type)) continue;
                PluginInfos[metadata.GUID] = new PluginInfo();
                Log.LogInfo("Loading [" + metadata.Name + " " + metadata.Version + "]");
                try
                {
                    var holder = new GameObject(metadata.Name);
                    UnityEngine.Object.DontDestroyOnLoad(holder);
                    holder.AddComponent(type);
                }
                catch (Exception e)
                {
                    Log.LogError("Error loading [" + metadata.Name + "]: " + (e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e));
                }
            }
        }
    }
}
