// Stand-in for BepInEx's BepInEx.PluginInfo (the game's plug-in loader): the chain loader's entry
// for a loaded plug-in; the plug-in only asks whether one is there, so it carries no data.
namespace BepInEx
{
    public class PluginInfo
    {
        internal PluginInfo() { }
    }
}
