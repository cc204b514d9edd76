// Stand-in for Photon's ExitGames.Client.Photon types (Hashtable, EventData, SendOptions) as the game's
// networking uses them; plain: a solo room hands events over in memory, a shared room sends them through
// the relay's own wire format (Relay.cs).
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's property table: a dictionary whose indexer reads null for a missing key.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get => TryGetValue(key, out object value) ? value : null;
            set => base[key] = value;
        }
    }

    /// <summary>An event as it reaches an IOnEventCallback target.</summary>
    public class EventData
    {
        public byte Code;

        public object CustomData { get; internal set; }

        /// <summary>Actor number of the player who raised the event.</summary>
        public int Sender { get; internal set; }
    }

    /// <summary>How an event travels; a solo room delivers everything at once and the relay delivers
    /// everything reliably and in order, so it carries no data.</summary>
    public struct SendOptions
    {
        public static readonly SendOptions SendReliable;
    }
}
