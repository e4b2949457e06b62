/*
 * Tracks which server this client has actually joined and decides whether a configured server
 * target is that server. Joining stores the requested join data, and Connected copies it into the
 * connected record only when a client-side ZNet accepts the server peer's RPC. IsConfigured then
 * tries four matches in turn: exact host and port, cached resolved IP, matchmaking join code, and
 * the Steam host user. Destroyed and Clear reset the shared static state.
 */
using System;

namespace AlbeRel.ScrubbedTitleScreen
{
    // Recognizes Valheim's current client only after its direct socket connects.
    internal static class CurrentServer
    {
        private static ServerJoinData _requested;
        private static ServerJoinData _connected;
        private static ZNet _network;

        internal static bool ShouldHide(ServerTarget server, bool hideOnCurrentServer) =>
            hideOnCurrentServer && IsConfigured(server);

        internal static void Joining(ServerJoinData server) => _requested = server;

        internal static void Connected(ZNet network, ZRpc rpc)
        {
            // Ignores hosts, connections that have not completed, and RPCs other than the server
            // peer's, so only the real server connection confirms the join.
            if (!network || network.IsServer() || ZNet.GetConnectionStatus() != ZNet.ConnectionStatus.Connected || network.GetServerPeer()?.m_rpc != rpc) return;
            _network = network;
            // Whatever Joining last stored becomes the connected server, so Joining must run
            // before the connection completes.
            _connected = _requested;
        }

        internal static bool IsConfigured(ServerTarget server)
        {
            // A recorded ZNet that is no longer ZNet.instance is stale, so it never counts as
            // connected.
            if (server is null || !_network || _network != ZNet.instance || _network.IsServer() ||
                ZNet.GetConnectionStatus() != ZNet.ConnectionStatus.Connected) return false;
            if (JoinNative.Matches(_connected, server)) return true;
            if (!_connected.IsValid || !MultiBackendMatchmaking.Instance) return false;
            // A dedicated join on another port cannot be the same server, so the address and
            // matchmaking lookups are skipped.
            if (_connected.m_type == ServerJoinDataType.Dedicated && _connected.Dedicated.m_port != server.Port) return false;

            var configured = new ServerJoinData(new ServerJoinDataDedicated(server.Host, server.Port));
            // Host "MyHost" joined on port 2456 still matches a target written as its IP on port
            // 2456 when both cached lookups succeed and resolve to equal addresses.
            if (_connected.m_type == ServerJoinDataType.Dedicated && _connected.Dedicated.m_port == server.Port &&
                MultiBackendMatchmaking.GetServerIPCached(_connected.Dedicated, out var connectedAddress) &&
                MultiBackendMatchmaking.GetServerIPCached(configured.Dedicated, out var configuredAddress) &&
                connectedAddress != null && connectedAddress.Equals(configuredAddress)) return true;

            var liveCurrent = MultiBackendMatchmaking.GetServerMatchmakingData(_connected, default(DateTime));
            var liveTarget = MultiBackendMatchmaking.GetServerMatchmakingData(configured, default(DateTime));
            // When both sides have a join code, the codes alone decide, and unequal codes return
            // false without checking the host user.
            if (!string.IsNullOrEmpty(liveCurrent.m_joinCode) && !string.IsNullOrEmpty(liveTarget.m_joinCode))
                return liveCurrent.m_joinCode == liveTarget.m_joinCode;
            return _connected.m_type == ServerJoinDataType.Steam && liveCurrent.m_hostUser.IsValid &&
                liveTarget.m_hostUser.IsValid && liveCurrent.m_hostUser == liveTarget.m_hostUser;
        }

        internal static void Destroyed(ZNet network)
        {
            // A destroyed ZNet other than the one recorded leaves the state untouched; the
            // requested server survives for a later Connected.
            if (_network != network) return;
            _network = null;
            _connected = ServerJoinData.None;
        }

        internal static void Clear()
        {
            _requested = _connected = ServerJoinData.None;
            _network = null;
        }
    }
}
