using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

public class SessionTests : GameTest
{
    [Fact]
    public void HostCreatesLobbyAndSpawnsHostPlayerAtLobbyStart()
    {
        Do("host", "wait 1");

        Assert.Contains("Steam: created lobby", Log);
        Assert.Contains("Server spawned game state manager.", Log);
        Assert.True(NetworkServer.active);
        Assert.Equal(GameStateManager.GameState.Lobby, GameStateManager.Instance.CurrentGameState);
        Vector3 position = LocalPlayer.transform.position;
        Assert.Contains(Engine.LiveObjects().Select(go => go.GetComponent<NetworkStartPosition>()).Where(p => p != null),
            p => Vector3.Distance(p.transform.position, position) < 0.1f);
    }
}
