using System;
using System.Linq;
using System.Threading;
using Xunit;

namespace PeakCasino.Tests
{
    public class RelayTests
    {
        /// <summary>Asks for the room until the player lines satisfy the check (joins and leaves take a frame or two).</summary>
        private static string[] PlayersWhen(HostProcess host, Func<string[], bool> done, double seconds = 10)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                string[] shown = host.Ask("players");
                if (done(shown)) return shown;
                if (DateTime.UtcNow > deadline) throw new TimeoutException("The room never looked right:\n" + host.Output);
                Thread.Sleep(200);
            }
        }

        [Fact]
        public void TwoHostsShareOneRoomWithTheSameMasterAndSeeALeave()
        {
            int port = HostProcess.FreePort();
            using var ann = new HostProcess("Ann", "--serve", port.ToString());
            using var bob = new HostProcess("Bob", "--join", port.ToString());

            // Ann serves and joins first, so she is actor 1 and master.
            ann.WaitFor(l => l.StartsWith("Ready.", StringComparison.Ordinal));
            ann.Send("scene Airport");
            PlayersWhen(ann, p => p.Length == 2 && p[1].StartsWith("#1 Ann (you) (master)", StringComparison.Ordinal));
            bob.WaitFor(l => l.StartsWith("Ready.", StringComparison.Ordinal));
            bob.Send("scene Airport");

            string[] bobSees = PlayersWhen(bob, p => p.Length == 3);
            string[] annSees = PlayersWhen(ann, p => p.Length == 3);
            Assert.StartsWith("room ", annSees[0]);
            Assert.Equal(annSees[0].Split(',')[0], bobSees[0].Split(',')[0]);
            Assert.Contains(": master #1", annSees[0]);
            Assert.Equal(new[] { "#1 Ann (you) (master)", "#2 Bob" }, annSees.Skip(1).Select(l => l.Substring(0, l.IndexOf(" {", StringComparison.Ordinal))));
            Assert.Equal(new[] { "#1 Ann (master)", "#2 Bob (you)" }, bobSees.Skip(1).Select(l => l.Substring(0, l.IndexOf(" {", StringComparison.Ordinal))));

            // Bob leaves; Ann's room is hers alone again.
            bob.Send("scene Title");
            PlayersWhen(ann, p => p.Length == 2 && p[1].StartsWith("#1 Ann (you) (master)", StringComparison.Ordinal));
        }
    }
}
