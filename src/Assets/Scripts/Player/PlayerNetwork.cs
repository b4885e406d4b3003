/*
 * Keeps the player object alive across scene loads and, on the server, moves it to the position
 * and rotation of the next start position given by CustomNetworkManager.
 */
using Mirror;
using UnityEngine;

public class PlayerNetwork : NetworkBehaviour
{
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    [Server]
    public void OnServerSceneLoaded()
    {
        Transform startPos = CustomNetworkManager.Instance.GetStartPosition();
        transform.position = startPos.position;
        transform.rotation = startPos.rotation;
    }
}
