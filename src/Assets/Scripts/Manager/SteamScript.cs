/*
 * Hosts a game by creating a Steam lobby sized by maxPlayers and then starting the
 * CustomNetworkManager on the same object as host. The lobby id is kept so LeaveLobby leaves that
 * same lobby, and Awake must run before HostLobby.
 */
using Steamworks;
using UnityEngine;

public class SteamScript : MonoBehaviour
{
    [Header("Lobby Settings")]
    [SerializeField] private int maxPlayers = 4;

    private CustomNetworkManager _networkManager;
    private CSteamID _lobbyId;

    private void Awake()
    {
        _networkManager = GetComponent<CustomNetworkManager>();
    }

    public void HostLobby()
    {
        _lobbyId = SteamMatchmaking.CreateLobby(maxPlayers);
        _networkManager.StartHost();
    }

    public void LeaveLobby()
    {
        SteamMatchmaking.LeaveLobby(_lobbyId);
    }
}
