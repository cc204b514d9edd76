/*
 * Exercises the Airport roulette table end to end in a booted game world: placing chips on bet
 * spots, spinning through the wheel, settling, resetting, and the NPC patrons who open rounds and
 * bet. Each scene test starts from Airport(), which returns the one live table, and most then move
 * the player to AtTheTable so spots are reached only through GameWorld.Use. Results are read back
 * from table state, the wallet, the table's texts, GUI toasts and captured log lines, from which a
 * regex pulls the drawn number. The rules tests drive RouletteRules and RoulettePayout directly
 * with bet lists built by Bet().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using PeakCasino.Economy;
using PeakCasino.Games;
using PeakCasino.Games.Roulette;
using PeakCasino.Npcs;
using UnityEngine;
using Xunit;

namespace PeakCasino.Tests
{
    /// <summary>
    /// The roulette table at the Airport (tier 0, chip value 1): betting, the spin and its
    /// settlement, and the NPC patrons, played through the game's part as a player would; then the
    /// table's rules.
    /// </summary>
    public class RouletteTests
    {
        /// <summary>2.5 m behind the cloth, on the croupier's side: every spot is beyond the game's
        /// own 2 m reach, and no patron's seat is near.</summary>
        private static readonly Vector3 AtTheTable = new Vector3(-9f, 0f, 143.5f);

        // ------------------------------------------------------------------ playing (jobs 11, 16)

        [Fact]
        public void BetSpotsTakeOneTableChipKeepBetsOpenAndRefuseOverTheLimitOrWithoutChips()
        {
            RouletteTable table = Airport();
            // The limit comes from config with a default of 20, and the loop below places exactly
            // that many chips.
            int limit = World.Setting("Tables", "MaxChipsPerRound", 20).Value;
            GameWorld.Goto(AtTheTable);

            // Spending every chip empties the wallet, so the first bet must be refused.
            int had = Wallet.Chips;
            Wallet.TrySpend(had);
            Assert.Equal("RED: NOT ENOUGH CHIPS", GameWorld.Use("Spot_Bet_Red"));
            // The toast names one chip because this tier-0 table's chip value is 1.
            Assert.Contains(GameWorld.Gui(), l => l.EndsWith(": Not enough chips (1 needed)"));
            Assert.Equal(0, table.ChipsOf(RouletteNet.LocalActor));

            // Restores the old balance plus limit, so every chip up to the limit is affordable
            // whatever the wallet held.
            Wallet.AddChips(had + limit);
            int before = Wallet.Chips;
            // The first chip reads BET; every later chip reads ADD with the running total, which
            // is why the loop counts from 1, the chips already on the spot.
            Assert.Equal("RED: BET 1 CHIPS  (PAYS 1:1)", GameWorld.Use("Spot_Bet_Red"));
            for (int placed = 1; placed < limit; placed++)
            {
                Assert.Equal($"RED: ADD 1 CHIPS  (YOU: {placed}, PAYS 1:1)", GameWorld.Use("Spot_Bet_Red"));
                Assert.Equal(RouletteTable.TableState.Betting, table.State);
                // Each added chip keeps the countdown at least MinSecondsAfterBet away; the 0.1 s
                // slack covers the frame time between the bet and this check.
                Assert.True(table.BetsCloseIn >= RouletteTable.MinSecondsAfterBet - 0.1f, $"{table.BetsCloseIn} s left");
            }
            Assert.Equal(limit, table.ChipsOf(RouletteNet.LocalActor, RouletteRules.Red));
            Assert.Equal(before - limit, Wallet.Chips);
            Assert.Matches(@"^BETS OPEN  \d+s - CHIP = 1$", table.MessageText.text);
            // Each chip is a child object named Chip_ plus the actor number under the Red anchor,
            // so their count must equal the chips placed.
            Assert.Equal(limit, table.Anchors[RouletteRules.Red].GetComponentsInChildren<Transform>()
                .Count(t => t.name == "Chip_" + RouletteNet.LocalActor));

            // A chip past the limit is refused, and neither the table total nor the wallet
            // changes.
            Assert.Equal("RED: BET LIMIT REACHED", GameWorld.Use("Spot_Bet_Red"));
            Assert.Equal(limit, table.ChipsOf(RouletteNet.LocalActor));
            Assert.Equal(before - limit, Wallet.Chips);
        }

        [Fact]
        public void SpinningAtTheWheelLandsTheBallInTheDrawnPocketPaysWithAToastShowsWinnersAndResets()
        {
            RouletteTable table = Airport();
            GameWorld.Goto(AtTheTable);
            // Three chips cover the three one-chip bets placed below.
            if (Wallet.Chips < 3) Wallet.AddChips(3);
            // Red, black and zero: whatever is drawn, one of the three wins.
            foreach (string spot in new[] { "Spot_Bet_Red", "Spot_Bet_Black", "Spot_Bet_0" })
                GameWorld.Use(spot);
            Assert.Equal(3, table.ChipsOf(RouletteNet.LocalActor));
            int before = Wallet.Chips;

            // The spin's log line is the only place the drawn number and colour appear before the
            // ball lands, so it is captured while the wheel is used.
            string spun = World.Capture(() => Assert.Equal("ROULETTE WHEEL: SPIN THE WHEEL", GameWorld.Use("WheelInteract")));
            Match drawn = Regex.Match(spun, @"\[Roulette/Spin\] Tisch 1006: (\d+) \((RED|BLACK|GREEN)\)");
            Assert.True(drawn.Success, spun);
            int number = int.Parse(drawn.Groups[1].Value);
            Assert.Equal(RouletteTable.TableState.Spinning, table.State);
            Assert.Equal("NO MORE BETS", table.MessageText.text);

            // Waits up to 9 s for the ball animation to end in the Result state.
            Assert.True(World.WaitUntil(() => table.State == RouletteTable.TableState.Result, 9f));
            Assert.Equal(number, table.LastNumber);
            // When the ball stops it is parented to the pocket object of the drawn number.
            Assert.Equal("Pocket_" + number, table.Ball.parent.name);
            Assert.Equal(number == 0 ? "ZERO!" : $"{number} {(RouletteRules.IsRed(number) ? "RED" : "BLACK")}", table.MessageText.text);
            // Wallet chips paid are returned table chips times ChipValue (1). On 0 the straight
            // bet returns 1 x 36 and red and black lose, so 36; on any other number one colour
            // returns 1 x 2, so 2; all three chips count as staked.
            int paid = RoulettePayout.ReturnedTableChips(table.Bets, RouletteNet.LocalActor, number, out int staked, out _) * table.ChipValue;
            Assert.Equal(3, staked);
            Assert.Equal(number == 0 ? 36 : 2, paid);
            Assert.Equal(before + paid, Wallet.Chips);
            Assert.Contains(GameWorld.Gui(), l => l.EndsWith($": +{paid} CHIPS"));

            // After the result, the message lists the winners, then the table returns to Idle with
            // its bets cleared.
            Assert.True(World.WaitUntil(() => table.MessageText.text.StartsWith("WINNERS: "), 3f));
            Assert.Contains($"TESTER +{paid} CHIPS", table.MessageText.text);
            Assert.True(World.WaitUntil(() => table.State == RouletteTable.TableState.Idle, 5f));
            Assert.Equal("PLACE YOUR BETS - CHIP = 1", table.MessageText.text);
            Assert.Empty(table.Bets);
            // The short wait gives Unity time to finish destroying the chip objects before they
            // are searched for.
            GameWorld.Wait(0.1f);
            Assert.DoesNotContain(table.GetComponentsInChildren<Transform>(), t => t.name.StartsWith("Chip_"));
        }

        [Fact]
        public void PatronsOpenARoundWhenAPlayerComesBetReactAndYieldTheSeatHeTakes()
        {
            RouletteTable table = Airport();
            // This table has two patrons, and the test needs both: one to yield the seat and one
            // to play.
            IReadOnlyList<NpcPatron> patrons = TablePatrons.For(table.Id);
            Assert.Equal(2, patrons.Count);
            ConfigEntry<CasinoLogLevel> level = World.Setting("Logging", "LogLevel", CasinoLogLevel.Info);
            CasinoLogLevel was = level.Value;
            // The patron lines are only logged at Debug level; the old level is restored in
            // finally, so later tests keep it even if an assertion fails.
            level.Value = CasinoLogLevel.Debug;
            try
            {
                // The player takes the first patron's seat: the other stays and opens the round.
                string came = World.Capture(() =>
                {
                    // Standing on the first patron's seat makes that patron yield, while the other
                    // opens the round within 10 s.
                    GameWorld.Goto(patrons[0].SeatPos);
                    Assert.True(World.WaitUntil(() => table.State == RouletteTable.TableState.Betting, 10f));
                });
                Assert.Contains("[Roulette/Npc] Tisch 1006: Patron eroeffnet die Runde.", came);
                Assert.Contains($"[Roulette/Npc] Tisch 1006: {patrons[0].Name} macht Platz.", came);
                Assert.DoesNotContain($"{patrons[1].Name} macht Platz.", came);
                Assert.False(patrons[0].Playing);
                Assert.True(patrons[1].Playing);

                // Nobody spins: the ball rolls when the time runs out, and the patron reacts.
                string round = World.Capture(() => Assert.True(World.WaitUntil(() => table.State == RouletteTable.TableState.Result, 70f)));
                // A patron's bet may be logged while the player arrives or later in the round, so
                // both captures are searched; ActorOf(1) is the actor number the second patron
                // bets under.
                Assert.Contains($"[Roulette/Bet] {patrons[1].Name} (Actor {RoulettePatronPlay.ActorOf(1)}) hat ", came + round);
                Assert.DoesNotContain($"[Roulette/Bet] {patrons[0].Name} ", came + round);
                Match drawn = Regex.Match(round, @"\[Roulette/Spin\] Tisch 1006: (\d+) ");
                Assert.True(drawn.Success, round);
                int number = int.Parse(drawn.Groups[1].Value);
                // back, staked and best are taken from the table's bets for the second patron's
                // actor and the parsed number.
                int back = RoulettePayout.ReturnedTableChips(table.Bets, RoulettePatronPlay.ActorOf(1), number, out int staked, out int best);
                Assert.True(staked > 0);
                // The expected reaction follows the same split: nothing back is Lose, a best hit
                // of 35 (a straight number) is BigWin, anything else Win; a patron whose only hit
                // is a dozen has a best of 2 and reacts Win.
                string reaction = back <= 0 ? "Lose" : best >= 35 ? "BigWin" : "Win";
                // The reaction can be logged a frame after the state turns to Result, so a short
                // wait is captured as well.
                string reacted = World.Capture(() => GameWorld.Wait(0.1f));
                Assert.Contains($"[Roulette/Npc] Tisch 1006: {patrons[1].Name} {reaction} ({staked} Chips gesetzt, {back} zurueck).", round + reacted);
            }
            finally
            {
                level.Value = was;
            }
        }

        // ------------------------------------------------------------------ rules

        [Fact]
        public void TheTierSetsTheTableChipAndOutOfRangeTiersClampToTheVipTable()
        {
            Airport();
            // Tier 9 lies above the highest tier, so the new table with id 77 must be clamped to
            // the VIP table.
            GameObject vip = RouletteGame.Spawn(77, 9, new Vector3(-9f, 0f, 170f), Quaternion.identity);
            RouletteTable table = vip.GetComponent<RouletteTable>();
            // The clamp lands on tier 4, whose chip is 50.
            Assert.Equal(4, table.Tier);
            Assert.Equal(50, table.ChipValue);
            Assert.Equal("VIP ROULETTE", table.TitleText.text);
            Assert.Equal("PLACE YOUR BETS - CHIP = 50", table.MessageText.text);
            // The registry maps the id to the live table; Unity's Destroy takes effect after the
            // frame, so the entry is checked gone only after a wait.
            Assert.Same(table, RouletteTable.Registry[77]);
            UnityEngine.Object.Destroy(vip);
            GameWorld.Wait(0.1f);
            Assert.False(RouletteTable.Registry.ContainsKey(77));
        }

        [Fact]
        public void NumbersPay35OutsideBetsPay1Or2AndZeroLosesEveryOutsideBet()
        {
            // Only a boot is needed, because these rules checks use no scene.
            World.Boot();
            // Straight numbers pay 35:1 at both ends of the range, 0 and 36.
            Assert.Equal(35, RouletteRules.Payout(0));
            Assert.Equal(35, RouletteRules.Payout(36));
            foreach (byte even in new[] { RouletteRules.Red, RouletteRules.Black, RouletteRules.Even, RouletteRules.Odd, RouletteRules.Low, RouletteRules.High })
                Assert.Equal(1, RouletteRules.Payout(even));
            foreach (byte third in new[] { RouletteRules.Dozen1, RouletteRules.Dozen2, RouletteRules.Dozen3, RouletteRules.Column1, RouletteRules.Column2, RouletteRules.Column3 })
                Assert.Equal(2, RouletteRules.Payout(third));

            // Each outside bet wins on exactly its numbers of 1-36: 18 for even money, 12 for a third.
            var winners = new Dictionary<byte, int[]>();
            // Keys from 37 up to KeyCount are the outside bets, and each one's winners are
            // collected over the pockets 0-36.
            for (byte key = 37; key < RouletteRules.KeyCount; key++)
                winners[key] = Enumerable.Range(0, 37).Where(n => RouletteRules.Wins(key, n)).ToArray();
            // Zero wins no outside bet.
            Assert.All(winners.Values, w => Assert.DoesNotContain(0, w));
            Assert.Equal(new[] { 1, 3, 5, 7, 9, 12, 14, 16, 18, 19, 21, 23, 25, 27, 30, 32, 34, 36 }, winners[RouletteRules.Red]);
            Assert.Equal(Enumerable.Range(1, 36).Except(winners[RouletteRules.Red]), winners[RouletteRules.Black]);
            // Even gives 2, 4 … 36 and odd gives 1, 3 … 35; Column1 is 1, 4 … 34 and Column3 is 3,
            // 6 … 36.
            Assert.Equal(Enumerable.Range(1, 18).Select(n => n * 2), winners[RouletteRules.Even]);
            Assert.Equal(Enumerable.Range(0, 18).Select(n => n * 2 + 1), winners[RouletteRules.Odd]);
            Assert.Equal(Enumerable.Range(1, 18), winners[RouletteRules.Low]);
            Assert.Equal(Enumerable.Range(19, 18), winners[RouletteRules.High]);
            Assert.Equal(Enumerable.Range(13, 12), winners[RouletteRules.Dozen2]);
            Assert.Equal(Enumerable.Range(25, 12), winners[RouletteRules.Dozen3]);
            Assert.Equal(Enumerable.Range(0, 12).Select(n => n * 3 + 1), winners[RouletteRules.Column1]);
            Assert.Equal(Enumerable.Range(1, 12).Select(n => n * 3), winners[RouletteRules.Column3]);
            // A straight bet wins on its own number only, zero included.
            Assert.True(RouletteRules.Wins(0, 0));
            Assert.False(RouletteRules.Wins(17, 0));
            Assert.True(RouletteRules.Wins(17, 17));
        }

        [Fact]
        public void SettlementPaysOnlyTheLocalPlayersWinningBetsWithTheStakeBack()
        {
            World.Boot();
            int me = RouletteNet.LocalActor;
            // The patron's bet on 17 must not be paid to the local player even though 17 wins.
            int patron = RoulettePatronPlay.ActorOf(0);
            var bets = new List<RouletteTable.BetEntry>
            {
                Bet(me, 17, 2), Bet(me, RouletteRules.Dozen2, 2), Bet(me, RouletteRules.Red, 1),
                Bet(me, RouletteRules.Black, 3), Bet(patron, 17, 5),
            };

            // 17 is black, in the second dozen: 2 x 36 + 2 x 3 + 3 x 2 at a chip of 10.
            int before = Wallet.Chips;
            // At a chip of 10: 17 returns 2 x 36 + 2 x 3 + 3 x 2 = 84 table chips, so 840 paid;
            // the stake is 2 + 2 + 1 + 3 = 8 chips, 80, so net 760. The outcome is Jackpot because
            // a straight number hit.
            Assert.Equal(RoundOutcome.Jackpot, RoulettePayout.Settle(bets, 17, 10, out int net, out int paid));
            Assert.Equal(840, paid);
            Assert.Equal(840 - 80, net);
            // Settle credits the wallet itself, and the toast appears after the short wait.
            Assert.Equal(before + 840, Wallet.Chips);
            GameWorld.Wait(0.1f);
            Assert.Contains(GameWorld.Gui(), l => l.EndsWith(": +840 CHIPS"));

            // 14 is red, in the second dozen: the best hit is 2:1 though the round only breaks even.
            Assert.Equal(RoundOutcome.BigWin, RoulettePayout.Settle(bets, 14, 1, out net, out paid));
            Assert.Equal(2 * 3 + 1 * 2, paid);
            Assert.Equal(8 - 8, net);
            // 2 only wins black: even money, less than the stake.
            Assert.Equal(RoundOutcome.Win, RoulettePayout.Settle(bets, 2, 1, out net, out paid));
            Assert.Equal(6, paid);
            Assert.Equal(-2, net);

            // Zero takes every outside bet.
            before = Wallet.Chips;
            // On 0 every bet loses, the straight 17 included, so the net is the whole stake of 80
            // and the wallet is untouched.
            Assert.Equal(RoundOutcome.Lose, RoulettePayout.Settle(bets, 0, 10, out net, out paid));
            Assert.Equal(0, paid);
            Assert.Equal(-80, net);
            Assert.Equal(before, Wallet.Chips);
            // Bets of others alone are nothing of the local player's.
            Assert.Equal(RoundOutcome.NotPlaying, RoulettePayout.Settle(bets.Where(b => b.Actor == patron).ToList(), 17, 10, out net, out paid));
            Assert.Equal(0, paid);
            Assert.Equal(before, Wallet.Chips);
        }

        [Fact]
        public void TheFirstChipOpensTheConfiguredCountdownAndEachLaterOneKeepsFiveSecondsOpen()
        {
            RouletteTable table = Airport();
            float configured = World.Setting("Tables", "BettingSeconds", 15f).Value;
            Assert.Equal(RouletteTable.TableState.Idle, table.State);

            // A bet from another player, as the network hands it on.
            table.ApplyBet(2, "Remote", RouletteRules.Odd, 1);
            // A remote bet on an idle table opens betting with the configured countdown, but never
            // less than 5 s.
            Assert.Equal(RouletteTable.TableState.Betting, table.State);
            Assert.Equal(Mathf.Max(5f, configured), table.BetsCloseIn, 2);
            // A key equal to KeyCount is outside the key range and a bet of 0 chips is empty; both
            // leave the total at 1.
            table.ApplyBet(2, "Remote", RouletteRules.KeyCount, 1);
            table.ApplyBet(2, "Remote", RouletteRules.Even, 0);
            Assert.Equal(1, table.ChipsOf(2));

            // Once fewer than 2 s remain, a further bet lifts the countdown to exactly
            // MinSecondsAfterBet.
            Assert.True(World.WaitUntil(() => table.BetsCloseIn < 2f, configured + 5f));
            table.ApplyBet(2, "Remote", RouletteRules.Odd, 1);
            Assert.Equal(2, table.ChipsOf(2, RouletteRules.Odd));
            Assert.InRange(table.BetsCloseIn, RouletteTable.MinSecondsAfterBet - 0.01f, RouletteTable.MinSecondsAfterBet + 0.01f);
            GameWorld.Wait(0.5f);
            // Half a second later the shown seconds are 4 or 5, depending on how they are rounded.
            Assert.Matches(@"^BETS OPEN  [45]s - CHIP = 1$", table.MessageText.text);
        }

        [Fact]
        public void ANumberFromTheMasterSpinsOnceAndZeroShowsTheHouseWinning()
        {
            RouletteTable table = Airport();
            if (Wallet.Chips < 3) Wallet.AddChips(3);
            // A spin request with no bets on the table leaves it Idle.
            table.RequestSpin();
            Assert.Equal(RouletteTable.TableState.Idle, table.State);

            foreach (byte key in new[] { RouletteRules.Red, RouletteRules.Low, RouletteRules.Dozen1 })
                table.LocalBet(key);
            int before = Wallet.Chips;
            // 37 is not a pocket, so the table stays in Betting.
            table.PlaySpin(37);
            Assert.Equal(RouletteTable.TableState.Betting, table.State);
            // 0 starts the spin; the 5 that follows is ignored, so the ball lands on 0 as a single
            // spin.
            table.PlaySpin(0);
            Assert.Equal(RouletteTable.TableState.Spinning, table.State);
            table.PlaySpin(5);
            Assert.True(World.WaitUntil(() => table.State == RouletteTable.TableState.Result, 9f));

            Assert.Equal(0, table.LastNumber);
            Assert.Equal("Pocket_0", table.Ball.parent.name);
            Assert.Equal("ZERO - THE HOUSE WINS", table.MessageText.text);
            // Red, low and the first dozen all lose on zero, so the wallet stays unchanged and no
            // win toast appears.
            Assert.Equal(before, Wallet.Chips);
            Assert.DoesNotContain(GameWorld.Gui(), l => Regex.IsMatch(l, @": \+\d+ CHIPS$"));
        }

        // ------------------------------------------------------------------ helpers

        /// <summary>The Airport in English, and its one roulette table.</summary>
        private static RouletteTable Airport()
        {
            World.Airport();
            // Single throws unless exactly one live table is registered; destroyed tables compare
            // equal to null under Unity's null check and are skipped.
            return RouletteTable.Registry.Values.Single(t => t != null);
        }

        /// <summary>
        /// Builds a bet entry whose name is N followed by the actor number.
        /// </summary>
        private static RouletteTable.BetEntry Bet(int actor, byte key, int chips)
            => new RouletteTable.BetEntry { Actor = actor, Name = "N" + actor, Key = key, Chips = chips };
    }
}
