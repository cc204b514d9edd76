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
    }
}
