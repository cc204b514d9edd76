/*
 * Plays the Airport blackjack table end to end through GameWorld's goto, look, use and wait calls.
 * It checks the table, the wallet, the texts and the log against BlackjackRules applied to the
 * same shoe. Each table test loads the Airport afresh and uses SeedFor to pick the first seed
 * whose shoe gives the wanted hands. It then bets so a round opens, and only then pushes that seed
 * in with ApplyDeal. Cards go one to each occupied seat in seat order and then to the dealer,
 * twice, so a lone seat holds shoe cards 0 and 2 and the dealer 1 and 3. The Wallet and the world
 * are static and shared, and the assembly attribute runs the tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeakCasino.Economy;
using PeakCasino.Games.Blackjack;
using PeakCasino.Npcs;
using UnityEngine;
using Xunit;

namespace PeakCasino.Tests
{
    /// <summary>
    /// The blackjack table at the Airport (tier 0, chip value 1), played through the game's part as
    /// a player would; the deal takes a chosen seed through the same seam as the master's shared
    /// seed, so the cards are known. Then the NPC patrons, and the table's rules.
    /// </summary>
    public class BlackjackTests
    {
        /// <summary>The seat the tests play: the middle one, between the two patrons' seats.</summary>
        private const int Seat = 2;

        // ------------------------------------------------------------------ playing (job 12)

        [Fact]
        public void BetCountdownDealHitAtTheHandStandAtTheSeatDealerDrawsWinPaysDouble()
        {
            // Seat 2 alone: it gets cards 0 and 2, the dealer 1 and 3; the hit is card 4.
            int seed = SeedFor(s =>
            {
                // Card 4 is the seat's hit, so the dealer's draws start at card 5. The seed must
                // keep the hand under 21 after the hit and the dealer's first two cards under 17,
                // so he must draw, and the three-card hand must beat his finished hand.
                var p = Cards(s, 0, 2, 4);
                var d = Dealer(s, 1, 3, 5);
                return !BlackjackRules.IsBlackjack(Cards(s, 0, 2)) && BlackjackRules.HandValue(p) < 21
                    && BlackjackRules.HandValue(Cards(s, 1, 3)) < 17 && BlackjackRules.Outcome(p, d) == SeatOutcome.Win;
            });
            byte[] shoe = BlackjackRules.Shoe(seed);
            BlackjackTable table = Airport();
            // Table texts show names in upper case, so the expected strings use the upper-cased
            // local name.
            string me = BlackjackNet.LocalName.ToUpperInvariant();
            GameWorld.Goto("Seat_2_Bet");
            Wallet.AddChips(2);
            // before is read after topping up, so every later check is relative to it and the
            // wallet's earlier content does not matter.
            int before = Wallet.Chips;
            // With no round yet, the dealer's spot shows nothing after its prefix.
            Assert.Equal("DEALER: ", GameWorld.Look("DealerSpot"));

            // One chip of the table's value, taken at once; the countdown runs.
            Assert.Equal("SEAT 3: BET 1 CHIP (1 CHIPS)", GameWorld.Use("Seat_2_Bet"));
            Assert.Equal(before - 1, Wallet.Chips);
            Assert.Equal(BlackjackTable.TableState.Betting, table.State);
            // Seat_2_Bet read SEAT 3 while free, since the objects count from 0 and the prompt
            // from 1. Once taken, the seat names its owner and offers another chip with the stake
            // so far, while the hand stays closed until the turn.
            Assert.Equal($"SEAT OF {me}: ADD 1 CHIPS  (YOU: 1)", GameWorld.Look("Seat_2_Bet"));
            Assert.Equal($"HAND OF {me}: NOT YOUR TURN", GameWorld.Look("Seat_2_Hand"));
            // The setting's default is 15 seconds; it is cast to int so the banner's whole seconds
            // can be matched.
            int open = (int)World.Setting("Tables", "BettingSeconds", 15f).Value;
            Assert.Equal($"BETS OPEN  {open}s", table.MessageText.text);
            GameWorld.Wait(2f);
            Assert.Equal($"BETS OPEN  {open - 2}s", table.MessageText.text);

            // The deal: two cards to the seat and the dealer, the hole card face down.
            table.ApplyDeal(seed);
            // ApplyDeal only starts the deal; the cards go out over time, so the turn is awaited
            // with a five-second limit.
            Assert.Equal("DEALING...", table.MessageText.text);
            Assert.True(World.WaitUntil(() => table.IsMyTurn(Seat), 5f));
            Assert.Equal(Cards(shoe, 0, 2), table.Seats[Seat].Cards);
            Assert.Equal(Cards(shoe, 1, 3), table.DealerCards);
            Transform[] dealt = Children(table.DealerHand);
            Assert.Equal(2, dealt.Length);
            // A card's up vector points up when it lies face up and down when face down, so index
            // 1, the second dealer card, is the hidden hole card.
            Assert.True(dealt[0].up.y > 0.9f && dealt[1].up.y < -0.9f);
            // While the hole card is hidden, the spot values the dealer's first card alone.
            Assert.Equal($"DEALER: DEALER SHOWS {BlackjackRules.ValueText(Cards(shoe, 1))}", GameWorld.Look("DealerSpot"));
            string two = BlackjackRules.ValueText(Cards(shoe, 0, 2));
            int turn = (int)World.Setting("Tables", "TurnSeconds", 20f).Value;
            // The short wait lets the turn banner replace the dealing text; it counts down from
            // TurnSeconds, 20 by default.
            GameWorld.Wait(0.1f);
            Assert.Equal($"{me}: CARDS=HIT  CHIPS=STAND  SHOE=DOUBLE  {turn}s", table.MessageText.text);
            Assert.Equal($"SEAT OF {me}: STAND  (YOU HAVE {two})", GameWorld.Look("Seat_2_Bet"));
            // Doubling costs the stake again, here one chip.
            Assert.Equal("DEALING SHOE: DOUBLE DOWN  (+1 CHIPS)", GameWorld.Look("ShoeInteract"));

            // Hit at the hand; with three cards the shoe no longer doubles.
            Assert.Equal($"HAND OF {me}: HIT  (YOU HAVE {two})", GameWorld.Use("Seat_2_Hand"));
            // Use returns the prompt as it stood before the action, so it still shows the two-card
            // value; after the hit the turn stays with the seat.
            Assert.True(World.WaitUntil(() => table.IsMyTurn(Seat), 2f));
            Assert.Equal(Cards(shoe, 0, 2, 4), table.Seats[Seat].Cards);
            // Doubling is offered only on the first two cards, so with three the shoe reports
            // itself not interactible even during the seat's own turn.
            Assert.Equal("DEALING SHOE: NOT YOUR TURN (not interactible now)", GameWorld.Use("ShoeInteract"));
            Assert.Equal(3, table.Seats[Seat].Cards.Count);

            // Stand at the seat: the dealer reveals and draws to 17, the win pays twice the stake.
            Assert.Equal($"SEAT OF {me}: STAND  (YOU HAVE {BlackjackRules.ValueText(Cards(shoe, 0, 2, 4))})", GameWorld.Use("Seat_2_Bet"));
            // Standing hands play to the dealer, who reveals and draws before the state reaches
            // Result.
            Assert.True(World.WaitUntil(() => table.State == BlackjackTable.TableState.Result, 10f));
            // The dealer's cards are 1 and 3, then 5 onwards, since card 4 went to the seat's hit.
            Assert.Equal(Dealer(shoe, 1, 3, 5), table.DealerCards);
            Assert.True(table.DealerCards.Count > 2 && BlackjackRules.HandValue(table.DealerCards) >= 17);
            Assert.True(table.HoleRevealed && Children(table.DealerHand)[1].up.y > 0.9f);
            Assert.Equal($"DEALER: DEALER {BlackjackRules.ValueText(table.DealerCards)}", GameWorld.Look("DealerSpot"));
            // Worked: before minus the 1-chip stake plus the win's payout of 2 leaves before + 1.
            // The toast shows the gross 2, the banner the net +1.
            Assert.Equal(before + 1, Wallet.Chips);
            Assert.Contains(GameWorld.Gui(), l => l.EndsWith(": WIN! +2 CHIPS"));
            Assert.Equal($"{me} +1 CHIPS", table.MessageText.text);

            // Then the table clears and waits for bets again.
            Assert.True(World.WaitUntil(() => table.State == BlackjackTable.TableState.Idle, 9f));
            Assert.Equal("PLACE YOUR BETS  -  CHIP = 1", table.MessageText.text);
            Assert.False(table.Seats[Seat].Occupied);
            // Cards and chips go with Destroy, which takes effect at the end of the frame, so a
            // short wait comes before checking that none are left.
            GameWorld.Wait(0.1f);
            Assert.DoesNotContain(table.GetComponentsInChildren<Transform>(), t => t.name.StartsWith("Card_") || t.name.StartsWith("Chip_"));
            Assert.Equal(before + 1, Wallet.Chips);
        }

        [Fact]
        public void TooFewChipsRefuseTheBetAndTheDoubleWithAToastThenTheShoeDoublesForTheStake()
        {
            int seed = SeedFor(s =>
            {
                var p = Cards(s, 0, 2, 4);
                // The first two cards must total 11 and the dealer must lack a blackjack, so the
                // seat gets a turn to double. The double's one card is card 4, and the dealer
                // draws from 5.
                return !BlackjackRules.IsBlackjack(Cards(s, 1, 3)) && BlackjackRules.HandValue(Cards(s, 0, 2)) == 11
                    && BlackjackRules.Outcome(p, Dealer(s, 1, 3, 5)) == SeatOutcome.Win;
            });
            byte[] shoe = BlackjackRules.Shoe(seed);
            BlackjackTable table = Airport();
            GameWorld.Goto("Seat_2_Bet");
            int had = Wallet.Chips;
            // Spending the whole balance leaves the wallet at 0, so the one-chip bet is refused;
            // the balance is given back at the end.
            Wallet.TrySpend(had);

            Assert.Equal("SEAT 3: NOT ENOUGH CHIPS (1 NEEDED)", GameWorld.Use("Seat_2_Bet"));
            Assert.Contains(GameWorld.Gui(), l => l.EndsWith(": Not enough chips (1 needed)"));
            Assert.Equal(BlackjackTable.TableState.Idle, table.State);

            // One chip covers only the bet, so the double after the deal is refused and leaves the
            // turn, the cards and the empty wallet as they were.
            Wallet.AddChips(1);
            GameWorld.Use("Seat_2_Bet");
            table.ApplyDeal(seed);
            Assert.True(World.WaitUntil(() => table.IsMyTurn(Seat), 5f));
            Assert.Equal("DEALING SHOE: NOT ENOUGH CHIPS (1 NEEDED)", GameWorld.Use("ShoeInteract"));
            Assert.Contains(GameWorld.Gui(), l => l.EndsWith(": Not enough chips (1 needed)"));
            Assert.True(table.IsMyTurn(Seat));
            Assert.Equal(2, table.Seats[Seat].Cards.Count);
            Assert.Equal(0, Wallet.Chips);

            // The double costs the stake, takes one card and ends the turn.
            Wallet.AddChips(1);
            Assert.Equal("DEALING SHOE: DOUBLE DOWN  (+1 CHIPS)", GameWorld.Use("ShoeInteract"));
            // The stake of 1 plus the double's 1 makes the seat's stake 2, paid from the chip just
            // added.
            Assert.Equal(0, Wallet.Chips);
            // Doubling ends the turn at once, so the state leaves Playing without a stand.
            Assert.True(World.WaitUntil(() => table.State != BlackjackTable.TableState.Playing, 3f));
            Assert.Equal(Cards(shoe, 0, 2, 4), table.Seats[Seat].Cards);
            Assert.Equal(2, table.Seats[Seat].Chips);
            Assert.True(World.WaitUntil(() => table.State == BlackjackTable.TableState.Result, 10f));
            // Worked: the win pays twice the stake of 2, so the empty wallet rises to 4. The toast
            // shows +4, the banner the net +2.
            Assert.Equal(4, Wallet.Chips);
            Assert.Contains(GameWorld.Gui(), l => l.EndsWith(": WIN! +4 CHIPS"));
            Assert.Equal($"{BlackjackNet.LocalName.ToUpperInvariant()} +2 CHIPS", table.MessageText.text);
            // Restores the balance taken at the start, since later tests share the wallet.
            Wallet.AddChips(had);
        }

        [Fact]
        public void TheTurnStandsWhenTurnSecondsRunOutAndALossPaysNothing()
        {
            // The seat never hits, so the dealer draws from card 4. The seed must give a loss for
            // the two-card hand against that finished hand.
            int seed = SeedFor(s =>
                !BlackjackRules.IsBlackjack(Cards(s, 0, 2)) && BlackjackRules.HandValue(Cards(s, 1, 3)) < 17
                && BlackjackRules.Outcome(Cards(s, 0, 2), Dealer(s, 1, 3, 4)) == SeatOutcome.Lose);
            BlackjackTable table = Airport();
            GameWorld.Goto("Seat_2_Bet");
            Wallet.AddChips(1);
            int before = Wallet.Chips;
            GameWorld.Use("Seat_2_Bet");
            table.ApplyDeal(seed);
            Assert.True(World.WaitUntil(() => table.IsMyTurn(Seat), 5f));

            float turn = World.Setting("Tables", "TurnSeconds", 20f).Value;
            // Capture collects the log written while its action runs, so the automatic stand can
            // be found in it.
            string log = World.Capture(() =>
            {
                GameWorld.Wait(turn - 0.5f);
                Assert.True(table.IsMyTurn(Seat));
                // With half a second left, the banner still reads 1s, so the shown seconds are
                // rounded up.
                Assert.EndsWith("  1s", table.MessageText.text);
                GameWorld.Wait(1f);
            });
            // Running out the timer logs the same Stand a player would send, with the local name
            // as written and the two-card value.
            Assert.Contains($"[Blackjack/Action] {BlackjackNet.LocalName}: Stand (Hand {BlackjackRules.ValueText(table.Seats[Seat].Cards)}).", log);
            Assert.Equal(2, table.Seats[Seat].Cards.Count);
            Assert.True(World.WaitUntil(() => table.State == BlackjackTable.TableState.Result, 10f));
            // A loss pays 0, so only the stake is gone: before − 1.
            Assert.Equal(before - 1, Wallet.Chips);
            Assert.Equal($"{BlackjackNet.LocalName.ToUpperInvariant()} -1 CHIPS", table.MessageText.text);
        }

        [Fact]
        public void TheMastersActionReachingAClientStillDealingPlaysOnceTheDealEnds()
        {
            // Neither side may hold a blackjack, so the round reaches the seat's turn.
            int seed = SeedFor(s => !BlackjackRules.IsBlackjack(Cards(s, 0, 2)) && !BlackjackRules.IsBlackjack(Cards(s, 1, 3)));
            BlackjackTable table = Airport();
            GameWorld.Goto("Seat_2_Bet");
            Wallet.AddChips(1);
            GameWorld.Use("Seat_2_Bet");
            table.ApplyDeal(seed);
            // Right after ApplyDeal the table is still Dealing, so the Stand arrives before the
            // seat's turn begins.
            Assert.Equal(BlackjackTable.TableState.Dealing, table.State);
            table.ApplyAction(Seat, PlayerAction.Stand);
            Assert.True(World.WaitUntil(() => table.State == BlackjackTable.TableState.Result, 8f));
            // Two cards at the end show that the early Stand was held and played once the deal
            // finished, not dropped.
            Assert.Equal(2, table.Seats[Seat].Cards.Count);
        }

        // ------------------------------------------------------------------ patrons (job 16)

        [Fact]
        public void PatronsSitBetAndPlayTheirTurnsAndOneGivesUpTheSeatAPlayerBetsOn()
        {
            BlackjackTable table = Airport();
            IReadOnlyList<NpcPatron> patrons = TablePatrons.For(table.Id);
            Assert.Equal(2, patrons.Count);
            Assert.All(patrons, p => Assert.True(p.Playing));

            // A player nearby, near no seat: the patrons open a round and both bet.
            GameWorld.Goto(table.transform.TransformPoint(new Vector3(0f, 0f, 5f)));
            // Patron 0 sits at seat 1 and patron 1 at seat 3, on either side of seat 2; both get
            // up to 40 seconds to bet.
            Assert.True(World.WaitUntil(() => table.Seats[1].Chips > 0 && table.Seats[3].Chips > 0, 40f));
            Assert.Equal(patrons[0].Name, table.Seats[1].Name);
            Assert.Equal(patrons[1].Name, table.Seats[3].Name);
            // Each patron's actor id comes from NpcActor with the patron's index, so seat 3
            // belongs to index 1.
            Assert.Equal(BlackjackTable.NpcActor(1), table.Seats[3].Actor);

            // The player bets on the first patron's seat: he takes his chips back and stands aside.
            GameWorld.Goto("Seat_1_Bet");
            Wallet.AddChips(1);
            int before = Wallet.Chips;
            // While the patron holds the seat, its prompt names him and still offers a one-chip
            // bet.
            Assert.Equal($"SEAT OF {patrons[0].Name.ToUpperInvariant()}: BET 1 CHIP (1 CHIPS)", GameWorld.Look("Seat_1_Bet"));
            string took = World.Capture(() => GameWorld.Use("Seat_1_Bet"));
            Assert.Contains($"[Blackjack/Npc] Tisch {table.Id}: echter Einsatz auf Platz 1 - {patrons[0].Name} macht Platz.", took);
            // Only the displaced patron stops playing; the seat passes to the local actor with the
            // player's one-chip stake.
            Assert.False(patrons[0].Playing);
            Assert.True(patrons[1].Playing);
            Assert.Equal(BlackjackNet.LocalActor, table.Seats[1].Actor);
            Assert.Equal(1, table.Seats[1].Chips);

            // The deal, with no blackjack anywhere: the player stands, then the other patron plays
            // his own turn, thinking aloud.
            int seed = SeedFor(s => !new[] { Cards(s, 0, 3), Cards(s, 1, 4), Cards(s, 2, 5) }.Any(BlackjackRules.IsBlackjack));
            string played = World.Capture(() =>
            {
                table.ApplyDeal(seed);
                Assert.True(World.WaitUntil(() => table.IsMyTurn(1), 5f));
                // Use at the seat during its turn stands, passing the turn to seat 3.
                GameWorld.Use("Seat_1_Bet");
                Assert.True(World.WaitUntil(() => table.TurnSeat == 3, 5f));
                GameWorld.Wait(0.1f);
                Assert.Contains(GameWorld.Texts(), l => l.Contains($"Npc_{patrons[1].Name}/Bubble/Text: ") && l.Contains(">...<"));
                Assert.True(World.WaitUntil(() => table.State == BlackjackTable.TableState.Result, 30f));
            });
            Assert.Contains($"[Blackjack/Action] {patrons[1].Name}: ", played);

            // Settled by the rules for the hands dealt; the dealer stood on 17 or more.
            foreach (int s in new[] { 1, 3 })
                Assert.Equal(BlackjackRules.Outcome(table.Seats[s].Cards, table.DealerCards), table.Seats[s].Outcome);
            Assert.True(BlackjackRules.HandValue(table.DealerCards) >= 17);
            // The player's net is seat 1's payout minus the one-chip stake, for example before + 1
            // on a win or before − 1 on a loss.
            Assert.Equal(before - 1 + BlackjackRules.Payout(table.Seats[1].Outcome, 1), Wallet.Chips);
        }

        // ------------------------------------------------------------------ rules

        [Fact]
        public void HandValuesCountAcesAsElevenUntilOverTwentyOneAndShowSoftTotalsBothWays()
        {
            // Two aces and a nine: one ace as 11 gives 11 + 1 + 9 = 21, still soft. With a ten
            // instead that would be 22, so both aces count 1 and the hand is a hard 12.
            Assert.Equal(21, BlackjackRules.HandValue(Hand(11, 11, 9), out bool soft));
            Assert.True(soft);
            Assert.Equal(12, BlackjackRules.HandValue(Hand(11, 11, 10), out soft));
            Assert.False(soft);
            // A soft total under 21 shows both readings, ace as 1 and as 11; at 21 only one number
            // shows.
            Assert.Equal("7/17", BlackjackRules.ValueText(Hand(11, 6)));
            Assert.Equal("21", BlackjackRules.ValueText(Hand(11, 5, 5)));
            // Only two cards making 21 read BLACKJACK; three sevens make 21 but are no blackjack.
            Assert.Equal("BLACKJACK", BlackjackRules.ValueText(Hand(11, 10)));
            Assert.Equal("BUST", BlackjackRules.ValueText(Hand(10, 6, 8)));
            Assert.False(BlackjackRules.IsBlackjack(Hand(7, 7, 7)));
            // Face cards count 10: jack, queen and king of clubs are ranks 10 to 12.
            Assert.Equal(30, BlackjackRules.HandValue(new List<byte> { 10, 11, 12 }));
        }

        [Fact]
        public void OutcomesPutBustFirstThenBlackjacksAndPayTwiceThreeToTwoTruncatedOrTheStakeOnAPush()
        {
            // A seat that busts loses even when the dealer busts too, here 24 against 25.
            Assert.Equal(SeatOutcome.Bust, BlackjackRules.Outcome(Hand(10, 6, 8), Hand(10, 6, 9)));
            // The dealer's two-card 21 beats a three-card 21, two blackjacks push, and the seat's
            // blackjack beats the dealer's three-card 21.
            Assert.Equal(SeatOutcome.DealerBlackjack, BlackjackRules.Outcome(Hand(7, 7, 7), Hand(11, 10)));
            Assert.Equal(SeatOutcome.Push, BlackjackRules.Outcome(Hand(10, 11), Hand(11, 10)));
            Assert.Equal(SeatOutcome.Blackjack, BlackjackRules.Outcome(Hand(11, 10), Hand(7, 7, 7)));
            // A seat not bust wins against a dealer bust; otherwise the higher total wins and
            // equal totals push.
            Assert.Equal(SeatOutcome.Win, BlackjackRules.Outcome(Hand(10, 2), Hand(10, 6, 9)));
            Assert.Equal(SeatOutcome.Push, BlackjackRules.Outcome(Hand(10, 8), Hand(9, 9)));
            Assert.Equal(SeatOutcome.Lose, BlackjackRules.Outcome(Hand(10, 7), Hand(9, 9)));

            // Payout includes the stake: twice it on a win, or the stake plus one and a half times
            // it on a blackjack, cut to whole chips. So 10 gives 25, and 5 gives 12.5, paid as 12.
            Assert.Equal(20, BlackjackRules.Payout(SeatOutcome.Win, 10));
            Assert.Equal(25, BlackjackRules.Payout(SeatOutcome.Blackjack, 10));
            Assert.Equal(12, BlackjackRules.Payout(SeatOutcome.Blackjack, 5));
            Assert.Equal(10, BlackjackRules.Payout(SeatOutcome.Push, 10));
            foreach (SeatOutcome lost in new[] { SeatOutcome.Lose, SeatOutcome.Bust, SeatOutcome.DealerBlackjack })
                Assert.Equal(0, BlackjackRules.Payout(lost, 10));
        }

        [Fact]
        public void SettleCreditsThreeToTwoAndThePushStakeWithAToastAndALossNothing()
        {
            World.Boot();
            int before = Wallet.Chips;
            Assert.Equal(RoundOutcome.Blackjack, Settle(SeatOutcome.Blackjack, 5, out int paid));
            Assert.Equal(12, paid);
            // Settle credits the wallet itself: 12 chips for a blackjack on 5.
            Assert.Equal(before + 12, Wallet.Chips);
            GameWorld.Wait(0.1f);
            Assert.Contains(GameWorld.Gui(), l => l.EndsWith(": BLACKJACK! +12 CHIPS"));

            Assert.Equal(RoundOutcome.Push, Settle(SeatOutcome.Push, 4, out paid));
            Assert.Equal(4, paid);
            // Worked: 12 from the blackjack plus the push's stake of 4 gives before + 16.
            Assert.Equal(before + 16, Wallet.Chips);
            GameWorld.Wait(0.1f);
            Assert.Contains(GameWorld.Gui(), l => l.EndsWith(": PUSH - 4 CHIPS BACK"));

            // The four seconds let the earlier toasts disappear, so the last check sees only what
            // the losses show.
            GameWorld.Wait(4f);
            Assert.Equal(RoundOutcome.DealerBlackjack, Settle(SeatOutcome.DealerBlackjack, 4, out paid));
            // A bust settles as RoundOutcome.Lose, and neither loss credits anything.
            Assert.Equal(RoundOutcome.Lose, Settle(SeatOutcome.Bust, 4, out paid));
            Assert.Equal(0, paid);
            Assert.Equal(before + 16, Wallet.Chips);
            GameWorld.Wait(0.1f);
            Assert.DoesNotContain(GameWorld.Gui(), l => l.Contains("CHIPS"));
        }

        [Fact]
        public void TheShoeFromASeedIsTheSameOnEveryClientAndHoldsSixFullDecks()
        {
            byte[] shoe = BlackjackRules.Shoe(12345);
            // The same seed gives the same shoe, so every client that gets the master's seed holds
            // the same cards.
            Assert.Equal(shoe, BlackjackRules.Shoe(12345));
            Assert.NotEqual(shoe, BlackjackRules.Shoe(12346));
            // 312 cards are six decks of 52, so each of the 52 card values appears exactly 6
            // times.
            Assert.Equal(312, shoe.Length);
            Assert.All(shoe.GroupBy(c => c), g => Assert.Equal(6, g.Count()));
            Assert.Equal(52, shoe.Distinct().Count());
        }

        // ------------------------------------------------------------------ helpers

        /// <summary>The Airport in English, and its one blackjack table.</summary>
        private static BlackjackTable Airport()
        {
            World.Airport();
            // The stub's == treats destroyed objects as null, so the filter skips tables left in
            // the registry by an earlier load; Single demands exactly one live table.
            return BlackjackTable.Registry.Values.Single(t => t != null);
        }

        /// <summary>The first deal seed whose shoe gives the wanted cards.</summary>
        private static int SeedFor(Func<byte[], bool> wanted)
        {
            // Seeds are tried from 1 upward, so a given predicate always yields the same seed; the
            // loop runs until one passes.
            for (int seed = 1; ; seed++)
                if (wanted(BlackjackRules.Shoe(seed))) return seed;
        }

        private static List<byte> Cards(byte[] shoe, params int[] at) => at.Select(i => shoe[i]).ToList();

        /// <summary>The dealer's two cards, then the shoe from <paramref name="next"/> until 17.</summary>
        private static List<byte> Dealer(byte[] shoe, int first, int second, int next)
        {
            var cards = Cards(shoe, first, second);
            while (BlackjackRules.HandValue(cards) < 17) cards.Add(shoe[next++]);
            return cards;
        }

        /// <summary>Cards by value, clubs: 11 is the ace, 10 the ten.</summary>
        private static List<byte> Hand(params int[] values) => values.Select(v => (byte)(v == 11 ? 0 : v - 1)).ToList();

        private static Transform[] Children(Transform parent)
            => Enumerable.Range(0, parent.childCount).Select(parent.GetChild).ToArray();

        /// <summary>ChipService.Settle, internal to the plug-in.</summary>
        private static RoundOutcome Settle(SeatOutcome outcome, int stake, out int payout)
        {
            // Reflection writes the out parameter back into the argument array, so the payout is
            // read from slot 2 after the call.
            object[] args = { outcome, stake, 0 };
            // ChipService is internal, so it is found by its full name in the table's assembly and
            // invoked with a null target as a static method.
            var settle = typeof(BlackjackTable).Assembly.GetType("PeakCasino.Games.Blackjack.ChipService").GetMethod("Settle");
            var result = (RoundOutcome)settle.Invoke(null, args);
            payout = (int)args[2];
            return result;
        }
    }
}
