/*
 * Scene singleton holding the lobby/in-game state. The first instance is kept and later ones are
 * destroyed. It survives scene loads only if the server is running at Awake. Only the server sets
 * the state, and the SyncVar hook logs each change on clients.
 */
using UnityEngine;
using Mirror;

public class GameStateManager : NetworkBehaviour
{
    public static GameStateManager Instance { get; private set; }

    public enum GameState
    {
        Lobby,
        InGame
    }

    [SyncVar(hook = nameof(OnGameStateChanged))]
    public GameState CurrentGameState;

    private void Awake()
    {
        if(Instance == null)
        {
            Instance = this;
            if (NetworkServer.active)
            {
                DontDestroyOnLoad(gameObject);
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }

    [Server]
    public void SetGameState(GameState newState)
    {
        CurrentGameState = newState;
    }

    private void OnGameStateChanged(GameState oldState, GameState newState)
    {
        Debug.Log($"Game state changed from {oldState} to {newState}");
    }
}
