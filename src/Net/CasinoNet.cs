/*
 * Carries coin-field and item-spawn messages over one custom Photon event code, each as an object
 * array whose first element is a byte kind. Calls that change shared state go to the master
 * client, which alone handles state requests, coin claims and item spawns in OnEvent. It answers
 * with a state broadcast or with a grant sent only to the claiming actor. Outside a room nothing
 * is sent, and IsAuthority reports true, so callers act locally. Register must run once before
 * events arrive, because OnEvent is only called on the registered instance.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using PeakCasino.Economy;
using System;
using UnityEngine;

namespace PeakCasino.Net
{
    /// <summary>
    /// Private Photon event channel for the coin field and for item spawns. The host owns the coin state and grants claims; clients ask it for the state, claim coins through it and have it spawn bought or sold items.
    /// </summary>
    public sealed class CasinoNet : IOnEventCallback
    {
        /// <summary>
        /// Every message shares this code and is told apart by the kind byte at content[0], so both
        /// sides must use the same kind values.
        /// </summary>
        public const byte EventCode = 182;

        private const byte KindCoinState          = 1;
        private const byte KindCoinStateRequest   = 2;
        private const byte KindCoinClaim          = 3;   // client -> host
        private const byte KindCoinGrant          = 4;   // host -> claimant
        private const byte KindItemSpawn          = 5;   // buy/sell item: authority spawns, network syncs

        private static CasinoNet _instance;

        /// <summary>Outside a room the local game counts as authority, so local play keeps working offline.</summary>
        public static bool IsAuthority { get { try { return !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient; } catch { return true; } } }
        public static bool InRoom { get { try { return PhotonNetwork.InRoom; } catch { return false; } } }

        public static void Register()
        {
            // Repeated calls are no-ops once a registration has succeeded.
            if (_instance != null) return;
            _instance = new CasinoNet();
            try
            {
                PhotonNetwork.AddCallbackTarget(_instance);
                CasinoLog.Info("[Net] Photon-Callback registriert.");
            }
            catch (Exception ex)
            {
                CasinoLog.Error("[Net] Registrierung fehlgeschlagen: " + ex.Message);
                // Clearing the instance lets a later Register call try again.
                _instance = null;
            }
        }

        private static void Send(object[] content, ReceiverGroup receivers, int targetActor = 0)
        {
            // Outside a room the send is skipped silently, so callers must handle the offline case
            // themselves.
            if (!InRoom) return;
            try
            {
                // A positive actor number overrides the receiver group; for example, GrantCoin(3,
                // 7) reaches only actor 7.
                var opts = targetActor > 0
                    ? new RaiseEventOptions { TargetActors = new[] { targetActor } }
                    : new RaiseEventOptions { Receivers = receivers };
                PhotonNetwork.RaiseEvent(EventCode, content, opts, SendOptions.SendReliable);
            }
            catch (Exception ex)
            {
                CasinoLog.Warning($"[Net] Senden fehlgeschlagen ({content[0]}): {ex.Message}");
            }
        }

        /// <summary>
        /// With no target the state goes to every other client; with a target it answers one
        /// request.
        /// </summary>
        public static void SendCoinState(bool[] available, int targetActor = 0)
            => Send(new object[] { KindCoinState, available }, ReceiverGroup.Others, targetActor);

        public static void RequestCoinState() => Send(new object[] { KindCoinStateRequest }, ReceiverGroup.MasterClient);
        public static void ClaimCoin(int spot) => Send(new object[] { KindCoinClaim, spot }, ReceiverGroup.MasterClient);
        public static void GrantCoin(int spot, int actor) => Send(new object[] { KindCoinGrant, spot }, ReceiverGroup.Others, targetActor: actor);

        /// <summary>Buy/sell item: the authority in the room spawns it once and Photon syncs the object everywhere (solo: spawn directly).</summary>
        public static void RequestItemSpawn(string itemName, Vector3 position, Vector3 push)
        {
            // The authority spawns directly, so the master never sends a spawn request to itself.
            if (IsAuthority) { Cashier.SpawnItem(itemName, position, push); return; }
            Send(new object[] { KindItemSpawn, itemName, position, push }, ReceiverGroup.MasterClient);
        }

        public void OnEvent(EventData photonEvent)
        {
            if (photonEvent.Code != EventCode) return;
            try
            {
                if (!(photonEvent.CustomData is object[] c) || c.Length == 0) return;
                int sender = photonEvent.Sender;
                // The kind must arrive as a byte; any other type, or a mismatched cast of a field,
                // throws and is logged by the catch below.
                switch ((byte)c[0])
                {
                    case KindCoinState:
                        CoinField.Instance?.ApplyState((bool[])c[1]);
                        break;
                    case KindCoinStateRequest:
                        // Only the master client acts on requests, claims and spawns, so a message
                        // that reaches another client is ignored.
                        if (PhotonNetwork.IsMasterClient) CoinField.Instance?.SendStateTo(sender);
                        break;
                    case KindCoinClaim:
                        if (PhotonNetwork.IsMasterClient) CoinField.Instance?.HandleClaim((int)c[1], sender);
                        break;
                    case KindCoinGrant:
                        // Grants are applied without checking the sender.
                        CoinField.Instance?.ReceiveGrant((int)c[1]);
                        break;
                    case KindItemSpawn:
                        if (PhotonNetwork.IsMasterClient) Cashier.SpawnItem((string)c[1], (Vector3)c[2], (Vector3)c[3]);
                        break;
                }
            }
            catch (Exception ex)
            {
                CasinoLog.Error($"[Net] Ereignis fehlerhaft: {ex}");
            }
        }
    }
}
