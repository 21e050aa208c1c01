/*
 * Runs the same two-player truck match over Photon PUN without a relay server: each client raises
 * events to the room and reacts to the other client's events in OnEvent. Connect resets the state
 * and connects. PUN callbacks then join a random room or create a two-player room, and Update
 * loads the multiplayer level once the room is full. Three handshakes follow, each tracked by a
 * pair of my/opponent flags: scene loaded, which triggers the truck and name exchange; ready to
 * play, which starts the countdown; and end of game, which passes the opponent's time to the game
 * controller.
 */
using ExitGames.Client.Photon;
using System;
using System.Linq;
using UnityEngine;

using System.IO;
using System.IO.Compression;

public class PhotonController : Photon.MonoBehaviour
{
    /// <summary>
    /// Set by Connect and cleared by Update when the level loads or by EndGame, so the level loads
    /// at most once per Connect.
    /// </summary>
    private bool _startingGame;

    [SerializeField] private bool AutoConnect = true;

    [SerializeField] private byte Version = 1;

    private bool ConnectInUpdate = true;

    /// <summary>
    /// Each my/opponent flag pair tracks one handshake step. Whichever side completes the step
    /// second runs the shared action, and Connect clears every pair.
    /// </summary>
    private bool _opponentLevelLoaded = false;
    private bool _opponentTruckDataReceived = false;
    private bool _opponentReadyToPlay = false;
    private bool _opponentEnfOfGame = false;
    
    private bool _myLevelLoaded = false;
    private bool _myTruckDataReceived = false;
    private bool _myReadyToPlay = false;
    private bool _myEnfOfGame = false;

    private TruckInventory _opponentTruck;

    private float _opponentSpeedValue = 0f;
    private float _lastSpeed = 0f;
    private float _opponentDrivingTime = 0f;

    private string _opponentName;


    #region EVENTS - MESSAGES
    /// <summary>
    /// Event codes sent as the byte code in OpRaiseEvent; the OnEvent switch dispatches on the same
    /// values.
    /// </summary>
    private const int LEVEL_LOADED_MESSAGE = 1;
    private const int TRUCK_DATA_MESSAGE = 2;
    private const int READY_TO_PLAY_MESSAGE = 3;
    private const int OPPONENT_CAR_MESSAGE = 4;
    private const int END_OF_GAME_SCORE_MESSAGE = 5;

    #endregion

    // Use this for initialization
    public virtual void Start()
    {
        PhotonNetwork.autoJoinLobby = false;
        // Routes every raised room event from other clients into OnEvent.
        PhotonNetwork.OnEventCall += this.OnEvent;
    }


    // Update is called once per frame
    public virtual void Update()
    {
        // Polled every frame. Since CreateRoom sets MaxPlayers to 2, the second player's arrival
        // satisfies this on both clients, and clearing _startingGame makes the level load only
        // once.
        if (PhotonNetwork.connected && PhotonNetwork.inRoom && PhotonNetwork.room.PlayerCount == PhotonNetwork.room.MaxPlayers && _startingGame)
        {
            _startingGame = false;
            MonoSingleton<LoadingBar>.Instance.LoadLevelMultiplayer();
        }
    }

    public void Connect()
    {
        Debug.Log("Let's connect to the Photon Master Server. Calling: PhotonNetwork.ConnectUsingSettings();");

        ConnectInUpdate = false;

        // The game version string is Version followed by the scene build index; for example,
        // Version 1 in scene 0 gives "1.0".
        PhotonNetwork.ConnectUsingSettings(Version + "." + SceneManagerHelper.ActiveSceneBuildIndex);
        Debug.Log(Version + "." + SceneManagerHelper.ActiveSceneBuildIndex);

        _startingGame = true;

        _opponentLevelLoaded = false;
        _opponentTruckDataReceived = false;
        _opponentReadyToPlay = false;
        _opponentEnfOfGame = false;

        _myLevelLoaded = false;
        _myTruckDataReceived = false;
        _myReadyToPlay = false;
        _myEnfOfGame = false;

        _opponentTruck = null;

        _opponentSpeedValue = 0f;
        _lastSpeed = 0f;
    }

    #region PUN CALLBACKS

    public virtual void OnConnectedToMaster() // Called automatically.
    {
        Debug.Log("OnConnectedToMaster() was called by PUN. " +
         "Now this client is connected and could join a room. Calling: PhotonNetwork.JoinRandomRoom();");

        // Tries any open room; if none is available, PUN calls OnPhotonRandomJoinFailed.
        PhotonNetwork.JoinRandomRoom();
    }

    // Called automatically.
    // Callbacks get called in specific situations to cue in when something might be possible. 
    // Here the Photon Lobby Room passed us, that we are ready to go into a room and this also means Master. So now this is a good moment 
    // to attempt to start joining a random room
    public virtual void OnJoinedLobby()
    {
        Debug.Log("OnJoinedLobby(). This client is connected and does get a room-list, which gets stored as " +
         "PhotonNetwork.GetRoomList(). This script now calls: PhotonNetwork.JoinRandomRoom();");

        PhotonNetwork.JoinRandomRoom();
    }

    public virtual void OnPhotonRandomJoinFailed()
    {
        Debug.Log("OnPhotonRandomJoinFailed() was called by PUN. No random room available, so we create one. " +
         "Calling: PhotonNetwork.CreateRoom(null, new RoomOptions() {maxPlayers = 2}, null);");
        
        // Creates an unnamed room capped at two players, which is the MaxPlayers value Update
        // waits for.
        PhotonNetwork.CreateRoom(null, new RoomOptions() { MaxPlayers = 2  }, null);
    }

    public virtual void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        Debug.LogError("Cause: " + cause);
    }

    // the following methods are implemented to give you some context. re-implement them as needed.
    public void OnJoinedRoom()
    {
        Debug.Log("OnJoinedRoom() called by PUN. Now this client is in a room. " +
        "From here on, your game would be running. " +
        "For reference, all callbacks are listed in enum: PhotonNetworkingMessage");
    }
    #endregion

    #region Server commands

    public void EndGame()
    {
        if (PhotonNetwork.connected)
        {
            // Disconnects only when connected, and clears _startingGame so Update will not load
            // the level for this session.
            PhotonNetwork.Disconnect();
            _startingGame = false;
        }
    }
    
    #endregion

    public void SceneIsLoaded()
    {
        Debug.LogWarning("SceneIsLoaded");

        byte eventCode = LEVEL_LOADED_MESSAGE;
        ExitGames.Client.Photon.Hashtable eventContent = new ExitGames.Client.Photon.Hashtable() { { "loaded", true } };
        bool reliable = true;
        // The event is raised before the check. If the opponent already reported, this call
        // completes the handshake; otherwise the opponent's later LEVEL_LOADED event does, because
        // _myLevelLoaded is set by then.
        PhotonNetwork.networkingPeer.OpRaiseEvent(eventCode, eventContent, reliable, RaiseEventOptions.Default);

        if (_opponentLevelLoaded)
        {
            BothScenesAreReady();
        }

        _myLevelLoaded = true;
    }

    public void SendMyDataToOpponent()
    {

        Debug.LogWarning("SendMyDataToOpponent");

        byte eventCode = TRUCK_DATA_MESSAGE;

        // Carries the selected truck as plain JSON text and the name typed in the player name
        // input; the key strings must match what OnEvent reads.
        ExitGames.Client.Photon.Hashtable eventContent = new ExitGames.Client.Photon.Hashtable() {
                { "truck", JsonUtility.ToJson(MonoSingleton<DataController>.Instance.Truck_data._data.FirstOrDefault(x => x._isselected == true))},
                { "name", MonoSingleton<GameManager>.Instance.PlayerNameInput.text }
            };
        bool reliable = true;
        PhotonNetwork.networkingPeer.OpRaiseEvent(eventCode, eventContent, reliable, RaiseEventOptions.Default);
    }

    public void ReadyToPlay()
    {
        byte eventCode = READY_TO_PLAY_MESSAGE;
        ExitGames.Client.Photon.Hashtable eventContent = new ExitGames.Client.Photon.Hashtable() { { "loaded", true } };
        bool reliable = true;
        PhotonNetwork.networkingPeer.OpRaiseEvent(eventCode, eventContent, reliable, RaiseEventOptions.Default);

        // Same order as SceneIsLoaded: if the opponent was ready first, the countdown starts here;
        // otherwise the opponent's READY_TO_PLAY event starts it.
        if(_opponentReadyToPlay)
        {
            BothReadyToPlay();
        }

        _myReadyToPlay = true;
    }

    public void UpdateMySpeed(float speed)
    {
        // Same 0.01 threshold as the baseline check: a change from 5.00 to 5.005 is not sent,
        // while 5.02 is sent.
        if (Math.Abs(speed - _lastSpeed) > 0.01f)
        {
            _lastSpeed = speed;

            byte eventCode = OPPONENT_CAR_MESSAGE;
            ExitGames.Client.Photon.Hashtable eventContent = new ExitGames.Client.Photon.Hashtable() { { "speed", speed } };
            bool reliable = true;
            PhotonNetwork.networkingPeer.OpRaiseEvent(eventCode, eventContent, reliable, RaiseEventOptions.Default);
        }
    }

    public void SendMyTime(float time)
    {
        byte eventCode = END_OF_GAME_SCORE_MESSAGE;
        ExitGames.Client.Photon.Hashtable eventContent = new ExitGames.Client.Photon.Hashtable() { { "time", time } };
        bool reliable = true;
        PhotonNetwork.networkingPeer.OpRaiseEvent(eventCode, eventContent, reliable, RaiseEventOptions.Default);

        // Here the own flag is set before the check, unlike in SceneIsLoaded and ReadyToPlay; the
        // opponent's time is applied by whichever side finishes second.
        _myEnfOfGame = true;

        if (_opponentEnfOfGame)
        {
            UpdateEndOfGameTime();
        }
    }

    public void OnEvent(byte eventCode, object content, int senderId)
    {
        // con is null when the content is not a Hashtable. Only the truck, speed and time cases
        // read it, and codes outside the switch are ignored.
        ExitGames.Client.Photon.Hashtable con = content as ExitGames.Client.Photon.Hashtable;

        switch (eventCode)
        {
            case LEVEL_LOADED_MESSAGE:
                Debug.LogWarning("LEVEL_LOADED_MESSAGE");
                _opponentLevelLoaded = true;
                if(_myLevelLoaded)
                {
                    BothScenesAreReady();
                }
                break;
            case TRUCK_DATA_MESSAGE:
                Debug.LogWarning("TRUCK_DATA_MESSAGE");
                // Reads the keys written by SendMyDataToOpponent and parses the JSON directly,
                // with no decompression.
                string json = (string)con["truck"];
                _opponentTruck = JsonUtility.FromJson<TruckInventory>(json);
                _opponentName = (string)con["name"];

                // Receiving the opponent's truck is what starts the scene on LoadingBar. Each side
                // sends its truck from BothScenesAreReady.
                MonoSingleton<LoadingBar>.Instance.StartScene();
                break;
            case READY_TO_PLAY_MESSAGE:
                Debug.LogWarning("READY_TO_PLAY_MESSAGE");
                _opponentReadyToPlay = true;

                if (_myReadyToPlay)
                {
                    BothReadyToPlay();
                }
                break;
            case OPPONENT_CAR_MESSAGE:
                Debug.LogWarning("OPPONENT_CAR_MESSAGE");
                // The unboxing needs a boxed float, which is what UpdateMySpeed puts under
                // "speed".
                _opponentSpeedValue = (float)con["speed"];
                break;
            case END_OF_GAME_SCORE_MESSAGE:
                Debug.LogWarning("END_OF_GAME_SCORE_MESSAGE");
                // The opponent's time is stored right away but is only applied once this client
                // has also sent its own time.
                _opponentDrivingTime = (float)con["time"];

                _opponentEnfOfGame = true;

                if (_myEnfOfGame)
                {
                    UpdateEndOfGameTime();
                }
                break;
        }
    }

    private void BothScenesAreReady()
    {
        Debug.LogWarning("BothScenesAreReady");
        // Each client sends its own truck once it knows that both scenes are loaded.
        SendMyDataToOpponent();
    }

    private void BothReadyToPlay()
    {
        // Reached once per client, when the second of the two ready messages is seen.
        MonoSingleton<GamePlayController>.Instance.BeginCountDown();
    }

    private void UpdateEndOfGameTime()
    {
        Debug.Log(string.Format("Opponent time is {0}", _opponentDrivingTime));
        // Passes the opponent's finish time to GamePlayController only after both sides have
        // finished.
        MonoSingleton<GamePlayController>.Instance.OpponentTimer = _opponentDrivingTime;
    }

    #region compression
    public byte[] DeCompress(byte[] data)
    {
        using (var compressedStream = new MemoryStream(data))
            using (var zipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
        {
            // Reads in 4096-byte chunks until Read returns 0; for example, 5,000 bytes are read as
            // 4096, 904 and then 0.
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

    public byte[] Compress(string data)
    {
        using (var destination = new MemoryStream())
        {
            // Disposing the writer and GZip stream at the end of this block flushes the gzip
            // footer before destination is copied out.
            using (var zipStream = new GZipStream(destination, CompressionMode.Compress))
            using (var sw = new StreamWriter(zipStream))
            {
                sw.Write(data);
            }
            return destination.ToArray();
        }
    }
    #endregion compression

    #region Getters-Setters

    /// <summary>
    /// Filled in from the TRUCK_DATA event and reset to null by Connect.
    /// </summary>
    public TruckInventory OpponentTruck
    {
        get
        {
            return _opponentTruck;
        }
    }

    public float OpponentSpeedValue
    {
        get
        {
            return _opponentSpeedValue;
        }
    }

    /// <summary>
    /// The name the opponent sent with their truck data.
    /// </summary>
    public string OpponentName
    {
        get
        {
            return _opponentName;
        }
    }

    #endregion
}
