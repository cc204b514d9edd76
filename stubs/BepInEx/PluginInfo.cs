// Stand-in for BepInEx's BepInEx.PluginInfo (the game's plug-in loader): what the chain loader
// knows of a loaded plug-in.
namespace BepInEx
{
    public class PluginInfo
    {
        internal PluginInfo(BepInPlugin metadata)
        {
            Metadata = metadata;
        }

        public BepInPlugin Metadata { get; }

        /// <summary>The plug-in's component; null for a plug-in the host only registers.</summary>
        public BaseUnityPlugin Instance { get; internal set; }
    }
}
