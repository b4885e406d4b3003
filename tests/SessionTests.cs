/*
 * Checks hosting, joining, readying, returning to the hub, leaving and disconnecting through the
 * example's session commands, reading Mirror's NetworkServer state, GameStateManager.Instance and
 * the log. Players and AtStartPosition scan Engine.LiveObjects on each read, and a player counts
 * as at a start when within 0.1 units of any NetworkStartPosition.
 */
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
        // The host's player must spawn within 0.1 units of one of the NetworkStartPosition
        // objects.
        Vector3 position = LocalPlayer.transform.position;
        Assert.Contains(Engine.LiveObjects().Select(go => go.GetComponent<NetworkStartPosition>()).Where(p => p != null),
            p => Vector3.Distance(p.transform.position, position) < 0.1f);
    }
}

public class SessionPlayerTests : GameTest
{
    private static PlayerMovement[] Players => Engine.LiveObjects().Select(go => go.GetComponent<PlayerMovement>()).Where(p => p != null).ToArray();

    private static bool AtStartPosition(PlayerMovement player) => Engine.LiveObjects().Select(go => go.GetComponent<NetworkStartPosition>())
        .Any(p => p != null && Vector3.Distance(p.transform.position, player.transform.position) < 0.1f);

    [Fact]
    public void JoinSpawnsPlayerInLobbyButNotInGame()
    {
        Do("host", "join", "wait 1");
        Assert.Equal(2, Players.Length);

        // Once both are ready the game is running, and a further join spawns no player: the count
        // stays two and the skip is logged.
        Do("ready 0", "ready 1", "join", "wait 1");
        Assert.Equal(2, Players.Length);
        Assert.Contains("Skipping spawn player.", Log);
    }

    [Fact]
    public void AllReadyLoadsGameWithPlayersAtDungeonStarts()
    {
        // Readying then unreadying leaves 0 of 2; the state changes to InGame only on the ready
        // that makes 2 of 2, loading the dungeon with every player on a start.
        Do("host", "join", "wait 1", "ready 0", "unready 0");
        Assert.Contains("has unreadied up. Waiting for: 0/2 players", Log);

        Do("ready 0");
        Assert.Equal(GameStateManager.GameState.Lobby, GameStateManager.Instance.CurrentGameState);

        Do("ready 1");
        Assert.Equal(GameStateManager.GameState.InGame, GameStateManager.Instance.CurrentGameState);
        Assert.Contains("Game state changed from Lobby to InGame", Log);
        Assert.NotNull(Find<DungeonHandler>());
        Assert.All(Players, p => Assert.True(AtStartPosition(p)));
    }

    [Fact]
    public void HubBringsPlayersBackToLobbyStarts()
    {
        EnterGame();
        // The hub command returns the state to Lobby, removes the dungeon handler and puts the
        // single player on a start.
        Do("hub", "wait 1");

        Assert.Equal(GameStateManager.GameState.Lobby, GameStateManager.Instance.CurrentGameState);
        Assert.Null(Find<DungeonHandler>());
        Assert.True(AtStartPosition(Players.Single()));
    }

    [Fact]
    public void LeavingRemovesPlayerAndReadyMark()
    {
        // Player 1 readies then leaves; its mark must go with it, because player 0 readying alone
        // then starts the game.
        Do("host", "join", "wait 1", "ready 1", "leave 1");
        Assert.Single(Players);

        Do("ready 0");
        Assert.Equal(GameStateManager.GameState.InGame, GameStateManager.Instance.CurrentGameState);
    }

    [Fact]
    public void DisconnectReturnsToMainMenuAndHostStartsFresh()
    {
        // Disconnect stops the server, removes players and the GameStateManager and leaves the
        // lobby; hosting again must make exactly one player and one manager.
        Do("host", "join", "wait 1", "disconnect", "wait 0.1");
        Assert.False(NetworkServer.active);
        Assert.Empty(Players);
        Assert.Null(Find<GameStateManager>());
        Assert.Contains("Steam: left lobby", Log);

        Do("host", "wait 1");
        Assert.Single(Players);
        Assert.Single(Engine.LiveObjects(), go => go.GetComponent<GameStateManager>() != null);
    }

    [Fact]
    public void OnlyLocalPlayerListens()
    {
        Do("host", "join", "wait 1");
        // Each player's StudioListener is enabled exactly when isLocalPlayer is true, so with two
        // players only the local one listens.
        Assert.All(Players, p => Assert.Equal(p.isLocalPlayer, p.GetComponent<FMODUnity.StudioListener>().enabled));
    }
}
