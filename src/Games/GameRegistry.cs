/*
 * Builds each game the layout describes by picking the matching game type's Spawn method from the
 * game string, then parents the result and records it in one static list that every caller shares.
 * The id comes from the layout index, so the same layout gives the same ids on every run. Clear
 * only empties the list and leaves the spawned objects alone. Spawn never checks for an existing
 * id, so calling it twice for one index records that id twice.
 */
using System.Collections.Generic;
using PeakCasino.Games.Blackjack;
using PeakCasino.Games.Roulette;
using PeakCasino.Games.Slots;
using UnityEngine;

namespace PeakCasino.Games
{
    /// <summary>
    /// Baut die im Layout beschriebenen Spielanlagen und merkt sie sich.
    /// </summary>
    public static class GameRegistry
    {
        /// <summary>Spiel-Id = IdBase + Index im Layout.</summary>
        public const int IdBase = 1000;

        /// <summary>
        /// Only Spawn fills this, and only when a game object was really created. Unknown names,
        /// null results and exceptions leave no entry, so positions in this list can drift from
        /// layout indices.
        /// </summary>
        private static readonly List<Entry> Entries = new List<Entry>();

        public sealed class Entry
        {
            public int Id;
            public string Game;   // "slots" | "jackpot" | "roulette" | "blackjack"
            public int Tier;
            /// <summary>Das erzeugte Anlagen-GameObject.</summary>
            public GameObject Root;
        }

        /// <summary>
        /// A read-only view of the live list, not a copy, so it shows later Spawn and Clear calls.
        /// </summary>
        public static IReadOnlyList<Entry> All => Entries;

        public static void Clear() => Entries.Clear();

        public static void Spawn(string game, int tier, Vector3 position, float yaw, int index, Transform parent)
        {
            // For example, layout index 3 gives id 1003.
            int id = IdBase + index;
            // Only the yaw turns the installation; it always stays upright.
            Quaternion rot = Quaternion.Euler(0f, yaw, 0f);
            try
            {
                GameObject host;
                switch (game)
                {
                    case "slots":
                        host = SlotsGame.Spawn(id, tier, position, rot);
                        break;
                    case "jackpot":
                        // The jackpot machine takes no tier, so the tier passed in is only stored
                        // in the entry.
                        host = SlotsGame.SpawnJackpot(id, position, rot);
                        break;
                    case "roulette":
                        host = RouletteGame.Spawn(id, tier, position, rot);
                        break;
                    case "blackjack":
                        host = BlackjackGame.Spawn(id, tier, position, rot);
                        break;
                    default:
                        // An unknown game name is skipped without a log line and without an entry.
                        return;
                }
                if (host == null) return;
                // Passing true keeps the world position and rotation the game's Spawn set, even if
                // the parent is moved, rotated or scaled.
                host.transform.SetParent(parent, true);
                Entries.Add(new Entry { Id = id, Game = game, Tier = tier, Root = host });
            }
            catch (System.Exception ex)
            {
                // The failure is logged and no entry is added, so the caller can go on with the
                // next layout game.
                CasinoLog.Error($"[Games] {game} #{id} fehlgeschlagen: {ex}");
            }
        }
    }
}
