// Stand-in for Photon PUN's Photon.Pun.PhotonNetwork as the game uses it (plus the game's item
// spawn into the room); plain: one solo room kept in memory, events handed over at once.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using Zorro.Core;

namespace Photon.Pun
{
    using Player = Photon.Realtime.Player;

    public static class PhotonNetwork
    {
        private static readonly List<IOnEventCallback> EventTargets = new List<IOnEventCallback>();
        private static Room _room;
        private static Player _offlinePlayer = new Player(-1, null, true);

        public static bool InRoom => _room != null;

        /// <summary>The room the client is in; null outside a room.</summary>
        public static Room CurrentRoom => _room;

        /// <summary>Always available: in a room the room's local player, outside one a player with actor number -1.</summary>
        public static Player LocalPlayer => _room != null ? _room.LocalPlayer : _offlinePlayer;

        /// <summary>The room's master client; null outside a room.</summary>
        public static Player MasterClient => _room?.MasterClient;

        public static bool IsMasterClient => _room != null && _room.MasterClientId == _room.LocalActorNumber;

        /// <summary>The room's players sorted by actor number; empty outside a room.</summary>
        public static Player[] PlayerList => _room != null ? _room.PlayerArray : Array.Empty<Player>();

        /// <summary>The room's shared clock, here the engine's simulated clock.</summary>
        public static double Time => UnityEngine.Time.timeAsDouble;

        /// <summary>Host entry: creates and joins a room alone, as the game does for a solo run.
        /// The client becomes master with actor number 1; a room the client is still in is left first.</summary>
        public static void JoinSoloRoom(string nickName)
        {
            LeaveRoom();
            _room = new Room(Guid.NewGuid().ToString());
            _room.AddPlayer(1, nickName, true);
            _room.MasterClientId = 1;
            _offlinePlayer = new Player(-1, nickName, true);
        }

        /// <summary>Leaves the current room; false when the client is in none.</summary>
        public static bool LeaveRoom()
        {
            if (_room == null) return false;
            _room = null;
            return true;
        }

        /// <summary>Registers a target for the room's callbacks; event callbacks receive every raised event.</summary>
        public static void AddCallbackTarget(object target)
        {
            if (target is IOnEventCallback callback && !EventTargets.Contains(callback))
            {
                EventTargets.Add(callback);
            }
        }

        /// <summary>Sends an event to the receivers in the options. Only the local client is here, so it
        /// gets the event (at once, with itself as sender) when the receivers include it. False outside a room.</summary>
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (_room == null) return false;
            if (Reaches(raiseEventOptions ?? new RaiseEventOptions(), _room.LocalActorNumber))
            {
                var data = new EventData { Code = eventCode, CustomData = eventContent, Sender = _room.LocalActorNumber };
                foreach (IOnEventCallback target in EventTargets.ToArray())
                {
                    target.OnEvent(data);
                }
            }
            return true;
        }

        private static bool Reaches(RaiseEventOptions options, int actorNumber)
        {
            if (options.TargetActors != null) return Array.IndexOf(options.TargetActors, actorNumber) >= 0;
            switch (options.Receivers)
            {
                case ReceiverGroup.All: return true;
                case ReceiverGroup.MasterClient: return _room.MasterClientId == actorNumber;
                default: return false;
            }
        }

        /// <summary>Makes an item of the game's item database as an object of the room and returns it
        /// with its PhotonView; null outside a room or for a name the database does not know. The
        /// caller's flag changes nothing in a solo room.</summary>
        public static GameObject InstantiateItemRoom(string prefabName, Vector3 position, Quaternion rotation, bool flag)
        {
            if (_room == null) return null;
            if (!SingletonAsset<ItemDatabase>.Instance.TryGetItemPrefab(prefabName, out Item prefab) || prefab == null) return null;
            GameObject item = UnityEngine.Object.Instantiate(prefab.gameObject, position, rotation);
            if (item.GetComponent<PhotonView>() == null) item.AddComponent<PhotonView>();
            return item;
        }
    }
}
