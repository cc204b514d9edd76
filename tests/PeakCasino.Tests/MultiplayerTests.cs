using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace PeakCasino.Tests
{
    /// <summary>
    /// Two players in one room, each a host program of its own (HostProcess): Ann serves the room
    /// and is its master, Bob joins it as a client. Everything goes through the plug-in's Photon
    /// paths over the loopback relay, in real time.
    /// </summary>
    public class MultiplayerTests
    {
        private const string Built = "[Builder] Casino 'Vanilla' steht";

        /// <summary>Ann serves and builds her casino first, so she is master; Bob joins when asked and
        /// waits until his casino stands too (events reaching a casino not yet built are lost).</summary>
        private sealed class Pair : IDisposable
        {
            private readonly string _port = HostProcess.FreePort().ToString(CultureInfo.InvariantCulture);
            private bool _disposed;

            public HostProcess Ann { get; }
            public HostProcess Bob { get; private set; }

            public Pair(string annConfig = null)
            {
                Ann = annConfig == null ? new HostProcess("Ann", "--serve", _port) : HostProcess.WithConfig("Ann", annConfig, "--serve", _port);
                try { Build(Ann); }
                catch { Ann.Dispose(); throw; }
            }

            /// <summary>Bob joins; on a failure both players are ended before the error goes on.</summary>
            public Pair Join()
            {
                try
                {
                    Bob = new HostProcess("Bob", "--join", _port);
                    Build(Bob);
                    return this;
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }

            private static void Build(HostProcess host)
            {
                host.WaitFor(l => l.StartsWith("Ready.", StringComparison.Ordinal));
                host.Send("scene Airport");
                host.WaitFor(l => l.StartsWith("[Info:PEAK CASINO] [PeakCasino] " + Built, StringComparison.Ordinal), 0, 30);
            }

            public void Dispose()
            {
                if (_disposed) return;
                _disposed = true;
                try { Bob?.Dispose(); }
                finally { Ann.Dispose(); }
            }
        }

        private static string[] Lines(HostProcess host, int from = 0) => host.Output.Split('\n').Skip(from).ToArray();

        /// <summary>Index of the first line from the mark on that matches (waiting for it).</summary>
        private static int IndexOf(HostProcess host, Func<string, bool> match, int from, double seconds = 10)
        {
            host.WaitFor(match, from, seconds);
            string[] lines = host.Output.Split('\n');
            for (int i = from; i < lines.Length; i++)
                if (match(lines[i])) return i;
            throw new InvalidOperationException("The matching line went missing.");
        }

        /// <summary>Runs a command that answers with one line (goto, use, look) and returns that line.</summary>
        private static string Do(HostProcess host, string command)
        {
            int echo = IndexOf(host, l => l == "> " + command, Send(host, command));
            return host.WaitFor(l => !l.StartsWith("[", StringComparison.Ordinal), echo + 1);
        }

        /// <summary>Sends a command and returns the mark before it.</summary>
        private static int Send(HostProcess host, string command)
        {
            int mark = host.Count;
            host.Send(command);
            return mark;
        }

        /// <summary>Asks again until the answer is right.</summary>
        private static T Until<T>(Func<T> ask, Func<T, bool> done, double seconds, string what)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                T answer = ask();
                if (done(answer)) return answer;
                if (DateTime.UtcNow > deadline) throw new TimeoutException(what + " never came.");
                Thread.Sleep(200);
            }
        }

        /// <summary>The world text of an object whose path ends with the given part.</summary>
        private static string Text(HostProcess host, string pathEnd)
            => host.Ask("texts").FirstOrDefault(l => l.Contains(pathEnd + ": ", StringComparison.Ordinal))?.Split(": ", 2)[1];

        /// <summary>Where an object stands (its name, or the end of its path), as `find` shows it: "(x, y, z)".</summary>
        private static string Where(HostProcess host, string path)
            => host.Ask("find " + path.Split('/').Last()).Select(l => Regex.Match(l, "/" + Regex.Escape(path) + @" at (\(.*\))$"))
                .FirstOrDefault(m => m.Success)?.Groups[1].Value;

        private static float[] Xyz(string where) => where.Trim('(', ')').Split(", ").Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();

        private static string Goto(string where) => "goto " + where.Trim('(', ')').Replace(",", "");

        /// <summary>Walks onto these coins (as the player sees them) and waits until each was paid;
        /// returns the coins gained.</summary>
        private static int TakeCoins(HostProcess host, params int[] coins)
        {
            int gained = 0;
            foreach (int coin in coins)
            {
                string where = Until(() => Where(host, "Coin_" + coin), w => w != null, 10, "Coin_" + coin);
                int mark = Send(host, Goto(where));
                string paid = host.WaitFor(l => l.Contains("[Wallet] +", StringComparison.Ordinal), mark);
                gained += int.Parse(Regex.Match(paid, @"\+(\d+) Muenze").Groups[1].Value, CultureInfo.InvariantCulture);
            }
            return gained;
        }

        /// <summary>Exchanges all coins at the cashier; returns the chips the player has then.</summary>
        private static int Exchange(HostProcess host)
        {
            Do(host, "goto CashierCage");
            Do(host, "use CashierCage");
            int mark = Send(host, "key Alpha1");
            string line = host.WaitFor(l => l.Contains("[Wallet]", StringComparison.Ordinal) && l.Contains("Chips (jetzt", StringComparison.Ordinal), mark);
            host.Send("key Escape");
            return int.Parse(Regex.Match(line, @"jetzt (\d+)").Groups[1].Value, CultureInfo.InvariantCulture);
        }

        [Fact]
        public void EachPlayersChipsShowOnTheOthersLeaderboard()
        {
            using var pair = new Pair().Join();
            int annChips = TakeCoins(pair.Ann, 2) * 10;
            Assert.Equal(annChips, Exchange(pair.Ann));
            int bobChips = TakeCoins(pair.Bob, 0, 1) * 10;
            Assert.Equal(bobChips, Exchange(pair.Bob));

            string[] rows = new[] { ("Ann", annChips), ("Bob", bobChips) }
                .OrderByDescending(r => r.Item2).ThenBy(r => r.Item1, StringComparer.OrdinalIgnoreCase)
                .Select((r, i) => $"{i + 1}. {r.Item1}<pos=72%>{r.Item2}").ToArray();
            string board = string.Join(" | ", rows);
            // The board refreshes each second from the players' properties.
            Until(() => Text(pair.Ann, "Leaderboard/RowsAnchor/Text"), t => t == board, 5, "Bob's chips on Ann's board");
            Until(() => Text(pair.Bob, "Leaderboard/RowsAnchor/Text"), t => t == board, 5, "Ann's chips on Bob's board");
        }

        [Fact]
        public void ACoinBobTakesIsGrantedByTheMasterToHimOnlyHiddenForBothAndReturnedByTheMaster()
        {
            using var pair = new Pair().Join();
            int annMark = pair.Ann.Count;

            Assert.True(TakeCoins(pair.Bob, 0) > 0);
            Do(pair.Bob, "goto 0 0 120");

            // Gone on both sides; Ann got nothing.
            Assert.DoesNotContain(pair.Bob.Ask("find Coin_"), l => l.Contains("/Coin_0 ", StringComparison.Ordinal));
            Until(() => pair.Ann.Ask("find Coin_"), l => !l.Any(c => c.Contains("/Coin_0 ", StringComparison.Ordinal)), 5, "The coin hidden at Ann's");
            Assert.DoesNotContain(Lines(pair.Ann, annMark), l => l.Contains("[Wallet] +", StringComparison.Ordinal));

            // The master brings it back after 6-14 s, for both.
            Until(() => pair.Bob.Ask("find Coin_"), l => l.Any(c => c.Contains("/Coin_0 ", StringComparison.Ordinal)), 20, "The coin back at Bob's");
            Assert.Contains(pair.Ann.Ask("find Coin_"), l => l.Contains("/Coin_0 ", StringComparison.Ordinal));
        }

        [Fact]
        public void BobsSlotSpinAndWheelRunReplayAtAnnsWithTheSameResultAndNoPayoutAndTheJackpotPotIsShared()
        {
            using var pair = new Pair().Join();
            TakeCoins(pair.Bob, 0, 1, 2);
            Assert.True(Exchange(pair.Bob) >= 50);
            int annMark = pair.Ann.Count;

            // The wheel runs 6.5 s; meanwhile Bob pulls a bronze machine (no patron there) and the jackpot machine.
            int bobMark = pair.Bob.Count;
            Do(pair.Bob, "goto WheelOfFortune");
            Assert.StartsWith("WHEEL OF FORTUNE", Do(pair.Bob, "use WheelOfFortune"));
            Do(pair.Bob, "goto PeakCasinoSlots_Machine_1001_Bronze");
            Do(pair.Bob, "use PeakCasinoSlots_Machine_1001_Bronze");
            Do(pair.Bob, "goto PeakCasinoSlots_Machine_1005_Gold");
            Do(pair.Bob, "use PeakCasinoSlots_Machine_1005_Gold");
            string bronze = pair.Bob.WaitFor(l => l.Contains("[Slots.Spin] Maschine 1001 (Bronze):", StringComparison.Ordinal), bobMark);
            Assert.Contains("von Bob", bronze);
            string jackpot = pair.Bob.WaitFor(l => l.Contains("[Slots.Spin] Maschine 1005 ", StringComparison.Ordinal), bobMark);
            Until(() => Text(pair.Ann, "Machine_1001_Bronze/MessageText"), t => t == "GOOD LUCK, BOB", 3, "Bob's spin at Ann's machine");

            // Same wheel field at both; only Bob is paid.
            string bobField = pair.Bob.WaitFor(l => l.Contains("[Wheel] Feld ", StringComparison.Ordinal), bobMark, 15);
            string annField = pair.Ann.WaitFor(l => l.Contains("[Wheel] Feld ", StringComparison.Ordinal), annMark, 15);
            Match field = Regex.Match(bobField, @"\[Wheel\] Feld \d+ \('[^']+'\)");
            Assert.True(field.Success, bobField);
            Assert.EndsWith(field.Value + ".", annField);
            Assert.Contains("Auszahlung", bobField);

            // The reels stop on the same result at both.
            string bobResult = Text(pair.Bob, "Machine_1001_Bronze/MessageText");
            Assert.DoesNotContain("GOOD LUCK", bobResult);
            Until(() => Text(pair.Ann, "Machine_1001_Bronze/MessageText"), t => t == bobResult, 3, "Bob's result at Ann's machine");
            Assert.DoesNotContain(Lines(pair.Ann, annMark), l => l.Contains("[Wallet]", StringComparison.Ordinal) || l.Contains("[Slots.Spin]", StringComparison.Ordinal));

            // The master counted Bob's jackpot spin into the room's pot; both boards show it.
            string pot = jackpot.Contains("): Jackpot [", StringComparison.Ordinal) ? "250" : "252";
            Until(() => pair.Ann.Ask("players")[0], l => l.Contains("pcas.pot=" + pot, StringComparison.Ordinal), 3, "The pot in the room");
            Until(() => Text(pair.Bob, "JackpotBoard/DigitsAnchor/Text"), t => t == pot + " CHIPS", 3, "The pot on Bob's board");
            Assert.Equal(pot + " CHIPS", Text(pair.Ann, "JackpotBoard/DigitsAnchor/Text"));
        }

        [Fact]
        public void RouletteBobsChipsAtAnnsTableHisEarlySpinDrawnByHerOneNumberEachSettlesAndHeLearnsThePatronsPlaces()
        {
            using var pair = new Pair();
            // Ann takes a patron's chair before Bob comes: the patron stands aside at hers.
            int annMark = pair.Ann.Count;
            string seat = Where(pair.Ann, "PeakCasino_Roulette_1006/Seat_0");
            Assert.NotNull(seat);
            pair.Ann.Send(Goto(seat));
            string left = pair.Ann.WaitFor(l => l.Contains("[Roulette/Npc] Tisch 1006: ", StringComparison.Ordinal) && l.EndsWith(" macht Platz.", StringComparison.Ordinal), annMark);
            string patron = "Npc_" + Regex.Match(left, @"Tisch 1006: (\S+) macht Platz").Groups[1].Value;

            // Bob joins late and asks the master where the patrons are.
            pair.Join();
            Until(() => (Where(pair.Ann, patron), Where(pair.Bob, patron)), p => p.Item1 != seat && p.Item1 == p.Item2, 10, "The patron's place at Bob's");

            TakeCoins(pair.Bob, 0);
            Exchange(pair.Bob);
            annMark = pair.Ann.Count;
            int bobMark = pair.Bob.Count;
            Do(pair.Bob, "goto Spot_Bet_Red");
            Do(pair.Bob, "use Spot_Bet_Red");
            Until(() => pair.Ann.Ask("find Chip_2"), l => l.Any(c => c.Contains("Roulette_1006/Bet_Red/Chip_2 ", StringComparison.Ordinal)), 3, "Bob's chip at Ann's table");

            // Bob spins before the countdown ends: the master draws.
            Do(pair.Bob, "goto WheelInteract");
            Do(pair.Bob, "use WheelInteract");
            string drawn = pair.Ann.WaitFor(l => l.Contains("[Roulette/Spin] Tisch 1006: ", StringComparison.Ordinal), annMark);
            Match number = Regex.Match(drawn, @"Tisch 1006: (\d+) \((\w+)\), \d+ Einsaetze\.");
            Assert.True(number.Success, drawn);

            // Each settles its own bets: Bob his chip on red, Ann none.
            string settled = pair.Bob.WaitFor(l => l.Contains("[Roulette/Payout] ", StringComparison.Ordinal), bobMark, 12);
            Assert.Contains("[Roulette/Payout] " + number.Groups[1].Value + ": ", settled);
            pair.Bob.WaitFor(l => l.Contains("[Roulette/Spin] Tisch 1006: lokal ", StringComparison.Ordinal) && !l.Contains("NotPlaying"), bobMark, 3);
            pair.Ann.WaitFor(l => l.Contains("[Roulette/Spin] Tisch 1006: lokal NotPlaying (+0 Chips, netto 0)."), annMark, 3);
            string shown = number.Groups[1].Value == "0" ? null : number.Groups[1].Value + " " + number.Groups[2].Value;
            string annShows = Text(pair.Ann, "Roulette_1006/MessageText");
            Assert.Equal(annShows, Text(pair.Bob, "Roulette_1006/MessageText"));
            if (shown != null) Assert.Equal(shown, annShows);
        }

        [Fact]
        public void BlackjackBobsBetsAcceptedOrRefundedTheDealSharedHisHitThroughTheMasterAndHisTurnTimesOut()
        {
            // Ann (master) allows one chip a round; Bob's own settings allow 20, so he asks for a second one.
            using var pair = new Pair("[Tables]\nBettingSeconds = 5\nTurnSeconds = 5\nMaxChipsPerRound = 1\n").Join();
            HostProcess ann = pair.Ann, bob = pair.Bob;
            // Ann stands between the two patrons' chairs, so they make room and the rounds are short.
            float[] one = Xyz(Where(ann, "PeakCasino_Blackjack_Table_1007/Seat_1")), three = Xyz(Where(ann, "PeakCasino_Blackjack_Table_1007/Seat_3"));
            Do(ann, string.Format(CultureInfo.InvariantCulture, "goto {0} {1} {2}", (one[0] + three[0]) / 2, one[1], (one[2] + three[2]) / 2));
            TakeCoins(bob, 0, 1, 2);
            Exchange(bob);
            Do(bob, "goto Seat_0_Bet");

            int bobMark = bob.Count, annMark = ann.Count;
            Assert.StartsWith("SEAT 1: BET", Do(bob, "use Seat_0_Bet"));
            Until(() => Do(bob, "look Seat_0_Bet"), l => l.Contains("(YOU: 1)", StringComparison.Ordinal), 3, "Bob's chip accepted");
            Until(() => ann.Ask("find Chip_2"), l => l.Any(c => c.Contains("Blackjack_Table_1007/BetSpot_0/Chip_2 ", StringComparison.Ordinal)), 3, "Bob's chip at Ann's table");
            // The second chip is over Ann's limit: refused by her, refunded at Bob's.
            Do(bob, "use Seat_0_Bet");
            bob.WaitFor(l => l.Contains("[Blackjack/Chips] 1 Chips zurueck (Tisch 1007: vom Master abgelehnt)", StringComparison.Ordinal), bobMark);
            Assert.Equal(2, Lines(bob, bobMark).Count(l => l.Contains("Platz 1: Einsatz: -1 Chips", StringComparison.Ordinal)));

            // Rounds until Bob has hit once through the master and once run out of time (a round
            // may give him no turn: blackjack at his seat or the dealer's).
            bool hit = false, timedOut = false;
            for (int round = 0; round < 4 && !(hit && timedOut); round++)
            {
                if (round > 0)
                {
                    bobMark = bob.Count;
                    annMark = ann.Count;
                    Do(bob, "goto Seat_0_Bet");
                    Until(() => Do(bob, "use Seat_0_Bet"), l => l.StartsWith("SEAT 1: BET", StringComparison.Ordinal), 15, "The next round");
                }
                string annDeal = ann.WaitFor(l => l.Contains("[Blackjack/Deal] Tisch 1007: Seed ", StringComparison.Ordinal), annMark, 10);
                string bobDeal = bob.WaitFor(l => l.Contains("[Blackjack/Deal] Tisch 1007: Seed ", StringComparison.Ordinal), bobMark, 3);
                Assert.Equal(annDeal.Substring(annDeal.IndexOf("Seed", StringComparison.Ordinal)), bobDeal.Substring(bobDeal.IndexOf("Seed", StringComparison.Ordinal)));

                string look = Until(() => Do(bob, "look Seat_0_Bet"), l => l.Contains("STAND", StringComparison.Ordinal) || Lines(bob, bobMark).Any(b => b.Contains("[Blackjack/Result]", StringComparison.Ordinal)), 10, "Bob's turn");
                if (look.Contains("STAND", StringComparison.Ordinal))
                {
                    int annTurn = ann.Count;
                    if (!hit)
                    {
                        Do(bob, "goto Seat_0_Hand");
                        Assert.StartsWith("HAND OF BOB: HIT", Do(bob, "use Seat_0_Hand"));
                        ann.WaitFor(l => l.Contains("[Blackjack/Action] Bob: Hit (Hand ", StringComparison.Ordinal), annTurn, 3);
                        hit = true;
                    }
                    // Bob does nothing more: when his hand still plays, the master stands it after 5 s.
                    bob.WaitFor(l => l.Contains("[Blackjack/Result] Tisch 1007: ", StringComparison.Ordinal), bobMark, 30);
                    timedOut |= Lines(ann, annTurn).Any(l => l.Contains("[Blackjack/Action] Bob: Stand (Hand ", StringComparison.Ordinal));
                }
                ann.WaitFor(l => l.Contains("[Blackjack/Result] Tisch 1007: ", StringComparison.Ordinal), annMark, 30);
                bob.WaitFor(l => l.Contains("[Blackjack/Result] Tisch 1007: ", StringComparison.Ordinal), bobMark, 3);
                // Every action at Ann's table is played at Bob's too, in the same order.
                string[] annActions = Lines(ann, annMark).Where(l => l.Contains("[Blackjack/Action]", StringComparison.Ordinal)).ToArray();
                Assert.Equal(annActions, Lines(bob, bobMark).Where(l => l.Contains("[Blackjack/Action]", StringComparison.Ordinal)).ToArray());
            }
            Assert.True(hit && timedOut, "Bob never got a hand to hit and let run out in four rounds.");
        }

        [Fact]
        public void AnItemBobBuysIsSpawnedOnceByTheMasterAndSeenByBoth()
        {
            using var pair = new Pair().Join();
            TakeCoins(pair.Bob, 0, 1, 2);
            int chips = Exchange(pair.Bob);
            int annMark = pair.Ann.Count;
            Do(pair.Bob, "goto CashierCage");
            Do(pair.Bob, "use CashierCage");
            pair.Bob.Send("key Alpha2");
            // (Not Ask: the dialog's text has line breaks of its own.)
            const string FirstOffer = @": 1   (.+)  -  (\d+) chips$";
            Match item = Regex.Match(pair.Bob.WaitFor(l => Regex.IsMatch(l, FirstOffer), Send(pair.Bob, "gui")), FirstOffer);
            int bobMark = Send(pair.Bob, "key Alpha1");
            string bought = pair.Bob.WaitFor(l => l.Contains("[Cashier] ", StringComparison.Ordinal), bobMark);
            Assert.Contains($"fuer {item.Groups[2].Value} Chips gekauft (Rest {chips - int.Parse(item.Groups[2].Value, CultureInfo.InvariantCulture)})", bought);
            string prefab = Regex.Match(bought, @"\[Cashier\] (.+) fuer ").Groups[1].Value;

            string[] atAnn = Until(() => pair.Ann.Ask("find " + prefab + "(Clone)"), l => l.Length == 1 && l[0] != "(none)", 3, "The item at Ann's");
            Thread.Sleep(500);
            Assert.Equal(atAnn, pair.Bob.Ask("find " + prefab + "(Clone)"));
            Assert.Equal(atAnn, pair.Ann.Ask("find " + prefab + "(Clone)"));
            Assert.DoesNotContain(Lines(pair.Ann, annMark), l => l.Contains("[Cashier]", StringComparison.Ordinal) || l.Contains("[Wallet]", StringComparison.Ordinal));
        }
    }
}
