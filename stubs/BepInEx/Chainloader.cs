// Stand-in for BepInEx's BepInEx.Bootstrap.Chainloader (the game's plug-in loader): finds the
// [BepInPlugin] classes of the given assemblies, loads dependencies first and puts each plug-in on
// a GameObject kept across scenes.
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
            PluginInfos[guid] = new PluginInfo(new BepInPlugin(guid, name, version));
        }

        /// <summary>Host entry: loads the [BepInPlugin] classes of the assemblies. All of them are in
        /// PluginInfos before the first is made, each after the present plug-ins it depends on; one
        /// whose hard dependency is missing, or whose GUID is already known, is skipped.</summary>
        public static void Start(params Assembly[] assemblies)
        {
            var found = new Dictionary<string, Type>();
            foreach (Type type in assemblies.SelectMany(a => a.GetTypes()))
            {
                BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
                if (metadata == null || type.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(type)) continue;
                if (PluginInfos.ContainsKey(metadata.GUID) || found.ContainsKey(metadata.GUID))
                {
                    Log.LogWarning("Skipping [" + metadata.Name + "] because a plugin with GUID " + metadata.GUID + " is already loaded.");
                    continue;
                }
                found[metadata.GUID] = type;
            }

            var order = new List<Type>();
            var visited = new HashSet<string>();
            foreach (string guid in found.Keys.OrderBy(g => g, StringComparer.Ordinal))
            {
                Visit(guid, found, visited, order);
            }

            var loadable = new List<Type>();
            foreach (Type type in order)
            {
                BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
                string missing = type.GetCustomAttributes<BepInDependency>()
                    .Where(d => d.Flags.HasFlag(BepInDependency.DependencyFlags.HardDependency))
                    .Select(d => d.DependencyGUID)
                    .FirstOrDefault(g => !PluginInfos.ContainsKey(g) && !found.ContainsKey(g));
                if (missing != null)
                {
                    Log.LogError("Could not load [" + metadata.Name + "] because it needs " + missing + ", which is not installed.");
                    found.Remove(metadata.GUID);
                    continue;
                }
                PluginInfos[metadata.GUID] = new PluginInfo(metadata);
                loadable.Add(type);
            }

            foreach (Type type in loadable)
            {
                BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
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

        /// <summary>Depth first: a plug-in goes into the order after the found plug-ins it depends on.</summary>
        private static void Visit(string guid, Dictionary<string, Type> found, HashSet<string> visited, List<Type> order)
        {
            if (!found.TryGetValue(guid, out Type type) || !visited.Add(guid)) return;
            foreach (BepInDependency dependency in type.GetCustomAttributes<BepInDependency>())
            {
                Visit(dependency.DependencyGUID, found, visited, order);
            }
            order.Add(type);
        }
    }
}
