/*
 * Spawns every figure in a freshly built casino under one "Npcs" child of the casino root.
 * Populate resets the running counters, then goes through staff markers, game tables and machines,
 * seating pieces, wander routes and watcher spots in a fixed order. Every figure goes through
 * Make, where the running count picks name, figure and look seed, so the same layout yields the
 * same crowd. Table players are also registered in TablePatrons, and some figures get an extra
 * behaviour component such as a performer, slot patron or wanderer.
 */
using System;
using PeakCasino.Economy;
using PeakCasino.Games;
using PeakCasino.Layout;
using UnityEngine;

namespace PeakCasino.Npcs
{
    /// <summary>
    /// Fills the built casino with figures: staff at their markers, players at the games, guests on the
    /// seating, plus the wanderers and watchers from the layout data.
    /// </summary>
    public static class NpcDirector
    {
        /// <summary>
        /// Number of spawn attempts so far; it drives names, figures and seeds.
        /// </summary>
        private static int _count;
        private static Transform _root;
        /// <summary>
        /// Shared by all seating types, so the every-second and every-third picks run across sofas,
        /// chairs and stools together in child order, not per type.
        /// </summary>
        private static int _seatCounter;

        public static void Populate(Transform casino, CasinoLayoutData data)
        {
            // Resetting the counts makes every build hand out the same names, figures, seeds and
            // seats in the same order. The call order below is part of that.
            _count = 0;
            _seatCounter = 0;
            TablePatrons.Clear();
            // Figures are parented to this separate root, so the casino's own child list, which
            // the loops below iterate, stays unchanged while they spawn.
            _root = new GameObject("Npcs").transform;
            _root.SetParent(casino, false);
            try
            {
                foreach (Transform piece in casino) Staff(piece);
                foreach (var game in GameRegistry.All) Players(game);
                foreach (Transform piece in casino) Guests(piece);
                Wanderers(data);
                Watchers(data);
            }
            catch (Exception e) { CasinoLog.Error($"[Npc] Verteilen fehlgeschlagen: {e}"); }
            CasinoLog.Info($"[Npc] {_count} NPCs im Casino.");
        }

        private static readonly string[] Names =
        {
            "Maggie", "Sam", "Lou", "Vito", "Rosa", "Ike", "Dolores", "Frankie", "Mei", "Otto",
            "Priya", "Hank", "Ines", "Juno", "Kofi", "Lena", "Marco", "Nia", "Oskar", "Pearl",
            "Quinn", "Ravi", "Sofia", "Tariq", "Uma", "Vince", "Wanda", "Yuki", "Zeke", "Amara",
            "Bruno", "Celia", "Dmitri", "Esme", "Femi", "Greta", "Hugo", "Ilse", "Jamal", "Kiri",
            "Lars", "Mina", "Noor", "Olga", "Pablo", "Rina", "Sven", "Tess", "Ulli", "Vera",
            "Wes", "Xena", "Yara", "Zola", "Bea", "Cyrus",
        };

        /// <summary>
        /// The 56 names wrap, so the 57th figure is named Maggie again.
        /// </summary>
        private static string NextName() => Names[_count % Names.Length];

        private static NpcBody Make(string role, string[] figures, Vector3 pos, float yaw, int lines, bool tintClothes = true)
        {
            // Seed and figure both derive from the running count, so neighbours differ.
            var seed = 1000 + _count * 31;
            // The count chooses the figure: for the two-element bartender list at count 2,
            // (14+3)%2 = 1 picks Suit_Female, with seed 1062.
            var npc = NpcBody.Spawn(figures[(_count * 7 + 3) % figures.Length], NextName(), seed, tintClothes, pos, yaw, _root);
            // The count advances even when spawning fails, so one missing figure does not shift
            // the names and seeds of the rest.
            _count++;
            if (npc == null) return null;
            var talk = npc.gameObject.AddComponent<NpcTalk>();
            talk.Role = role;
            talk.LineCount = lines;
            return npc;
        }

        /// <summary>
        /// Depth-first search that checks t itself first and returns the first match found.
        /// </summary>
        private static Transform Find(Transform t, string name)
        {
            if (t.name == name) return t;
            foreach (Transform child in t)
            {
                var hit = Find(child, name);
                if (hit != null) return hit;
            }
            return null;
        }

        private static float Yaw(Transform t) => t.rotation.eulerAngles.y;

        private static void Staff(Transform piece)
        {
            switch (piece.name)
            {
                case "CashierCage":
                {
                    var cashier = piece.GetComponent<Cashier>();
                    foreach (var wanted in new[] { "Staff_0", "Staff_1" })
                    {
                        var marker = Find(piece, wanted);
                        if (marker == null) continue;
                        var npc = Make("cashier", NpcLook.Staff, marker.position, Yaw(marker), 4, tintClothes: false);
                        if (npc == null || cashier == null) continue;
                        // Only the first cashier spawned becomes the cage's attendant, but both
                        // are linked to the desk for their talk.
                        if (cashier.Attendant == null) cashier.Attendant = npc;
                        npc.GetComponent<NpcTalk>().Desk = cashier;
                    }
                    break;
                }
                case "BarCounter":
                {
                    var bartender = Find(piece, "Staff_0");
                    if (bartender != null)
                        Make("bartender", new[] { "Chef_Male", "Suit_Female" }, bartender.position, Yaw(bartender), 4, tintClothes: false);
                    break;
                }
                case "Stage":
                {
                    if (Find(piece, "Performer_0") is { } marker)
                    {
                        var npc = Make("performer", new[] { "Kimono_Female", "Suit_Female" }, marker.position, Yaw(marker), 4, tintClothes: false);
                        if (npc != null)
                            npc.gameObject.AddComponent<NpcPerformer>().Setup(piece, marker);
                    }
                    break;
                }
                case "CasinoPortal":
                {
                    // One bouncer either side of the entrance, facing the way the portal faces.
                    var outside = Yaw(piece);
                    // TransformPoint places the bouncers in the portal's local space, so its
                    // rotation and scale carry over to the 1.35 and 0.9 offsets.
                    foreach (var x in new[] { -1.35f, 1.35f })
                        Make("bouncer", NpcLook.Staff, piece.TransformPoint(new Vector3(x, 0f, 0.9f)), outside, 4, tintClothes: false);
                    break;
                }
            }
        }

        private static void Players(GameRegistry.Entry game)
        {
            var root = game.Root.transform;
            if (game.Game == "jackpot") return; // the pot itself has no one sat in front of it

            if (game.Game == "slots")
            {
                // A third of the machines get a player.
                if ((game.Id - GameRegistry.IdBase) % 3 != 0) return;
                var facing = root.forward;
                facing.y = 0f;
                var pos = root.position + facing.normalized * 0.75f;
                // Standing 0.75 in front of the machine and turned 180 degrees, the player faces
                // it.
                var npc = Make("slots", NpcLook.Guests, pos, Yaw(root) + 180f, 4);
                if (npc == null) return;
                npc.gameObject.AddComponent<SlotPatron>().Setup(game.Id, root, pos);
                return;
            }

            if (Find(root, "Dealer") is { } dealer)
                Make("dealer", NpcLook.Staff, dealer.position, Yaw(dealer), 4, tintClothes: false);
            // Two player seats per table read as a full table.
            var seats = game.Game == "blackjack" ? new[] { "Seat_1", "Seat_3" } : new[] { "Seat_0", "Seat_2" };
            foreach (var wanted in seats)
            {
                var marker = Find(root, wanted);
                if (marker == null) continue;
                var yaw = Yaw(marker);
                // Points from the seat backwards, away from the table the seat faces.
                var toward = Quaternion.Euler(0f, yaw, 0f) * Vector3.back;
                var npc = Make(game.Game == "blackjack" ? "blackjack" : "roulette", NpcLook.Guests, marker.position, yaw, 4);
                if (npc == null) continue;
                TablePatrons.Add(game.Id, new NpcPatron
                {
                    Name = npc.DisplayName,
                    Body = npc,
                    Seed = 7 + game.Id * 13 + _count,
                    SeatPos = marker.position,
                    SeatYaw = yaw,
                    WatchPos = marker.position + toward * 1.3f + Quaternion.Euler(0f, yaw, 0f) * Vector3.right * 0.4f,
                });
            }
        }

        private static void Guests(Transform piece)
        {
            switch (piece.name)
            {
                case "LoungeSofa":
                {
                    // Every second lounge seat is occupied.
                    if (Find(piece, "Seat_0") is not { } pad) break;
                    // The counter only advances for sofas that have a Seat_0 marker, while stools
                    // advance it unconditionally.
                    if (_seatCounter++ % 2 != 0) break;
                    var npc = Make("guest", NpcLook.Guests, piece.position, Yaw(pad), 6);
                    // SitAt moves the figure to the pad's x and z at the sofa's floor height and
                    // lifts it by 0.51 − 0.44 = 0.07.
                    npc?.SitAt(new Vector3(pad.position.x, piece.position.y, pad.position.z), Yaw(pad), 0.51f);
                    break;
                }
                case "LoungeChair":
                {
                    var pad = Find(piece, "Seat_0");
                    if (pad == null || _seatCounter++ % 2 != 0) break;
                    Make("guest", NpcLook.Guests, piece.position, Yaw(pad), 6)?.SitAt(new Vector3(pad.position.x, piece.position.y, pad.position.z), Yaw(pad), 0.51f);
                    break;
                }
                case "BarStool":
                {
                    // Every third stool only.
                    if (_seatCounter++ % 3 != 0) break;
                    // Stools sit higher: 0.78 lifts the body by 0.34, facing opposite the stool's
                    // own yaw.
                    Make("guest", NpcLook.Guests, piece.position, Yaw(piece) + 180f, 6)?.SitAt(piece.position, Yaw(piece) + 180f, 0.78f);
                    break;
                }
            }
        }

        private static void Wanderers(CasinoLayoutData data)
        {
            // Walkers on one route start spread evenly along it.
            foreach (var route in data.Wander)
                for (var i = 0; i < route.Count; i++)
                    Make("guest", NpcLook.Guests, route.Path[0], 0f, 6)?
                        .gameObject.AddComponent<NpcWanderer>().Setup(route.Path, (float)i / route.Count);
        }

        private static void Watchers(CasinoLayoutData data)
        {
            // Watchers get no extra component; they stand at their fixed spot and only talk.
            foreach (var w in data.Watchers)
                Make("guest", NpcLook.Guests, w.Pos, w.Yaw, 6);
        }
    }
}
