/*
 * Holds the cashier's shop catalog and removes purchases that the player carries onto the island.
 * Offers is built lazily from the fixed catalog and the game's ItemDatabase. It is cached only
 * after the database could be read, otherwise every access builds it again. RememberPurchase
 * collects bought prefab names. On each scene load, OnSceneLoaded clears them on the title screen,
 * keeps them in the airport, and otherwise starts a coroutine that empties the matching inventory
 * slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using PeakCasino.Localization;
using UnityEngine;
using Zorro.Core;

namespace PeakCasino.Economy
{
    /// <summary>
    /// The cashier's stock: food, grab bags & mobility gear. Prices in CHIPS, where 1 coin
    /// is worth 10 chips.
    /// </summary>
    public static class Shop
    {
        public sealed class Offer
        {
            /// <summary>
            /// Prefab name, used for spawning and for matching inventory slots.
            /// </summary>
            public string ItemName;
            public int Price;
            public string DisplayName;
        }

        /// <summary>
        /// Keys are compared with item gameObject names, ignoring case. Prices are in chips.
        /// </summary>
        static readonly (string item, int price)[] Catalog =
        {
            ("Marshmallow", 20),
            ("Glizzy", 25),
            ("Lollipop", 40),
            ("ScoutCookies", 40),
            ("Airplane Food", 50),
            ("Balloon", 60),
            ("Flare", 60),
            ("Bugle", 80),
            ("Parasol", 80),
            ("Lantern", 100),
            ("BalloonBunch", 200),
            ("Glider", 400),
            ("Jetpack", 600),
            ("Rocketpack", 800),
            ("ScoutCannonItem", 1000),
        };

        static List<Offer> _offers;

        public static IReadOnlyList<Offer> Offers
        {
            get
            {
                if (_offers != null) return _offers;
                var built = new List<Offer>();
                Item[] items = null;
                try
                {
                    // A database that throws is treated like a missing one, so items stays null.
                    ItemDatabase db = SingletonAsset<ItemDatabase>.Instance;
                    if (db != null && db.itemLookup != null)
                    {
                        var list = new List<Item>();
                        foreach (KeyValuePair<ushort, Item> kv in db.itemLookup)
                            if (kv.Value != null) list.Add(kv.Value);
                        items = list.ToArray();
                    }
                }
                catch (Exception e)
                {
                    CasinoLog.Warning("[Shop] ItemDatabase nicht lesbar: " + e.Message);
                }

                foreach (var (item, price) in Catalog)
                {
                    Item match = Find(items, item);
                    // With a readable database, unknown catalog entries are dropped. Without one,
                    // every entry is offered under its catalog key.
                    if (items != null && match == null)
                    {
                        CasinoLog.Warning("[Shop] Item '" + item + "' gibt es nicht - nicht im Angebot.");
                        continue;
                    }
                    string name = null;
                    // Errors from the item's own name lookup are ignored, and the catalog key is
                    // shown instead.
                    try { name = match != null ? match.GetItemName(null) : null; }
                    catch { }
                    built.Add(new Offer
                    {
                        ItemName = item,
                        Price = price,
                        DisplayName = string.IsNullOrEmpty(name) ? item : name
                    });
                }
                // A list built without the database is returned but not cached, so a later call
                // can still pick up real names.
                if (items != null) _offers = built;   // nur abschliessen, wenn die Datenbank da war
                return built;
            }
        }

        static Item Find(Item[] items, string name)
        {
            if (items == null) return null;
            foreach (Item it in items)
                if (it != null && string.Equals(it.gameObject.name, name, StringComparison.OrdinalIgnoreCase))
                    return it;
            return null;
        }

        /// <summary>Prefabs bought this visit - anything still carried when the island loads is removed.</summary>
        static readonly List<string> Purchased = new List<string>();

        public static void RememberPurchase(string itemName)
        {
            // Duplicates are kept, so buying the same item twice allows two carried copies to be
            // removed.
            Purchased.Add(itemName);
        }

        public static void OnSceneLoaded(string scene)
        {
            if (scene == "Title")
            {
                Purchased.Clear();
                return;
            }
            // Removal is skipped in the airport and when nothing was bought.
            if (scene != "Airport" && Purchased.Count > 0)
                Plugin.Instance.StartCoroutine(RemovePurchases());
        }

        static IEnumerator RemovePurchases()
        {
            // Waits up to 40 × 0.5 = 20 seconds for the character and player to exist, then
            // another 2 seconds.
            for (int i = 0; i < 40 && (Character.localCharacter == null || Player.localPlayer == null); i++)
                yield return new WaitForSeconds(0.5f);
            yield return new WaitForSeconds(2f);

            Player player = Player.localPlayer;
            if (player == null) yield break;

            int removed = 0;
            try
            {
                var slots = new List<ItemSlot>(player.itemSlots);
                // The temporary full slot is checked along with the regular slots.
                slots.Add(player.tempFullSlot);
                foreach (ItemSlot slot in slots)
                {
                    if (slot == null || slot.IsEmpty() || slot.prefab == null) continue;
                    string name = slot.prefab.gameObject.name;
                    // Each removed slot uses up one recorded purchase. With one bought lantern and
                    // two carried, only one is emptied.
                    int match = Purchased.FindIndex(p => string.Equals(p, name, StringComparison.OrdinalIgnoreCase));
                    if (match < 0) continue;
                    Purchased.RemoveAt(match);
                    player.EmptySlot(Optionable<byte>.Some(slot.itemSlotID), true);
                    removed++;
                }
                if (removed > 0 && Character.localCharacter != null)
                    Character.localCharacter.refs.items.EquipSlot(Character.localCharacter.refs.items.currentSelectedSlot);
            }
            catch (Exception e)
            {
                CasinoLog.Error($"[Shop] Entfernen der Casino-Items fehlgeschlagen: {e}");
            }

            // The record is cleared even after a failure or a partial match, so earlier purchases
            // are never checked again.
            Purchased.Clear();
            if (removed > 0)
            {
                CasinoLog.Info($"[Shop] {removed} Casino-Item(s) beim Inselstart entfernt.");
                Toast.Show(Loc.T("toast.removed", removed), 4f);
            }
        }
    }
}
