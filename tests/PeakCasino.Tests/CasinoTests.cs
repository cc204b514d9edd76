/*
 * Checks that building the casino over the Airport yields the expected log lines and scene
 * objects. The first test builds it in-process through World.Airport; the second starts a separate
 * host process with the --airport-remixed switch, where the casino waits for that layout's own
 * root before it builds.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace PeakCasino.Tests
{
    public class CasinoTests
    {
        [Fact]
        public void AirportGetsTheWholeCasinoAndAnOpenGrate()
        {
            string log = World.Airport();
            Assert.Contains("[Gate] Durchgang ueber 'Airport' aufgebaut.", log);
            Assert.Contains("[Builder] Casino 'Vanilla' steht: 12 Teile, 3 Muenz-Spots, 8/8 Spiele.", log);
            Assert.Contains("[Npc] 20 NPCs im Casino.", log);
            Assert.DoesNotContain("Prefabs fehlen", log);
            Assert.NotNull(GameObject.Find("PeakCasino/Games"));
            // GameWorld.Find lists object paths, so at least one Carpet has to sit under the
            // PeakCasino root rather than elsewhere in the scene.
            Assert.Contains(GameWorld.Find("Carpet"), l => l.StartsWith("PeakCasino/"));
        }

        [Fact]
        public void WithAirportRemixedItsOwnLayoutWaitsForItsRoot()
        {
            // The switch goes on the command line of a separate process, and the using declaration
            // disposes that process when the test ends.
            using var host = new HostProcess("Tester", "--airport-remixed");
            host.Send("scene Airport");
            host.Send("wait 35");
            host.WaitFor(l => l.Contains("[Builder] Casino 'AirportRemixed' steht: 12 Teile, 3 Muenz-Spots, 8/8 Spiele."), 0, 60);
            Assert.Contains("Airport Remixed: ja.", host.Output);
            Assert.DoesNotContain("meldet sich nicht", host.Output);
            Assert.Contains("[Npc] 20 NPCs im Casino.", host.Output);
        }
    }
}
