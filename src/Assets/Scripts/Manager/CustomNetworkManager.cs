/*
 * Runs a lobby-then-game session on Mirror as one static instance that survives scene loads.
 * Server start spawns a single game state manager. Each server scene change sets that manager's
 * state and records the scene; the lobby scene also resets readiness and, after a delay, spawns
 * players for connections that lack one. Players joining while the lobby is loaded are spawned
 * after half a second. SetPlayerReady counts readied connections and loads the game scene once
 * every connected player is ready, and disconnect handlers clear that bookkeeping and send the
 * local side to the main menu.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CustomNetworkManager : NetworkManager
{
    [Scene]
    public string lobbyScene;
    [Scene]
    public string gameScene;
    [Scene]
    public string mainMenuScene;

    [SerializeField] GameObject gameStateManagerPrefab;

    /// <summary>
    /// Connections that have readied up; its count is compared with numPlayers to decide when the
    /// game starts.
    /// </summary>
    readonly List<NetworkConnection> readyPlayers = new List<NetworkConnection>();
    /// <summary>
    /// Keyed by netId; entries are removed here when their connection disconnects.
    /// </summary>
    readonly Dictionary<uint, bool> clientSceneReadyStates = new Dictionary<uint, bool>();

    string _currentLoadedScene;
    GameStateManager _gameStateManager;
    SteamScript _steamScript;

    public static CustomNetworkManager Instance { get; private set; }

    private void Awake()
    {
        _steamScript = GetComponent<SteamScript>();

        // The first instance wins and is kept across scene loads; any later copy destroys itself.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Debug.LogError("Found more than one Network Manager instance in the scene.");
            Destroy(gameObject);
        }
    }

    private void CreateGameStateManagerObject()
    {
        // Creation is skipped while a manager reference is still held, so only one is spawned
        // while it exists.
        if (_gameStateManager == null)
        {
            _gameStateManager = Instantiate(gameStateManagerPrefab).GetComponent<GameStateManager>();
            // Instantiate alone is local; NetworkServer.Spawn makes the object exist on clients
            // too.
            NetworkServer.Spawn(_gameStateManager.gameObject);
            Debug.Log("Server spawned game state manager.");
        }
    }

    public override void OnStartServer()
    {
        CreateGameStateManagerObject();
        base.OnStartServer();
    }

    public void OnServerInitialized()
    {
        Debug.Log("Server Initialized");
    }

    public override void OnServerSceneChanged(string sceneName)
    {
        base.OnServerSceneChanged(sceneName);

        if (sceneName == lobbyScene)
        {
            // The null-conditional lets the scene change go ahead even if no manager was created.
            _gameStateManager?.SetGameState(GameStateManager.GameState.Lobby);

            _currentLoadedScene = lobbyScene;
            // The lobby path runs the respawn coroutine, while the game scene hands off to the
            // scene's DungeonHandler if one is found.
            StartCoroutine(InitializeLobby());
        }
        else if (sceneName == gameScene)
        {
            _gameStateManager?.SetGameState(GameStateManager.GameState.InGame);

            _currentLoadedScene = gameScene;

            FindFirstObjectByType<DungeonHandler>()?.OnServerSceneLoaded();
        }
    }

    public override void OnServerAddPlayer(NetworkConnectionToClient conn)
    {
        base.OnServerAddPlayer(conn);
        Debug.Log($"SERVER: Player joined with ID: {conn.connectionId}");
    }

    public override void OnServerConnect(NetworkConnectionToClient conn)
    {
        Debug.Log("On Server Connect");

        // _currentLoadedScene is set only in OnServerSceneChanged, so a connection that arrives
        // before the first lobby scene change is not spawned here.
        if (_currentLoadedScene == lobbyScene)
        {
            Debug.Log("Confirmed Lobby Scene. Spawning newly joined player.");
            // DelayedSpawnPlayer checks conn.identity after the wait, so a connection that got a
            // player object in the meantime is not given a second one.
            StartCoroutine(DelayedSpawnPlayer(conn, 0.5f));
        }
        else
            Debug.Log("Active scene not lobby or player connected is host. Skipping spawn player.");

        base.OnServerConnect(conn);
    }

    public override void OnServerDisconnect(NetworkConnectionToClient conn)
    {
        // Removing a connection that never readied up does nothing.
        readyPlayers.Remove(conn);
        Debug.Log("Server was disconnected");

        // Ready-state entries are keyed by netId, which can only be read while the connection
        // still has a player object.
        if (conn.identity != null)
        {
            clientSceneReadyStates.Remove(conn.identity.netId);
            DisconnectClient(conn);
        }

        base.OnServerDisconnect(conn);
    }

    public override void OnClientDisconnect()
    {
        Debug.Log("Client was disconnected");
        ReturnToMainMenu();
        base.OnClientDisconnect();
    }

    public override void OnClientConnect()
    {
        Debug.Log("Client has connected.");

        base.OnClientConnect();
    }

    public void DisconnectHost()
    {
        // A client that is not hosting returns here without doing anything.
        if (!NetworkServer.active)
            return;

        Debug.Log("Host is disconnecting - shutting down server");

        // disconnect any other connected clients.
        foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values)
        {
            if (conn != null && conn.isReady)
            {
                Debug.Log("disconnect client from DisconnectHost");
                DisconnectClient(conn);
            }
        }

        // ReturnToMainMenu reads NetworkClient.localPlayer, so it runs before StopHost shuts the
        // client down.
        ReturnToMainMenu();
        StopHost();

        _steamScript?.LeaveLobby();
    }

    public void DisconnectClient(NetworkConnection conn)
    {
        // make sure the connection is valid before trying to disconnect it.
        if (conn != null && conn.isReady)
        {
            Debug.Log($"Disconnecting client: {conn.identity.netId}...");
            conn.Disconnect();

            if (conn.identity.isLocalPlayer)
            {
                _steamScript?.LeaveLobby();
            }
        }
    }

    [Server]
    IEnumerator InitializeLobby()
    {
        // Readiness resets each time the lobby loads, so players coming back from a game must
        // ready up again.
        readyPlayers.Clear();

        foreach (var conn in NetworkServer.connections.Values)
        {
            if (conn != null && conn.identity != null)
            {
                PlayerNetwork player = conn.identity.GetComponent<PlayerNetwork>();

                if (player != null)
                {
                    player.OnServerSceneLoaded();
                }
            }
        }

        yield return new WaitForSeconds(0.5f);

        SpawnAllPlayers();
    }

    // this gets called by InitializeLobby so we can wait for a delay on scene load, otherwise the spawn may happen before scene is fully loaded.
    [Server]
    public void SpawnAllPlayers()
    {
        foreach (var conn in NetworkServer.connections.Values)
        {
            // Connections that kept their player object across the scene change are skipped; only
            // those without one get a new player at the next start position.
            if (conn.identity == null)
            {
                Transform startPos = GetStartPosition();
                GameObject player = Instantiate(playerPrefab, startPos.position, startPos.rotation);
                NetworkServer.AddPlayerForConnection(conn, player);
            }
        }
    }

    [Server]
    public IEnumerator DelayedSpawnPlayer(NetworkConnectionToClient conn, float delay)
    {
        yield return new WaitForSeconds(delay);

        // check if a player object exists for the connecting player.
        if (conn.identity == null)
        {
            Transform startPos = GetStartPosition();
            GameObject player = Instantiate(playerPrefab, startPos.position, startPos.rotation);
            NetworkServer.AddPlayerForConnection(conn, player);
            Debug.Log($"Spawned player object for connection: {conn.connectionId}");
        }
    }

    [Server]
    public void ReturnToPlayerHub()
    {
        // Loading the lobby triggers OnServerSceneChanged, which resets readiness and respawns
        // missing players.
        ServerChangeScene(lobbyScene);
    }

    [Server]
    private void ReturnToMainMenu()
    {
        // With no local player object, the main menu scene is loaded directly; with one that lacks
        // PlayerSceneHandler, nothing happens.
        NetworkIdentity localPlayer = NetworkClient.localPlayer;
        if (localPlayer != null)
        {
            localPlayer.GetComponent<PlayerSceneHandler>()?.GoToMainMenu();
        }
        else
        {
            Debug.Log("Could not find Player Scene Handler");
            SceneManager.LoadScene(mainMenuScene);
        }
    }

    [Server]
    public void SetPlayerReady(NetworkConnection conn, bool isReady)
    {
        if (isReady)
        {
            readyPlayers.Add(conn);
            Debug.Log($"Player {conn.identity.netId} has readied up. Waiting for: {readyPlayers.Count}/{numPlayers} players to ready up.");
        }

        else
        {
            readyPlayers.Remove(conn);
            Debug.Log($"Player {conn.identity.netId} has unreadied up. Waiting for: {readyPlayers.Count}/{numPlayers} players to ready up.");
        }

        CheckAllPlayersReady();
    }

    [Server]
    private void CheckAllPlayersReady()
    {
        // numPlayers > 0 keeps an empty server from counting as all ready; with 3 players, the
        // game loads when the third ready call makes the count 3/3.
        if (readyPlayers.Count == numPlayers && numPlayers > 0)
        {
            Debug.Log("All players ready. Loading game scene.");
            ServerChangeScene(gameScene);
        }
    }
}
