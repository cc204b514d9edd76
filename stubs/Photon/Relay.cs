// Stand-in for Photon's room servers and wire format (the game's networking) as two players on one
// machine need them; plain: one process serves a room relay over TCP on 127.0.0.1, every player
// (the serving one included) joins it as a client and keeps a mirror of the room.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    /// <summary>
    /// Messages on the wire: a frame is a 4-byte length, then a type byte and its body. From a
    /// client: Hello(nick), Props(actor or 0 for the room, table), Event(code, receivers, targets,
    /// content), Spawn(prefab, position, rotation, view id), Rpc(view id, method, args).
    /// From the relay: Welcome(actor, room name, clock, players, room properties), Joined(actor,
    /// nick), Left(actor), and the client messages forwarded with the sender's actor after the type.
    /// </summary>
    internal static class Wire
    {
        /// <summary>
        /// These message types and their layouts belong to this relay alone and are not Photon's
        /// protocol.
        /// </summary>
        public const byte Hello = 1, Props = 2, Event = 3, Spawn = 4, Rpc = 5, Welcome = 10, Joined = 11, Left = 12;

        private const byte TNull = 0, TByte = 1, TInt = 2, TBool = 3, TString = 4, TFloat = 5, TVector3 = 6,
            TBoolArray = 7, TObjectArray = 8, THashtable = 9;

        public static byte[] Build(byte type, Action<BinaryWriter> body)
        {
            var buffer = new MemoryStream();
            using (var w = new BinaryWriter(buffer))
            {
                w.Write(type);
                body?.Invoke(w);
            }
            return buffer.ToArray();
        }

        /// <summary>A forwarded copy of a client message: its type, the sender, then the client's body.</summary>
        public static byte[] Forward(byte[] message, int sender)
        {
            var copy = new byte[message.Length + 4];
            copy[0] = message[0];
            BitConverter.TryWriteBytes(copy.AsSpan(1, 4), sender);
            Array.Copy(message, 1, copy, 5, message.Length - 1);
            return copy;
        }

        public static void WriteFrame(Stream stream, byte[] message)
        {
            var frame = new byte[message.Length + 4];
            BitConverter.TryWriteBytes(frame.AsSpan(0, 4), message.Length);
            message.CopyTo(frame, 4);
            stream.Write(frame, 0, frame.Length);
        }

        /// <summary>The next message, or null when the other side closed the connection.</summary>
        public static byte[] ReadFrame(Stream stream)
        {
            var head = new byte[4];
            if (!Fill(stream, head)) return null;
            var message = new byte[BitConverter.ToInt32(head, 0)];
            return Fill(stream, message) ? message : null;
        }

        private static bool Fill(Stream stream, byte[] into)
        {
            try
            {
                stream.ReadExactly(into, 0, into.Length);
                return true;
            }
            catch (Exception e) when (e is EndOfStreamException or IOException or ObjectDisposedException)
            {
                return false;
            }
        }

        /// <summary>Writes a payload value of a type the plug-in sends; any other type is refused, as Photon does.</summary>
        public static void Write(BinaryWriter w, object value)
        {
            switch (value)
            {
                case null: w.Write(TNull); break;
                case byte b: w.Write(TByte); w.Write(b); break;
                case int i: w.Write(TInt); w.Write(i); break;
                case bool b: w.Write(TBool); w.Write(b); break;
                case string s: w.Write(TString); w.Write(s); break;
                case float f: w.Write(TFloat); w.Write(f); break;
                case Vector3 v: w.Write(TVector3); WriteVector(w, v); break;
                case bool[] flags:
                    w.Write(TBoolArray);
                    w.Write(flags.Length);
                    foreach (bool flag in flags) w.Write(flag);
                    break;
                case object[] items:
                    w.Write(TObjectArray);
                    w.Write(items.Length);
                    foreach (object item in items) Write(w, item);
                    break;
                case Hashtable table: w.Write(THashtable); WriteTable(w, table); break;
                // Photon itself serializes more types than these, such as long, double, short and
                // typed arrays like int[] or string[], which this stub refuses.
                default: throw new ArgumentException("Photon cannot serialize a value of type " + value.GetType().FullName + ".");
            }
        }

        public static object Read(BinaryReader r)
        {
            byte tag = r.ReadByte();
            switch (tag)
            {
                case TNull: return null;
                case TByte: return r.ReadByte();
                case TInt: return r.ReadInt32();
                case TBool: return r.ReadBoolean();
                case TString: return r.ReadString();
                case TFloat: return r.ReadSingle();
                case TVector3: return ReadVector(r);
                case TBoolArray:
                    var flags = new bool[r.ReadInt32()];
                    for (int i = 0; i < flags.Length; i++) flags[i] = r.ReadBoolean();
                    return flags;
                case TObjectArray:
                    var items = new object[r.ReadInt32()];
                    for (int i = 0; i < items.Length; i++) items[i] = Read(r);
                    return items;
                case THashtable: return ReadTable(r);
                default: throw new InvalidDataException("Unknown type tag " + tag + " on the wire.");
            }
        }

        public static void WriteTable(BinaryWriter w, Hashtable table)
        {
            w.Write(table.Count);
            foreach (KeyValuePair<object, object> kv in table)
            {
                Write(w, kv.Key);
                Write(w, kv.Value);
            }
        }

        public static Hashtable ReadTable(BinaryReader r)
        {
            var table = new Hashtable();
            int count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                object key = Read(r);
                table[key] = Read(r);
            }
            return table;
        }

        public static void WriteVector(BinaryWriter w, Vector3 v)
        {
            w.Write(v.x);
            w.Write(v.y);
            w.Write(v.z);
        }

        public static Vector3 ReadVector(BinaryReader r) => new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
    }

    /// <summary>
    /// The room's server: accepts players on 127.0.0.1, numbers them in join order, keeps the room's
    /// clock and properties, forwards what they send (one lock, so every player gets messages in
    /// the same order) and keeps room objects and buffered RPCs for players who join later.
    /// </summary>
    internal sealed class RelayServer
    {
        private sealed class Peer
        {
            public int Actor;
            public string NickName;
            public Hashtable Properties = new Hashtable();
            public NetworkStream Stream;
        }

        private readonly object _gate = new object();
        private readonly TcpListener _listener;
        private readonly SortedDictionary<int, Peer> _peers = new SortedDictionary<int, Peer>();
        private readonly Hashtable _roomProperties = new Hashtable();
        private readonly List<byte[]> _buffered = new List<byte[]>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly string _roomName = Guid.NewGuid().ToString();
        private int _lastActor;

        private RelayServer(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public static RelayServer Open(int port)
        {
            var server = new RelayServer(port);
            server._listener.Start();
            new Thread(server.Accept) { IsBackground = true, Name = "Room relay" }.Start();
            return server;
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                client.NoDelay = true;
                new Thread(() => Serve(client)) { IsBackground = true, Name = "Room relay peer" }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            byte[] hello = Wire.ReadFrame(stream);
            if (hello == null || hello[0] != Wire.Hello)
            {
                client.Close();
                return;
            }
            var peer = new Peer { NickName = new BinaryReader(new MemoryStream(hello, 1, hello.Length - 1)).ReadString(), Stream = stream };
            lock (_gate)
            {
                // Actor numbers start at 1 and rise in join order. Unlike a Photon room, no player
                // limit such as MaxPlayers is enforced, and no two peers can get the same number.
                peer.Actor = ++_lastActor;
                _peers.Add(peer.Actor, peer);
                Send(peer, Wire.Build(Wire.Welcome, w =>
                {
                    w.Write(peer.Actor);
                    w.Write(_roomName);
                    w.Write(_clock.Elapsed.TotalSeconds);
                    w.Write(_peers.Count);
                    foreach (Peer p in _peers.Values)
                    {
                        w.Write(p.Actor);
                        w.Write(p.NickName);
                        Wire.WriteTable(w, p.Properties);
                    }
                    Wire.WriteTable(w, _roomProperties);
                }));
                // Replaying _buffered lets a late joiner rebuild every spawn and RPC in the order
                // the room saw them, after the Welcome has given it the player list.
                foreach (byte[] message in _buffered) Send(peer, message);
                byte[] joined = Wire.Build(Wire.Joined, w => { w.Write(peer.Actor); w.Write(peer.NickName); });
                foreach (Peer other in _peers.Values)
                    if (other != peer) Send(other, joined);
            }
            byte[] frame;
            while ((frame = Wire.ReadFrame(stream)) != null) Route(peer, frame);
            lock (_gate)
            {
                // Photon, by default, drops a leaving player's buffered RPCs and instantiated
                // objects from the room cache. This relay keeps everything in _buffered, so later
                // joiners still get them.
                _peers.Remove(peer.Actor);
                byte[] left = Wire.Build(Wire.Left, w => w.Write(peer.Actor));
                foreach (Peer other in _peers.Values) Send(other, left);
            }
            client.Close();
        }

        private void Route(Peer from, byte[] message)
        {
            lock (_gate)
            {
                var r = new BinaryReader(new MemoryStream(message, 1, message.Length - 1));
                byte[] forward = Wire.Forward(message, from.Actor);
                IEnumerable<Peer> others = _peers.Values.Where(p => p != from);
                // The master is the lowest actor number still connected, because _peers is sorted
                // by actor.
                Peer master = _peers.Values.First();
                switch (message[0])
                {
                    case Wire.Props:
                        int actor = r.ReadInt32();
                        Hashtable target = actor == 0 ? _roomProperties : _peers.TryGetValue(actor, out Peer owner) ? owner.Properties : null;
                        if (target != null) Room.Merge(target, Wire.ReadTable(r));
                        foreach (Peer p in others) Send(p, forward);
                        break;
                    case Wire.Event:
                        // The event code is skipped because the relay forwards the message
                        // unchanged. RaiseEventOptions caching and interest groups are never sent,
                        // so unlike Photon no event is kept for later joiners.
                        r.ReadByte();
                        var receivers = (ReceiverGroup)r.ReadByte();
                        int count = r.ReadInt32();
                        var targets = new int[Math.Max(0, count)];
                        for (int i = 0; i < targets.Length; i++) targets[i] = r.ReadInt32();
                        // A non-negative count means TargetActors was set, and then it overrides
                        // Receivers. A count of -1 falls back to the receiver group, where All
                        // also sends the event back to its sender.
                        IEnumerable<Peer> to = count >= 0 ? _peers.Values.Where(p => targets.Contains(p.Actor))
                            : receivers == ReceiverGroup.All ? _peers.Values
                            : receivers == ReceiverGroup.MasterClient ? new[] { master }
                            : others;
                        foreach (Peer p in to.ToList()) Send(p, forward);
                        break;
                    case Wire.Spawn:
                        _buffered.Add(forward);
                        foreach (Peer p in others) Send(p, forward);
                        break;
                    case Wire.Rpc:
                        // Every RPC is AllBuffered: the sender ran it already.
                        _buffered.Add(forward);
                        foreach (Peer p in others) Send(p, forward);
                        break;
                }
            }
        }

        /// <summary>Writes to one player; a player whose connection broke is dropped by its own reader.</summary>
        private static void Send(Peer peer, byte[] message)
        {
            try { Wire.WriteFrame(peer.Stream, message); }
            catch (Exception e) when (e is IOException or ObjectDisposedException) { }
        }
    }

    /// <summary>
    /// One player's connection to the relay and its mirror of the room. Messages are read on a
    /// network thread and queued; the game thread applies them in PhotonNetwork.Dispatch.
    /// </summary>
    internal sealed class RelayClient
    {
        private readonly TcpClient _tcp;
        private readonly NetworkStream _stream;
        private readonly object _sendLock = new object();
        private readonly ConcurrentQueue<Action> _inbox = new ConcurrentQueue<Action>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private double _clockOffset;
        private volatile bool _closed;

        public Room Room { get; private set; }

        private RelayClient(TcpClient tcp)
        {
            _tcp = tcp;
            _tcp.NoDelay = true;
            _stream = tcp.GetStream();
        }

        /// <summary>Connects to the relay on 127.0.0.1 (trying again until the patience runs out) and
        /// joins its room; null when no relay answers.</summary>
        public static RelayClient Join(int port, string nickName, TimeSpan patience)
        {
            var waited = Stopwatch.StartNew();
            while (true)
            {
                var tcp = new TcpClient();
                try
                {
                    tcp.Connect(IPAddress.Loopback, port);
                    var client = new RelayClient(tcp);
                    if (client.Welcome(nickName)) return client;
                    tcp.Close();
                    return null;
                }
                catch (SocketException)
                {
                    tcp.Close();
                    if (waited.Elapsed > patience) return null;
                    Thread.Sleep(100);
                }
            }
        }

        private bool Welcome(string nickName)
        {
            // Unlike Photon's millisecond server timestamp, which wraps and is refreshed by pings,
            // the offset here is estimated once from this single round trip and never corrected.
            double sent = _clock.Elapsed.TotalSeconds;
            Send(Wire.Build(Wire.Hello, w => w.Write(nickName ?? "")));
            byte[] welcome = Wire.ReadFrame(_stream);
            if (welcome == null || welcome[0] != Wire.Welcome) return false;
            double received = _clock.Elapsed.TotalSeconds;
            var r = new BinaryReader(new MemoryStream(welcome, 1, welcome.Length - 1));
            int local = r.ReadInt32();
            Room = new Room(r.ReadString());
            // The room's clock was read halfway between asking and hearing back.
            _clockOffset = r.ReadDouble() - (sent + received) / 2;
            int players = r.ReadInt32();
            for (int i = 0; i < players; i++)
            {
                int actor = r.ReadInt32();
                Photon.Realtime.Player player = Room.AddPlayer(actor, r.ReadString(), actor == local);
                Room.Merge(player.CustomProperties, Wire.ReadTable(r));
            }
            Room.Merge(Room.CustomProperties, Wire.ReadTable(r));
            Room.UpdateMaster();
            new Thread(Receive) { IsBackground = true, Name = "Room client" }.Start();
            return true;
        }

        /// <summary>Seconds since the room opened, on the relay's clock.</summary>
        public double Time => _clockOffset + _clock.Elapsed.TotalSeconds;

        public void Send(byte[] message)
        {
            lock (_sendLock)
            {
                try { Wire.WriteFrame(_stream, message); }
                catch (Exception e) when (e is IOException or ObjectDisposedException) { }
            }
        }

        public void SendProperties(int actor, Hashtable changes)
            => Send(Wire.Build(Wire.Props, w => { w.Write(actor); Wire.WriteTable(w, changes); }));

        public void SendEvent(byte code, object content, RaiseEventOptions options)
            => Send(Wire.Build(Wire.Event, w =>
            {
                w.Write(code);
                w.Write((byte)options.Receivers);
                w.Write(options.TargetActors?.Length ?? -1);
                foreach (int actor in options.TargetActors ?? Array.Empty<int>()) w.Write(actor);
                Wire.Write(w, content);
            }));

        /// <summary>
        /// Unlike PhotonNetwork.Instantiate, no instantiation data or group travels with a spawn,
        /// only the prefab name, pose and view id.
        /// </summary>
        public void SendSpawn(string prefabName, Vector3 position, Quaternion rotation, int viewId)
            => Send(Wire.Build(Wire.Spawn, w =>
            {
                w.Write(prefabName);
                Wire.WriteVector(w, position);
                w.Write(rotation.x);
                w.Write(rotation.y);
                w.Write(rotation.z);
                w.Write(rotation.w);
                w.Write(viewId);
            }));

        public void SendRpc(int viewId, string methodName, object[] parameters)
            => Send(Wire.Build(Wire.Rpc, w =>
            {
                w.Write(viewId);
                w.Write(methodName);
                Wire.Write(w, parameters);
            }));

        /// <summary>Applies what arrived since the last frame, in arrival order (game thread).</summary>
        public void Dispatch()
        {
            while (!_closed && _inbox.TryDequeue(out Action apply))
            {
                try { apply(); }
                catch (Exception e) { UnityEngine.Debug.LogError("Room message failed: " + e); }
            }
        }

        public void Close()
        {
            _closed = true;
            _tcp.Close();
        }

        private void Receive()
        {
            byte[] message;
            while ((message = Wire.ReadFrame(_stream)) != null)
            {
                var r = new BinaryReader(new MemoryStream(message, 1, message.Length - 1));
                _inbox.Enqueue(Parse(message[0], r));
            }
            if (!_closed) _inbox.Enqueue(() => PhotonNetwork.Disconnected(this));
        }

        /// <summary>Reads a message on the network thread into what the game thread does with it.</summary>
        private Action Parse(byte type, BinaryReader r)
        {
            switch (type)
            {
                case Wire.Joined:
                {
                    int actor = r.ReadInt32();
                    string nick = r.ReadString();
                    return () => { Room.AddPlayer(actor, nick, false); Room.UpdateMaster(); };
                }
                case Wire.Left:
                {
                    int actor = r.ReadInt32();
                    return () => { Room.RemovePlayer(actor); Room.UpdateMaster(); };
                }
                case Wire.Props:
                {
                    // Forwarded messages carry the sender's actor first, so each case skips or
                    // reads it before the body that the client wrote.
                    r.ReadInt32();
                    int actor = r.ReadInt32();
                    Hashtable changes = Wire.ReadTable(r);
                    return () =>
                    {
                        Hashtable target = actor == 0 ? Room.CustomProperties : Room.GetPlayer(actor)?.CustomProperties;
                        if (target != null) Room.Merge(target, changes);
                    };
                }
                case Wire.Event:
                {
                    int sender = r.ReadInt32();
                    byte code = r.ReadByte();
                    r.ReadByte();
                    int count = r.ReadInt32();
                    for (int i = 0; i < count; i++) r.ReadInt32();
                    object content = Wire.Read(r);
                    return () => PhotonNetwork.Deliver(new EventData { Code = code, CustomData = content, Sender = sender });
                }
                case Wire.Spawn:
                {
                    r.ReadInt32();
                    string prefabName = r.ReadString();
                    Vector3 position = Wire.ReadVector(r);
                    var rotation = new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                    int viewId = r.ReadInt32();
                    return () => PhotonNetwork.SpawnCopy(prefabName, position, rotation, viewId);
                }
                case Wire.Rpc:
                {
                    r.ReadInt32();
                    int viewId = r.ReadInt32();
                    string methodName = r.ReadString();
                    object[] parameters = Wire.Read(r) as object[] ?? Array.Empty<object>();
                    return () => PhotonNetwork.ReceiveRpc(viewId, methodName, parameters);
                }
                default:
                    return () => UnityEngine.Debug.LogError("Unknown room message " + type + ".");
            }
        }
    }
}
