// Stand-in for Photon PUN and the Photon cloud: one process-wide cloud with rooms by game version;
// answers and events reach a device in its next frame, and PUN's callbacks are called by name on
// that device's behaviours. Not Photon's code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ExitGames.Client.Photon
{
    /// <summary>A missing key reads as null.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get
            {
                object value;
                TryGetValue(key, out value);
                return value;
            }
            set { base[key] = value; }
        }
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour { }
}

public enum DisconnectCause { ExceptionOnConnect }

public class RoomOptions
{
    public byte MaxPlayers;
}

/// <summary>Default sends to the other players of the room.</summary>
public class RaiseEventOptions
{
    public static readonly RaiseEventOptions Default = new RaiseEventOptions();
}

public class Room
{
    internal string Version;
    internal int LastId;
    internal readonly List<Device> Players = new List<Device>();

    public byte MaxPlayers { get; internal set; }
    public int PlayerCount { get { return Players.Count; } }
}

public static class SceneManagerHelper
{
    public static int ActiveSceneBuildIndex { get { return SceneManager.GetActiveScene().buildIndex; } }
}

public class NetworkingPeer
{
    /// <summary>Copies the content to every other player of the sender's room.</summary>
    public bool OpRaiseEvent(byte eventCode, object customEventContent, bool sendReliable, RaiseEventOptions raiseEventOptions)
    {
        PhotonNetwork.Client me = PhotonNetwork.Me;
        if (me.Room == null)
        {
            return false;
        }
        foreach (Device other in me.Room.Players.Where(d => d != Device.Current))
        {
            object copy = customEventContent;
            if (customEventContent is ExitGames.Client.Photon.Hashtable)
            {
                ExitGames.Client.Photon.Hashtable table = new ExitGames.Client.Photon.Hashtable();
                foreach (KeyValuePair<object, object> entry in (ExitGames.Client.Photon.Hashtable)customEventContent)
                {
                    table.Add(entry.Key, entry.Value);
                }
                copy = table;
            }
            int sender = me.Id;
            other.Post(() =>
            {
                PhotonNetwork.EventCallback handlers = PhotonNetwork.Me.OnEvent;
                if (handlers != null)
                {
                    handlers(eventCode, copy, sender);
                }
            });
        }
        return true;
    }
}

public static class PhotonNetwork
{
    public delegate void EventCallback(byte eventCode, object content, int senderId);

    internal class Client
    {
        public bool AutoJoinLobby = true;
        public bool Connected;
        public string Version;
        public Room Room;
        public int Id;
        public EventCallback OnEvent;
    }

    private class Cloud
    {
        public readonly List<Room> Rooms = new List<Room>();
    }

    public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();

    internal static Client Me { get { return Device.Current.Get<Client>(); } }

    private static List<Room> Rooms { get { return Device.Shared<Cloud>().Rooms; } }

    public static bool autoJoinLobby
    {
        get { return Me.AutoJoinLobby; }
        set { Me.AutoJoinLobby = value; }
    }

    public static event EventCallback OnEventCall
    {
        add { Me.OnEvent += value; }
        remove { Me.OnEvent -= value; }
    }

    public static bool connected { get { return Me.Connected; } }
    public static bool inRoom { get { return Me.Room != null; } }
    public static Room room { get { return Me.Room; } }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        Later(me =>
        {
            me.Connected = true;
            me.Version = gameVersion;
            Debug.Log("Photon: connected with version " + gameVersion);
            Device.Current.Broadcast(me.AutoJoinLobby ? "OnJoinedLobby" : "OnConnectedToMaster");
        });
        return true;
    }

    public static bool JoinRandomRoom()
    {
        Later(me =>
        {
            // In Photon a MaxPlayers of 0 means no limit, but here a room created with 0 never
            // takes a random joiner.
            Room open = Rooms.FirstOrDefault(r => r.Version == me.Version && r.PlayerCount < r.MaxPlayers);
            if (open == null)
            {
                // PUN passes an error code and message to this callback; here none are passed, so
                // only a parameterless handler is called.
                Device.Current.Broadcast("OnPhotonRandomJoinFailed");
            }
            else
            {
                Enter(me, open);
            }
        });
        return true;
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, object typedLobby)
    {
        Later(me =>
        {
            // roomName and typedLobby are ignored here; in PUN the room takes roomName, and
            // creation fails when that name is in use.
            Room created = new Room { Version = me.Version, MaxPlayers = roomOptions.MaxPlayers };
            Rooms.Add(created);
            Enter(me, created);
        });
        return true;
    }

    public static void Disconnect()
    {
        Client me = Me;
        // PUN disconnects later and calls OnDisconnectedFromPhoton; here the room is left and the
        // device goes offline at once, with no callback.
        if (me.Room != null)
        {
            me.Room.Players.Remove(Device.Current);
            if (me.Room.PlayerCount == 0)
            {
                Rooms.Remove(me.Room);
            }
        }
        me.Room = null;
        me.Connected = false;
        Debug.Log("Photon: disconnected");
    }

    private static void Enter(Client me, Room joined)
    {
        me.Id = ++joined.LastId;
        // Unlike in PUN, players already in the room get no OnPhotonPlayerConnected.
        joined.Players.Add(Device.Current);
        me.Room = joined;
        Debug.Log(string.Format("Photon: in room as player {0}, {1} of {2}", me.Id, joined.PlayerCount, joined.MaxPlayers));
        Device.Current.Broadcast("OnJoinedRoom");
    }

    private static void Later(Action<Client> answer)
    {
        Device device = Device.Current;
        device.Post(() => answer(device.Get<Client>()));
    }
}
