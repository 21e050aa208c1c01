/*
 * Tests the Unity matchmaker multiplayer path through NetworkController. One test round-trips
 * messages and compressed truck data through a writer, and the others drive two devices through
 * searching, racing and leaving. Each "frames n" step lets callbacks and relayed messages arrive
 * before the next assertion reads the peer's state.
 */
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using Xunit;

public class NetworkTests
{
    private readonly Play _play = new Play();

    private NetworkController Alice { get { return Play.On<NetworkController>(_play.Host.Alice); } }
    private NetworkController Bob { get { return Play.On<NetworkController>(_play.Host.Bob); } }

    /// <summary>
    /// Serializes into a NetworkWriter and rebuilds a new T from those bytes through
    /// NetworkMessage.ReadMessage, so a message's Serialize and Deserialize are checked against
    /// each other without any connection.
    /// </summary>
    private static T RoundTrip<T>(MessageBase message) where T : MessageBase, new()
    {
        NetworkWriter writer = new NetworkWriter();
        message.Serialize(writer);
        return new NetworkMessage { reader = new NetworkReader(writer.ToArray()) }.ReadMessage<T>();
    }

    [Fact]
    public void MessagesAndTruckDataSurviveTheWire()
    {
        EndMessage end = RoundTrip<EndMessage>(new EndMessage { Sender = 300, Time = 61.25f });
        SpeedChangeMessage speed = RoundTrip<SpeedChangeMessage>(new SpeedChangeMessage { Sender = 1, Speed = -3.5f });
        string json = "{\"_truckId\":3,\"_wheelId\":1,\"_isselected\":true}";
        StartMessage start = RoundTrip<StartMessage>(new StartMessage { Sender = 2, PlayerTruck = Alice.Compress(json) });

        // Boxed values are compared with Equals, so exact float matches are needed; 61.25 and -3.5
        // are exactly representable, so any change points to a serialization fault.
        Assert.Equal(new object[] { 300, 61.25f, 1, -3.5f, 2 }, new object[] { end.Sender, end.Time, speed.Sender, speed.Speed, start.Sender });
        Assert.Equal(json, Encoding.UTF8.GetString(Alice.DeCompress(start.PlayerTruck)));
    }

    [Fact]
    public void TwoPlayersMeetRaceAndLeaveThroughTheMatchmaker()
    {
        // Alice searches first and gets five frames so her match exists when Bob searches. Each
        // side then holds the other's truck: Alice sees id 3 and Bob sees id 1.
        _play.Do("alice NetworkController.FindGame", "frames 5", "bob NetworkController.FindGame", "frames 10");
        Assert.Equal(3, Alice.OpponentTruck._truckId);
        Assert.Equal(1, Bob.OpponentTruck._truckId);

        _play.Do("alice NetworkController.UpdateMySpeed 10", "frames 3");
        Assert.Equal(10f, Bob.OpponentSpeedValue);

        // The scene-loaded code is offset from MsgType.Highest, and the relay logs that id once it
        // is handled.
        string notice = "log: Relay: message " + (MsgType.Highest + NetworkController.SCENE_LOADED_NETWORK_CODE) + " handled";
        string loaded = _play.Do("alice NetworkController.SceneIsLoaded", "bob NetworkController.SceneIsLoaded", "frames 3");
        Assert.Equal(1, Play.Count(loaded, "bob " + notice));

        _play.Do("alice NetworkController.ReadyToPlay", "frames 3");
        // One ready player is not enough, so the countdown appears only after both have called
        // ReadyToPlay.
        Assert.False(_play.Alice("CountDown").activeSelf);
        _play.Do("bob NetworkController.ReadyToPlay", "frames 3");
        Assert.True(_play.Alice("CountDown").activeSelf && _play.Host.Bob.Find("CountDown").activeSelf);

        _play.Do("alice NetworkController.SendMyTime 61.5", "frames 3");
        Assert.Equal(61.5f, Play.On<GamePlayController>(_play.Host.Bob).OpponentTimer);

        _play.Do("alice NetworkController.ExitGame", "frames 3");
        Assert.True(_play.Alice("LoadingBar").activeSelf);
        Assert.Null(Alice.matchMaker);
        // After leaving, Alice no longer holds a matchmaker, and Bob's new search creates a fresh
        // match (the second one) rather than joining Alice's.
        Assert.Contains("bob log: Matchmaker: match 2 created", _play.Do("bob NetworkController.FindGame", "frames 5"));
    }

    [Fact]
    public void OnlySpeedChangesAbove0Point01GoOut()
    {
        _play.Do("alice NetworkController.FindGame", "frames 5", "bob NetworkController.FindGame", "frames 10");

        // Only the change from the last speed sent counts. 10.005 differs from 10 by 0.005, so Bob
        // keeps 10. Then 10.02 differs by 0.02, so it is sent.
        _play.Do("alice NetworkController.UpdateMySpeed 10", "alice NetworkController.UpdateMySpeed 10.005", "frames 3");
        Assert.Equal(10f, Bob.OpponentSpeedValue);
        _play.Do("alice NetworkController.UpdateMySpeed 10.02", "frames 3");
        Assert.Equal(10.02f, Bob.OpponentSpeedValue);
    }

    [Fact]
    public void TheSearchPagesPastFullMatchesToTheWaitingOne()
    {
        Device other = new Device("other");
        other.Run(() =>
        {
            NetworkMatch matchMaker = new NetworkMatch();
            // Fifteen two-seat matches are created, and each one is joined right away so it is
            // full before Alice and Bob search.
            for (int i = 0; i < 15; i++)
            {
                matchMaker.CreateMatch("full", 2, true, "", "", "", 0, 0,
                    (success, info, match) => matchMaker.JoinMatch(match.networkId, "", "", "", 0, 0, (s, e, m) => { }));
            }
        });
        // The callbacks that create and join the matches only run as that device advances frames,
        // so two frames pass before the search begins.
        other.Frame();
        other.Frame();

        string output = _play.Do("alice NetworkController.FindGame", "frames 5", "bob NetworkController.FindGame", "frames 10");
        // The search log must show page 1 returning six matches. Bob must still end up with
        // Alice's truck, id 1, so he reached the waiting match past the full ones.
        Assert.Contains("bob log: Page 1, Success True, count 6", output);
        Assert.Equal(1, Bob.OpponentTruck._truckId);
    }

    [Fact]
    public void ARepeatedConnectOrDisconnectLeavesThePeersAsTheyWere()
    {
        NetworkConnection conn = new NetworkConnection { connectionId = 7 };
        _play.Host.Alice.Run(() =>
        {
            // The connection is added twice and removed twice. Each repeat must be rejected with
            // exactly one error line, not a second add or a failed removal.
            Alice.OnServerConnect(conn);
            Alice.OnServerConnect(conn);
            Alice.OnServerDisconnect(conn);
            Alice.OnServerDisconnect(conn);
        });

        string output = _play.Do("frames 1");
        Assert.Equal(1, Play.Count(output, "alice log: error: Trying to add Client with connection ID 7, but it is alreday in the list !!!"));
        Assert.Equal(1, Play.Count(output, "alice log: error: Trying to remove Client with connection ID 7, but it is not in the list!!!"));
    }
}
