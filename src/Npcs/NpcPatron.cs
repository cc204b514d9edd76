/*
 * Describes one patron tied to a table seat and tracks whether he is currently playing. Join and
 * Leave walk the body between the seat and the watch spot, and React turns a round outcome into a
 * gesture or a short speech line. Wants reports whether any living character is near the seat.
 * TablePatrons holds the patrons of each table, numbering each one by its order of addition.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

namespace PeakCasino.Npcs
{
    /// <summary>
    /// A patron at one table: he sits down to play, stands aside to watch, and reacts to the rounds with gestures and short lines.
    /// </summary>
    public sealed class NpcPatron
    {
        public enum Reaction
        {
            Bet,
            Win,
            BigWin,
            Lose,
            Think,
        }

        public int Index;
        public string Name;
        public NpcBody Body;
        /// <summary>
        /// Starts true, so a new patron counts as playing before any Join call.
        /// </summary>
        public bool Playing { get; private set; } = true;
        public int Seed;
        /// <summary>Spot at the table where he plays.</summary>
        public Vector3 SeatPos;
        public float SeatYaw;
        /// <summary>Spot where he stands to watch when not playing.</summary>
        public Vector3 WatchPos;

        /// <summary>Walks to the seat and plays.</summary>
        public void Join()
        {
            // Every action on the body is skipped while no body is attached.
            if (Body == null) return;
            Playing = true;
            Body.WalkTo(SeatPos, SeatYaw, null);
        }

        /// <summary>Leaves the seat and stands by to watch.</summary>
        public void Leave()
        {
            if (Body == null) return;
            Playing = false;
            // He keeps the seat's yaw at the watch spot, so he still faces the same way as when
            // seated.
            Body.WalkTo(WatchPos, SeatYaw, null);
        }

        public void React(Reaction reaction)
        {
            if (Body == null) return;
            switch (reaction)
            {
                case Reaction.Bet:
                    Body.Gesture("PickUp");
                    break;
                case Reaction.Win:
                    Body.Gesture("Victory");
                    break;
                case Reaction.BigWin:
                    Body.Gesture("Victory");
                    // A big win adds a two-second "!!!" line to the same gesture used for a normal
                    // win.
                    Body.Say("!!!", 2f);
                    break;
                case Reaction.Lose:
                    Body.Gesture("Defeat");
                    break;
                case Reaction.Think:
                    Body.Say("...", 1.2f);
                    break;
            }
        }

        /// <summary>True when a living character stands within the radius of his seat.</summary>
        public bool Wants(float radius = 0.9f)
        {
            foreach (var ch in Character.AllCharacters)
            {
                if (ch == null || ch.data == null || ch.data.dead) continue;
                // The height difference is dropped, so only the horizontal distance counts; with
                // the default 0.9, a character 0.8 away sideways at any height matches.
                var d = ch.Center - SeatPos;
                d.y = 0f;
                if (d.sqrMagnitude < radius * radius) return true;
            }
            return false;
        }
    }

    public static class TablePatrons
    {
        private static readonly Dictionary<int, List<NpcPatron>> ByTable = new Dictionary<int, List<NpcPatron>>();

        public static void Clear() { ByTable.Clear(); }

        public static void Add(int tableId, NpcPatron patron)
        {
            if (!ByTable.TryGetValue(tableId, out var list)) ByTable[tableId] = list = new List<NpcPatron>();
            // Index is the patron's position in his table's list: 0 for the first patron added to
            // a table, 1 for the next.
            patron.Index = list.Count;
            list.Add(patron);
        }

        /// <summary>
        /// Unknown tables give an empty list instead of null.
        /// </summary>
        public static IReadOnlyList<NpcPatron> For(int tableId)
            => ByTable.TryGetValue(tableId, out var list) ? list : System.Array.Empty<NpcPatron>();
    }
}
