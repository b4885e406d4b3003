// Stand-in for Steamworks.NET's lobby calls: there is no Steam client, so they print what they do.
using UnityEngine;

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public override string ToString() => m_SteamID.ToString();
    }

    public static class SteamMatchmaking
    {
        private static ulong _nextLobby = 109775240000000001;

        public static CSteamID CreateLobby(int maxMembers)
        {
            var lobby = new CSteamID { m_SteamID = _nextLobby++ };
            Debug.Log($"Steam: created lobby {lobby} for {maxMembers} players");
            return lobby;
        }

        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            Debug.Log($"Steam: left lobby {steamIDLobby}");
        }
    }
}
