/*
 * Tests the Photon cloud path through PhotonController. Two devices connect and type player names,
 * then step through scene load, ready, speed and finish-time exchange, and leaving. The second
 * test reverses which side acts second and checks that each stage still happens once per player.
 */
using UnityEngine;
using Xunit;

public class PhotonTests
{
    private readonly Play _play = new Play();

    private PhotonController Alice { get { return Play.On<PhotonController>(_play.Host.Alice); } }
    private PhotonController Bob { get { return Play.On<PhotonController>(_play.Host.Bob); } }

    private string Meet()
    {
        // Each player connects with five frames to spare before the next, then types a name into
        // PlayerNameInput. After this, both devices are in scene 1.
        return _play.Do("alice PhotonController.Connect", "frames 5", "bob PhotonController.Connect", "frames 5",
            "alice type PlayerNameInput Ann", "bob type PlayerNameInput Ben");
    }

    [Fact]
    public void TwoPlayersShareARoomAndRaceThroughTheCloud()
    {
        Meet();
        Assert.Equal(new[] { 1, 1 }, new[] { _play.Host.Alice.Scene, _play.Host.Bob.Scene });

        _play.Do("alice PhotonController.SceneIsLoaded", "bob PhotonController.SceneIsLoaded", "frames 3");
        // Each side must hold the other's truck and typed name, so the values appear swapped
        // between Alice and Bob.
        Assert.Equal(new[] { 3, 1 }, new[] { Alice.OpponentTruck._truckId, Bob.OpponentTruck._truckId });
        Assert.Equal(new[] { "Ben", "Ann" }, new[] { Alice.OpponentName, Bob.OpponentName });
        Assert.False(_play.Alice("LoadingBar").activeSelf || _play.Host.Bob.Find("LoadingBar").activeSelf);

        _play.Do("alice PhotonController.ReadyToPlay", "bob PhotonController.ReadyToPlay", "frames 2");
        Assert.True(_play.Alice("CountDown").activeSelf && _play.Host.Bob.Find("CountDown").activeSelf);

        _play.Do("alice PhotonController.UpdateMySpeed 20", "frames 2");
        Assert.Equal(20f, Bob.OpponentSpeedValue);

        _play.Do("alice PhotonController.SendMyTime 70", "bob PhotonController.SendMyTime 71", "frames 2");
        Assert.Equal(new[] { 71f, 70f }, new[] { Play.On<GamePlayController>(_play.Host.Alice).OpponentTimer, Play.On<GamePlayController>(_play.Host.Bob).OpponentTimer });

        _play.Do("alice PhotonController.EndGame");
        bool connected = true;
        // The connection state is read inside Alice's device, because PhotonNetwork.connected is
        // per device. EndGame must leave her disconnected.
        _play.Host.Alice.Run(() => connected = PhotonNetwork.connected);
        Assert.False(connected);
    }

    [Fact]
    public void EachStageActsOnceWhicheverSideIsSecondAndTheLevelLoadsOnce()
    {
        // Bob loads and becomes ready only second, reversing the first test. The scene load, data
        // send and countdown must each log once per player, with no repeat from the side that went
        // second.
        string output = Meet() + _play.Do("frames 20", "bob PhotonController.SceneIsLoaded", "frames 2", "alice PhotonController.SceneIsLoaded", "frames 2",
            "alice PhotonController.ReadyToPlay", "frames 2", "bob PhotonController.ReadyToPlay", "frames 2",
            "bob PhotonController.SendMyTime 80", "frames 2", "alice PhotonController.SendMyTime 75", "frames 2");

        foreach (string player in new[] { "alice", "bob" })
        {
            Assert.Equal(1, Play.Count(output, player + " log: Scene 1 loaded"));
            Assert.Equal(1, Play.Count(output, player + " log: warning: SendMyDataToOpponent"));
            Assert.Equal(1, Play.Count(output, player + " log: Count down begins"));
        }
        Assert.Equal(1, Play.Count(output, "alice log: Opponent time is 80"));
        Assert.Equal(1, Play.Count(output, "bob log: Opponent time is 75"));
    }
}
