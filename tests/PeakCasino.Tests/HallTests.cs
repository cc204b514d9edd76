/*
 * Plays the hall around the games through the running game: the wheel of fortune's price, spin and
 * payout, and where the NPCs stand, sit, walk and talk. It also covers live language switching,
 * generated audio and its volume settings, the tables' cloned materials and config values read at
 * startup. Last come the cursor and input patches while a dialog is open and the interaction range
 * near tables. Most tests rebuild the Airport casino through World.Airport. Tests that change
 * shared state (balance, language, config entries, an open dialog) put it back in finally blocks
 * so later tests start clean. World.Capture collects log output only for the duration of its
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using PeakCasino.Economy;
using PeakCasino.Localization;
using PeakCasino.Npcs;
using UnityEngine;
using Xunit;

namespace PeakCasino.Tests
{
    /// <summary>
    /// The hall around the games: the wheel of fortune, the NPCs, language, audio, the look of the
    /// tables, the settings, the dialog patches and the interaction range, each played through the
    /// game's part as a player would.
    /// </summary>
    public class HallTests
    {
        /// <summary>
        /// The wheel's object name, used for walking to it, using it and looking at it.
        /// </summary>
        private const string Wheel = "WheelOfFortune";

        // ------------------------------------------------------------------ wheel of fortune

        [Fact]
        public void WheelTakes20ChipsSpinsSixAndAHalfSecondsAndPaysItsFieldTimesFive()
        {
            World.Airport();
            GameWorld.Goto(Wheel);
            // Tops the balance up so it is at least the 20-chip price.
            if (Wallet.Chips < 20) Wallet.AddChips(20);
            int before = Wallet.Chips;
            Transform spinner = GameObject.Find("PeakCasino/WheelOfFortune/Spinner").transform;

            // 6.2 s is still short of the 6.5 s spin, so no [Wheel] result line may appear yet,
            // although tick sounds must already play.
            string spinning = World.Capture(() =>
            {
                GameWorld.Use(Wheel);
                Assert.Equal(before - 20, Wallet.Chips);
                Assert.Equal(Loc.T("wheel.busy"), GameWorld.Look(Wheel).Split(": ")[1]);
                GameWorld.Wait(6.2f);
            });
            Assert.DoesNotContain("[Wheel]", spinning);
            Assert.Contains(GameWorld.Sounds(), s => s.StartsWith("PeakCasino_Tick ") && s.Contains("at WheelOfFortune"));

            // Another 0.5 s passes the end of the spin, and the result line gives the field index,
            // its label and the payout.
            string stopped = World.Capture(() => GameWorld.Wait(0.5f));
            Match result = Regex.Match(stopped, @"\[Wheel\] Feld (\d+) \('(\w+)'\), Auszahlung (\d+) Chips\.");
            Assert.True(result.Success, stopped);
            int field = int.Parse(result.Groups[1].Value);
            string label = result.Groups[2].Value;
            int payout = int.Parse(result.Groups[3].Value);
            // A field labelled X pays nothing; a numbered field pays five times its number, so a
            // field labelled 4 pays 20 chips.
            Assert.Equal(label == "X" ? 0 : int.Parse(label) * 5, payout);
            Assert.Equal(before - 20 + payout, Wallet.Chips);
            // The spinner stands in the field that was paid.
            Assert.Equal(field, Mathf.FloorToInt(Mathf.Repeat(-spinner.localEulerAngles.z, 360f) / 15f));
            // The win toast carries the payout; any zero payout shows the lose toast, and the
            // sound is chosen the same way.
            string toast = payout > 0 ? Loc.T("wheel.win", payout) : Loc.T("wheel.lose");
            Assert.Contains(GameWorld.Gui(), l => l.EndsWith(": " + toast));
            Assert.Contains(GameWorld.Sounds(), s => s.StartsWith(payout > 0 ? "PeakCasino_Win " : "PeakCasino_Lose "));
        }

        [Fact]
        public void WheelWithTooFewChipsOnlyShowsTheToast()
        {
            World.Airport();
            GameWorld.Goto(Wheel);
            int had = Wallet.Chips;
            // Empties the balance before giving exactly 19 chips, one below the price.
            Wallet.TrySpend(had);
            // Reading Sounds here clears the list, so the later check sees only sounds made after
            // this point.
            GameWorld.Sounds();
            Wallet.AddChips(19);
            try
            {
                string log = World.Capture(() =>
                {
                    GameWorld.Use(Wheel);
                    Assert.Contains(GameWorld.Gui(), l => l.EndsWith(": " + Loc.T("toast.poor", 20)));
                    // Waits longer than a full spin, so a spin that had started wrongly would have
                    // logged and ticked by now.
                    GameWorld.Wait(7f);
                });
                Assert.Equal(19, Wallet.Chips);
                Assert.DoesNotContain("[Wheel]", log);
                Assert.DoesNotContain(GameWorld.Sounds(), s => s.StartsWith("PeakCasino_Tick "));
            }
            finally
            {
                // Restores the original balance even if an assertion failed.
                Wallet.TrySpend(Wallet.Chips);
                Wallet.AddChips(had);
            }
        }

        // ------------------------------------------------------------------ NPCs

        [Fact]
        public void NpcsStandSitWalkWatchPerformAndTalk()
        {
            // Built twice: every build seats the same guests.
            World.Airport();
            // Builds a second time to show every build places the same guests again.
            World.Airport();
            Transform hall = GameObject.Find("PeakCasino").transform;
            NpcBody[] npcs = hall.Find("Npcs").GetComponentsInChildren<NpcBody>();
            Assert.Equal(20, npcs.Length);
            // Finds an NPC by horizontal position alone, within 5 cm, so standing and sitting
            // heights don't matter.
            NpcBody At(Vector3 point) => npcs.FirstOrDefault(n => Flat(n.transform.position - point) < 0.05f);

            // Staff at their markers, dealers at the tables.
            foreach (string marker in new[] { "CashierCage/Staff_0", "CashierCage/Staff_1", "BarCounter/Staff_0", "Stage/Performer_0",
                         "Games/PeakCasino_Roulette_1006/Dealer", "Games/PeakCasino_Blackjack_Table_1007/Dealer" })
                Assert.True(At(hall.Find(marker).position) != null, "nobody at " + marker);
            // A player in front of every third slot machine, two patrons per table.
            foreach (Transform machine in hall.Find("Games").Cast<Transform>().Where(t => t.name.StartsWith("PeakCasinoSlots_Machine_10")))
            {
                // The id is the third part of the name: PeakCasinoSlots_Machine_1003_… gives 1003.
                // Since (1003 - 1000) % 3 is 0 a player stands there, while 1004 stays free.
                int id = int.Parse(machine.name.Split('_')[2]);
                // The player spot is 0.75 m in front of the machine along its forward axis.
                Vector3 front = machine.position + machine.forward * 0.75f;
                Assert.Equal((id - 1000) % 3 == 0, At(front) != null);
            }
            Assert.Equal(2, TablePatrons.For(1006).Count);
            Assert.Equal(2, TablePatrons.For(1007).Count);
            // Every second lounge seat (sofa yes, chair no) and every third stool (the middle one) taken.
            Assert.True(At(hall.Find("LoungeSofa/Seat_0").position) is { Sitting: true });
            Assert.Null(At(hall.Find("LoungeChair/Seat_0").position));
            Transform[] stools = hall.Cast<Transform>().Where(t => t.name == "BarStool").ToArray();
            // Of the three bar stools, only the middle one is occupied.
            Assert.Equal(new[] { false, true, false }, stools.Select(s => At(s.position) is { Sitting: true }).ToArray());
            // Watchers at the layout's spots.
            Assert.NotNull(At(new Vector3(-12f, 0f, 138f)));
            Assert.NotNull(At(new Vector3(0f, 0f, 150f)));

            // Wanderers walk their loop at 1 m/s.
            NpcWanderer[] wanderers = hall.GetComponentsInChildren<NpcWanderer>();
            Assert.Equal(2, wanderers.Length);
            // Corners of the wanderers' rectangular loop, in order.
            Vector3[] loop = { new(-15f, 0f, 135f), new(-15f, 0f, 148f), new(10f, 0f, 148f), new(10f, 0f, 135f) };
            Vector3[] from = wanderers.Select(w => w.transform.position).ToArray();
            GameWorld.Wait(1f);
            for (int i = 0; i < wanderers.Length; i++)
            {
                Vector3 now = wanderers[i].transform.position;
                // After one second at 1 m/s, each wanderer has moved 0.9 to 1.1 m horizontally and
                // is still on one of the loop's four edges.
                Assert.InRange(Flat(now - from[i]), 0.9f, 1.1f);
                // The modulo joins the last corner back to the first, closing the loop.
                Assert.True(Enumerable.Range(0, 4).Any(k => OnSegment(now, loop[k], loop[(k + 1) % 4])), "off the loop: " + now);
            }

            // The performer walks up when a player is on the stage and back when it has been free for 10 s.
            NpcBody performer = At(hall.Find("Stage/Performer_0").position);
            Vector3 home = performer.transform.position;
            // Stands the player 0.6 m above the stage's origin, on its floor.
            GameWorld.Goto(hall.Find("Stage").position + Vector3.up * 0.6f);
            GameWorld.Wait(4f);
            // Four seconds are enough for the performer to reach the stage's local point (3.4,
            // 0.6, -1.1).
            Assert.True(Flat(performer.transform.position - hall.Find("Stage").TransformPoint(new Vector3(3.4f, 0.6f, -1.1f))) < 0.1f);
            GameWorld.Goto(new Vector3(0f, 0f, 140f));
            // Sixteen seconds cover the ten seconds of empty stage plus the walk back home.
            GameWorld.Wait(16f);
            Assert.True(Flat(performer.transform.position - home) < 0.1f);

            // Talking: the bubble says the role's next line.
            NpcBody bartender = At(hall.Find("BarCounter/Staff_0").position);
            GameWorld.Goto(bartender.name);
            // The bartender has four lines, npc.bartender.0 to npc.bartender.3.
            string[] lines = Enumerable.Range(0, 4).Select(k => Loc.T("npc.bartender." + k)).ToArray();
            Assert.Equal(bartender.DisplayName + ": " + Loc.T("npc.talk"), GameWorld.Use(bartender.name));
            int first = Array.FindIndex(lines, l => Bubble(bartender) == l);
            Assert.True(first >= 0, Bubble(bartender));
            GameWorld.Use(bartender.name);
            // Whichever line the first use showed, the next use shows the one after it, wrapping
            // from 3 back to 0.
            Assert.Equal(lines[(first + 1) % 4], Bubble(bartender));
        }

        // ------------------------------------------------------------------ language

        [Fact]
        public void LanguageSwitchesEveryTextAtOnceAndBack()
        {
            World.Airport();
            try
            {
                // The switch must update every live text without a rebuild: look prompts, world
                // texts, toasts and dialogs.
                GameWorld.Language(LocalizedText.Language.German);
                Assert.StartsWith("GLUECKSRAD: RAD DREHEN", GameWorld.Look(Wheel));
                string[] texts = GameWorld.Texts().ToArray();
                Assert.Contains(texts, t => t.Contains("PRO DREH"));
                Assert.DoesNotContain(texts, t => t.Contains("PER SPIN"));
                // Each language visits a different coin, so a fresh pickup toast appears in the
                // current language.
                GameWorld.Goto(new Vector3(-6.4f, 0f, 132f));
                Assert.Contains(GameWorld.Gui(), l => l.Contains(" MUENZEN  ("));
                GameWorld.Goto("CashierCage");
                GameWorld.Use("CashierCage");
                Assert.Contains(GameWorld.Gui(), l => l.Contains("Willkommen im PEAK CASINO!"));
                GameWorld.Key(KeyCode.Escape);

                GameWorld.Language(LocalizedText.Language.English);
                Assert.StartsWith("WHEEL OF FORTUNE: SPIN THE WHEEL", GameWorld.Look(Wheel));
                texts = GameWorld.Texts().ToArray();
                Assert.Contains(texts, t => t.Contains("PER SPIN"));
                Assert.DoesNotContain(texts, t => t.Contains("PRO DREH"));
                GameWorld.Goto(new Vector3(0f, 0f, 132.5f));
                Assert.Contains(GameWorld.Gui(), l => l.Contains(" COINS  ("));
                GameWorld.Goto("CashierCage");
                GameWorld.Use("CashierCage");
                Assert.Contains(GameWorld.Gui(), l => l.Contains("Welcome to the PEAK CASINO!"));
            }
            finally
            {
                // Always returns to English and closes any open dialog, so later tests see English
                // texts and no dialog.
                GameWorld.Language(LocalizedText.Language.English);
                GameWorld.Key(KeyCode.Escape);
            }
        }

        // ------------------------------------------------------------------ audio

        [Fact]
        public void AudioPlaysGeneratedClipsOnTheSfxGroupFollowsVolumeAndMutesOutsideTheZone()
        {
            World.Airport();
            // Setting returns the plugin's config entry for the section and key, with the given
            // default.
            ConfigEntry<float> volume = World.Setting("Audio", "Volume", 1f);
            ConfigEntry<float> attract = World.Setting("Audio", "AttractVolume", 0.6f);
            float oldVolume = volume.Value, oldAttract = attract.Value;
            try
            {
                volume.Value = 1f;
                AudioClip tick = CasinoAudio.Tick;
                // The tick clip is generated in code; it must have 2205 samples, and at least one
                // of them must exceed 0.1, so it is not silent.
                Assert.Equal(2205, tick.samples);
                float[] samples = new float[tick.samples];
                tick.GetData(samples, 0);
                Assert.Contains(samples, s => Math.Abs(s) > 0.1f);

                // One-shots on the wheel's own source, routed to SFX; Volume scales them.
                GameWorld.Goto(Wheel);
                if (Wallet.Chips < 20) Wallet.AddChips(20);
                GameWorld.Use(Wheel);
                // Reading the list clears it, so the next check sees only ticks from this spin.
                GameWorld.Sounds();
                GameWorld.Wait(0.5f);
                // At Volume 1 the tick plays at 0.7 on the wheel's own source into the SFX group.
                // Volume 2 doubles it to 1.4, and Volume 0 gives 0, so the setting scales it
                // linearly.
                Assert.Contains("PeakCasino_Tick vol=0.7 at WheelOfFortune -> SFX", GameWorld.Sounds());
                volume.Value = 2f;
                GameWorld.Wait(0.5f);
                Assert.Contains("PeakCasino_Tick vol=1.4 at WheelOfFortune -> SFX", GameWorld.Sounds());
                volume.Value = 0f;
                GameWorld.Wait(0.5f);
                string[] silent = GameWorld.Sounds().Where(s => s.StartsWith("PeakCasino_Tick")).ToArray();
                Assert.NotEmpty(silent);
                Assert.All(silent, s => Assert.StartsWith("PeakCasino_Tick vol=0 ", s));
                volume.Value = 1f;
                // Waits out the rest of the spin before the attract checks.
                GameWorld.Wait(7f);

                // The idle melody of a machine nobody plays: 0.1 x Volume x AttractVolume.
                const string melody = "playing PeakCasinoSlots_Attract vol={0} at PeakCasino/Games/PeakCasinoSlots_Machine_1004_Diamond/AmbientAudio -> SFX";
                attract.Value = 2f;
                GameWorld.Wait(1f);
                // 0.1 × Volume 1 × AttractVolume 2 gives 0.2; AttractVolume 0 gives 0.
                Assert.Contains(string.Format(melody, 0.2), GameWorld.Sounds());
                attract.Value = 0f;
                GameWorld.Wait(1f);
                Assert.Contains(string.Format(melody, 0), GameWorld.Sounds());

                // Outside the layout's audio zone every source of the hall is muted, inside again not.
                AudioSource[] sources = GameObject.Find("PeakCasino").GetComponentsInChildren<AudioSource>(true);
                Assert.All(sources, s => Assert.False(s.mute));
                // z 100 lies outside the audio zone and z 140 inside it; half a second is enough
                // for the mute state to follow.
                GameWorld.Goto(new Vector3(0f, 0f, 100f));
                GameWorld.Wait(0.5f);
                Assert.All(sources, s => Assert.True(s.mute, s.name));
                GameWorld.Goto(new Vector3(0f, 0f, 140f));
                GameWorld.Wait(0.5f);
                Assert.All(sources, s => Assert.False(s.mute, s.name));
            }
            finally
            {
                volume.Value = oldVolume;
                attract.Value = oldAttract;
            }
        }

        // ------------------------------------------------------------------ look of the tables

        [Fact]
        public void PeakShaderClonesTheAirportsMaterialForTheTables()
        {
            World.Airport();
            Shader peak = Shader.Find("W/Peak_Standard");
            Material[] styled = TableMaterials();
            // Four materials: Body and Trim for each of Roulette and Blackjack.
            Assert.Equal(4, styled.Length);
            Assert.All(styled, m =>
            {
                Assert.Same(peak, m.shader);
                Assert.DoesNotContain("_URP", m.name);
                Assert.Equal(1f, m.GetFloat("_Triplanar1On"));
                // Each material keeps the triplanar flag and the interactable keyword of the
                // Airport material it was cloned from.
                Assert.True(m.IsKeywordEnabled("_INTERACTABLE_ON"));
            });
        }

        /// <summary>
        /// Distinct shared materials, inactive renderers included, whose names start with
        /// PeakCasino_Roulette_ or PeakCasino_Blackjack_ followed by Body_ or Trim_.
        /// </summary>
        private static Material[] TableMaterials()
            => GameObject.Find("PeakCasino/Games").GetComponentsInChildren<Renderer>(true)
                .SelectMany(r => r.sharedMaterials)
                .Where(m => m != null && Regex.IsMatch(m.name, "^PeakCasino_(Roulette|Blackjack)_(Body|Trim)_"))
                .Distinct().ToArray();

        // ------------------------------------------------------------------ settings

        [Fact]
        public void EditedSettingsTakeEffectWhenTheProgramStartsAgain()
        {
            // The config file exists before the host process starts, and each assertion below is
            // matched to one of its values.
            const string config = "[Logging]\nLogLevel = Debug\n[Audio]\nVolume = 2\nAttractVolume = 0.5\n[Visuals]\nPeakShader = false\n"
                + "[Tables]\nBettingSeconds = 7\nTurnSeconds = 6\nMaxChipsPerRound = 2\n";
            using HostProcess host = HostProcess.WithConfig("Tester", config);
            var script = new List<string>
            {
                "scene Airport", "wait 35",
                "goto -6.4 0 132", "goto 0 0 132.5", "goto 7.5 0 144", "sounds",
                "goto CashierCage", "use CashierCage", "key Alpha1", "key Escape",
                "goto Spot_Bet_Red", "use Spot_Bet_Red", "texts", "use Spot_Bet_Red", "use Spot_Bet_Red",
            };
            // Takes 120 snapshots at 0.25 s intervals, 30 s in all, so the roulette and blackjack
            // countdowns show up in the output.
            for (int i = 0; i < 120; i++) script.AddRange(new[] { "wait 0.25", "texts" });
            script.Add("quit");
            foreach (string command in script) host.Send(command);
            // The host echoes each command as it runs it, so seeing "> quit" means the whole
            // script has run.
            host.WaitFor(l => l == "> quit", 0, 60);
            string output = host.Output;

            Assert.Contains("[Animator]", output);                                   // LogLevel = Debug
            // The coin sound plays at 1.6 with Volume 2, which is 0.8 at Volume 1.
            Assert.Contains("PeakCasino_Coin vol=1.6 at PeakCasino_Audio -> SFX", output); // Volume = 2
            // 0.1 × 2 × 0.5 gives 0.1 for the attract melody.
            Assert.Contains("playing PeakCasinoSlots_Attract vol=0.1 at PeakCasino/Games/PeakCasinoSlots_Machine_1004_Diamond/AmbientAudio", output); // AttractVolume = 0.5
            Assert.DoesNotContain("PEAK-Vorlage", output);                           // PeakShader = false
            // Three bets on red against a limit of two chips per round make the last one report
            // the limit.
            Assert.Contains("RED: BET LIMIT REACHED", output);                       // MaxChipsPerRound = 2
            int[] betting = Regex.Matches(output, @"PeakCasino_Roulette_1006/MessageText: BETS OPEN  (\d+)s")
                .Select(m => int.Parse(m.Groups[1].Value)).ToArray();
            Assert.NotEmpty(betting);
            // No betting countdown may show more than 7 s, and at least one must appear.
            Assert.InRange(betting.Max(), 1, 7);                                     // BettingSeconds = 7
            int[] turns = Regex.Matches(output, @"PeakCasino_Blackjack_Table_1007/MessageText: .*: CARDS=HIT .* (\d+)s")
                .Select(m => int.Parse(m.Groups[1].Value)).ToArray();
            Assert.NotEmpty(turns);
            Assert.InRange(turns.Max(), 1, 6);                                       // TurnSeconds = 6
        }

        // ------------------------------------------------------------------ dialog patches

        [Fact]
        public void WhileADialogIsOpenTheCursorIsFreeAndInputIsNotSampled()
        {
            World.Airport();
            GameWorld.Goto("CashierCage");
            GameWorld.Use("CashierCage");
            try
            {
                Assert.True(NpcDialog.IsOpen);
                // While the dialog is open, the cursor is free and visible and W gives no movement
                // input. After the dialog closes, the cursor is locked and hidden and W gives (0,
                // 1).
                Assert.Equal("cursor None, visible; input (0.00, 0.00)", GameWorld.Key(KeyCode.W));
            }
            finally
            {
                GameWorld.Key(KeyCode.Escape);
            }
            Assert.False(NpcDialog.IsOpen);
            Assert.Equal("cursor Locked, hidden; input (0.00, 1.00)", GameWorld.Key(KeyCode.W));
        }

        // ------------------------------------------------------------------ interaction range

        [Fact]
        public void InteractionRangeGrowsNearATableAndReturnsToItsValue()
        {
            World.Airport();
            Interaction interaction = Interaction.instance;
            float own = interaction.distance;
            GameWorld.Goto(new Vector3(-9f, 0f, 138f));
            // Standing near a table raises the range to 3.4, enough to use WheelInteract from
            // there. Walking off restores the player's own value.
            Assert.Equal(3.4f, interaction.distance);
            Assert.DoesNotContain("out of reach", GameWorld.Look("WheelInteract") + GameWorld.Use("WheelInteract"));
            GameWorld.Goto(new Vector3(-9f, 0f, 146f));
            Assert.Equal(own, interaction.distance);
            Assert.Contains("out of reach", GameWorld.Use("WheelInteract"));
        }

        [Fact]
        public void InteractionRangeGrowsAgainAfterASceneChangeAtATable()
        {
            // Leaving the Airport while standing at a table: the next Airport's range grows again.
            World.Airport();
            GameWorld.Goto(new Vector3(-9f, 0f, 138f));
            World.Airport();
            // After the rebuild the range starts at 2 again, grows to 3.4 at the table and drops
            // back to 2 away from it.
            Assert.Equal(2f, Interaction.instance.distance);
            GameWorld.Goto(new Vector3(-9f, 0f, 138f));
            Assert.Equal(3.4f, Interaction.instance.distance);
            GameWorld.Goto(new Vector3(-9f, 0f, 148f));
            Assert.Equal(2f, Interaction.instance.distance);
        }

        // ------------------------------------------------------------------ helpers

        private static float Flat(Vector3 v) => new Vector2(v.x, v.z).magnitude;

        /// <summary>
        /// Projects p onto segment ab, clamps t to 0..1 so the point stays between the ends, and
        /// accepts a horizontal miss below 1 cm. For a (-15, 0, 135), b (-15, 0, 148) and p (-15,
        /// 0, 140), t is 5/13 and the miss is 0.
        /// </summary>
        private static bool OnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude);
            return Flat(a + ab * t - p) < 0.01f;
        }

        /// <summary>
        /// Strips opening and closing mark tags from the bubble's text, so it can be compared with
        /// the plain localized line.
        /// </summary>
        private static string Bubble(NpcBody npc)
        {
            string text = npc.transform.Find("Bubble").GetComponentInChildren<TMPro.TMP_Text>().text;
            return Regex.Replace(text, "</?mark[^>]*>", "");
        }
    }
}
