// Stand-in for BepInEx's BepInEx.BaseUnityPlugin (the game's plug-in loader): a MonoBehaviour
// with its own log source and config file, made from its [BepInPlugin] metadata.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>()
                ?? throw new InvalidOperationException(GetType().FullName + " has no [BepInPlugin] attribute.");
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true, metadata);
        }

        /// <summary>Log source named after the plug-in.</summary>
        protected ManualLogSource Logger { get; }

        /// <summary>The plug-in's settings, in BepInEx/config/&lt;GUID&gt;.cfg.</summary>
        public ConfigFile Config { get; }
    }

    /// <summary>Folders of the loader, under the working folder.</summary>
    internal static class Paths
    {
        internal static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }
}
