// Stand-in for Photon's Photon.Realtime types (Player, Room, RaiseEventOptions, ReceiverGroup,
// IOnEventCallback) as the game's networking uses them; plain: the room lives in memory (in a shared
// room, a mirror of the relay's room that PhotonNetwork keeps up to date).
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    /// <summary>Receives every event raised in the room (registered with PhotonNetwork.AddCallbackTarget).</summary>
    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }

    public enum ReceiverGroup
    {
        Others = 0,
        All = 1,
        MasterClient = 2
    }

    public class RaiseEventOptions
    {
        /// <summary>Who gets the event when TargetActors is not set.</summary>
        public ReceiverGroup Receivers;

        /// <summary>When set, only these actors get the event (Receivers is then ignored).</summary>
        public int[] TargetActors;
    }

    /// <summary>Options of Photon's web hooks; the stand-in room has none, so it carries no data.</summary>
    public class WebFlags
    {
    }

    /// <summary>A player as the client knows it: actor number in the room, nickname and custom properties.</summary>
    public class Player
    {
        internal Player(int actorNumber, string nickName, bool isLocal)
        {
            ActorNumber = actorNumber;
            NickName = nickName;
            IsLocal = isLocal;
        }

        /// <summary>Number of the player in the room; -1 for the local player outside a room.</summary>
        public int ActorNumber { get; }

        public string NickName { get; }

        public bool IsLocal { get; }

        public Hashtable CustomProperties { get; } = new Hashtable();

        /// <summary>The room the player is in; null for the local player outside a room.</summary>
        internal Room Room { get; set; }

        /// <summary>Merges the given properties into this player's (a null value removes the key).
        /// expectedProperties is not checked (the plug-in passes none). In a shared room the change
        /// applies here at once and reaches the other clients through the relay.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null, WebFlags webFlags = null)
        {
            if (propertiesToSet == null) return false;
            Room.Merge(CustomProperties, propertiesToSet);
            if (Room != null) Photon.Pun.PhotonNetwork.SendProperties(Room, ActorNumber, propertiesToSet);
            return true;
        }
    }

    /// <summary>The room the client is in: its name, players and custom properties, all kept here.</summary>
    public class Room
    {
        private readonly SortedDictionary<int, Player> _players = new SortedDictionary<int, Player>();

        internal Room(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public Hashtable CustomProperties { get; } = new Hashtable();

        /// <summary>Actor number of the current master client.</summary>
        internal int MasterClientId { get; set; }

        /// <summary>Actor number of the player this client plays.</summary>
        internal int LocalActorNumber { get; set; }

        internal Player LocalPlayer => GetPlayer(LocalActorNumber);

        internal Player MasterClient => GetPlayer(MasterClientId);

        internal Player[] PlayerArray => _players.Values.ToArray();

        internal Player AddPlayer(int actorNumber, string nickName, bool isLocal)
        {
            var player = new Player(actorNumber, nickName, isLocal) { Room = this };
            _players[actorNumber] = player;
            if (isLocal) LocalActorNumber = actorNumber;
            return player;
        }

        internal void RemovePlayer(int actorNumber) => _players.Remove(actorNumber);

        /// <summary>The master client is the player with the lowest actor number present.</summary>
        internal void UpdateMaster() => MasterClientId = _players.Count > 0 ? _players.Keys.First() : 0;

        internal Player GetPlayer(int actorNumber) => _players.TryGetValue(actorNumber, out Player p) ? p : null;

        /// <summary>Merges the given properties into the room's (a null value removes the key).
        /// expectedProperties is not checked (the plug-in passes none). In a shared room the change
        /// applies here at once and reaches the other clients through the relay.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null, WebFlags webFlags = null)
        {
            if (propertiesToSet == null) return false;
            Merge(CustomProperties, propertiesToSet);
            Photon.Pun.PhotonNetwork.SendProperties(this, 0, propertiesToSet);
            return true;
        }

        internal static void Merge(Hashtable target, Hashtable changes)
        {
            foreach (KeyValuePair<object, object> kv in changes)
            {
                if (kv.Value == null) target.Remove(kv.Key);
                else target[kv.Key] = kv.Value;
            }
        }
    }
}
