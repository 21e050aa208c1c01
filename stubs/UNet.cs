// Stand-in for Unity's UNET (UnityEngine.Networking with .NetworkSystem, .Match and .Types) and its
// matchmaker and relay servers: one process-wide matchmaker that every device reaches; a message is
// serialized by its sender and handled in the receiving device's next frame. Not Unity's code.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong { }

    public enum NodeID : ushort { }
}

namespace UnityEngine.Networking.NetworkSystem
{
    public class IntegerMessage : MessageBase
    {
        public int value;

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((uint)value);
        }

        public override void Deserialize(NetworkReader reader)
        {
            value = (int)reader.ReadPackedUInt32();
        }
    }
}

namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    public class MsgType
    {
        public const short Highest = 100;
    }

    /// <summary>Unsigned ints go 7 bits a byte, low bits first; floats as 4 little-endian bytes.</summary>
    public class NetworkWriter
    {
        private readonly MemoryStream _stream = new MemoryStream();

        /// <summary>
        /// Unity's UNET packs a uint with a first-byte range scheme, so these bytes do not match
        /// Unity's. Here 300 becomes 0xAC 0x02: the low 7 bits with the high bit set, then 300
        /// &gt;&gt; 7 = 2.
        /// </summary>
        public void WritePackedUInt32(uint value)
        {
            for (; value >= 0x80; value >>= 7)
            {
                _stream.WriteByte((byte)(value | 0x80));
            }
            _stream.WriteByte((byte)value);
        }

        public void Write(float value)
        {
            byte[] bytes = new byte[4];
            BinaryPrimitives.WriteSingleLittleEndian(bytes, value);
            _stream.Write(bytes, 0, 4);
        }

        public void WriteBytesFull(byte[] buffer)
        {
            buffer = buffer ?? new byte[0];
            WritePackedUInt32((uint)buffer.Length);
            _stream.Write(buffer, 0, buffer.Length);
        }

        public byte[] ToArray()
        {
            return _stream.ToArray();
        }
    }

    public class NetworkReader
    {
        private readonly byte[] _buffer;
        private int _position;

        public NetworkReader(byte[] buffer)
        {
            _buffer = buffer;
        }

        public uint ReadPackedUInt32()
        {
            uint value = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = _buffer[_position++];
                value |= (uint)(b & 0x7F) << shift;
                if (b < 0x80)
                {
                    return value;
                }
            }
        }

        public float ReadSingle()
        {
            float value = BinaryPrimitives.ReadSingleLittleEndian(new ReadOnlySpan<byte>(_buffer, _position, 4));
            _position += 4;
            return value;
        }

        public byte[] ReadBytesAndSize()
        {
            int size = (int)ReadPackedUInt32();
            byte[] bytes = new ReadOnlySpan<byte>(_buffer, _position, size).ToArray();
            _position += size;
            return bytes;
        }
    }

    public class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { }

        public virtual void Deserialize(NetworkReader reader) { }
    }

    public class NetworkMessage
    {
        public NetworkConnection conn;
        public NetworkReader reader;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            TMsg message = new TMsg();
            message.Deserialize(reader);
            return message;
        }
    }

    /// <summary>One end of a link; Peer is the device at the other end, Client the client it serves.</summary>
    public class NetworkConnection
    {
        public int connectionId;
        internal Device Peer;
        internal NetworkClient Client;
    }

    public class NetworkClient
    {
        internal readonly Dictionary<short, NetworkMessageDelegate> Handlers = new Dictionary<short, NetworkMessageDelegate>();
        internal NetworkManager Manager;
        internal NetworkConnection ServerSide;

        public NetworkConnection connection { get; internal set; }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            Handlers[msgType] = handler;
        }

        public bool Send(short msgType, MessageBase msg)
        {
            if (connection == null)
            {
                return false;
            }
            Relay.Deliver(connection.Peer, () => NetworkServer.State.Handlers, ServerSide, msgType, msg);
            return true;
        }
    }

    public static class NetworkServer
    {
        internal class Server
        {
            public NetworkManager Manager;
            public readonly Dictionary<short, NetworkMessageDelegate> Handlers = new Dictionary<short, NetworkMessageDelegate>();
            public readonly List<NetworkConnection> Connections = new List<NetworkConnection>();
        }

        internal static Server State { get { return Device.Current.Get<Server>(); } }

        /// <summary>Indexed by connection id; a slot is null once its client has gone.</summary>
        public static List<NetworkConnection> connections { get { return State.Connections; } }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            State.Handlers[msgType] = handler;
        }

        public static void UnregisterHandler(short msgType)
        {
            State.Handlers.Remove(msgType);
        }

        public static bool SendToClient(int connectionId, short msgType, MessageBase msg)
        {
            NetworkConnection conn = connectionId >= 0 && connectionId < connections.Count ? connections[connectionId] : null;
            if (conn == null)
            {
                return false;
            }
            NetworkClient client = conn.Client;
            Relay.Deliver(conn.Peer, () => client.Handlers, client.connection, msgType, msg);
            return true;
        }

        public static bool SendToAll(short msgType, MessageBase msg)
        {
            foreach (NetworkConnection conn in connections.Where(c => c != null).ToList())
            {
                SendToClient(conn.connectionId, msgType, msg);
            }
            return true;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            return false;
        }

        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
    }

    public class NetworkManager : MonoBehaviour
    {
        public NetworkClient client;
        public NetworkMatch matchMaker;
        public MatchInfo matchInfo;

        public void StartMatchMaker()
        {
            matchMaker = new NetworkMatch { Manager = this };
        }

        public void StopMatchMaker()
        {
            matchMaker = null;
        }

        public NetworkClient StartHost(MatchInfo info)
        {
            matchInfo = info;
            NetworkServer.Server server = NetworkServer.State;
            server.Manager = this;
            server.Connections.Clear();
            OnStartServer();
            return StartClient(info);
        }

        public NetworkClient StartClient(MatchInfo info)
        {
            matchInfo = info;
            client = new NetworkClient { Manager = this };
            Relay.Connect(client, NetworkMatch.Find(info.networkId));
            return client;
        }

        /// <summary>
        /// Several of Unity's defaults do work of their own, such as OnClientConnect making the
        /// client ready and OnClientDisconnect stopping it. These are all empty here, so nothing
        /// happens unless a subclass overrides them.
        /// </summary>
        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnServerDisconnect(NetworkConnection conn) { }
        public virtual void OnClientConnect(NetworkConnection conn) { }
        public virtual void OnClientDisconnect(NetworkConnection conn) { }
        public virtual void OnClientSceneChanged(NetworkConnection conn) { }
        /// <summary>
        /// Unity's default keeps the list in the manager's matches field; this stub drops it.
        /// </summary>
        public virtual void OnMatchList(bool success, string extendedInfo, List<MatchInfoSnapshot> matchList) { }
        public virtual void OnDropConnection(bool success, string extendedInfo) { }

        /// <summary>The device that created the match hosts it.</summary>
        public virtual void OnMatchCreate(bool success, string extendedInfo, MatchInfo matchInfo)
        {
            if (success)
            {
                StartHost(matchInfo);
            }
        }

        /// <summary>Keeps the match; connecting to its host is left to the caller.</summary>
        public virtual void OnMatchJoined(bool success, string extendedInfo, MatchInfo matchInfo)
        {
            // Unity's default also calls StartClient with the match on success. This stub only
            // stores the match info, so the subclass or caller has to call StartClient.
            if (success)
            {
                this.matchInfo = matchInfo;
            }
        }
    }

    /// <summary>The relay server: links a client to the host of its match.</summary>
    internal static class Relay
    {
        public static void Deliver(Device to, Func<Dictionary<short, NetworkMessageDelegate>> handlers, NetworkConnection conn, short msgType, MessageBase msg)
        {
            NetworkWriter writer = new NetworkWriter();
            msg.Serialize(writer);
            byte[] data = writer.ToArray();
            to.Post(() =>
            {
                NetworkMessageDelegate handler;
                if (handlers().TryGetValue(msgType, out handler))
                {
                    Debug.Log("Relay: message " + msgType + " handled");
                    handler(new NetworkMessage { conn = conn, reader = new NetworkReader(data) });
                }
                else
                {
                    Debug.LogError("Unknown message ID " + msgType);
                }
            });
        }

        public static void Connect(NetworkClient client, NetworkMatch.Room match)
        {
            Device me = Device.Current;
            match.Host.Post(() =>
            {
                NetworkServer.Server server = NetworkServer.State;
                NetworkConnection conn = new NetworkConnection { connectionId = server.Connections.Count, Peer = me, Client = client };
                server.Connections.Add(conn);
                client.ServerSide = conn;
                client.connection = new NetworkConnection { connectionId = conn.connectionId, Peer = match.Host };
                Debug.Log(string.Format("Relay: {0} connected as {1}", me.Name, conn.connectionId));
                server.Manager.OnServerConnect(conn);
                me.Post(() => client.Manager.OnClientConnect(client.connection));
            });
        }

        public static void Disconnect(NetworkClient client)
        {
            NetworkConnection conn = client.ServerSide, link = client.connection;
            client.connection = null;
            link.Peer.Post(() =>
            {
                NetworkServer.State.Connections[conn.connectionId] = null;
                NetworkServer.State.Manager.OnServerDisconnect(conn);
            });
            Device.Current.Post(() => client.Manager.OnClientDisconnect(link));
        }

        public static void StopServer()
        {
            NetworkServer.Server server = NetworkServer.State;
            foreach (NetworkConnection conn in server.Connections.Where(c => c != null))
            {
                NetworkClient client = conn.Client;
                NetworkConnection link = client.connection;
                client.connection = null;
                conn.Peer.Post(() => client.Manager.OnClientDisconnect(link));
            }
            server.Connections.Clear();
            Debug.Log("Relay: server stopped");
            server.Manager.OnStopServer();
        }
    }
}

namespace UnityEngine.Networking.Match
{
    public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

    public delegate void BasicResponseDelegate(bool success, string extendedInfo);

    public class MatchInfo
    {
        public NetworkID networkId;
        public NodeID nodeId;
    }

    public class MatchInfoSnapshot
    {
        public NetworkID networkId;
        public int currentSize;
    }

    /// <summary>The matchmaker service; answers reach the asking device in its next frame.</summary>
    public class NetworkMatch
    {
        internal class Room
        {
            public NetworkID Id;
            public string Name;
            public uint Size;
            public Device Host;
            public readonly List<NodeID> Nodes = new List<NodeID>();
        }

        private class Rooms
        {
            public readonly List<Room> All = new List<Room>();
            public ulong LastId;
            public ushort LastNode;
        }

        internal NetworkManager Manager;

        private static Rooms Service { get { return Device.Shared<Rooms>(); } }

        internal static Room Find(NetworkID id)
        {
            return Service.All.FirstOrDefault(r => r.Id == id);
        }

        public void ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, bool filterOutPrivateMatchesFromResults,
            int eloScoreTarget, int requestDomain, DataResponseDelegate<List<MatchInfoSnapshot>> callback)
        {
            List<MatchInfoSnapshot> page = Service.All.Where(r => r.Name.Contains(matchNameFilter))
                .Skip(startPageNumber * resultPageSize).Take(resultPageSize)
                .Select(r => new MatchInfoSnapshot { networkId = r.Id, currentSize = r.Nodes.Count })
                .ToList();
            Answer(() => callback(true, "", page));
        }

        public void CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress,
            string privateClientAddress, int eloScoreForMatch, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            Room room = new Room { Id = (NetworkID)(++Service.LastId), Name = matchName, Size = matchSize, Host = Device.Current };
            Service.All.Add(room);
            Debug.Log("Matchmaker: match " + (ulong)room.Id + " created");
            MatchInfo info = Enter(room);
            Answer(() => callback(true, "", info));
        }

        public void JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress, string privateClientAddress,
            int eloScoreForClient, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            // The password is never checked here, whereas Unity's matchmaker refuses a join with a
            // wrong password. Only a missing or full match fails.
            Room room = Find(netId);
            if (room == null || room.Nodes.Count >= room.Size)
            {
                Answer(() => callback(false, "Match is gone or full", null));
                return;
            }
            Debug.Log("Matchmaker: joined match " + (ulong)netId);
            MatchInfo info = Enter(room);
            Answer(() => callback(true, "", info));
        }

        /// <summary>A host that leaves ends the match; a client that leaves frees its place.</summary>
        public void DropConnection(NetworkID netId, NodeID dropNodeId, int requestDomain, BasicResponseDelegate callback)
        {
            Room room = Find(netId);
            if (room == null || !room.Nodes.Remove(dropNodeId))
            {
                Answer(() => callback(false, "Not in the match"));
                return;
            }
            Debug.Log("Matchmaker: left match " + (ulong)netId);
            if (room.Host == Device.Current)
            {
                Service.All.Remove(room);
                Relay.StopServer();
            }
            else if (Manager.client != null && Manager.client.connection != null)
            {
                Relay.Disconnect(Manager.client);
            }
            Answer(() => callback(true, ""));
        }

        private static MatchInfo Enter(Room room)
        {
            NodeID node = (NodeID)(++Service.LastNode);
            room.Nodes.Add(node);
            return new MatchInfo { networkId = room.Id, nodeId = node };
        }

        private static void Answer(Action callback)
        {
            Device.Current.Post(callback);
        }
    }
}
