/*
 * Runs the cashier's dialog menus, which exchange coins for chips and sell shop items for chips.
 * Each menu builds its option list, and Show appends the current balance before passing it to
 * NpcDialog. Option callbacks lead back into OpenMain, OpenShop, Buy or Bye, so the conversation
 * moves between menus until Bye closes it. A purchase spends chips through Wallet and records the
 * item in Shop. It then asks CasinoNet for the spawn, and the static SpawnItem creates the item as
 * a room object and pushes it.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using PeakCasino.Localization;
using PeakCasino.Net;
using PeakCasino.Npcs;
using UnityEngine;

namespace PeakCasino.Economy
{
    /// <summary>Kassiererin: Coins gegen Chips, Chips gegen Ausruestung - alles ueber Dialoge.</summary>
    public sealed class Cashier : MonoBehaviour, IInteractible
    {
        /// <summary>
        /// Local offset for bought items. TransformPoint turns it into a world position, so the
        /// drop point follows the cashier's position and rotation.
        /// </summary>
        private static readonly Vector3 PayoutLocal = new Vector3(-0.7f, 1.30f, 0.8f);
        /// <summary>
        /// Shop entries per page. The more, previous and back entries are added on top of these.
        /// </summary>
        private const int ShopPageSize = 6;

        public Npcs.NpcBody Attendant;

        /// <summary>
        /// Falls back to the localized cashier name when no attendant body is assigned.
        /// </summary>
        private string SpeakerName =>
            Attendant != null ? Attendant.DisplayName : Loc.T("cashier.name");

        public bool IsInteractible(Character interactor)
        {
            // Only the local player can start a conversation, and only while no NPC dialog is
            // already open.
            if (interactor == null || !interactor.IsLocal || NpcDialog.IsOpen) return false;
            return interactor.data != null && !interactor.data.dead && !interactor.data.fullyPassedOut;
        }

        public void Interact(Character interactor)
        {
            OpenMain(Loc.T("npc.cashier.hello"));
        }

        public string GetInteractionText() => Loc.T("cashier.talk");

        public string GetName() => Attendant != null
            ? $"{Attendant.DisplayName} - {Loc.T("cashier.name")}" : Loc.T("cashier.name");

        /// <summary>
        /// Interaction point 1.4 units up and 0.4 forward in the cashier's local space.
        /// </summary>
        public Vector3 Center() => transform.TransformPoint(new Vector3(0f, 1.4f, 0.4f));

        public Transform GetTransform() => transform;

        public void HoverEnter()
        {
        }

        public void HoverExit()
        {
        }

        private string Balance => Loc.T("cashier.balance", Wallet.Coins, Wallet.Chips);

        /// <summary>
        /// Every menu shows the balance in gold below its text. The balance is read fresh from
        /// Wallet each time.
        /// </summary>
        private void Show(string body, List<NpcDialog.Option> options)
        {
            NpcDialog.Show(Attendant, transform.position, SpeakerName,
                body + "\n\n<color=#ffd24a>" + Balance + "</color>", options);
        }

        public void OpenMain(string body)
        {
            int coins = Wallet.Coins;
            var options = new List<NpcDialog.Option>();
            // With 7 coins the label offers 70 chips. With no coins the entry gets false as its
            // third argument, just like unaffordable shop items.
            options.Add(new NpcDialog.Option(
                coins > 0 ? Loc.T("cashier.exchange", coins, coins * Wallet.ChipsPerCoin) : Loc.T("cashier.exchange.none"),
                Exchange, coins > 0));
            options.Add(new NpcDialog.Option(Loc.T("cashier.shop"), () => OpenShop(0)));
            options.Add(new NpcDialog.Option(Loc.T("cashier.howto"),
                () => OpenMain(Loc.T("npc.cashier.howto", Wallet.ChipsPerCoin))));
            options.Add(new NpcDialog.Option(Loc.T("cashier.bye"), Bye));
            Show(body, options);
        }

        private void OpenShop(int page)
        {
            IReadOnlyList<Shop.Offer> offers = Shop.Offers;
            // With 15 offers this gives ceil(15 / 6) = 3 pages. With no offers it is still 1 page,
            // so the clamp below keeps a valid range.
            int pages = Mathf.Max(1, Mathf.CeilToInt(offers.Count / (float)ShopPageSize));
            // The clamp keeps page numbers from earlier menus in range if the offer list has
            // shrunk since.
            page = Mathf.Clamp(page, 0, pages - 1);
            var options = new List<NpcDialog.Option>();
            // Page 2 covers indices 12 to 17, cut off at the last offer (14 with 15 offers).
            for (int i = page * ShopPageSize; i < offers.Count && i < (page + 1) * ShopPageSize; i++)
            {
                Shop.Offer offer = offers[i];
                bool affordable = Wallet.Chips >= offer.Price;
                string label = Loc.T("cashier.item", offer.DisplayName, offer.Price);
                options.Add(new NpcDialog.Option(
                    affordable ? label : label + "  - " + Loc.T("cashier.poor"),
                    () => Buy(offer, page), affordable));
            }
            if (page < pages - 1) options.Add(new NpcDialog.Option(Loc.T("cashier.more"), () => OpenShop(page + 1)));
            if (page > 0) options.Add(new NpcDialog.Option(Loc.T("cashier.prev"), () => OpenShop(page - 1)));
            options.Add(new NpcDialog.Option(Loc.T("cashier.back"), () => OpenMain(Loc.T("npc.cashier.else"))));
            Show(Loc.T("npc.cashier.shop", page + 1, pages), options);
        }

        private void Exchange()
        {
            // Converts every coin at once and returns 0 when there were none. The main menu is
            // reopened with that count in both cases.
            int chips = Wallet.ExchangeAllCoins();
            if (chips > 0)
            {
                Toast.Show(Loc.T("toast.exchanged", chips));
                CasinoAudio.PlayUi(CasinoAudio.Coin);
                Attendant?.Gesture("PickUp");
            }
            OpenMain(Loc.T("npc.cashier.exchange", chips));
        }

        private void Buy(Shop.Offer offer, int page)
        {
            try
            {
                // Affordability is checked again here because the balance may have changed since
                // the shop page was drawn.
                if (!Wallet.TrySpend(offer.Price))
                {
                    OpenMain(Loc.T("npc.cashier.poor"));
                    return;
                }
                // Recorded so that Shop can remove the item if it is still carried when an island
                // scene loads.
                Shop.RememberPurchase(offer.ItemName);
                Vector3 spawn = transform.TransformPoint(PayoutLocal);
                // Throws the item forward at 1.2 units and upward at 1 unit, in the cashier's
                // facing direction.
                Vector3 push = transform.forward * 1.2f + Vector3.up;
                CasinoNet.RequestItemSpawn(offer.ItemName, spawn, push);

                Toast.Show(Loc.T("toast.bought", offer.DisplayName));
                CasinoAudio.PlayUi(CasinoAudio.Win, 0.6f);
                Attendant?.Gesture("PickUp");
                CasinoLog.Info($"[Cashier] {offer.ItemName} fuer {offer.Price} Chips gekauft (Rest {Wallet.Chips}).");

                // Shows options that lead back to the same shop page instead of the main menu.
                NpcDialog.Show(Attendant, transform.position, SpeakerName,
                    Loc.T("npc.cashier.bought", offer.DisplayName) + "\n\n<color=#ffd24a>" + Balance + "</color>",
                    ShopOptionsAfterBuy(page));
            }
            catch (Exception ex)
            {
                // Any failure during a purchase is only logged. The dialog state stays as it was.
                CasinoLog.Error($"[Cashier] {ex}");
            }
        }

        private List<NpcDialog.Option> ShopOptionsAfterBuy(int page)
        {
            return new List<NpcDialog.Option>
            {
                new NpcDialog.Option(Loc.T("cashier.shop.more"), () => OpenShop(page)),
                new NpcDialog.Option(Loc.T("cashier.back"), () => OpenMain(Loc.T("npc.cashier.else"))),
                new NpcDialog.Option(Loc.T("cashier.bye"), Bye)
            };
        }

        private void Bye()
        {
            NpcDialog.Close();
            // The attendant's farewell line is passed a duration of 3 seconds.
            Attendant?.Say(Loc.T("npc.cashier.bye"), 3f);
        }

        public static void SpawnItem(string itemName, Vector3 position, Vector3 push)
        {
            try
            {
                // Creates the item as a Photon room object with a random yaw between 0 and 360
                // degrees.
                GameObject item = PhotonNetwork.InstantiateItemRoom(
                    itemName, position, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f), true);
                if (item == null)
                {
                    CasinoLog.Warning("[Cashier] Item '" + itemName + "' konnte nicht erzeugt werden.");
                    return;
                }
                var view = item.GetComponent<PhotonView>();
                if (view != null)
                    view.RPC("ApplyForceRPC", RpcTarget.AllBuffered, push, UnityEngine.Random.onUnitSphere * 0.3f);
            }
            catch (Exception e)
            {
                CasinoLog.Error($"[Cashier] Spawn von '{itemName}' fehlgeschlagen: {e}");
            }
        }
    }
}
