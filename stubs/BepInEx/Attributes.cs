// Stand-in for BepInEx's BepInEx.BepInPlugin and BepInEx.BepInDependency attributes (the game's
// plug-in loader); plain data: the stand-in chain loader reads BepInPlugin, nothing reads BepInDependency.
using System;

namespace BepInEx
{
    /// <summary>Marks a plug-in class: its unique GUID, display name and version.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.Parse(Version);
        }

        public string GUID { get; }

        public string Name { get; }

        public Version Version { get; }
    }

    /// <summary>Names another plug-in that must (hard) or may (soft) be present; the stand-in
    /// chain loader neither orders nor checks dependencies.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
        }
    }
}
