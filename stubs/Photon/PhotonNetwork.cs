// Stand-in for Photon PUN's Photon.Pun.PhotonNetwork as the game uses it (plus the game's item
// spawn into the room); plain: a solo room kept in memory with events handed over at once, or a room
// shared with another player through the relay on 127.0.0.1 (Relay.cs).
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
        private static RelayClient _relay;
        private static RelayServer _server;
        private static int _lastViewId;
        private static readonly Dictionary<int, PhotonView> Views = new Dictionary<int, PhotonView>();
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

        /// <summary>The room's shared clock: in a shared room the relay's (seconds since the room opened),
        /// in a solo room the engine's simulated clock.</summary>
        public static double Time => _relay != null ? _relay.Time : UnityEngine.Time.timeAsDouble;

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

        /// <summary>Host entry: joins the room of the relay on 127.0.0.1:port, first opening that relay
        /// in this process when serve is set (the serving player then joins first, as master). A room
        /// the client is still in is left first. False, with an error logged, when no relay answers.</summary>
        public static bool JoinRelayRoom(int port, string nickName, bool serve)
        {
            LeaveRoom();
            if (serve && _server == null)
            {
                try
                {
                    _server = RelayServer.Open(port);
                }
                catch (System.Net.Sockets.SocketException e)
                {
                    Debug.LogError("The room relay cannot listen on 127.0.0.1:" + port + ": " + e.Message);
                    return false;
                }
            }
            RelayClient relay = RelayClient.Join(port, nickName, TimeSpan.FromSeconds(10));
            if (relay == null)
            {
                Debug.LogError("No room relay answers on 127.0.0.1:" + port + ".");
                return false;
            }
            _relay = relay;
            _room = relay.Room;
            _offlinePlayer = new Player(-1, nickName, true);
            return true;
        }

        /// <summary>Leaves the current room; false when the client is in none.</summary>
        public static bool LeaveRoom()
        {
            if (_room == null) return false;
            _relay?.Close();
            _relay = null;
            _room = null;
            Views.Clear();
            return true;
        }

        /// <summary>Called by the frame loop at the start of each frame: applies what the shared room
        /// sent since the last frame (players joining and leaving, properties, events, items, RPCs).</summary>
        internal static void Dispatch() => _relay?.Dispatch();

        /// <summary>The relay closed the connection: the client is out of the room.</summary>
        internal static void Disconnected(RelayClient relay)
        {
            if (relay != _relay) return;
            LeaveRoom();
            Debug.LogError("The room relay closed the connection; the client left the room.");
        }

        internal static void Deliver(EventData data)
        {
            foreach (IOnEventCallback target in EventTargets.ToArray())
            {
                target.OnEvent(data);
            }
        }

        /// <summary>Sends a property change of a player (actor number) or of the room (0) to the others in a shared room.</summary>
        internal static void SendProperties(Room room, int actor, Hashtable changes)
        {
            if (_relay != null && room == _room) _relay.SendProperties(actor, changes);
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
            if (_relay != null)
            {
                _relay.SendEvent(eventCode, eventContent, raiseEventOptions ?? new RaiseEventOptions());
                return true;
            }
            if (Reaches(raiseEventOptions ?? new RaiseEventOptions(), _room.LocalActorNumber))
            {
                Deliver(new EventData { Code = eventCode, CustomData = eventContent, Sender = _room.LocalActorNumber });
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
        /// with its PhotonView; null outside a room or for a name the database does not know. In a
        /// shared room every other client makes a copy with the same ViewID. The caller's flag
        /// changes nothing here.</summary>
        public static GameObject InstantiateItemRoom(string prefabName, Vector3 position, Quaternion rotation, bool flag)
        {
            if (_room == null) return null;
            GameObject item = MakeItem(prefabName, position, rotation);
            if (item == null || _relay == null) return item;
            PhotonView view = item.GetComponent<PhotonView>();
            view.ViewID = _room.LocalActorNumber * 1000 + ++_lastViewId;
            Views[view.ViewID] = view;
            _relay.SendSpawn(prefabName, position, rotation, view.ViewID);
            return item;
        }

        private static GameObject MakeItem(string prefabName, Vector3 position, Quaternion rotation)
        {
            if (!SingletonAsset<ItemDatabase>.Instance.TryGetItemPrefab(prefabName, out Item prefab) || prefab == null) return null;
            GameObject item = UnityEngine.Object.Instantiate(prefab.gameObject, position, rotation);
            if (item.GetComponent<PhotonView>() == null) item.AddComponent<PhotonView>();
            return item;
        }

        /// <summary>Another client made a room item: the copy here gets the same ViewID.</summary>
        internal static void SpawnCopy(string prefabName, Vector3 position, Quaternion rotation, int viewId)
        {
            GameObject item = MakeItem(prefabName, position, rotation);
            if (item == null)
            {
                Debug.LogError("Room item '" + prefabName + "' is not in the item database.");
                return;
            }
            PhotonView view = item.GetComponent<PhotonView>();
            view.ViewID = viewId;
            Views[viewId] = view;
        }

        /// <summary>Whether an RPC of this view goes through the shared room (a room item's view in a shared room).</summary>
        internal static bool Shares(PhotonView view) => _relay != null && view.ViewID != 0;

        internal static void SendRpc(PhotonView view, string methodName, object[] parameters)
            => _relay.SendRpc(view.ViewID, methodName, parameters);

        /// <summary>An RPC from another client (or via the relay from this one) for the copy with that ViewID.</summary>
        internal static void ReceiveRpc(int viewId, string methodName, object[] parameters)
        {
            if (Views.TryGetValue(viewId, out PhotonView view) && view != null) view.Execute(methodName, parameters);
            else Debug.LogError("RPC '" + methodName + "' for view " + viewId + ", which this client does not have.");
        }
    }
}
