/*
 * On the server, calls OnServerSceneLoaded on the PlayerNetwork of every connection that has a
 * spawned identity, placing those players at start positions, then logs once.
 */
using Mirror;
using UnityEngine;

public class DungeonHandler : MonoBehaviour
{
    [Server]
    public void OnServerSceneLoaded()
    {
        foreach (var conn in NetworkServer.connections.Values)
        {
            if (conn.identity != null)
            {
                conn.identity.GetComponent<PlayerNetwork>()?.OnServerSceneLoaded();
            }
        }

        Debug.Log("Placed players at dungeon start positions.");
    }
}
