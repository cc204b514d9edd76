/*
 * Runs one blackjack table as a Unity component: the authoritative peer (BlackjackNet.IsAuthority)
 * validates bets and moves, sends them, then applies them through the same Apply methods that
 * other peers run when the messages arrive. Play moves through Idle, Betting, Dealing, Playing,
 * DealerTurn and Result. Deal, action and dealer coroutines take turns through the _busy flag and
 * the _pending queue. On the authority, NPC patrons sit on fixed seats, bet and choose moves
 * through the same MasterBet and MasterAction calls that players use. Chips a local player spends
 * are paid up front and then consumed, or refunded on rejection or timeout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PeakCasino.Economy;

namespace PeakCasino.Games.Blackjack
{
    /// <summary>
    /// Ein Spieltisch. Das MASTER-Prinzip: Nur der Master mischt, teilt aus und spielt den
    /// Dealer. Wer einen Einsatz legt, wer zieht oder halt, machen die Besitzer ihrer Plaetze
    /// - der Master prueft und verteilt an alle.
    /// </summary>
    public class BlackjackTable : MonoBehaviour
    {
        /// <summary>
        /// Round phases in order. Clients never choose the phase themselves; it changes only inside
        /// the Apply methods and coroutines that both master and clients run.
        /// </summary>
        public enum TableState
        {
            Idle,
            Betting,
            Dealing,
            Playing,
            DealerTurn,
            Result
        }

        /// <summary>
        /// One seat's per-round data. Cards are byte codes passed to BlackjackRules. ChipObjects
        /// and CardObjects hold the spawned scene objects, so Clear can destroy them.
        /// </summary>
        public sealed class Seat
        {
            public int Actor = -1;
            public string Name = "";
            public readonly List<byte> Cards = new List<byte>();
            public int Chips;
            public bool Doubled;
            public bool Done;
            public SeatOutcome Outcome;
            public readonly List<GameObject> ChipObjects = new List<GameObject>();
            public readonly List<GameObject> CardObjects = new List<GameObject>();

            /// <summary>
            /// A seat counts as taken only once it holds at least one chip. An actor with zero
            /// chips does not block the seat, and SeatOf ignores it too.
            /// </summary>
            public bool Occupied { get { return Actor != -1 && Chips > 0; } }

            /// <summary>
            /// Resets the seat and destroys its chip and card objects. FinishRoutine calls this for
            /// every seat at round end, and ApplyPatronState calls it when a patron withdraws a
            /// bet.
            /// </summary>
            public void Clear()
            {
                Actor = -1;
                Name = "";
                Chips = 0;
                Doubled = false;
                Done = false;
                Cards.Clear();
                Outcome = SeatOutcome.None;
                foreach (var o in ChipObjects) if (o != null) UnityEngine.Object.Destroy(o);
                foreach (var o in CardObjects) if (o != null) UnityEngine.Object.Destroy(o);
                ChipObjects.Clear();
                CardObjects.Clear();
            }
        }

        /// <summary>Aktive Tische nach Id.</summary>
        public static readonly Dictionary<int, BlackjackTable> Registry = new Dictionary<int, BlackjackTable>();

        /// <summary>Actor-Nummer einer NPC-Figur: -100, -101, ... - im Draht wie ein Spieler.</summary>
        public const int NpcActorBase = -100;
        /// <summary>
        /// Patron index 0 maps to actor -100 and index 2 to -102. NpcIndex reverses this, so any
        /// actor at or below -100 is read as a patron.
        /// </summary>
        public static int NpcActor(int index) { return NpcActorBase - index; }
        public static bool IsNpcActor(int actor) { return actor <= NpcActorBase; }
        /// <summary>
        /// Inverse of NpcActor. For example, actor -101 gives index 1.
        /// </summary>
        static int NpcIndex(int actor) { return NpcActorBase - actor; }

        /// <summary>
        /// Patron timing, in seconds of Time.time: a free seat must stay free for RejoinSeconds
        /// before the patron returns, and someone must stand within WantRadius for WantSeconds to
        /// claim it. OpenRadius is the distance within which a character lets a patron open a
        /// round.
        /// </summary>
        const float RejoinSeconds = 12f;
        const float WantSeconds = 1f;
        const float WantRadius = 0.9f;
        const float OpenRadius = 15f;
        const float DoubleChance = 0.6f;
        const float ResultSeconds = 8f;
        const float MinSecondsAfterBet = 5f;
        const float AmbientVolume = 0.1f;
        const float OneShotVolume = 0.5f;
        const float CardFlight = 0.35f;

        /// <summary>Die Plaetze, an denen die Patrons dieses Tisches sitzen.</summary>
        static readonly int[] PatronSeats = { 1, 3 };

        /// <summary>
        /// Returns the patron list for this table's Id. When the list instance or its length
        /// changes, it rebuilds _slots so that each slot index matches a list index. Only the first
        /// two patrons get a seat from PatronSeats; any later patron gets seat -1 and is skipped
        /// everywhere a seat is needed.
        /// </summary>
        System.Collections.Generic.IReadOnlyList<PeakCasino.Npcs.NpcPatron> Patrons()
        {
            var list = PeakCasino.Npcs.TablePatrons.For(Id);
            if (!ReferenceEquals(list, _patronList) || _slots.Length != list.Count)
            {
                _patronList = list;
                _slots = new PatronSlot[list.Count];
                for (int i = 0; i < list.Count; i++)
                    _slots[i] = new PatronSlot { Seat = i < PatronSeats.Length ? PatronSeats[i] : -1 };
                if (list.Count > 0)
                    CasinoLog.Debug($"[Blackjack/Npc] Tisch {Id}: {list.Count} Patron(s) an Platz {string.Join("/", Array.ConvertAll(_slots, s => s.Seat.ToString()))}.");
            }
            return list;
        }
        /// <summary>
        /// Holds the list instance last seen by Patrons(). A new instance triggers a rebuild of
        /// _slots.
        /// </summary>
        System.Collections.Generic.IReadOnlyList<PeakCasino.Npcs.NpcPatron> _patronList;
        bool _patronStateRequested;
        int _bettingRound;                  // hochzaehlt sich mit jeder Setzrunde - fuer die Patrons
        /// <summary>
        /// Start time of the current idle wait in MasterOpen.
        /// </summary>
        float _idleSince;
        /// <summary>
        /// Length of the current idle wait, 8 to 16 seconds. The value -1 forces MasterOpen to
        /// start a fresh wait.
        /// </summary>
        float _idleWait = -1f;
        /// <summary>
        /// Table state last seen by MasterOpen. Any change of state restarts the idle wait.
        /// </summary>
        TableState _patronSeenState;
        /// <summary>
        /// Set after the first exception from UpdatePatrons, so later exceptions are not logged
        /// again.
        /// </summary>
        bool _patronError;
        /// <summary>
        /// Per-patron control data on the master, with the same index as the patron list. WantSince
        /// and FreeSince hold -1 while their timer is off.
        /// </summary>
        sealed class PatronSlot
        {
            public int Seat = -1;
            public float WantSince = -1f;
            public float FreeSince = -1f;
            public bool YieldPending;
            public int TargetChips;
            public float NextBetAt;
            public System.Random Rng;
            public void Reset() { WantSince = -1f; FreeSince = -1f; YieldPending = false; TargetChips = 0; }
        }
        /// <summary>
        /// Starts empty so the length check in Patrons() triggers a first build.
        /// </summary>
        PatronSlot[] _slots = new PatronSlot[0];
        /// <summary>
        /// Betting round for which PlanBets last ran, so each round gets exactly one plan.
        /// </summary>
        int _plannedRound = -1;
        /// <summary>
        /// Time at which the pending patron move is due. MasterTurn sets it to float.MaxValue after
        /// acting.
        /// </summary>
        float _npcDecideAt = -1f;
        /// <summary>
        /// Seat and card count of the last scheduled patron move, encoded as seat*32+cards. The
        /// value -1 means none.
        /// </summary>
        int _npcDecideKey = -1;
        /// <summary>
        /// Returns the patron behind an NPC actor number, or null when the actor is a player or the
        /// index is outside the current list.
        /// </summary>
        PeakCasino.Npcs.NpcPatron PatronFor(int actor)
        {
            if (!IsNpcActor(actor)) return null;
            var list = Patrons();
            int i = NpcIndex(actor);
            return i >= 0 && i < list.Count ? list[i] : null;
        }
        /// <summary>
        /// Plays the patron's bet animation. ApplyBet calls this on every peer for patron bets.
        /// </summary>
        void PatronBetPlaced(int actor)
        {
            var p = PatronFor(actor);
            if (p != null) p.React(PeakCasino.Npcs.NpcPatron.Reaction.Bet);
        }
        /// <summary>
        /// Called by NextTurn and ActionRoutine whenever a seat's turn starts or continues, so a
        /// patron looks like it is thinking.
        /// </summary>
        void PatronTurn(int seat)
        {
            if (seat < 0 || seat >= Seats.Length) return;
            var s = Seats[seat];
            var p = PatronFor(s.Actor);
            if (p != null) p.React(PeakCasino.Npcs.NpcPatron.Reaction.Think);
        }
        void PatronResult(Seat s)
        {
            var p = PatronFor(s.Actor);
            if (p == null) return;
            // Push gives no reaction. Every other outcome falls to default and shows Lose.
            switch (s.Outcome)
            {
                case SeatOutcome.Blackjack: p.React(PeakCasino.Npcs.NpcPatron.Reaction.BigWin); break;
                case SeatOutcome.Win: p.React(PeakCasino.Npcs.NpcPatron.Reaction.Win); break;
                case SeatOutcome.Push: break;
                default: p.React(PeakCasino.Npcs.NpcPatron.Reaction.Lose); break;
            }
        }

        /// <summary>Was der Master zu einem Patron entschieden hat - auch fuer neu
        /// ankommende Spieler, die mitten in einer Runde einsteigen.</summary>
        public void ApplyPatronState(int index, bool playing)
        {
            // Ignores indexes outside the patron list, which can happen when a message from the
            // master names a patron this peer does not have.
            var list = Patrons();
            if (index < 0 || index >= list.Count || list[index] == null) return;
            var p = list[index];
            var slot = _slots[index];
            // Clears the wait, free and yield timers and any planned bet, so the patron starts
            // fresh in either direction.
            slot.Reset();
            if (playing)
            {
                // Join is skipped when the patron already plays, so repeated messages for the same
                // state are harmless.
                if (!p.Playing) p.Join();
                CasinoLog.Debug($"[Blackjack/Npc] Tisch {Id}: {p.Name} spielt wieder an Platz {slot.Seat}.");
                return;
            }
            // A patron with seat -1 owns no seat and has no stake to clear.
            if (slot.Seat >= 0)
            {
                var takenSeat = Seats[slot.Seat];
                // Solange noch gesetzt werden darf, nimmt der Patron seinen Einsatz zurueck.
                if (takenSeat.Actor == NpcActor(index) && takenSeat.Chips > 0 && BetsOpen)
                {
                    takenSeat.Clear();
                    // If that bet was the only one, the table goes back to Idle, because Betting
                    // with no occupied seat would deal to nobody.
                    if (State == TableState.Betting && !AnySeatOccupied) { State = TableState.Idle; SetMessage(IdleText()); }
                    CasinoLog.Debug($"[Blackjack/Npc] Tisch {Id}: {p.Name} nimmt seinen Einsatz zurueck.");
                }
            }
            // Leave runs after any stake is cleared, so the patron's chips are gone before it
            // stands up.
            if (p.Playing) p.Leave();
            CasinoLog.Debug($"[Blackjack/Npc] Tisch {Id}: {p.Name} macht Platz {slot.Seat} frei.");
        }

        /// <summary>Das volle Bild an einen frischen Spieler schicken - sonst steht der
        /// Patron, der gerade sitzt, fuer ihn immer draussen.</summary>
        public void SendPatronStatesTo(int actor)
        {
            // Only the master answers. It sends each patron's Playing flag to the one actor passed
            // in.
            if (!BlackjackNet.IsAuthority) return;
            var list = Patrons();
            for (int i = 0; i < list.Count; i++)
                if (list[i] != null) BlackjackNet.SendPatronState(Id, i, list[i].Playing, actor);
        }
        /// <summary>
        /// Sends with 0 in the slot where SendPatronStatesTo puts a single actor, then applies the
        /// change on the master itself, because the master does not receive its own message.
        /// </summary>
        void MasterPatronState(int index, bool playing)
        {
            BlackjackNet.SendPatronState(Id, index, playing, 0);
            ApplyPatronState(index, playing);
        }

        /// <summary>Ein Spieler will diesen Platz: der Patron, der dort spielt, steht auf.</summary>
        void YieldSeatToPlayer(int seat)
        {
            // Every playing patron whose slot uses this seat is told to leave. If the patron holds
            // a bet and bets are open, ApplyPatronState clears it, which frees the seat for
            // MasterBet's occupancy check.
            var list = Patrons();
            for (int i = 0; i < list.Count; i++)
                if (_slots[i].Seat == seat && list[i] != null && list[i].Playing)
                {
                    CasinoLog.Info($"[Blackjack/Npc] Tisch {Id}: echter Einsatz auf Platz {seat} - {list[i].Name} macht Platz.");
                    MasterPatronState(i, false);
                }
        }

        /// <summary>Master: die Patrons steuern - sitzen, setzen, eroeffnen und ziehen.</summary>
        void UpdatePatrons()
        {
            // Runs every frame from Update. Tables without patrons return at once.
            var list = Patrons();
            if (list.Count == 0) return;
            // The request is sent only once per table, and only by non-authority peers, to get the
            // patron states from the master.
            if (!_patronStateRequested)
            {
                _patronStateRequested = true;
                // Spaet eingestiegene Clients fragen den Master, wer da sitzt.
                if (!BlackjackNet.IsAuthority) BlackjackNet.SendPatronRequest(Id);
            }
            // Leaving Playing forgets the scheduled patron move, so a new round starts without a
            // stale key.
            if (State != TableState.Playing) _npcDecideKey = -1;
            // Clients only track the state and drop their timers, so a client that later becomes
            // authority starts with fresh idle and plan timers.
            if (!BlackjackNet.IsAuthority) { _patronSeenState = State; _idleWait = -1f; _plannedRound = -1; return; }
            float now = UnityEngine.Time.time;
            // Seats are settled first, so the bet, open and turn steps below work with this
            // frame's sitting patrons.
            MasterSeats(list, now);
            if (State == TableState.Betting)
            {
                // PlanBets runs once when a new betting round starts, because _bettingRound goes
                // up in ApplyBet when Idle turns into Betting.
                if (_plannedRound != _bettingRound) { _plannedRound = _bettingRound; PlanBets(list, now); }
                PlaceBets(list, now);
            }
            MasterOpen(list, now);
            MasterTurn(list, now);
        }

        /// <summary>Wer sitzt: will ein Spieler den Platz, geht der Patron (mit Einsatz erst
        /// nach der Runde). Ist der Platz lange genug frei, kommt er zurueck.</summary>
        void MasterSeats(System.Collections.Generic.IReadOnlyList<PeakCasino.Npcs.NpcPatron> list, float now)
        {
            // For each patron with a seat: a playing patron leaves when someone else holds the
            // seat, or leaves once someone wants it and it has no stake there. A stake keeps it
            // seated until the round ends, with YieldPending set. A patron that is not playing
            // returns after the seat has been free and unwanted for RejoinSeconds.
            for (int i = 0; i < list.Count; i++)
            {
                var p = list[i];
                var slot = _slots[i];
                if (p == null || slot.Seat < 0) continue;
                var seat = Seats[slot.Seat];
                // The seat is the patron's when its actor number is on it with chips. A patron
                // without chips on its seat does not count as mine.
                bool mine = seat.Actor == NpcActor(i) && seat.Chips > 0;
                if (p.Playing)
                {
                    // Someone else's bet sits here, so the patron gives way at once.
                    if (seat.Occupied && !mine) { MasterPatronState(i, false); continue; }
                    bool want = Wanted(slot, p, now);
                    // With a stake on the table the patron cannot leave mid-round, so it only
                    // flags the yield. MaySit then stops any further bets from it.
                    if (want && mine && !slot.YieldPending)
                    {
                        slot.YieldPending = true;
                        CasinoLog.Debug($"[Blackjack/Npc] Tisch {Id}: Spieler will Platz {slot.Seat} - {p.Name} geht nach der Runde.");
                    }
                    // Once the stake is gone, because the round was cleared or never placed, a
                    // pending or current wish makes the patron leave.
                    if ((want || slot.YieldPending) && !mine)
                        MasterPatronState(i, false);
                    continue;
                }
                // An occupied seat or someone standing close resets the free timer, so the 12
                // seconds count only time the seat is truly free.
                if (seat.Occupied || p.Wants(WantRadius)) { slot.FreeSince = -1f; continue; }
                // The first free frame only starts the timer. For example, free at t=30 means
                // rejoin at t>=42.
                if (slot.FreeSince < 0f) { slot.FreeSince = now; continue; }
                if (now - slot.FreeSince >= RejoinSeconds) MasterPatronState(i, true);
            }
        }
        /// <summary>Wollen: ein Spieler steht nah genug am Platz, lange genug.</summary>
        static bool Wanted(PatronSlot slot, PeakCasino.Npcs.NpcPatron p, float now)
        {
            // Wants(WantRadius) failing drops the timer, so the second of wanting must be
            // continuous.
            if (!p.Wants(WantRadius)) { slot.WantSince = -1f; return false; }
            // The first frame starts the timer and returns false. For example, wanting from t=10
            // reports true from t=11.
            if (slot.WantSince < 0f) slot.WantSince = now;
            return now - slot.WantSince >= WantSeconds;
        }
        /// Sitzt und darf setzen (Master).
        bool MaySit(int index, PeakCasino.Npcs.NpcPatron p, PatronSlot slot)
        {
            // A patron may not bet while a yield is pending or while someone is currently wanting
            // its seat, even before that wish reaches one full second.
            if (p == null || !p.Playing || slot.Seat < 0 || slot.YieldPending || slot.WantSince >= 0f) return false;
            var seat = Seats[slot.Seat];
            // The seat must be free or already the patron's own. A seat holding only actor data
            // and no chips counts as free.
            return !seat.Occupied || seat.Actor == NpcActor(index);
        }
        /// <summary>Eine Entscheidung pro Runde: wie viele Chips der Patron setzt und wann
        /// der erste faellt.</summary>
        void PlanBets(System.Collections.Generic.IReadOnlyList<PeakCasino.Npcs.NpcPatron> list, float now)
        {
            // Time left for bets minus a 1.5 second margin, but at least 1.5. For example, with 15
            // seconds left the span is 13.5; with 2 seconds left it is 1.5.
            float span = Mathf.Max(1.5f, _betsCloseAt - now - 1.5f);
            for (int i = 0; i < list.Count; i++)
            {
                var slot = _slots[i];
                slot.TargetChips = 0;
                if (!MaySit(i, list[i], slot)) continue;
                // Seeded by the patron's Seed plus the round number, so a patron's choices repeat
                // for the same round number but change from round to round.
                slot.Rng = new System.Random(list[i].Seed + _bettingRound);
                // Next(1, 4) gives a target of 1, 2 or 3 chips.
                slot.TargetChips = slot.Rng.Next(1, 4);
                // The first chip falls 0.6 seconds plus up to min(5, span*0.6). For example, with
                // a span of 13.5 the cap is 5, giving 0.6 to 5.6 seconds; with a span of 1.5 it
                // gives 0.6 to 1.5 seconds.
                slot.NextBetAt = now + 0.6f + (float)slot.Rng.NextDouble() * Mathf.Min(5f, span * 0.6f);
            }
        }
        void PlaceBets(System.Collections.Generic.IReadOnlyList<PeakCasino.Npcs.NpcPatron> list, float now)
        {
            for (int i = 0; i < list.Count; i++)
            {
                var slot = _slots[i];
                // TargetChips 0 means the patron is finished for this round or was never planned.
                if (slot.TargetChips <= 0 || now < slot.NextBetAt) continue;
                var p = list[i];
                // A patron that can no longer sit, for example because a yield became pending,
                // drops the rest of its plan.
                if (!MaySit(i, p, slot)) { slot.TargetChips = 0; continue; }
                var seat = Seats[slot.Seat];
                // The patron's current chips count only when its own actor holds the seat.
                int have = seat.Actor == NpcActor(i) ? seat.Chips : 0;
                // The patron stops when it reached its target or when the master refused a bet.
                // Otherwise the next chip follows 0.5 to 1.3 seconds later. For example, with a
                // target of 3 it places chips at three due times, then has 3 and stops.
                if (have >= slot.TargetChips || !MasterBet(slot.Seat, NpcActor(i), p.Name)) slot.TargetChips = 0;
                else slot.NextBetAt = now + 0.5f + (float)slot.Rng.NextDouble() * 0.8f;
            }
        }
        /// <summary>Master: auf einem leeren Tisch kann trotzdem jemand eroeffnen - nach
        /// einer natuerlichen Pause, und nur, wenn gerade ein Spieler in der Naehe ist.</summary>
        void MasterOpen(System.Collections.Generic.IReadOnlyList<PeakCasino.Npcs.NpcPatron> list, float now)
        {
            // Any change of state restarts the idle wait, so the wait is measured from the moment
            // the table became Idle.
            if (State != _patronSeenState || _idleWait < 0f)
            { _patronSeenState = State; _idleSince = now; _idleWait = UnityEngine.Random.Range(8f, 16f); }
            // Acts only after the table has been Idle for the whole drawn wait.
            if (State != TableState.Idle || now - _idleSince < _idleWait) return;
            _idleSince = now;
            _idleWait = UnityEngine.Random.Range(8f, 16f);
            // The timer is renewed before this check, so a table with nobody near tries again only
            // after another full wait.
            if (!PlayerNearby()) return;
            // Only the first patron that may sit opens the round. MasterBet moves the table to
            // Betting, and PlanBets then plans every patron, including this one.
            for (int i = 0; i < list.Count; i++)
                if (MaySit(i, list[i], _slots[i]))
                { CasinoLog.Debug($"[Blackjack/Npc] Tisch {Id}: {list[i].Name} eroeffnet die Runde."); MasterBet(_slots[i].Seat, NpcActor(i), list[i].Name); return; }
        }
        bool PlayerNearby()
        {
            Vector3 c = transform.position;
            // Counts any living character within OpenRadius of the table's position, compared by
            // squared distance.
            foreach (var ch in Character.AllCharacters)
                if (ch != null && ch.data != null && !ch.data.dead && (ch.Center - c).sqrMagnitude < OpenRadius * OpenRadius) return true;
            return false;
        }

        /// <summary>Wer am Zug ist: der Master entscheidet fuer die Patrons - von hier aus
        /// kommt Hit, Double oder Stand wie von einem Spieler, der Client sieht sie nur
        /// spielen.</summary>
        void MasterTurn(System.Collections.Generic.IReadOnlyList<PeakCasino.Npcs.NpcPatron> list, float now)
        {
            // A patron moves only while the table is Playing with no coroutine running and no
            // queued action, so its decision never overlaps a card in flight.
            if (State != TableState.Playing || _busy || _pending.Count > 0 || TurnSeat < 0) return;
            var seat = Seats[TurnSeat];
            if (!IsNpcActor(seat.Actor) || seat.Done) return;
            // The key changes whenever the turn seat or its card count changes. For example, seat
            // 3 with 2 cards gives 98, and after a Hit it gives 99, which schedules a new
            // decision.
            int key = TurnSeat * 32 + seat.Cards.Count;
            // A new key only schedules the move 0.9 to 1.8 seconds ahead and returns, which gives
            // a visible pause.
            if (key != _npcDecideKey) { _npcDecideKey = key; _npcDecideAt = now + UnityEngine.Random.Range(0.9f, 1.8f); return; }
            if (now < _npcDecideAt) return;
            // Blocks further moves for the same key. The next card or the next seat creates a new
            // key and a new pause.
            _npcDecideAt = float.MaxValue;   // nur einmal pro Pause
            var p = PatronFor(seat.Actor);
            // A missing patron falls back to seed 0 for the double roll.
            var action = Decide(seat, p != null ? p.Seed : 0);
            CasinoLog.Debug($"[Blackjack/Npc] Tisch {Id}: {seat.Name} {action} bei {BlackjackRules.ValueText(seat.Cards)} gegen {(DealerCards.Count > 0 ? BlackjackRules.Value(DealerCards[0]) : 0)}.");
            MasterAction(TurnSeat, seat.Actor, action);
        }
        /// <summary>Vereinfachte Basic Strategy: weich bis 17 ziehen, hart bis 11 ziehen,
        /// 12-16 nur gegen eine Dealer-Upcard ab 7. Mit 10 oder 11 auf zwei Karten gegen
        /// 2-9 wird mit einer festen Chance verdoppelt.</summary>
        PlayerAction Decide(Seat s, int seed)
        {
            // HandValue reports the total and whether the hand is soft.
            bool soft; int v = BlackjackRules.HandValue(s.Cards, out soft);
            // At 21 or above the patron stands; on a bust ActionRoutine has already ended the
            // turn.
            if (v >= 21) return PlayerAction.Stand;
            // With no dealer card shown, the upcard is taken as 10, which favours hitting on 12 to
            // 16.
            int dealer = DealerCards.Count > 0 ? BlackjackRules.Value(DealerCards[0]) : 10;
            // Doubling is possible only on the first two cards, with a total of 10 or 11 against
            // an upcard of 2 to 9.
            if (s.Cards.Count == 2 && (v == 10 || v == 11) && dealer >= 2 && dealer <= 9)
            {
                // The roll depends only on seed and round, so the same patron in the same round
                // makes the same double choice each time it reaches this point.
                var dr = new System.Random(seed * 31 + _bettingRound);
                if (dr.NextDouble() < DoubleChance) return PlayerAction.Double;
            }
            // A soft hand hits up to 17 and stands from 18.
            if (soft) return v <= 17 ? PlayerAction.Hit : PlayerAction.Stand;
            if (v <= 11) return PlayerAction.Hit;
            // For example, hard 14 against 6 stands and hard 14 against 10 hits.
            if (v <= 16) return dealer >= 7 ? PlayerAction.Hit : PlayerAction.Stand;
            return PlayerAction.Stand;
        }

        /// <summary>
        /// Registry key and the value sent with every table message. Tier selects the chip value
        /// and the title.
        /// </summary>
        public int Id;
        public int Tier;
        /// <summary>Der Chip-Wert dieses Tisches - fester Tischwert, keine Chip-Optionen.</summary>
        public int ChipValue { get { return Stakes.TableChip(Tier); } }
        public GameObject ChipPrefab;
        public GameObject CardPrefab;
        public Material ChipMaterial;
        public Transform DealerHand;
        public Transform ShoeAnchor;
        /// <summary>
        /// One bet spot and one hand spot per seat, with the same index as Seats.
        /// </summary>
        public Transform[] BetSpots = new Transform[BlackjackRules.Seats];
        public Transform[] HandSpots = new Transform[BlackjackRules.Seats];
        /// <summary>Die Lichterketten am Rahmen.</summary>
        public Renderer[] Lights;
        public Material LightOff;
        public Material LightOn;
        public Material LightBright;
        public TMPro.TMP_Text TitleText;
        public TMPro.TMP_Text MessageText;
        public AudioSource Audio;
        /// <summary>Die Lockmelodie, solang niemand spielt.</summary>
        public AudioSource AmbientAudio;
        public Light MarqueeLight;

        public UnityEngine.ParticleSystem FxCoins;
        public UnityEngine.ParticleSystem FxLose;
        public UnityEngine.ParticleSystem FxDeal;
        public UnityEngine.ParticleSystem FxConfetti;
        public UnityEngine.ParticleSystem FxRays;
        public UnityEngine.ParticleSystem FxSparkle;
        /// <summary>
        /// One material per actor colour, made on first use by ChipMaterialFor.
        /// </summary>
        readonly Dictionary<int, Material> _chipMaterials = new Dictionary<int, Material>();
        /// <summary>
        /// One material per card code, made by CardMaterialFor.
        /// </summary>
        readonly Dictionary<byte, Material> _cardMaterials = new Dictionary<byte, Material>();

        // --- Zustand (auf Clients nur angezeigt, vom Master entschieden) ---------
        public TableState State { get; private set; } = TableState.Idle;
        /// <summary>
        /// Filled with Seat objects in the constructor. The array is never replaced, only its
        /// contents are reset.
        /// </summary>
        public readonly Seat[] Seats = new Seat[BlackjackRules.Seats];
        public readonly List<byte> DealerCards = new List<byte>();
        public bool HoleRevealed { get; private set; }

        /// <summary>Seat-Index, dessen Runde gerade laeuft (-1 sonst).</summary>
        public int TurnSeat { get; private set; } = -1;

        /// <summary>
        /// Offset between cards in a hand. The card at index 2 lies at twice this step from the
        /// hand anchor.
        /// </summary>
        static readonly UnityEngine.Vector3 CardStep = new UnityEngine.Vector3(0.022f, 0.001f, 0.012f);
        readonly List<UnityEngine.GameObject> _dealerCardObjects = new List<UnityEngine.GameObject>();
        GameObject _holeCard;
        /// <summary>
        /// The current shoe and the read position inside it, used by Draw.
        /// </summary>
        byte[] _deck;
        int _deckPos;
        /// <summary>
        /// Time when betting ends. Update deals at that moment on the master, and ApplyBet can move
        /// it later.
        /// </summary>
        float _betsCloseAt;
        /// <summary>
        /// Turn deadline. When it passes, the master plays Stand for the turn seat with actor -2.
        /// </summary>
        float _turnEndsAt;
        bool _busy;                       // serialisiert Deal/Action-Coroutinen
        /// <summary>
        /// Actions received while a coroutine runs or while dealing, kept until PumpActions can
        /// start them one at a time.
        /// </summary>
        readonly Queue<(int Seat, PlayerAction Action)> _pending
            = new Queue<(int, PlayerAction)>();
        float _lightClock;
        int _lightMode;                   // 0 Marquee, 1 Die Show, 2 Dealer-Natural
        /// <summary>
        /// Prefab intensity and colour of the marquee light, read in Initialize and used by
        /// UpdateLights as the base.
        /// </summary>
        float _marqueeLightBase = 1.2f;
        UnityEngine.Color _marqueeLightColor = UnityEngine.Color.white;
        static readonly UnityEngine.Color DealerWinLight = new UnityEngine.Color(0.6f, 0.15f, 0.9f);
        /// <summary>
        /// Last whole second written to the message text, so the countdown text is set only when
        /// the second changes. The value -1 forces a rewrite.
        /// </summary>
        int _lastShownSeconds = -1;
        /// <summary>
        /// Audio sources are routed once, when BlackjackAudio.SfxGroup first exists.
        /// </summary>
        bool _audioRouted;

        // ---------------------------------------------------------------
        //  Initialisierung
        // ---------------------------------------------------------------
        public BlackjackTable()
        {
            // Every seat exists from construction on, so Seats[i] is never null.
            for (int i = 0; i < Seats.Length; i++) Seats[i] = new Seat();
        }

        /// <summary>
        /// Must be called after Id and Tier are set, because the registry key and the title text
        /// use them.
        /// </summary>
        public void Initialize()
        {
            Registry[Id] = this;
            RefreshTexts();
            // Unsubscribed in OnDestroy, so a destroyed table does not keep receiving language
            // events.
            Localization.Loc.LanguageChanged += RefreshTexts;
            if (MarqueeLight != null)
            {
                // Die Basis steht im Prefab.
                _marqueeLightBase = MarqueeLight.intensity;
                _marqueeLightColor = MarqueeLight.color;
            }
            if (AmbientAudio != null)
            {
                // Starts at a random point within the first 5.9 seconds, so several tables do not
                // play the melody in step. Failures are only logged.
                try { AmbientAudio.clip = BlackjackAudio.Attract; AmbientAudio.time = UnityEngine.Random.Range(0f, 5.9f); AmbientAudio.Play(); }
                catch (Exception e) { CasinoLog.Debug("[Blackjack/Audio] Lockmelodie: " + e.Message); }
            }
        }

        void OnDestroy()
        {
            // Prepaid chips not yet consumed are refunded before the table goes.
            if (_prepaid > 0) ReleasePrepaid(_prepaid, "Tisch entfernt");   // sonst waeren die Muenzen weg
            InteractionRange.Forget(Id);
            Localization.Loc.LanguageChanged -= RefreshTexts;
            // Removes the entry only when it still points to this table, so a newer table
            // registered with the same Id stays.
            if (Registry.TryGetValue(Id, out var t) && ReferenceEquals(t, this)) Registry.Remove(Id);
        }

        public void RefreshTexts()
        {
            if (TitleText != null)
            {
                // Der Titel nimmt den Tischwert auf - der VIP-Salon traegt seinen eigenen Namen.
                string mark = Tier >= TableTier.Vip ? Localization.Loc.T("table.name.vip") : Localization.Loc.T("table.name");
                // The chip value sits on a second, smaller line of the title.
                TitleText.text = mark + "\n<size=60%>" + Localization.Loc.T("table.chip", ChipValue) + "</size>";
            }
            // Only an idle table shows the idle text; other states keep their running message.
            if (State == TableState.Idle && MessageText != null) MessageText.text = IdleText();
        }

        string IdleText() { return Localization.Loc.T("screen.idle") + "  -  " + Localization.Loc.T("table.chip", ChipValue); }

        // ---------------------------------------------------------------
        //  Darstellung
        // ---------------------------------------------------------------
        public string DealerVisibleText()
        {
            // The hole card is hidden by valuing only the first card until HoleRevealed is set.
            if (DealerCards.Count == 0) return "-";
            if (HoleRevealed || DealerCards.Count == 1) return BlackjackRules.ValueText(DealerCards);
            return BlackjackRules.ValueText(new List<byte> { DealerCards[0] });
        }

        void SetMessage(string text) { if (MessageText != null) MessageText.text = text; }

        /// <summary>
        /// Returns the seat where this actor has chips, or -1. An actor with no chips has no seat.
        /// </summary>
        public int SeatOf(int actor)
        {
            for (int i = 0; i < Seats.Length; i++)
                if (Seats[i].Actor == actor && Seats[i].Chips > 0) return i;
            return -1;
        }

        public int LocalSeat { get { return SeatOf(BlackjackNet.LocalActor); } }
        /// <summary>
        /// True only for the local player's own seat while it is that seat's turn and no coroutine
        /// runs.
        /// </summary>
        public bool IsMyTurn(int seat) { return State == TableState.Playing && !_busy && TurnSeat == seat && Seats[seat].Actor == BlackjackNet.LocalActor; }

        /// <summary>Lokale Vorpruefung eines Einsatzes - der Master bestaetigt oder lehnt
        /// ab (OnRejected).</summary>
        public bool CanLocalBet(int seat, out string reasonKey)
        {
            reasonKey = null;
            if (!BetsOpen) { reasonKey = "interact.bet.closed"; return false; }
            int me = BlackjackNet.LocalActor;
            var s = Seats[seat];
            // A seat held by a patron does not block the local player, because MasterBet makes
            // that patron leave.
            if (s.Occupied && s.Actor != me && !IsNpcActor(s.Actor)) { reasonKey = "interact.bet.taken"; return false; }
            int mine = LocalSeat;
            // One seat per player. A player with chips on one seat cannot bet on another.
            if (mine >= 0 && mine != seat) { reasonKey = "interact.bet.seats"; return false; }
            // Falls back to 20 chips per round when the setting is missing.
            int limit = Plugin.MaxChipsPerRound != null ? Plugin.MaxChipsPerRound.Value : 20;
            if (s.Actor == me && s.Chips >= limit) { reasonKey = "interact.bet.limit"; return false; }
            // Die Kasse kennt den Wallet-Stand schon - "zu arm" ist sofort sichtbar.
            if (Wallet.Chips < ChipValue) { reasonKey = "interact.bet.poor"; return false; }
            return true;
        }

        /// <summary>Ein Chip zum Tischpreis auf diesen Platz.</summary>
        public void LocalBet(int seat)
        {
            // Only the poor case shows a toast; the other reasons return without a message.
            if (!CanLocalBet(seat, out string reason))
            {
                if (reason == "interact.bet.poor") Toast.Show(Localization.Loc.T("toast.poor", ChipValue), 2.5f);
                return;
            }
            // The chip is taken from the wallet before any reply, and _prepaid records it until
            // the master answers.
            if (!Prepay(ChipValue, $"Tisch {Id} Platz {seat + 1}: Einsatz")) return;
            // On the master the bet is decided at once, and a refused bet is refunded right away.
            // Clients ask and wait for ApplyBet or OnRejected.
            if (BlackjackNet.IsAuthority) { if (!MasterBet(seat, BlackjackNet.LocalActor, BlackjackNet.LocalName)) ReleasePrepaid(ChipValue, "Einsatz abgelehnt"); }  // vorab abbuchen, spaetere Erstattung moeglich
            else BlackjackNet.SendBetRequest(Id, seat, BlackjackNet.LocalName);
        }

        // --- Vorausbezahlung (Clients) ------------------------------------------
        // Lokal vom Wallet: die Chips sind weg, ohne dass jemand wartet; der Master
        // entscheidet. Bei Annahme wird nicht nochmal abgebucht. Zurueck kommen die
        // Chips nur, wenn der Master ablehnt oder schweigt.
        int _prepaid;
        /// <summary>
        /// Time of the last Prepay. Update refunds all of _prepaid once 8 seconds pass without a
        /// reply.
        /// </summary>
        float _prepaidSince;
        const float PrepaidTimeout = 8f;

        /// <summary>
        /// Adds to _prepaid only when the spend succeeded, so _prepaid never counts chips that were
        /// not taken.
        /// </summary>
        bool Prepay(int amount, string what)
        {
            if (!ChipService.TrySpend(amount, what)) return false;
            _prepaid += amount; _prepaidSince = UnityEngine.Time.time;
            return true;
        }

        /// <summary>Master angenommen: das Geld ist am Tisch - KEIN zweites Abbuchen.
        /// Reicht die Vorauszahlung nicht, wird der Rest nachgebucht; gelingt das nicht,
        /// gilt der Zug trotzdem und es steht eine Warnung im Log.</summary>
        void ConsumePrepaid(int amount, string what)
        {
            // Takes what is covered by the prepaid sum and charges the rest. For example, with 10
            // prepaid and 15 due, 10 is consumed and 5 is charged to the wallet.
            int used = UnityEngine.Mathf.Min(_prepaid, amount);
            _prepaid -= used;
            int rest = amount - used;
            // A failed charge is only logged; the bet or double stays in play.
            if (rest > 0 && !PeakCasino.Economy.Wallet.TrySpend(rest))
                CasinoLog.Warning($"[Blackjack/Chips] {what} an Tisch {Id}: {rest} Chips nicht bezahlbar - gilt trotzdem (Bestaetigung kam zu spaet).");
        }

        void ReleasePrepaid(int amount, string why)
        {
            // Refunds no more than is still prepaid. For example, releasing 50 with 20 prepaid
            // gives back 20.
            int give = UnityEngine.Mathf.Min(_prepaid, amount);
            if (give <= 0) return;
            _prepaid -= give;
            ChipService.Refund(give, why);
        }

        /// <summary>Master hat abgelehnt (Platz besetzt, Limit) - die Kasse gibt zurueck.</summary>
        public void OnRejected(int amount) { ReleasePrepaid(amount, $"Tisch {Id}: vom Master abgelehnt"); }

        // --- Aktionen (Master-Seite: pruefen, senden, anwenden) ------------------
        public bool MasterBet(int seat, int actor, string name)
        {
            // Returns false on refusal so the caller can refund. True means the bet was sent and
            // applied.
            if (!BetsOpen || seat < 0 || seat >= Seats.Length) return false;
            bool npc = IsNpcActor(actor);
            int mineBefore = SeatOf(actor);
            // An actor already on another seat is refused.
            if (mineBefore >= 0 && mineBefore != seat) return false;
            int limit = Plugin.MaxChipsPerRound != null ? Plugin.MaxChipsPerRound.Value : 20;
            var cur = Seats[seat];
            // The chip limit applies to players only; patrons stop at their own target.
            if (!npc && cur.Actor == actor && cur.Chips >= limit) return false;
            // Ein Spieler setzt: ein Patron auf diesem Platz macht ihm Platz.
            if (!npc) YieldSeatToPlayer(seat);
            // Checked after the yield, so a patron's seat freed just above can be taken by the
            // player.
            if (cur.Occupied && cur.Actor != actor) return false;   // Platz fremd besetzt
            // Sent before the local apply, so clients get the same bet the master records.
            BlackjackNet.SendBet(Id, seat, actor, name);
            ApplyBet(seat, actor, name);
            return true;
        }

        public void ApplyBet(int seat, int actor, string name)
        {
            // Repeats the master's checks, so a bet arriving after betting closed or onto a seat
            // taken meanwhile does nothing.
            if (!BetsOpen || seat < 0 || seat >= Seats.Length) return;
            var s = Seats[seat];
            if (s.Occupied && s.Actor != actor) return;
            // Only the peer whose actor placed the bet consumes its prepaid chip, so the chip is
            // charged once.
            if (actor == BlackjackNet.LocalActor) ConsumePrepaid(ChipValue, "Einsatz");   // Master hat angenommen: Geld ist unterwegs
            s.Actor = actor;
            s.Name = name ?? "SCOUT";
            s.Chips++;
            SpawnChip(s, seat);
            Play(BlackjackAudio.Chip, 0.8f);
            if (IsNpcActor(actor)) { PatronBetPlaced(actor); }
            // The first bet on an idle table opens betting, counts a new round and sets the
            // deadline to at least 5 seconds. For example, with BettingSeconds 15 betting closes
            // 15 seconds after the first chip.
            if (State == TableState.Idle)
            {
                State = TableState.Betting;
                _bettingRound += 1;
                float betting = Plugin.BettingSeconds != null ? Plugin.BettingSeconds.Value : 15f;
                _betsCloseAt = UnityEngine.Time.time + UnityEngine.Mathf.Max(MinSecondsAfterBet, betting);
                _lastShownSeconds = -1;
            }
            else if ((_betsCloseAt - UnityEngine.Time.time) < MinSecondsAfterBet)
            {
                // A bet with under 5 seconds left pushes the deadline out to 5 seconds from now.
                _betsCloseAt = UnityEngine.Time.time + MinSecondsAfterBet;   // spaete Einsaetze bleiben berechtigt
            }
            CasinoLog.Debug($"[Blackjack/Bet] {s.Name} (Actor {actor}) hat {s.Chips} Chip(s) auf Platz {seat}.");
        }

        public int DoubleCost(int seat)
        {
            // Returns 0 when doubling is not allowed, which makes LocalAction stop early.
            if (seat < 0 || seat >= Seats.Length) return 0;
            var s = Seats[seat];
            // Doubling costs the current stake again. For example, 3 chips on a table whose
            // ChipValue is 50 cost 150.
            if (s.Cards.Count != 2) return 0;
            // Der Preis des EIGENEN Tisches.
            return s.Chips * ChipValue;
        }

        /// <summary>Ein Chip-Objekt auf den Stapel des Platzes, in der Farbe des Spielers.</summary>
        void SpawnChip(Seat s, int seat)
        {
            // Without a prefab or bet spot no chip is drawn, but the chip count still changes in
            // the callers.
            if (ChipPrefab == null || BetSpots[seat] == null) return;
            try
            {
                int n = s.ChipObjects.Count;
                var chip = UnityEngine.Object.Instantiate(ChipPrefab, BetSpots[seat]);
                chip.name = $"Chip_{s.Actor}";
                // Each chip sits 0.0046 above the previous one, and its turn mixes stack position
                // and actor, so stacks look uneven.
                chip.transform.localPosition = new UnityEngine.Vector3(0f, n * 0.0046f, 0f);   // eng gestapelt am Tuch
                chip.transform.localRotation = UnityEngine.Quaternion.Euler(0f, n * 23f + s.Actor * 41f, 0f);
                SetLayerRecursive(chip.transform, gameObject.layer);
                var mat = ChipMaterialFor(s.Actor);
                foreach (var r in chip.GetComponentsInChildren<UnityEngine.Renderer>())
                {
                    // Only renderers whose material name starts with the chip prefix get the actor
                    // colour; other parts keep theirs.
                    if (r.sharedMaterial != null && r.sharedMaterial.name.StartsWith("M_Chip", StringComparison.Ordinal))
                        r.sharedMaterial = mat;   // Farbe = Spielerfarbe
                    // Colliders are removed so the spawned chips do not act as colliders on the
                    // table.
                    var col = r.GetComponent<UnityEngine.Collider>();
                    if (col != null) UnityEngine.Object.Destroy(col);
                }
                s.ChipObjects.Add(chip);
            }
            catch (Exception e) { CasinoLog.Warning("[Blackjack/Bet] Chip konnte nicht gesetzt werden: " + e.Message); }
        }

        Material ChipMaterialFor(int actor)
        {
            // A cached material that Unity has destroyed is made again.
            if (_chipMaterials.TryGetValue(actor, out var m) && m != null) return m;
            // Without a prefab material, a URP Lit material is used.
            m = ChipMaterial != null ? new Material(ChipMaterial) : new Material(UnityEngine.Shader.Find("Universal Render Pipeline/Lit"));
            m.SetColor("_BaseColor", BlackjackRules.ChipColor(actor));
            _chipMaterials[actor] = m;
            return m;
        }

        static void SetLayerRecursive(UnityEngine.Transform t, int layer)
        {
            t.gameObject.layer = layer;
            for (int i = 0; i < t.childCount; i++) SetLayerRecursive(t.GetChild(i), layer);
        }

        public void MasterDeal()
        {
            if (State != TableState.Betting || !AnySeatOccupied) return;
            // The seed mixes tick count, table Id and run time. It is sent so every peer shuffles
            // with the same value.
            int seed = Environment.TickCount * 397 ^ Id ^ (int)(UnityEngine.Time.realtimeSinceStartup * 1000f);
            BlackjackNet.SendDeal(Id, seed);
            ApplyDeal(seed);
        }

        public void ApplyDeal(int seed)
        {
            // Clients ignore a deal unless the table is still idle or betting and someone is
            // seated.
            if (!BetsOpen || !AnySeatOccupied)
            { CasinoLog.Debug($"[Blackjack/Deal] Tisch {Id}: Austeilen in {State} ignoriert."); return; }
            StartCoroutine(DealRoutine(seed));
        }

        byte Draw()
        {
            // When the shoe runs out mid-round, a new one is built from a seed that depends only
            // on Id.
            if (_deck == null || _deckPos >= _deck.Length) { _deck = BlackjackRules.Shoe(Id * 31 + 7); _deckPos = 0; }
            return _deck[_deckPos++];
        }

        IEnumerator DealRoutine(int seed)
        {
            // State, shoe and dealer hand are reset before the first yield, so actions that arrive
            // during the deal are queued rather than run.
            State = TableState.Dealing;
            _busy = true;
            _lightMode = 0;
            // Shuffles with the round's seed and restarts at card 0.
            _deck = BlackjackRules.Shoe(seed);
            _deckPos = 0;
            DealerCards.Clear();
            // Die Reste der letzten Runde muessen weg, bevor die erste neue Karte fliegt.
            foreach (var o in _dealerCardObjects) if (o != null) UnityEngine.Object.Destroy(o);
            // Dealer objects from the last round are also cleared here, in case FinishRoutine did
            // not run.
            _dealerCardObjects.Clear();
            _holeCard = null;
            HoleRevealed = false;
            SetMessage(Localization.Loc.T("screen.dealing"));
            CasinoLog.Info($"[Blackjack/Deal] Tisch {Id}: Seed {seed}, {OccupiedCount()} Plaetze.");

            // 2 Runden: erst alle Spieler dann der Dealer (so sieht es aus).
            for (int round = 0; round < 2; round++)
            {
                // In each pass every occupied seat gets a card in seat order, then the dealer. So
                // with seats 1 and 3 taken, cards go 1, 3, dealer, 1, 3, dealer.
                for (int i = 0; i < Seats.Length; i++)
                {
                    if (!Seats[i].Occupied) continue;
                    yield return DealToSeat(i, faceUp: true);
                }
                // The second dealer card goes face down and is kept as _holeCard, so RevealHole
                // can turn it over.
                byte c = Draw();
                DealerCards.Add(c);
                // Die zweite Dealerkarte liegt verdeckt, bis alle Plaetze gespielt haben.
                bool faceUp = round == 0;
                var obj = SpawnCard(DealerHand, _dealerCardObjects.Count, c, faceUp);
                if (!faceUp) _holeCard = obj;
                _dealerCardObjects.Add(obj);
                yield return new UnityEngine.WaitForSeconds(0.45f);
            }

            // Blackjack sofort als Done melden.
            for (int i = 0; i < Seats.Length; i++)
                if (Seats[i].Occupied && BlackjackRules.IsBlackjack(Seats[i].Cards))
                    Seats[i].Done = true;

            // Dealer-Blackjack: die Runde endet sofort.
            if (BlackjackRules.IsBlackjack(DealerCards))
            {
                // With a dealer blackjack no seat plays; the hole card is shown and results follow
                // at once.
                yield return RevealHole();
                _busy = false;
                yield return FinishRoutine();
                yield break;
            }

            // Done flags set above let NextTurn skip seats that hold blackjack.
            State = TableState.Playing;
            _busy = false;
            // NextTurn searches from TurnSeat+1, so -1 makes it start at seat 0.
            TurnSeat = -1;
            NextTurn();
            // An action that came in while this client was still dealing is played now.
            PumpActions();
        }

        /// <summary>
        /// Counts seats with chips, for the deal log.
        /// </summary>
        int OccupiedCount() { int n = 0; foreach (var s in Seats) if (s.Occupied) n++; return n; }

        /// <summary>
        /// Draws one card for the seat, spawns it and waits 0.45 seconds for the flight.
        /// </summary>
        IEnumerator DealToSeat(int seat, bool faceUp)
        {
            var s = Seats[seat];
            byte c = Draw();
            s.Cards.Add(c);
            var obj = SpawnCard(HandSpots[seat], s.CardObjects.Count, c, faceUp);
            s.CardObjects.Add(obj);
            yield return new UnityEngine.WaitForSeconds(0.45f);
        }

        void NextTurn()
        {
            // Moves to the next occupied seat that is not Done. If none remains, the dealer plays.
            for (int i = TurnSeat + 1; i < Seats.Length; i++)
            {
                if (Seats[i].Occupied && !Seats[i].Done)
                {
                    // Each new turn gets the configured turn time, 20 seconds when the setting is
                    // missing.
                    TurnSeat = i;
                    float to = Plugin.TurnSeconds != null ? Plugin.TurnSeconds.Value : 20f;
                    _turnEndsAt = UnityEngine.Time.time + to;
                    _lastShownSeconds = -1;
                    PatronTurn(i);
                    return;
                }
            }
            // TurnSeat -1 stops Update's turn timer and the patron turn logic during the dealer's
            // play.
            TurnSeat = -1;
            StartCoroutine(DealerRoutine());
        }

        public void LocalAction(int seat, PlayerAction action)
        {
            // Only the local owner may act, and only when IsMyTurn allows it.
            if (!IsMyTurn(seat)) return;
            int cost = 0;
            if (action == PlayerAction.Double)
            {
                // The cost is prepaid locally. If the master refuses, it is refunded right away;
                // on a client, through OnRejected or the timeout.
                cost = DoubleCost(seat);                 // genau die Chips, die es kostet
                if (cost <= 0) return;
                if (!Prepay(cost, $"Tisch {Id} Platz {seat + 1}: Verdoppeln")) return;   // lokal vor, Refund noetig
            }
            // Stand and Hit carry no cost, so a refused Hit or Stand needs no refund.
            if (BlackjackNet.IsAuthority) { if (!MasterAction(seat, BlackjackNet.LocalActor, action) && cost > 0) ReleasePrepaid(cost, "Verdoppeln abgelehnt"); }  // Refund bei Ablehnung
            else BlackjackNet.SendActionRequest(Id, seat, action);
        }

        public bool MasterAction(int seat, int actor, PlayerAction action)
        {
            // Refuses actions outside the current turn or while a coroutine runs.
            if (State != TableState.Playing || _busy || seat != TurnSeat) return false;
            if (seat < 0 || seat >= Seats.Length) return false;
            var s = Seats[seat];
            // Actor -2 is used by Update's timeout and passes for any owner.
            if (actor != -2 && s.Actor != actor) return false;   // -2: Zeit um, gilt fuer jeden Besitzer
            // Double is refused unless the hand has exactly two cards.
            if (action == PlayerAction.Double && s.Cards.Count != 2) return false;
            // Sent before the local apply, so all peers queue the same action.
            BlackjackNet.SendAction(Id, seat, action);
            ApplyAction(seat, action);
            return true;
        }

        public void ApplyAction(int seat, PlayerAction action)
        {
            if (State != TableState.Playing && State != TableState.Dealing) return;
            // Actions are queued, not run. A client may receive the next action while the previous
            // card, or its own deal, is still flying.
            _pending.Enqueue((seat, action));
            // The queue is pumped at once; if the table is busy, the action waits until the
            // running coroutine ends.
            PumpActions();
        }

        void PumpActions()
        {
            // Only one action starts per call. ActionRoutine pumps again when it ends.
            if (_busy || State != TableState.Playing || _pending.Count == 0) return;
            var (seat, action) = _pending.Dequeue();
            // An action for a seat that is not on turn is dropped, and the next queued one is
            // tried.
            if (seat != TurnSeat)
            {
                CasinoLog.Debug($"[Blackjack/Action] {action} fuer Platz {seat} ignoriert (am Zug: {TurnSeat}).");
                PumpActions();
                return;
            }
            StartCoroutine(ActionRoutine(seat, action));
        }

        IEnumerator ActionRoutine(int seat, PlayerAction action)
        {
            // Blocks further actions and patron moves until the card has landed.
            _busy = true;
            var s = Seats[seat];
            CasinoLog.Info($"[Blackjack/Action] {s.Name}: {action} (Hand {BlackjackRules.ValueText(s.Cards)}).");
            switch (action)
            {
                case PlayerAction.Hit:
                    yield return DealToSeat(seat, faceUp: true);
                    // A hit that reaches 21 or more ends the turn.
                    if (BlackjackRules.HandValue(s.Cards) >= 21) s.Done = true;
                    break;
                case PlayerAction.Double:
                    if (s.Cards.Count == 2)
                    {
                        // Doubling adds as many chips as lie there. For example, 2 chips become 4,
                        // and one more card is dealt.
                        int add = s.Chips;                               // so viele, wie schon liegen
                        if (s.Actor == BlackjackNet.LocalActor) ConsumePrepaid(add * ChipValue, "Verdoppeln");
                        // Spawns one chip object per added chip, so the stack matches the chip
                        // count.
                        for (int k = 0; k < add; k++) SpawnChip(s, seat);
                        s.Chips += add;
                        s.Doubled = true;
                        Play(BlackjackAudio.Chip, 0.8f);
                        yield return DealToSeat(seat, faceUp: true);
                    }
                    // Double ends the turn even when the card count check failed, the same as
                    // Stand.
                    s.Done = true;
                    break;
                default:
                    s.Done = true;
                    break;
            }
            // Bust effects play at the seat's own hand spot.
            if (BlackjackRules.IsBust(s.Cards))
            {
                Play(BlackjackAudio.Lose, 0.6f);
                // Die Dampfwolke steigt an der eigenen Hand auf.
                if (FxLose != null && HandSpots[seat] != null)
                { FxLose.transform.position = HandSpots[seat].position; PlayFx(FxLose); }
            }
            // _busy is cleared before NextTurn, because the turn logic and the queued actions need
            // it false.
            _busy = false;
            // A finished seat hands over. Otherwise the same seat gets a fresh turn timer and the
            // patron reacts again.
            if (s.Done) NextTurn();
            else
            {
                float to = Plugin.TurnSeconds != null ? Plugin.TurnSeconds.Value : 20f;
                _turnEndsAt = UnityEngine.Time.time + to;
                PatronTurn(seat);
            }
            // Starts any action that arrived during this one.
            PumpActions();
        }

        IEnumerator RevealHole()
        {
            // Set before the animation, so DealerVisibleText shows the full hand at once.
            HoleRevealed = true;
            if (_holeCard != null)
            {
                Play(BlackjackAudio.Flip, 0.8f);
                // Die verdeckte Karte dreht sich mit einem kleinen Hub um.
                float t = 0f;
                var from = _holeCard.transform.localRotation;
                var pos = _holeCard.transform.localPosition;
                // The flip takes 0.3 seconds: it turns from face down to upright while lifting the
                // card in an arc that peaks 0.04 above the table halfway through.
                while (t < 0.3f)
                {
                    t += UnityEngine.Time.deltaTime;
                    float k = UnityEngine.Mathf.Clamp01(t / 0.3f);
                    _holeCard.transform.localRotation = UnityEngine.Quaternion.Slerp(from, UnityEngine.Quaternion.identity, k);
                    _holeCard.transform.localPosition = new UnityEngine.Vector3(pos.x, 0.001f + UnityEngine.Mathf.Sin(k * UnityEngine.Mathf.PI) * 0.04f, pos.z);
                    yield return null;
                }
                _holeCard.transform.localRotation = UnityEngine.Quaternion.identity;
                _holeCard.transform.localPosition = new UnityEngine.Vector3(pos.x, 0.001f, pos.z);
            }
            // A short pause after the flip before the dealer continues.
            yield return new UnityEngine.WaitForSeconds(0.3f);
        }

        IEnumerator DealerRoutine()
        {
            // _busy stays true while the dealer plays, so no queued action runs.
            State = TableState.DealerTurn;
            _busy = true;
            SetMessage(Localization.Loc.T("screen.dealer"));
            yield return RevealHole();

            // Der Dealer spielt nur, wenn noch jemand im Spiel ist.
            bool anyoneAlive = false;
            // The dealer draws only when some seat is neither bust nor blackjack; otherwise the
            // hand already decides every seat.
            foreach (var s in Seats)
                if (s.Occupied && !BlackjackRules.IsBust(s.Cards) && !BlackjackRules.IsBlackjack(s.Cards))
                    anyoneAlive = true;

            SetMessage(Localization.Loc.T("screen.dealer.value", BlackjackRules.ValueText(DealerCards)));
            // Draws until HandValue reaches 17, with pauses before and after each card for the
            // flight and the message.
            while (anyoneAlive && BlackjackRules.HandValue(DealerCards) < 17)
            {
                yield return new UnityEngine.WaitForSeconds(0.5f);
                byte c = Draw();
                DealerCards.Add(c);
                _dealerCardObjects.Add(SpawnCard(DealerHand, _dealerCardObjects.Count, c, true));
                yield return new UnityEngine.WaitForSeconds(0.55f);
                SetMessage(Localization.Loc.T(BlackjackRules.IsBust(DealerCards)
                    ? "screen.dealer.bust" : "screen.dealer.value", BlackjackRules.ValueText(DealerCards)));
            }
            // _busy is cleared before FinishRoutine, which itself does not set it.
            yield return new UnityEngine.WaitForSeconds(0.6f);
            _busy = false;
            yield return FinishRoutine();
        }

        IEnumerator FinishRoutine()
        {
            // Result state keeps bets closed and stops the turn timer for the whole result
            // display.
            State = TableState.Result;
            TurnSeat = -1;
            // Read before seats are scored, because it selects the dealer natural display below.
            bool dealerNatural = BlackjackRules.IsBlackjack(DealerCards);
            RoundOutcome local = RoundOutcome.NotPlaying;
            int paid = 0;
            foreach (var s in Seats)
            {
                // Only seats with chips are scored.
                if (!s.Occupied) continue;
                // Outcome is computed on every peer from the same cards, so results match without
                // a message.
                s.Outcome = BlackjackRules.Outcome(s.Cards, DealerCards);
                // Patrons only react; no chips change hands for them.
                if (IsNpcActor(s.Actor))
                {
                    PatronResult(s);
                    continue;
                }
                // Nur der eigene Platz wird lokal abgerechnet.
                if (s.Actor == BlackjackNet.LocalActor)
                {
                    // Each peer settles only its own seat with stake chips*ChipValue. A failure is
                    // logged and leaves local as NotPlaying.
                    try { local = ChipService.Settle(s.Outcome, s.Chips * ChipValue, out paid); }
                    catch (Exception e) { CasinoLog.Error($"[Blackjack/Result] Abrechnung fehlgeschlagen: {e}"); }
                }
            }
            CasinoLog.Info($"[Blackjack/Result] Tisch {Id}: Dealer {BlackjackRules.ValueText(DealerCards)}, " + $"lokal {local} (ausgezahlt {paid}).");

            // A dealer natural shows its own message, sound and flicker first, then the results
            // after 3 seconds. Otherwise results show at once with the local effects.
            if (dealerNatural)
            {
                SetMessage(Localization.Loc.T("screen.dealer.blackjack"));
                Play(BlackjackAudio.Curse, 1f);
                _lightMode = 2;
            }
            else
            {
                SetMessage(ResultsLine());
                PlayOutcome(local);
            }
            yield return new UnityEngine.WaitForSeconds(dealerNatural ? 3f : 0f);
            if (dealerNatural) SetMessage(ResultsLine());

            // Results stay visible for ResultSeconds before the table clears.
            yield return new UnityEngine.WaitForSeconds(ResultSeconds);

            // Clearing destroys all chip and card objects and drops queued actions, so nothing
            // from this round carries into the next.
            foreach (var s in Seats) s.Clear();
            DealerCards.Clear();
            foreach (var o in _dealerCardObjects) if (o != null) UnityEngine.Object.Destroy(o);
            _dealerCardObjects.Clear();
            _holeCard = null;
            _pending.Clear();
            _lightMode = 0;
            State = TableState.Idle;
            SetMessage(IdleText());
        }

        string ResultsLine()
        {
            // Builds one entry per occupied seat, separated by two spaces.
            var sb = new System.Text.StringBuilder();
            foreach (var s in Seats)
            {
                if (!s.Occupied) continue;
                if (sb.Length > 0) sb.Append("  ");
                string n = s.Name.ToUpperInvariant();
                int stake = s.Chips * ChipValue;
                // Net winnings are payout minus stake. For example, a payout of 200 on a stake of
                // 100 shows 100.
                int net = BlackjackRules.Payout(s.Outcome, stake) - stake;
                switch (s.Outcome)
                {
                    case SeatOutcome.Blackjack: sb.Append(Localization.Loc.T("result.blackjack", n, net)); break;
                    case SeatOutcome.Win: sb.Append(Localization.Loc.T("result.win", n, net)); break;
                    case SeatOutcome.Push: sb.Append(Localization.Loc.T("result.push", n)); break;
                    case SeatOutcome.Bust: sb.Append(Localization.Loc.T("result.bust", n)); break;
                    default: sb.Append(Localization.Loc.T("result.lose", n, stake)); break;
                }
            }
            // With no occupied seats the no-winners text is shown instead of an empty line.
            return sb.Length > 0 ? sb.ToString() : Localization.Loc.T("screen.nowinners");
        }

        void PlayOutcome(RoundOutcome outcome)
        {
            // Chooses sound, particles and light mode for the local player's outcome. NotPlaying
            // and other values fall to a quiet coin sound.
            switch (outcome)
            {
                case RoundOutcome.Blackjack:
                    Play(BlackjackAudio.Jackpot, 1f);
                    PlayFx(FxCoins);
                    PlayFx(FxConfetti);
                    PlayFx(FxRays);
                    PlaySparkle(new UnityEngine.Color(1f, 0.95f, 0.6f), new UnityEngine.Color(1f, 0.7f, 0.2f));
                    _lightMode = 1;
                    break;
                case RoundOutcome.Win:
                    Play(BlackjackAudio.Win, 1f);
                    Play(BlackjackAudio.Coin, 0.8f);
                    PlayFx(FxCoins);
                    _lightMode = 1;
                    break;
                case RoundOutcome.Push:
                    Play(BlackjackAudio.Coin, 0.6f);
                    break;
                case RoundOutcome.Lose:
                    Play(BlackjackAudio.Lose, 0.8f);
                    break;
                default:
                    Play(BlackjackAudio.Coin, 0.4f);
                    break;
            }
        }

        GameObject SpawnCard(UnityEngine.Transform hand, int index, byte card, bool faceUp)
        {
            // Returns null without a prefab or hand. Callers still add the null to their object
            // lists.
            if (CardPrefab == null || hand == null) return null;
            try
            {
                var go = UnityEngine.Object.Instantiate(CardPrefab, hand);
                go.name = $"Card_{card}";
                SetLayerRecursive(go.transform, gameObject.layer);
                var mr = go.GetComponentInChildren<UnityEngine.MeshRenderer>();
                if (mr != null)
                {
                    var mats = mr.sharedMaterials;
                    if (mats.Length > 0) mats[0] = CardMaterialFor(card, mats[0]);
                    mr.sharedMaterials = mats;
                    var col = mr.GetComponent<UnityEngine.Collider>();
                    if (col != null) UnityEngine.Object.Destroy(col);
                }
                // The card's resting place is index steps from the hand anchor. Face-down cards
                // rest turned 180 degrees around the local Z axis.
                var target = CardStep * index;
                // Die Karte fliegt aus dem Schuh an ihren Platz; verdeckte Karten landen
                // mit dem Ruecken nach oben.
                var targetRot = faceUp ? UnityEngine.Quaternion.identity : UnityEngine.Quaternion.Euler(0f, 0f, 180f);
                // The final pose is set first, then FlyCard animates toward it and sets it again
                // at the end.
                go.transform.localPosition = target;
                go.transform.localRotation = targetRot;
                // The flight runs as its own coroutine, parallel to the 0.45 second wait in
                // DealToSeat.
                StartCoroutine(FlyCard(go.transform, hand, target, targetRot));
                Play(BlackjackAudio.Card, 0.9f);
                // The deal particles are moved to the card's landing point in world space.
                if (FxDeal != null) { FxDeal.transform.position = hand.TransformPoint(target); PlayFx(FxDeal); }
                return go;
            }
            catch (Exception e)
            {
                CasinoLog.Warning("[Blackjack/Card] Karte konnte nicht gelegt werden: " + e.Message);
                return null;
            }
        }

        IEnumerator FlyCard(UnityEngine.Transform card, UnityEngine.Transform hand, UnityEngine.Vector3 target, UnityEngine.Quaternion targetRot)
        {
            // The flight starts at the shoe, converted into the hand's local space, or 0.3 above
            // the target when there is no shoe anchor.
            var start = ShoeAnchor != null
                ? hand.InverseTransformPoint(ShoeAnchor.position)
                : target + UnityEngine.Vector3.up * 0.3f;
            float t = 0f;
            // Stops if the card is destroyed during the flight, for example when the round is
            // cleared.
            while (t < CardFlight && card != null)
            {
                t += UnityEngine.Time.deltaTime;
                // SmoothStep eases in and out over CardFlight seconds.
                float k = UnityEngine.Mathf.SmoothStep(0f, 1f, t / CardFlight);
                // The sine term lifts the card in an arc that peaks 0.12 above the straight line
                // halfway through.
                card.localPosition = UnityEngine.Vector3.Lerp(start, target, k)
                    + UnityEngine.Vector3.up * UnityEngine.Mathf.Sin(k * UnityEngine.Mathf.PI) * 0.12f;
                // Each card turns from face down to its target rotation, so face-down cards stay
                // face down.
                card.localRotation = UnityEngine.Quaternion.Slerp(UnityEngine.Quaternion.Euler(0f, 0f, 180f), targetRot, k);
                yield return null;
            }
            if (card == null) yield break;
            card.localPosition = target;
            card.localRotation = targetRot;
        }

        Material CardMaterialFor(byte card, Material proto)
        {
            // The cache is keyed by card code only, so the prototype material of the first use
            // serves every later card with that code.
            if (_cardMaterials.TryGetValue(card, out var m) && m != null) return m;
            m = new Material(proto);
            // The texture holds a 13 by 4 grid; each card shows one cell. Rank picks the column
            // and Suit picks the row, both as fractions of the texture.
            m.mainTextureScale = new UnityEngine.Vector2(1f / 13f, 1f / 4f);
            m.mainTextureOffset = new UnityEngine.Vector2(BlackjackRules.Rank(card) / 13f, BlackjackRules.Suit(card) / 4f);
            _cardMaterials[card] = m;
            return m;
        }

        // ---------------------------------------------------------------
        //  Spielablauf (Master) + Anzeige/Sound (auch Clients)
        // ---------------------------------------------------------------
        void Update()
        {
            // Einsatz- und Zugzeit laufen als Deadline; der Text aendert sich nur, wenn
            // sich die angezeigte Sekunde aendert.
            if (State == TableState.Betting)
            {
                // The countdown rounds up. For example, 4.2 seconds left shows 5, and 0 shows only
                // when time is up.
                float remaining = Mathf.Max(0f, _betsCloseAt - UnityEngine.Time.time);
                int shown = Mathf.CeilToInt(remaining);
                if (shown != _lastShownSeconds)
                {
                    _lastShownSeconds = shown;
                    SetMessage(Localization.Loc.T("screen.betting", shown));
                }
                // Only the master deals; clients wait for the deal message.
                if (remaining <= 0f && BlackjackNet.IsAuthority) MasterDeal();
            }
            else if (State == TableState.Playing && TurnSeat >= 0)
            {
                // The turn timer works the same way for the seat on turn.
                float remaining = Mathf.Max(0f, _turnEndsAt - UnityEngine.Time.time);
                int shown = Mathf.CeilToInt(remaining);
                if (shown != _lastShownSeconds)
                {
                    _lastShownSeconds = shown;
                    SetMessage(Localization.Loc.T("screen.turn", Seats[TurnSeat].Name.ToUpperInvariant(), shown));
                }
                // On timeout the master stands for the seat, using actor -2 to skip the owner
                // check.
                if (remaining <= 0f && !_busy && BlackjackNet.IsAuthority)
                    MasterAction(TurnSeat, -2, PlayerAction.Stand);   // Zeit um
            }
            // Lights and patrons update on every peer. UpdatePatrons returns early on clients
            // after its bookkeeping.
            UpdateLights();
            // A patron failure is caught, so the rest of Update still runs every frame.
            try { UpdatePatrons(); }
            catch (Exception e)
            {
                // Nur einmal melden.
                if (!_patronError)
                    CasinoLog.Error($"[Blackjack/Npc] Tisch {Id}: Patrons fehlerhaft: {e}");
                _patronError = true;
            }
            // Chips, die der Master nie angenommen hat, kommen nach einer Weile von allein zurueck.
            if (_prepaid > 0 && UnityEngine.Time.time - _prepaidSince > PrepaidTimeout)
            { CasinoLog.Warning($"[Blackjack/Chips] Tisch {Id}: Master antwortet nicht - {_prepaid} vorausbezahlte Chips zurueck."); ReleasePrepaid(_prepaid, "keine Antwort"); }

            // Routing waits until the audio group exists, then happens once.
            if (!_audioRouted && BlackjackAudio.SfxGroup != null)
            { BlackjackAudio.Route(Audio); BlackjackAudio.Route(AmbientAudio); _audioRouted = true; }
            var cam = MainCamera.instance != null ? MainCamera.instance.transform : null;
            if (cam != null)
            {
                // Reichweite vom Tischmittelpunkt ueber dem Tuch aus gemessen.
                var tablePoint = transform.TransformPoint(new UnityEngine.Vector3(0f, 0.8f, 0f));
                // Reports whether the camera is within 4.5 units of a point 0.8 above the table
                // origin.
                InteractionRange.Report(Id, (cam.position - tablePoint).sqrMagnitude < 4.5f * 4.5f);
            }
            if (AmbientAudio != null)
            {
                // Die Lockmelodie spielt nur, solange der Tisch frei ist.
                float target = State == TableState.Idle ? AmbientVolume * BlackjackAudio.AttractVolume : 0f;
                // The melody fades in or out at 0.5 volume per second and is silent in every state
                // but Idle.
                AmbientAudio.volume = UnityEngine.Mathf.MoveTowards(AmbientAudio.volume, target, UnityEngine.Time.deltaTime * 0.5f);
            }
        }

        /// <summary>Die Lichtshow des Tisches: Lauflicht, Gewinn-Show oder Flackern beim
        /// Dealer-Natural.</summary>
        void UpdateLights()
        {
            // Without lamps nothing is animated, including the marquee light.
            if (Lights == null || Lights.Length == 0) return;
            _lightClock += UnityEngine.Time.deltaTime;

            // The marquee light's intensity and colour follow the same mode as the lamp chains.
            if (MarqueeLight != null)
            {
                float mul;
                switch (_lightMode)
                {
                    // Win show: pulses between 1.6 and 2.4 times the base, and blends the colour
                    // toward white.
                    case 1: mul = 1.6f + 0.8f * Mathf.Abs(Mathf.Sin(_lightClock * 12f)); break;
                    // Dealer natural: irregular Perlin flicker between 0.6 and 1.1 times the base,
                    // blended toward a purple tint.
                    case 2: mul = 0.6f + 0.5f * Mathf.PerlinNoise(_lightClock * 9f, 0.3f); break;
                    // Normal: a slow swell of plus or minus 8 percent.
                    default: mul = 1f + 0.08f * Mathf.Sin(_lightClock * 3f); break;
                }
                MarqueeLight.intensity = _marqueeLightBase * mul;
                MarqueeLight.color = _lightMode == 1 ? Color.Lerp(_marqueeLightColor, Color.white, 0.5f + 0.5f * Mathf.Sin(_lightClock * 12f))
                    : _lightMode == 2 ? Color.Lerp(_marqueeLightColor, DealerWinLight, 0.6f + 0.4f * Mathf.PerlinNoise(_lightClock * 7f, 0.7f))
                    :                   _marqueeLightColor;
            }

            switch (_lightMode)
            {
                case 1:
                    // Die Show: alle Ketten blinken zugleich.
                    bool all = Mathf.FloorToInt(_lightClock * 8) % 2 == 0;
                    // Blinks at 4 full on-off cycles per second, since the clock times 8 flips the
                    // state twice per cycle.
                    foreach (var r in Lights) r.sharedMaterial = all ? LightBright : LightOff;
                    break;
                case 2:
                    // Dealer-Natural: wildes Flackern ueber alle Ketten.
                    int beat = Mathf.FloorToInt(_lightClock * 14);
                    // Each lamp is on when (beat*31 + j*17) mod 7 is below 3. For example, beat 0
                    // lights lamps 0 and 2 but not lamp 1, since 17 mod 7 is 3.
                    for (int j = 0; j < Lights.Length; j++)
                    {
                        bool on = (beat * 31 + j * 17) % 7 < 3;
                        Lights[j].sharedMaterial = on ? LightOn : LightOff;
                    }
                    break;
                default:
                    // Marquee: jede dritte Lampe leuchtet, die Reihe laeuft - schneller beim Austeilen.
                    float speed = State == TableState.Dealing || State == TableState.DealerTurn ? 18f
                        : State == TableState.Idle ? 5f : 9f;
                    // Every third lamp is lit, and the lit set moves one lamp per step. Speed is
                    // 18 steps per second while dealing or the dealer plays, 5 when idle and 9
                    // otherwise.
                    int step = Mathf.FloorToInt(_lightClock * speed);
                    for (int i = 0; i < Lights.Length; i++)
                        Lights[i].sharedMaterial = (i + step) % 3 == 0 ? LightOn : LightOff;
                    break;
            }
        }

        void Play(UnityEngine.AudioClip clip, float volume = 1f)
        {
            if (Audio == null || clip == null) return;
            // Final volume is the call volume times OneShotVolume times the global blackjack
            // volume. For example, 0.8 gives 0.4 times the global volume.
            Audio.PlayOneShot(clip, volume * OneShotVolume * BlackjackAudio.Volume);
        }

        void PlayFx(UnityEngine.ParticleSystem fx)
        {
            if (fx == null) return;
            try
            {
                // Plays the system and its children. Exceptions are only logged.
                fx.Play(true);
            }
            catch (Exception e)
            {
                CasinoLog.Debug("[Blackjack/Fx] " + fx.name + ": " + e.Message);
            }
        }

        void PlaySparkle(UnityEngine.Color start, UnityEngine.Color end)
        {
            if (FxSparkle == null) return;
            try
            {
                // The start colour is set before playing, so the sparkle uses the given gradient.
                // A failure still plays it with its old colour.
                var main = FxSparkle.main;
                main.startColor = new UnityEngine.ParticleSystem.MinMaxGradient(start, end);
            }
            catch (Exception e) { CasinoLog.Debug("[Blackjack/Fx] Sparkle-Farbe: " + e.Message); }
            PlayFx(FxSparkle);
        }

        /// <summary>
        /// True when any seat has an actor with chips. Dealing and the Idle fallback both rely on
        /// it.
        /// </summary>
        public bool AnySeatOccupied
        {
            get
            {
                foreach (var s in Seats) if (s.Occupied) return true;
                return false;
            }
        }

        /// <summary>
        /// Bets are accepted while Idle, where the first bet opens betting, and while Betting.
        /// </summary>
        public bool BetsOpen { get { return State == TableState.Betting || State == TableState.Idle; } }
    }
}
