/*
 * Boots the plugin through the chain loader and checks its startup effects: registration, boot log
 * lines, config file, Harmony patches and the scene-load hook.
 */
using System.IO;
using BepInEx.Bootstrap;
using HarmonyLib;
using Xunit;

namespace PeakCasino.Tests
{
    public class StartTests
    {
        [Fact]
        public void ChainLoaderLoadsThePluginWithConfigLogPatchesAndSceneHook()
        {
            World.Boot();
            Assert.Contains(Plugin.PluginGuid, Chainloader.PluginInfos.Keys);
            Assert.Contains("PEAK CASINO 1.0.0 geladen", World.BootLog);
            Assert.Contains("[Net] Photon-Callback registriert.", World.BootLog);
            // The config file name comes from the GUID, so changing the GUID moves the file.
            Assert.True(File.Exists(Path.Combine("BepInEx", "config", Plugin.PluginGuid + ".cfg")));
            Assert.NotNull(Harmony.GetPatchInfo(AccessTools.Method(typeof(CursorHandler), "Update")));
            Assert.NotNull(Harmony.GetPatchInfo(AccessTools.Method(typeof(CharacterInput), "Sample")));
            // Only output from the scene load is captured, apart from the boot log.
            string log = World.Capture(() => GameWorld.LoadScene("Title"));
            Assert.Contains("[Plugin] Szene 'Title' geladen.", log);
        }
    }
}
