/*
 * Tests slot machines and the jackpot machine in the Airport casino: a lever use takes the price,
 * rolls an outcome, turns the reels, pays once they stop and then cools down. Casino() boots and
 * rebuilds the Airport only when machine 1000 is gone, and Approach moves the player to a machine
 * and waits for it to be Idle. The outcome is either parsed from the spin log (Rolled), forced
 * through PlaySpin, or injected as another client's network event (Replay). The pot is read from
 * the Photon room's custom properties and from the board's text. Several tests end by waiting out
 * the spin and cooldown.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon;
using PeakCasino.Economy;
using PeakCasino.Games.Slots;
using PeakCasino.Npcs;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using Xunit;

namespace PeakCasino.Tests
{
    /// <summary>Slot machines, the jackpot machine with its pot and board, and the slot patrons.</summary>
    public class SlotTests
    {
        // The Vanilla layout: slots of tiers 0-4 are games 1000-1004, the jackpot machine is 1005.
        private const int Jackpot = 1005;

        [Fact]
        public void ASpinTakesTheStakeTurnsTheReelsShowsTheResultAndCoolsDown()
        {
            Casino();
            SlotMachine m = SlotMachine.Registry[1001];
            string path = Approach(m);
            TopUp(2 * m.Price);
            int before = Wallet.Chips;
            // Reel 2's rotation is saved to prove, a second later, that it has turned.
            Quaternion reel = m.Reels[2].localRotation;

            string line = null;
            // The log is captured during the use because the rolled outcome is only readable from
            // the spin line.
            string log = World.Capture(() => line = GameWorld.Use(path));
            Assert.EndsWith($": SPIN  ({m.Price} CHIPS)", line);
            SlotOutcome outcome = Rolled(log, 1001);
            Assert.Equal(before - m.Price, Wallet.Chips);
            Assert.Equal(SlotMachine.MachineState.Spinning, m.State);
            Assert.EndsWith(": SPINNING...", GameWorld.Look(path));
            Assert.Equal("GOOD LUCK, TESTER", m.MessageText.text);

            GameWorld.Wait(1f);
            Assert.NotEqual(reel, m.Reels[2].localRotation);
            // By 4 s the reels have stopped: the payout is credited, and the message adds a
            // +payout line only when the payout is above 0.
            GameWorld.Wait(3f);
            int payout = OutcomeTable.Payout(m.Tier, outcome);
            string result = Games.Slots.Localization.Loc.T(OutcomeTable.MessageKey(outcome));
            Assert.Equal(payout > 0 ? $"{result}\n+{payout} CHIPS" : result, m.MessageText.text);
            Assert.Equal(before - m.Price + payout, Wallet.Chips);
            Assert.EndsWith(": COOLING DOWN", GameWorld.Look(path));

            // The cooldown runs out within a further 2.5 s, and the machine offers a spin again.
            GameWorld.Wait(2.5f);
            Assert.Equal(SlotMachine.MachineState.Idle, m.State);
            Assert.EndsWith($": SPIN  ({m.Price} CHIPS)", GameWorld.Look(path));
        }

        [Fact]
        public void AWinIsPaidWithAToastOnlyOnceTheReelsStop()
        {
            Casino();
            SlotMachine m = SlotMachine.Registry[1002];
            Approach(m);
            int before = Wallet.Chips;
            int win = OutcomeTable.Payout(m.Tier, SlotOutcome.Win);

            // The spin a lever pull starts, with the outcome given instead of rolled.
            m.PlaySpin(SlotOutcome.Win, OutcomeTable.SymbolsFor(SlotOutcome.Win, new System.Random(1)), true, "Tester");
            // At 3 s the reels are still turning, so no payment and no toast yet.
            GameWorld.Wait(3f);
            Assert.Equal(before, Wallet.Chips);
            Assert.DoesNotContain(GameWorld.Gui(), l => l.EndsWith($": +{win} CHIPS"));

            // Within the fourth second the reels stop, and the payout, its log line, the toast and
            // the message all appear together.
            string log = World.Capture(() => GameWorld.Wait(1f));
            Assert.Contains($"[Slots.Spin] Maschine 1002: +{win} Chips (Win).", log);
            Assert.Equal(before + win, Wallet.Chips);
            Assert.Contains(GameWorld.Gui(), l => l.EndsWith($": +{win} CHIPS"));
            Assert.EndsWith($"\n+{win} CHIPS", m.MessageText.text);
            GameWorld.Wait(2.5f);
        }

        [Fact]
        public void OneChipTooFewGivesTheToastAndNoSpinTheExactStakeSpins()
        {
            Casino();
            SlotMachine m = SlotMachine.Registry[1004];
            string path = Approach(m);
            int kept = Wallet.Chips;
            // The wallet is set to exactly one chip under the price; kept is returned at the end.
            Wallet.TrySpend(kept);
            Wallet.AddChips(m.Price - 1);

            // The look text already warns before any use.
            Assert.EndsWith($": SPIN  ({m.Price} CHIPS) - NOT ENOUGH CHIPS", GameWorld.Look(path));
            string log = World.Capture(() => GameWorld.Use(path));
            // A refused use writes no spin log line, keeps the machine Idle and takes nothing.
            Assert.DoesNotContain("[Slots.Spin]", log);
            Assert.Equal(SlotMachine.MachineState.Idle, m.State);
            Assert.Equal(m.Price - 1, Wallet.Chips);
            Assert.Contains(GameWorld.Gui(), l => l.EndsWith($": Not enough chips ({m.Price} needed)"));

            // With the exact price the spin starts and takes every chip, leaving 0.
            Wallet.AddChips(1);
            log = World.Capture(() => GameWorld.Use(path));
            Assert.Contains("[Slots.Spin] Maschine 1004 (Diamond)", log);
            Assert.Equal(SlotMachine.MachineState.Spinning, m.State);
            Assert.Equal(0, Wallet.Chips);

            // Waits out the spin and cooldown before the old chips are returned.
            GameWorld.Wait(6.5f);
            Wallet.AddChips(kept);
        }

        [Fact]
        public void TheJackpotMachineFeedsThePotThatItsScreenAndTheBoardShow()
        {
            Casino();
            SlotMachine m = SlotMachine.Registry[Jackpot];
            string path = Approach(m);
            // A spin on the jackpot machine costs 20 chips.
            TopUp(20);
            int before = Wallet.Chips, pot = JackpotPot.Current;

            string log = World.Capture(() => GameWorld.Use(path));
            SlotOutcome outcome = Rolled(log, Jackpot);
            // A lost or ordinary spin adds 2 to the pot, capped at Cap, while a jackpot resets it
            // to Seed; with a pot of 300 the room then holds 302.
            int expected = outcome == SlotOutcome.Jackpot ? JackpotPot.Seed : Math.Min(JackpotPot.Cap, pot + 2);
            Assert.Equal(expected, PhotonNetwork.CurrentRoom.CustomProperties[JackpotPot.RoomKey]);
            Assert.Equal(before - 20, Wallet.Chips);

            GameWorld.Wait(1f);
            // Within a second both the machine's price text and the board show the new pot, the
            // board with N0 grouping.
            Assert.Equal($"20 CHIPS PER SPIN\nPOT {expected} CHIPS", m.PriceText.text);
            Assert.Equal($"{expected:N0} CHIPS", Board().text);
            GameWorld.Wait(5.5f);
        }

        [Fact]
        public void ThePotStopsAtItsCapAndAJackpotPaysItThenResetsIt()
        {
            Casino();
            SlotMachine m = SlotMachine.Registry[Jackpot];
            Approach(m);
            // Setting the pot one below the cap lets two spins show that it stops rising at the
            // cap.
            PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable { [JackpotPot.RoomKey] = JackpotPot.Cap - 1 });

            // Two lost spins of another player, replayed here as SlotNet receives them.
            Replay(Jackpot, SlotOutcome.Blank, "Other");
            // The first replayed spin fills the pot to the cap, and the second leaves it there.
            Assert.Equal(JackpotPot.Cap, JackpotPot.Current);
            Replay(Jackpot, SlotOutcome.Blank, "Other");
            Assert.Equal(JackpotPot.Cap, JackpotPot.Current);
            GameWorld.Wait(1f);
            Assert.Equal($"{JackpotPot.Cap:N0} CHIPS", Board().text);

            int before = Wallet.Chips;
            // A jackpot resets the pot to Seed at once, while the 2500 it pays arrives only when
            // the reels stop, within 4 s.
            m.PlaySpin(SlotOutcome.Jackpot, OutcomeTable.SymbolsFor(SlotOutcome.Jackpot, new System.Random(1)), true, "Tester");
            Assert.Equal(JackpotPot.Seed, JackpotPot.Current);
            string log = World.Capture(() => GameWorld.Wait(4f));
            Assert.Contains("[Slots.Spin] Maschine 1005: +2500 Chips (Jackpot).", log);
            Assert.Equal(before + JackpotPot.Cap, Wallet.Chips);
            Assert.Contains(GameWorld.Gui(), l => l.EndsWith(": JACKPOT! +2500 CHIPS"));
            Assert.EndsWith("\n+2500 CHIPS", m.MessageText.text);
            // Afterwards the board shows the reset pot.
            Assert.Equal("250 CHIPS", Board().text);
            GameWorld.Wait(2.5f);
        }

        [Fact]
        public void AMachineDestroyedMidSpinPaysThePendingWinOnce()
        {
            Casino();
            SlotMachine m = SlotMachine.Registry[1001];
            Approach(m);
            int before = Wallet.Chips;
            int win = OutcomeTable.Payout(m.Tier, SlotOutcome.BigWin);

            m.PlaySpin(SlotOutcome.BigWin, OutcomeTable.SymbolsFor(SlotOutcome.BigWin, new System.Random(1)), true, "Tester");
            // After 1 s the BigWin is still spinning and unpaid.
            GameWorld.Wait(1f);
            Assert.Equal(SlotMachine.MachineState.Spinning, m.State);
            Assert.Equal(before, Wallet.Chips);

            // Loading another scene destroys the machine mid-spin, and the pending win is paid at
            // that moment with a log note.
            string log = World.Capture(() => GameWorld.LoadScene("Island"));
            Assert.Contains($"[Slots.Spin] Maschine 1001: +{win} Chips (BigWin) - Maschine entfernt.", log);
            // Assert.False(m) relies on Unity's bool conversion, which is false for a destroyed
            // object.
            Assert.False(m);
            Assert.Equal(before + win, Wallet.Chips);
            // Waiting past the spin's end proves no second payment follows.
            GameWorld.Wait(4f);
            Assert.Equal(before + win, Wallet.Chips);
        }

        [Fact]
        public void ASlotPatronSpinsSaysItsWinStandsAsideAndSitsAgain()
        {
            Casino();
            SlotMachine m = SlotMachine.Registry[1000];
            // The stool lies 0.75 m in front of the machine, and the patron standing nearest to it
            // is taken as this machine's patron.
            Vector3 stool = m.transform.position + m.transform.forward * 0.75f;
            NpcBody npc = UnityEngine.Object.FindObjectsByType<SlotPatron>(FindObjectsSortMode.InstanceID)
                .Select(p => p.GetComponent<NpcBody>())
                .OrderBy(b => Vector3.Distance(b.transform.position, stool)).First();
            // Sending the player away leaves the patron free to sit.
            GameWorld.Goto(new Vector3(-15f, 0f, 142f));
            Assert.True(World.WaitUntil(() => npc.Sitting, 15f));

            // Now and then it spins its machine by itself.
            Assert.True(World.WaitUntil(() => m.State == SlotMachine.MachineState.Spinning && m.LastSpinner == npc.DisplayName, 20f));
            // The patron's own spin must finish before a win is replayed on the same machine.
            Assert.True(World.WaitUntil(() => m.State == SlotMachine.MachineState.Idle, 8f));

            // Its win (replayed as other players see it) gets the payout in its bubble.
            Replay(1000, SlotOutcome.Win, npc.DisplayName);
            // After the reels stop, the payout appears in the patron's bubble inside a mark tag.
            GameWorld.Wait(4f);
            Assert.Equal($"<mark=#000000B8 padding=\"16,16,8,8\">+{OutcomeTable.Payout(m.Tier, SlotOutcome.Win)}</mark>",
                npc.transform.Find("Bubble/Text").GetComponent<TMP_Text>().text);

            // A player within 1.2 m of the stool: it stands aside; 10 s after the player left it sits again.
            GameWorld.Goto(stool + m.transform.right * 0.3f);
            // Within 2 s of the player coming close, the patron has stood up and moved more than
            // 0.9 m from the stool.
            GameWorld.Wait(2f);
            Assert.False(npc.Sitting);
            Assert.True(Flat(npc.transform.position - stool) > 0.9f);
            GameWorld.Goto(new Vector3(-15f, 0f, 142f));
            // Still standing at 9.5 s after the player left, the patron sits within 4 s more and
            // ends within 5 cm of the stool.
            GameWorld.Wait(9.5f);
            Assert.False(npc.Sitting);
            Assert.True(World.WaitUntil(() => npc.Sitting, 4f));
            Assert.True(Flat(npc.transform.position - stool) < 0.05f);
        }

        /// <summary>The casino at the Airport, in English; built again only when it is gone.</summary>
        private static void Casino()
        {
            World.Boot();
            GameWorld.Language(LocalizedText.Language.English);
            // A machine that was destroyed, for example by an earlier scene load, is falsy, so the
            // Airport is built again.
            if (!SlotMachine.Registry.TryGetValue(1000, out SlotMachine m) || !m) World.Airport();
        }

        /// <summary>Stands in front of the machine and waits until it is free; returns its path.</summary>
        private static string Approach(SlotMachine m)
        {
            // The path is what GameWorld's Goto, Use and Look take.
            string path = GameWorld.PathOf(m.transform);
            GameWorld.Goto(path);
            GameWorld.Wait(0.5f);
            Assert.True(World.WaitUntil(() => m.State == SlotMachine.MachineState.Idle, 8f));
            return path;
        }

        private static void TopUp(int chips)
        {
            // Adds only the shortfall, so a wallet that already holds enough is left as it is.
            if (Wallet.Chips < chips) Wallet.AddChips(chips - Wallet.Chips);
        }

        /// <summary>The outcome a lever pull rolled, from the plug-in's spin log line.</summary>
        private static SlotOutcome Rolled(string log, int id)
        {
            // The spin line names the machine id, a name in parentheses, then the outcome word
            // before a bracket; Enum.Parse throws on an unknown word.
            Match match = Regex.Match(log, $@"\[Slots\.Spin\] Maschine {id} \(\w+\): (\w+) \[");
            Assert.True(match.Success, log);
            return Enum.Parse<SlotOutcome>(match.Groups[1].Value);
        }

        /// <summary>Another client's spin as SlotNet sends it: kind, machine, outcome, three reels, spinner.</summary>
        private static void Replay(int id, SlotOutcome outcome, string spinner)
        {
            SlotSymbol[] s = OutcomeTable.SymbolsFor(outcome, new System.Random(1));
            // Seed 1 gives the same reel symbols the forced spins use, each sent as a byte after
            // the kind 1, the id and the outcome.
            object[] payload = { (byte)1, id, (byte)outcome, (byte)s[0], (byte)s[1], (byte)s[2], spinner };
            // ReceiverGroup.All includes this client, so the event is applied here as if it came
            // from another player.
            PhotonNetwork.RaiseEvent(SlotNet.EventCode, payload, new RaiseEventOptions { Receivers = ReceiverGroup.All }, SendOptions.SendReliable);
        }

        private static TMP_Text Board() => GameObject.Find("PeakCasino/JackpotBoard/DigitsAnchor/Text").GetComponent<TMP_Text>();

        /// <summary>
        /// Horizontal distance only, so height does not affect the stool checks.
        /// </summary>
        private static float Flat(Vector3 v) => new Vector2(v.x, v.z).magnitude;
    }
}
