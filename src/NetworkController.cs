/*
 * Runs a two-player match over Unity's UNET matchmaker. The same component acts as the relay
 * server on the host and as a client on each player. FindGame pages through the listed matches and
 * joins the first one that has one player, or creates a two-seat match when it finds none. Once
 * two connections exist, the server tells both clients to send their selected truck. It then
 * relays each truck, speed and finish time to the other peer, and broadcasts the start and
 * scene-loaded signals after it has counted two reports of each. Message ids are the code
 * constants added to MsgType.Highest, registered per role on server start and on client connect.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using System.Collections.Generic;
using System;
using Object = UnityEngine.Object;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;

public class NetworkController : NetworkManager
{
    [SerializeField]
    private NetworkCommunication _networkCommunication;

    /// <summary>
    /// Connection ids of the connected clients, added in OnServerConnect and removed in
    /// OnServerDisconnect. The relay handlers forward to every id here except the sender's.
    /// </summary>
    private List<int> _peers;
    /// <summary>
    /// Each code plus MsgType.Highest forms a message id. SPEED_DATA keeps its own code when
    /// relayed, while END_GAME reaches the other client as OPPENONET_TIME and PLAYER_DATA reaches
    /// it as OPPENONET_DATA.
    /// </summary>
    public const short PLAYER_DATA_NETWORK_CODE = 1;
    public const short OPPENONET_DATA_NETWORK_CODE = 2;
    public const short SPEED_DATA_NETWORK_CODE = 3;
    public const short SECOND_PLAYER_NETWORK_CODE = 4;
    public const short START_GAME_NETWORK_CODE = 5;
    public const short END_GAME_NETWORK_CODE = 10;
    public const short OPPENONET_TIME_NETWORK_CODE = 6;
    public const short READY_GAME_NETWORK_CODE = 7;
    public const short SEND_DATA_TIME_NETWORK_CODE = 8;
    public const short SCENE_LOADED_NETWORK_CODE = 9;

    /// <summary>
    /// Set true by FindGame and false by ExitGame, and exposed through InMultiplayerGame.
    /// </summary>
    private bool _inMultiplayerGame = false;
    /// <summary>
    /// Baseline for UpdateMySpeed: the last speed actually sent, reset to 0 when the game starts.
    /// </summary>
    private float _lastSpeed = 0f;
    private float _opponentSpeedValue = 0f;
    /// <summary>
    /// Page index for the matchmaker search, advanced by OnMatchList and reset to 0 on each new
    /// search or failed join.
    /// </summary>
    private int _lookingForGamePage = 0;

    /// <summary>
    /// Server-side count of READY messages, reset whenever the server starts.
    /// </summary>
    private int _readyCount = 0;

    private TruckInventory _opponentTruck;
    

    private AsyncOperation _sceneLoading;
    



    /// <summary>
    /// Server-side count of scene-loaded reports; it is reset in FindGame, not in OnStartServer.
    /// </summary>
    private int _sceneLoadedCount = 0;
    public override void OnServerConnect(NetworkConnection conn)
    {
        base.OnServerConnect(conn);

        // The list is created on first use, so the first connection id always has a list to go
        // into.
        if (_peers == null)
        {
            _peers = new List<int>();
        }

        // Duplicate ids are logged and not added twice, so each peer receives a relayed message
        // once.
        if (!_peers.Contains(conn.connectionId))
        {
            _peers.Add(conn.connectionId);
        }
        else
        {
            Debug.LogError(string.Format("Trying to add Client with connection ID {0}, but it is alreday in the list !!!", conn.connectionId));
        }
    }

    public override void OnServerDisconnect(NetworkConnection conn)
    {
        base.OnServerDisconnect(conn);
        
        // A disconnect before any connect gets an empty list, so Contains reports the id as
        // missing and the error is logged.
        if(_peers == null)
        {
            _peers = new List<int>();
        }

        if(_peers.Contains(conn.connectionId))
        {
            _peers.Remove(conn.connectionId);
        }
        else
        {
            Debug.LogError(string.Format("Trying to remove Client with connection ID {0}, but it is not in the list!!!", conn.connectionId));
        }
    }

    public override void OnStartServer()
    {
        // These handlers exist only on the server; each one relays the message to the other peer
        // or counts it toward a two-player threshold.
        NetworkServer.RegisterHandler(MsgType.Highest + PLAYER_DATA_NETWORK_CODE, PlayerData);
        NetworkServer.RegisterHandler(MsgType.Highest + SPEED_DATA_NETWORK_CODE, SpeedData);
        NetworkServer.RegisterHandler(MsgType.Highest + SECOND_PLAYER_NETWORK_CODE, SecondPlayer);
        NetworkServer.RegisterHandler(MsgType.Highest + READY_GAME_NETWORK_CODE, ReadyToPlay);
        NetworkServer.RegisterHandler(MsgType.Highest + SCENE_LOADED_NETWORK_CODE, ServerSceneLoaded);
        NetworkServer.RegisterHandler(MsgType.Highest + END_GAME_NETWORK_CODE, EndGame);

        // Resetting here means a new server session needs two fresh READY messages before
        // START_GAME goes out.
        _readyCount = 0;
    }

    public override void OnStopServer()
    {
        base.OnStopServer();

        // Unregistering every id that OnStartServer registered lets a later server start register
        // them again.
        NetworkServer.UnregisterHandler(MsgType.Highest + PLAYER_DATA_NETWORK_CODE);
        NetworkServer.UnregisterHandler(MsgType.Highest + SPEED_DATA_NETWORK_CODE);
        NetworkServer.UnregisterHandler(MsgType.Highest + SECOND_PLAYER_NETWORK_CODE);
        NetworkServer.UnregisterHandler(MsgType.Highest + READY_GAME_NETWORK_CODE);
        NetworkServer.UnregisterHandler(MsgType.Highest + SCENE_LOADED_NETWORK_CODE);
        NetworkServer.UnregisterHandler(MsgType.Highest + END_GAME_NETWORK_CODE);
    }

    //Client-side messages
    public override void OnClientConnect(NetworkConnection conn)
    {
        // Client-side handlers. The speed relay arrives under the same SPEED_DATA id the client
        // sends on.
        client.RegisterHandler(MsgType.Highest + OPPENONET_DATA_NETWORK_CODE, OpponentData);
        client.RegisterHandler(MsgType.Highest + SPEED_DATA_NETWORK_CODE, OpponentSpeed);

        client.RegisterHandler(MsgType.Highest + START_GAME_NETWORK_CODE, StartGame);
        client.RegisterHandler(MsgType.Highest + OPPENONET_TIME_NETWORK_CODE, OpponentTime);
        client.RegisterHandler(MsgType.Highest + SEND_DATA_TIME_NETWORK_CODE, SendDataTime);
        client.RegisterHandler(MsgType.Highest + SCENE_LOADED_NETWORK_CODE, ClientSceneLoaded);

        // This empty message announces the client to the server, whose SecondPlayer handler checks
        // whether two players are now connected.
        client.Send(MsgType.Highest + SECOND_PLAYER_NETWORK_CODE, new IntegerMessage());
    }

    public override void OnClientDisconnect(NetworkConnection conn)
    {
        base.OnClientDisconnect(conn);
    }
    
    public void PlayerData(NetworkMessage message)
    {
        // The StartMessage is forwarded unchanged, so the truck stays gzip-compressed until
        // OpponentData decompresses it on the receiving client.
        StartMessage startMessage = message.ReadMessage<StartMessage>();

        foreach (int p in _peers)
        {
            if (p != message.conn.connectionId)
            {
                NetworkServer.SendToClient(p, MsgType.Highest + OPPENONET_DATA_NETWORK_CODE, startMessage);
            }
        }
    }

    public void SpeedData(NetworkMessage message)
    {
        SpeedChangeMessage speedMessage = message.ReadMessage<SpeedChangeMessage>();

        foreach (int p in _peers)
        {
            if (p != message.conn.connectionId)
            {
                NetworkServer.SendToClient(p, MsgType.Highest + SPEED_DATA_NETWORK_CODE, speedMessage);
            }
        }
    }

    public void SecondPlayer(NetworkMessage message)
    {
        // Logs every connection slot; slots can be null and then log the text "null".
        foreach(NetworkConnection c in NetworkServer.connections)
        {
            Debug.LogWarning(c != null ? c.connectionId.ToString() : "null");
        }

        // Only non-null connections are counted. With exactly two, both clients get SEND_DATA_TIME
        // and answer by sending their truck through SendDataTime; any other count only logs a
        // warning.
        if (NetworkServer.connections.Where(x => x != null).Count() == 2)
        {
            NetworkServer.SendToAll(MsgType.Highest + SEND_DATA_TIME_NETWORK_CODE, new IntegerMessage());
        }
        else
        {
            Debug.LogWarning(string.Format("Trying to start network game while there is just {0} players !!!", NetworkServer.connections.Count));
        }
    }

    #region Scene change
    public void ServerSceneLoaded(NetworkMessage message)
    {
        // Counts SceneIsLoaded reports from both clients and broadcasts only on the second. The
        // counter is not reset here, so a third report makes it 3 and only logs.
        _sceneLoadedCount++;

        if (_sceneLoadedCount == 2)
        {
            NetworkServer.SendToAll(MsgType.Highest + SCENE_LOADED_NETWORK_CODE, new IntegerMessage());
        }
        else
        {
            Debug.LogWarning(string.Format("Trying to start network game while there is just {0} players !!!", NetworkServer.connections.Count));
        }
    }

    #endregion

    public void EndGame(NetworkMessage message)
    {
        // The finish time is relayed under OPPENONET_TIME, so the receiver handles it in
        // OpponentTime rather than as its own END_GAME.
        EndMessage endMessage = message.ReadMessage<EndMessage>();

        foreach (int p in _peers)
        {
            if (p != message.conn.connectionId)
            {
                NetworkServer.SendToClient(p, MsgType.Highest + OPPENONET_TIME_NETWORK_CODE, endMessage);
            }
        }
    }

    public void ReadyToPlay(NetworkMessage message)
    {
        // START_GAME is sent only when the count reaches exactly 2; a third READY makes it 3 and
        // sends nothing.
        _readyCount++;

        Debug.Log(string.Format("ready to play call {0}", _readyCount));

        if (_readyCount == 2)
        {
            NetworkServer.SendToAll(MsgType.Highest + START_GAME_NETWORK_CODE, new IntegerMessage());
        }
    }

    //Me
    public void OpponentData(NetworkMessage message)
    {
        StartMessage startMessage = message.ReadMessage<StartMessage>();

        Debug.Log("**************************************");

        // The sender built these bytes with Compress from JSON, so they are gunzipped and decoded
        // as UTF-8 (the StreamWriter default) before being parsed into TruckInventory.
        Debug.Log(Encoding.UTF8.GetString(DeCompress(startMessage.PlayerTruck)));

        _opponentTruck = JsonUtility.FromJson<TruckInventory>(Encoding.UTF8.GetString(DeCompress(startMessage.PlayerTruck)));
    }

    public void OpponentSpeed(NetworkMessage message)
    {
        SpeedChangeMessage speedMessage = message.ReadMessage<SpeedChangeMessage>();

        // Stored for OpponentSpeedValue. It only changes when the sender's speed has moved by more
        // than 0.01.
        _opponentSpeedValue = speedMessage.Speed;
    }

    public void StartGame(NetworkMessage message)
    {
        Debug.Log("START GAME !!!!!");

        // Resetting the baseline makes the first UpdateMySpeed after the countdown compare against
        // 0, so any speed above 0.01 is sent.
        _lastSpeed = 0;
        MonoSingleton<GamePlayController>.Instance.BeginCountDown();
    }

    public void OpponentTime(NetworkMessage message)
    {
        EndMessage endMessage = message.ReadMessage<EndMessage>();

        MonoSingleton<GamePlayController>.Instance.OpponentTimer = endMessage.Time;
    }

    public void SendDataTime(NetworkMessage message)
    {
        // The server sends this request once both clients are connected; the reply is this
        // client's truck.
        SendMyDataToOpponent();
    }

    public override void OnClientSceneChanged(NetworkConnection conn)
    {
        base.OnClientSceneChanged(conn);
        
        // Hides the loading bar once the client scene has changed; ExitGame shows it again.
        MonoSingleton<LoadingBar>.Instance.MainObject.SetActive(false);
    }

    #region Server to Client messages

    public void ClientSceneLoaded(NetworkMessage message)
    {
    }

    #endregion

    public void SendMyDataToOpponent()
    {
        StartMessage startMessage = new StartMessage();
        {
            startMessage.Sender = client.connection.connectionId;
            // Takes the first truck flagged _isselected, serializes it to JSON and gzips the text,
            // which OpponentData reverses on the other side.
            startMessage.PlayerTruck = Compress(JsonUtility.ToJson(MonoSingleton<DataController>.Instance.Truck_data._data.FirstOrDefault(x => x._isselected == true)));
        }
        client.Send(MsgType.Highest + PLAYER_DATA_NETWORK_CODE, startMessage);

        // Serializes the truck again just for the log; the bytes that are sent come from the
        // message built above.
        Debug.Log(string.Format("My car data - {0}", JsonUtility.ToJson(MonoSingleton<DataController>.Instance.Truck_data._data.FirstOrDefault(x => x._isselected == true))));
    }

    public void UpdateMySpeed(float speed)
    {
        // Filters out small changes. If the last sent speed was 5.00, then 5.005 differs by 0.005
        // and is dropped, while 5.02 is sent and becomes the new baseline.
        if (Math.Abs(speed - _lastSpeed) > 0.01f)
        {
            _lastSpeed = speed;

            SpeedChangeMessage speedMessage = new SpeedChangeMessage();
            {
                speedMessage.Sender = client.connection.connectionId;
                speedMessage.Speed = speed;
            }
            client.Send(MsgType.Highest + SPEED_DATA_NETWORK_CODE, speedMessage);
        }
    }

    public void SendMyTime(float time)
    {
        EndMessage endMessage = new EndMessage();
        {
            endMessage.Sender = client.connection.connectionId;
            endMessage.Time = time;
        }
        // The server relays this to the other peer as OPPENONET_TIME, where OpponentTime stores it
        // on GamePlayController.
        client.Send(MsgType.Highest + END_GAME_NETWORK_CODE, endMessage);
    }

    public void ReadyToPlay()
    {
        Debug.Log("READY TO PLAY !!!!!!!!!!!!!!!!!!!!!!!!!!");

        // The server counts these and, on the second, broadcasts START_GAME, which runs StartGame
        // on both clients.
        client.Send(MsgType.Highest + READY_GAME_NETWORK_CODE, new IntegerMessage());
    }

    public void FindGame()
    {
        // The matchmaker is started once and reused by later searches.
        if(matchMaker == null)
        {
            StartMatchMaker();
        }
        // Every search starts again from the first page.
        _lookingForGamePage = 0;
        // Every page holds 10 matches, so page N starts at match N*10.
        matchMaker.ListMatches(_lookingForGamePage, 10, string.Empty, true, 0, 0, OnMatchList);

        _inMultiplayerGame = true;

        // Clears the scene-loaded count for the new game before either client reports.
        _sceneLoadedCount = 0;
    }

    public override void OnMatchList(bool success, string extendedInfo, List<UnityEngine.Networking.Match.MatchInfoSnapshot> matchList)
    {
        base.OnMatchList(success, extendedInfo, matchList);
        Debug.Log(string.Format("Page {0}, Success {1}, count {2}", _lookingForGamePage, success, matchList.Count));
        if (success && matchList.Count > 0)
        {
            bool matchIsFound = false;
            foreach (UnityEngine.Networking.Match.MatchInfoSnapshot m in matchList)
            {
                // Only a match with exactly one player is joined. The loop stops at the first one,
                // so at most one JoinMatch is issued per page.
                if(m.currentSize == 1)
                {
                    matchIsFound = true;
                    matchMaker.JoinMatch(m.networkId, string.Empty, string.Empty, string.Empty, 0, 0, OnMatchJoined);
                    break;
                }
            }

            // If every match on a page is full or empty, the next page is requested: page 0 all
            // full leads to page 1, and so on until a page comes back empty or fails.
            if(!matchIsFound)
            {
                _lookingForGamePage++;
                matchMaker.ListMatches(_lookingForGamePage, 10, string.Empty, true, 0, 0, OnMatchList);
            }
        }
        else
        {
            // A failed or empty listing creates a public two-seat match, after which only the base
            // NetworkManager handling in OnMatchCreate runs.
            matchMaker.CreateMatch("roomName", 2, true, string.Empty, string.Empty, string.Empty, 0, 0, OnMatchCreate);
        }
    }

    public override void OnMatchJoined(bool success, string extendedInfo, UnityEngine.Networking.Match.MatchInfo matchInfo)
    {
        base.OnMatchJoined(success, extendedInfo, matchInfo);

        if (success)
        {
            // Starting the client leads to OnClientConnect, which registers the client handlers
            // and announces this player.
            StartClient(matchInfo);
        }
        else
        {
            // A failed join restarts the search from the first page.
            _lookingForGamePage = 0;
            matchMaker.ListMatches(_lookingForGamePage, 10, string.Empty, true, 0, 0, OnMatchList);
        }
    }

    public override void OnMatchCreate(bool success, string extendedInfo, UnityEngine.Networking.Match.MatchInfo matchInfo)
    {
        base.OnMatchCreate(success, extendedInfo, matchInfo);
    }

    public void ExitGame()
    {
        // Uses the matchInfo the base NetworkManager stored for the current match. The drop is
        // issued before StopMatchMaker because it goes through the matchmaker.
        matchMaker.DropConnection(matchInfo.networkId, matchInfo.nodeId, 0, OnDropConnection);

        StopMatchMaker();

        _inMultiplayerGame = false;
        // Clears the opponent so a later game cannot show the previous opponent's truck.
        _opponentTruck = null;

        MonoSingleton<LoadingBar>.Instance.MainObject.SetActive(true);
    }

    #region compression
    public byte[] DeCompress(byte[] data)
    {
        using (var compressedStream = new MemoryStream(data))
        {
            using (var zipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
            {
                // Reads in 4096-byte chunks until Read returns 0; for example, 10,000 decompressed
                // bytes are read as 4096, 4096, 1808 and then 0.
                byte[] buffer = new byte[4096];
                using (var resultStream = new MemoryStream())
                {
                    int read;
                    do
                    {
                        read = zipStream.Read(buffer, 0, 4096);
                        if (read > 0)
                        {
                            resultStream.Write(buffer, 0, read);
                        }
                    }
                    while (read > 0);
                    return resultStream.ToArray();
                }
            }
        }
    }

    public byte[] Compress(string data)
    {
        using (var destination = new MemoryStream())
        {
            using (var zipStream = new GZipStream(destination, CompressionMode.Compress))
            {
                // The writer and GZip stream are disposed before ToArray, which flushes the gzip
                // footer into destination; MemoryStream.ToArray still works after the stream is
                // closed.
                using (var sw = new StreamWriter(zipStream))
                {
                    sw.Write(data);
                }
            }
            return destination.ToArray();
        }
    }
    #endregion compression

    public void SceneIsLoaded()
    {
        // The server counts these reports and broadcasts SCENE_LOADED after the second.
        client.Send(MsgType.Highest + SCENE_LOADED_NETWORK_CODE, new IntegerMessage());
    }

    #region Getters-Setters

    public NetworkCommunication NetworkCommunication
    {
        get
        {
            return _networkCommunication;
        }
    }

    public bool InMultiplayerGame
    {
        get
        {
            return _inMultiplayerGame;
        }
    }

    public float OpponentSpeedValue
    {
        get
        {
            return _opponentSpeedValue;
        }
    }

    public TruckInventory OpponentTruck
    {
        get
        {
            return _opponentTruck;
        }
    }

    /// <summary>
    /// Holds an AsyncOperation assigned by other code; this class only stores it and returns it.
    /// </summary>
    public AsyncOperation SceneLoading
    {
        get
        {
            return _sceneLoading;
        }
        set
        {
            _sceneLoading = value;
        }
    }

    #endregion
}
