// Stand-in for Mirror, host only: the server and its local client are one process, a remote client is a
// connection that the example opens and closes. Commands and Rpcs run where they are called; SyncVar hooks
// fire at the end of each frame for every changed field of a spawned object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Mirror
{
    public class CommandAttribute : Attribute
    {
        public bool requiresAuthority = true;
    }

    public class ClientRpcAttribute : Attribute
    {
    }

    public class ServerAttribute : Attribute
    {
    }

    public class SceneAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public uint netId { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
        internal readonly Dictionary<FieldInfo, object> _syncValues = new Dictionary<FieldInfo, object>();
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer => NetworkServer.active && GetComponentInParent<NetworkIdentity>()?.netId > 0;
        public bool isLocalPlayer => GetComponentInParent<NetworkIdentity>()?.isLocalPlayer ?? false;

        public virtual void OnStartServer()
        {
        }
    }

    public class NetworkConnection
    {
        public int connectionId;
        public bool isReady;
        public NetworkIdentity identity;

        public void Disconnect()
        {
            if (isReady && !NetworkServer._disconnecting.Contains(this))
            {
                NetworkServer._disconnecting.Add(this);
            }
        }
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
    }

    public class NetworkStartPosition : MonoBehaviour
    {
    }

    public static class NetworkClient
    {
        public static NetworkIdentity localPlayer { get; internal set; }
    }

    public static class NetworkServer
    {
        public static bool active { get; private set; }
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        internal static readonly List<NetworkConnection> _disconnecting = new List<NetworkConnection>();
        private static readonly List<NetworkIdentity> _spawned = new List<NetworkIdentity>();
        private static uint _nextNetId = 1;

        internal static void Start()
        {
            active = true;
        }

        public static void Spawn(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (!active || _spawned.Contains(identity))
            {
                return;
            }
            identity.netId = _nextNetId++;
            _spawned.Add(identity);
            foreach (FieldInfo field in SyncVars(identity))
            {
                identity._syncValues[field] = field.GetValue(Owner(identity, field));
            }
            foreach (NetworkBehaviour behaviour in obj.GetComponentsInChildren<NetworkBehaviour>())
            {
                behaviour.OnStartServer();
            }
        }

        public static void Destroy(GameObject obj)
        {
            _spawned.Remove(obj.GetComponent<NetworkIdentity>());
            Object.Destroy(obj);
        }

        public static void AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            conn.identity = player.GetComponent<NetworkIdentity>();
            conn.identity.isLocalPlayer = conn.connectionId == 0;
            if (conn.identity.isLocalPlayer)
            {
                NetworkClient.localPlayer = conn.identity;
            }
            Spawn(player);
        }

        private static IEnumerable<FieldInfo> SyncVars(NetworkIdentity identity) =>
            identity.GetComponentsInChildren<NetworkBehaviour>().Select(b => b.GetType()).Distinct()
                .SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(f => f.IsDefined(typeof(SyncVarAttribute)));

        private static NetworkBehaviour Owner(NetworkIdentity identity, FieldInfo field) =>
            identity.GetComponentsInChildren<NetworkBehaviour>().First(b => field.DeclaringType.IsInstanceOfType(b));

        internal static void CheckSyncVars()
        {
            _spawned.RemoveAll(identity => identity == null);
            foreach (NetworkIdentity identity in _spawned.ToList())
            {
                foreach (FieldInfo field in identity._syncValues.Keys.ToList())
                {
                    NetworkBehaviour owner = Owner(identity, field);
                    object oldValue = identity._syncValues[field];
                    object newValue = field.GetValue(owner);
                    if (!Equals(oldValue, newValue))
                    {
                        identity._syncValues[field] = newValue;
                        Engine.Send(owner, field.GetCustomAttribute<SyncVarAttribute>().hook, oldValue, newValue);
                    }
                }
            }
        }

        internal static void HandleDisconnects()
        {
            foreach (NetworkConnection conn in _disconnecting.ToList())
            {
                _disconnecting.Remove(conn);
                if (active && connections.ContainsKey(conn.connectionId))
                {
                    NetworkManager.singleton.OnServerDisconnect((NetworkConnectionToClient)conn);
                    connections.Remove(conn.connectionId);
                    conn.isReady = false;
                }
            }
        }

        internal static void Shutdown()
        {
            foreach (NetworkIdentity identity in _spawned.ToList())
            {
                Destroy(identity.gameObject);
            }
            foreach (NetworkConnectionToClient conn in connections.Values)
            {
                conn.isReady = false;
            }
            connections.Clear();
            _disconnecting.Clear();
            active = false;
            NetworkClient.localPlayer = null;
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public GameObject playerPrefab;
        [Scene] public string onlineScene;
        private int _startPositionIndex;
        private int _nextConnectionId;

        public static NetworkManager singleton { get; private set; }

        public int numPlayers => NetworkServer.connections.Values.Count(conn => conn.identity != null);

        /// <summary>
        /// Always round robin over the live start positions in this stub; Mirror's default spawn
        /// method picks a start position at random.
        /// </summary>
        public Transform GetStartPosition()
        {
            List<NetworkStartPosition> positions = Engine.LiveObjects()
                .Select(go => go.GetComponent<NetworkStartPosition>()).Where(p => p != null).ToList();
            return positions.Count == 0 ? null : positions[_startPositionIndex++ % positions.Count].transform;
        }

        public void StartHost()
        {
            // singleton is set only when StartHost runs in this stub, unlike Mirror's
            // NetworkManager, which sets it when it awakes.
            singleton = this;
            _nextConnectionId = 0;
            NetworkServer.Start();
            OnStartServer();
            ServerChangeScene(onlineScene);
            ConnectClient();
            OnClientConnect();
        }

        public NetworkConnectionToClient ConnectClient()
        {
            var conn = new NetworkConnectionToClient { connectionId = _nextConnectionId++, isReady = true };
            NetworkServer.connections[conn.connectionId] = conn;
            OnServerConnect(conn);
            return conn;
        }

        public void StopHost()
        {
            NetworkServer.Shutdown();
            OnClientDisconnect();
        }

        public void ServerChangeScene(string newSceneName)
        {
            // The scene loads at once here and OnServerSceneChanged follows in the same call;
            // Mirror loads the scene asynchronously and calls OnServerSceneChanged after loading
            // finishes.
            SceneManager.LoadScene(newSceneName);
            foreach (NetworkIdentity identity in Engine.LiveObjects().Select(go => go.GetComponent<NetworkIdentity>()).Where(i => i != null).ToList())
            {
                NetworkServer.Spawn(identity.gameObject);
            }
            OnServerSceneChanged(newSceneName);
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnServerSceneChanged(string sceneName)
        {
        }

        /// <summary>
        /// Empty in this stub; Mirror's default instantiates playerPrefab at a start position and
        /// calls AddPlayerForConnection.
        /// </summary>
        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
        }

        public virtual void OnServerConnect(NetworkConnectionToClient conn)
        {
        }

        public virtual void OnServerDisconnect(NetworkConnectionToClient conn)
        {
            if (conn.identity != null)
            {
                NetworkServer.Destroy(conn.identity.gameObject);
            }
        }

        public virtual void OnClientConnect()
        {
        }

        public virtual void OnClientDisconnect()
        {
        }
    }
}
