/*
 * Runs the seated NPC patrons of one roulette table. On each Tick the authority client plans a
 * round's patron bets once, places them as their times come up, opens an idle round itself when a
 * player stands close, and every half second sits broke patrons out or brings them back after a
 * pause. Other clients ask the host once for the seat states and otherwise only apply the bets and
 * states that arrive over RouletteNet, through ApplyBet and ApplyState. Patron chips go through
 * the table's normal ApplyBet under a negative actor number derived from the seat index. React
 * turns the spun number into staggered Lose, Win or BigWin reactions.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PeakCasino.Npcs;
using UnityEngine;
using Random = System.Random;

namespace PeakCasino.Games.Roulette
{
    /* NPC-Spiellogik fuer EINEN Tisch: Runde eroeffnen, Chips setzen, auf das Ergebnis
     * reagieren, bei leerer Brieftasche aufstehen und nach einer Weile zurueckkehren.
     * Planen, Setzen und Platzwechsel nur auf dem Authority-Client; gesetzt wird ueber die
     * normale Tisch-Logik (RouletteTable.ApplyBet).
     * Netz: Host sendet NPC-Setzungen und Platzstatus ueber RouletteNet; NPC-Actor = ActorBase - Sitz. */
    public sealed class RoulettePatronPlay
    {
        /// <summary>
        /// Seat 0 maps to -100 and seat 2 to -102, so every actor at or below -100 counts as a
        /// patron.
        /// </summary>
        public const int ActorBase = -100;  // NPC-Logik-Actor: ActorBase - Sitz

        private const float CheckSeconds = 0.5f;
        private const float PatronRejoinSeconds = 12f;   // wie lange pausiert, bis der Patron wieder dazukommt
        private const float IdleStartSeconds = 10f;      // so lange kein Chip liegt, dann eroeffnet er selbst
        private const float IdleStartRadius = 5f;         // ...sobald ein Spieler in der Naehe ist.
        private const float FirstBetDelay = 0.8f;

        private readonly RouletteTable _table;
        private readonly List<PendingBet> _pending = new List<PendingBet>();
        /// <summary>
        /// Entries exist only while a patron sits out, and CheckSeats drops them once the patron
        /// plays again.
        /// </summary>
        private readonly Dictionary<int, float> _freeSince = new Dictionary<int, float>();  // Sitz -> seit wann der Patron pausiert
        private float _nextCheck;
        private float _idleSince;
        private RouletteTable.TableState _lastState;
        private bool _stateAsked;  // Nicht-Host fragt beim Tischeintritt einmal beim Host nach, welche Plaetze belegt sind.
        /// <summary>
        /// -1 means no round is planned yet; comparing this with _table.Round makes Plan run once
        /// per round.
        /// </summary>
        private int _plannedRound = -1;

        public RoulettePatronPlay(RouletteTable table)
        {
            _table = table;
            // Starting the idle clock here means the first self-opened round waits the full idle
            // time after construction.
            _idleSince = Time.time;
        }

        public static int ActorOf(int index) { return ActorBase - index; }
        public static bool IsPatronActor(int actor) { return actor <= ActorBase; }
        /// <summary>
        /// Inverts ActorOf: actor -103 gives seat 3.
        /// </summary>
        public static int IndexOf(int actor) { return ActorBase - actor; }

        private IReadOnlyList<NpcPatron> Patrons { get { return TablePatrons.For(_table.Id); } }
        private NpcPatron Patron(int index) { return index >= 0 && index < Patrons.Count ? Patrons[index] : null; }

        public void Tick()
        {
            if (Patrons.Count == 0) return;

            var state = _table.State;
            // Only a state change restarts the idle clock, so _idleSince marks when the table last
            // became Idle.
            if (state != _lastState)
            {
                if (state == RouletteTable.TableState.Idle) _idleSince = Time.time;
                _lastState = state;
            }

            if (!RouletteNet.IsAuthority)
            {
                // Nicht-Host: beim Tischeintritt einmal den Platzstatus anfragen
                if (!_stateAsked)
                {
                    _stateAsked = true;
                    RouletteNet.SendPatronStateRequest(_table.Id);
                }
                // If this client later takes authority, it starts from an empty plan and plans the
                // current round anew.
                _pending.Clear();
                _plannedRound = -1;
                return;                 // Nicht-Host: Setzungen/Plaetze kommen per Netz
            }

            if (!_table.BetsOpen)
            {
                _pending.Clear();
            }
            else
            {
                // Runde laeuft -> einmal pro Runde planen, bis zum Schluss verteilt
                if (state == RouletteTable.TableState.Betting && _plannedRound != _table.Round)
                    Plan(Mathf.Max(1f, _table.BetsCloseIn - RouletteTable.MinSecondsAfterBet - 0.5f), false);
                else if (state == RouletteTable.TableState.Idle && _pending.Count == 0)
                {
                    _plannedRound = -1;
                    // Table Id % 5 adds 0 to 4 seconds so tables don't open at the same moment;
                    // table 7, for example, waits 12 seconds.
                    if (Time.time - _idleSince >= IdleStartSeconds + (_table.Id % 5) && AnyPlaying() && PlayerNearby())
                    {
                        _idleSince = Time.time;  // klappt es nicht, gleich der naechste Anlauf
                        float bettingSeconds = Plugin.BettingSeconds != null ? Plugin.BettingSeconds.Value : 15f;
                        // With no config entry, 15 seconds is assumed. startNow moves the first
                        // chip to now, so FireDue below places it in this same Tick.
                        if (Plan(Mathf.Max(1f, Mathf.Max(RouletteTable.MinSecondsAfterBet, bettingSeconds) - RouletteTable.MinSecondsAfterBet - 0.5f), true))
                            CasinoLog.Info($"[Roulette/Npc] Tisch {_table.Id}: Patron eroeffnet die Runde.");
                    }
                }

                // Runs in both branches; bets whose time has passed are placed in time order.
                FireDue();
            }

            // Seat checks run only on the authority, at most every 0.5 seconds.
            if (Time.time >= _nextCheck)
            {
                _nextCheck = Time.time + CheckSeconds;
                CheckSeats();
            }
        }

        private bool AnyPlaying()
        {
            foreach (var p in Patrons) if (p != null && p.Playing) return true;
            return false;
        }

        private bool PlayerNearby()
        {
            var center = _table.transform.position;
            foreach (var c in Character.AllCharacters)
            {
                if (c == null || c.data == null || c.data.dead) continue;
                var d = c.Center - center;
                d.y = 0f;
                // The y component is zeroed, so only horizontal distance counts, compared squared
                // against 25.
                if (d.sqrMagnitude < IdleStartRadius * IdleStartRadius) return true;
            }
            return false;
        }

        // Plant die Einsaetze der Runde, verteilt ueber das Setzfenster
        private bool Plan(float window, bool startNow)
        {
            _pending.Clear();
            // The round is marked even when nothing gets planned, so a round with no eligible
            // patron isn't replanned on every tick.
            _plannedRound = _table.Round;
            var patrons = Patrons;
            for (int i = 0; i < patrons.Count; i++)
            {
                var patron = patrons[i];
                // Patrons who already have chips on the table are skipped, so replanning within a
                // round doesn't double their bets.
                if (patron == null || !patron.Playing || _table.ChipsOf(ActorOf(i)) > 0) continue;
                // Mixing the patron seed with the round makes the plan repeatable for a given
                // patron and round; Next(1, 4) gives 1 to 3 bets.
                var rng = new Random(patron.Seed * 31 + _table.Round * 7919);
                int bets = rng.Next(1, 4);
                for (int b = 0; b < bets; b++)
                {
                    // Bet b lands in the b-th of `bets` equal slices of the window, between 15%
                    // and 85% into it. For example, bets 2, b 1 and a roll of 0.5 give (1 + 0.15 +
                    // 0.35) / 2 = 0.75.
                    float f = (b + 0.15f + (float)rng.NextDouble() * 0.7f) / bets;
                    _pending.Add(new PendingBet
                    {
                        Index = i,
                        Key = PickKey(patron, i, rng),
                        At = Time.time + FirstBetDelay + Mathf.Max(0f, window - FirstBetDelay) * f
                    });
                }
            }
            if (_pending.Count == 0) return false;
            // Ascending order lets FireDue look only at the head of the list.
            _pending.Sort(delegate(PendingBet a, PendingBet b) { return a.At.CompareTo(b.At); });
            if (startNow) _pending[0].At = Time.time;
            CasinoLog.Debug($"[Roulette/Npc] Tisch {_table.Id}: Runde {_table.Round}, {_pending.Count} NPC-Chips geplant.");
            return true;
        }

        // Vorlieben per Seed: gerade Sitze -> Farbe/Zahl/Gerade-Ungerade, ungerade -> Dutzend/Kolonne/Zahl
        private static byte PickKey(NpcPatron patron, int index, Random rng)
        {
            // Clearing the sign bit keeps every modulo below non-negative.
            int seed = patron.Seed & 0x7fffffff;
            double roll = rng.NextDouble();
            if (index % 2 == 0)
            {
                // Even seats pick a colour 50% of the time (the seat's own colour 75% of those
                // times), their seed number 1 to 36 30% of the time, and even or odd otherwise.
                byte color = seed % 2 == 0 ? RouletteRules.Red : RouletteRules.Black;
                byte straight = (byte)(1 + seed % 36);
                if (roll < 0.50) return rng.NextDouble() < 0.75 ? color : (color == RouletteRules.Red ? RouletteRules.Black : RouletteRules.Red);
                if (roll < 0.80) return straight;
                return rng.NextDouble() < 0.5 ? RouletteRules.Even : RouletteRules.Odd;
            }
            byte dozen = (byte)(RouletteRules.Dozen1 + seed % 3);
            // Seed 10 gives Dozen2 (10 % 3 = 1) and Column1 (10 / 3 % 3 = 0); the odds are 45%
            // dozen, 40% column and 15% any number 0 to 36.
            byte column = (byte)(RouletteRules.Column1 + seed / 3 % 3);
            if (roll < 0.45) return rng.NextDouble() < 0.6 ? dozen : (byte)(RouletteRules.Dozen1 + rng.Next(0, 3));
            if (roll < 0.85) return rng.NextDouble() < 0.6 ? column : (byte)(RouletteRules.Column1 + rng.Next(0, 3));
            return (byte)rng.Next(0, 37);
        }

        private void FireDue()
        {
            // The loop stops when bets close; leftover entries are cleared on the next Tick by the
            // !BetsOpen branch.
            while (_pending.Count > 0 && _pending[0].At <= Time.time && _table.BetsOpen)
            {
                var bet = _pending[0];
                _pending.RemoveAt(0);
                var patron = Patron(bet.Index);
                // An entry whose patron has stopped playing, or for whom Wants(0.9f) holds, is
                // dropped, not retried.
                if (patron == null || !patron.Playing || patron.Wants(0.9f)) continue;
                // A patron always places one chip at a time.
                RouletteNet.SendPatronBet(_table.Id, bet.Index, bet.Key, 1);
                ApplyBet(bet.Index, bet.Key, 1);
            }
        }

        // Laeuft beim Host und bei Gaesten, damit alle den Stapel sehen.
        public void ApplyBet(int index, byte key, int count)
        {
            var patron = Patron(index);
            if (patron == null) return;
            int before = _table.ChipsOf(ActorOf(index), key);
            _table.ApplyBet(ActorOf(index), patron.Name ?? "NPC", key, count);
            // The Bet reaction fires only if the table actually raised this actor's count on that
            // key, so a rejected bet stays silent.
            if (_table.ChipsOf(ActorOf(index), key) > before)
                patron.React(NpcPatron.Reaction.Bet);
        }

        // Ergebnis & Reaktionen: Verlierer, Gewinner, und grosser Gewinner bei einem Volltreffer auf eine Zahl.
        public IEnumerator React(int number)
        {
            var patrons = Patrons;
            var reactions = new List<KeyValuePair<NpcPatron, NpcPatron.Reaction>>();
            for (int i = 0; i < patrons.Count; i++)
            {
                // A bestPayout of 35 means a straight number hit, which gives BigWin.
                int back = RoulettePayout.ReturnedTableChips(_table.Bets, ActorOf(i), number, out var staked, out var bestPayout);
                // Seats with no stake this round get no reaction. Results are gathered first, then
                // played out 0.35 seconds apart.
                if (staked == 0 || patrons[i] == null) continue;
                var reaction = back <= 0 ? NpcPatron.Reaction.Lose
                    : bestPayout >= 35 ? NpcPatron.Reaction.BigWin : NpcPatron.Reaction.Win;
                reactions.Add(new KeyValuePair<NpcPatron, NpcPatron.Reaction>(patrons[i], reaction));
                CasinoLog.Debug($"[Roulette/Npc] Tisch {_table.Id}: {patrons[i].Name} {reaction} ({staked} Chips gesetzt, {back} zurueck).");
            }
            foreach (var e in reactions)
            {
                e.Key.React(e.Value);
                yield return new WaitForSeconds(0.35f);
            }
        }

        // Pleite ohne Chips auf dem Tisch -> Platz machen; nach einer Pause wieder dazukommen
        private void CheckSeats()
        {
            var patrons = Patrons;
            for (int i = 0; i < patrons.Count; i++)
            {
                var patron = patrons[i];
                if (patron == null) continue;
                bool wants = patron.Wants(0.9f);
                if (patron.Playing)
                {
                    _freeSince.Remove(i);
                    // A patron leaves only when Wants(0.9f) holds and none of its chips remain on
                    // the table, so running stakes aren't abandoned.
                    if (wants && _table.ChipsOf(ActorOf(i)) == 0) SetPlaying(i, false);
                }
                else if (wants || !_freeSince.TryGetValue(i, out var since))
                    _freeSince[i] = Time.time;
                else if (Time.time - since >= PatronRejoinSeconds)
                {
                    // Reached after 12 seconds of checks in which Wants(0.9f) was false; any check
                    // where it was true restarted the start time above.
                    _freeSince.Remove(i);
                    SetPlaying(i, true);
                }
            }
        }

        private void SetPlaying(int index, bool playing)
        {
            // Entscheidung liegt beim Host; die Gaeste bekommen den neuen Status per Netz.
            CasinoLog.Info($"[Roulette/Npc] Tisch {_table.Id}: {Patron(index)?.Name} {(playing ? "kommt zurueck an den Tisch" : "macht Platz")}.");
            // As with bets, the message goes out before the local apply.
            RouletteNet.SendPatronState(_table.Id, index, playing, 0);
            ApplyState(index, playing);
        }

        public void ApplyState(int index, bool playing)
        {
            var patron = Patron(index);
            // A repeated state is ignored, so Join and Leave run only on a real change.
            if (patron == null || patron.Playing == playing) return;
            if (playing) patron.Join();
            else patron.Leave();
        }

        // Host antwortet nur dem anfragenden Client mit dem Platzstatus aller Patrons.
        public void SendStates(int actor)
        {
            // Sends one message per non-null seat, addressed to the asking actor.
            var patrons = Patrons;
            for (int i = 0; i < patrons.Count; i++)
                if (patrons[i] != null)
                    RouletteNet.SendPatronState(_table.Id, i, patrons[i].Playing, actor);
        }

        /// <summary>
        /// PendingBet is a class, so Plan can change _pending[0].At in place through the list
        /// indexer.
        /// </summary>
        private sealed class PendingBet { public float At; public int Index; public byte Key; }
    }
}
