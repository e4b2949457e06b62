// Stand-in for the game Valheim: join targets, the queued join request, the matchmaking look-ups
// and the platform user id. Only dedicated servers exist here: there are no lobbies or friends.
using System;
using System.Net;
using Splatform;
using UnityEngine;

public enum ServerJoinDataType
{
    None,
    Steam,
    Dedicated = 3
}

public struct ServerJoinDataDedicated
{
    public string m_host;
    public ushort m_port;

    public ServerJoinDataDedicated(string host, ushort port)
    {
        m_host = host;
        m_port = port;
    }

    public override string ToString() => ValheimStandIn.Endpoint(m_host, m_port);
}

public struct ServerJoinData
{
    public static readonly ServerJoinData None = default(ServerJoinData);

    public ServerJoinDataType m_type;
    private ServerJoinDataDedicated m_dedicated;

    public ServerJoinData(ServerJoinDataDedicated dedicated)
    {
        m_type = ServerJoinDataType.Dedicated;
        m_dedicated = dedicated;
    }

    public ServerJoinDataDedicated Dedicated => m_dedicated;

    // Only dedicated targets can be made here, so only they can be valid.
    public bool IsValid => m_type == ServerJoinDataType.Dedicated && !string.IsNullOrEmpty(m_dedicated.m_host);
}

/// <summary>Where a join request waits (from an invite or the command line) until the frontend takes it.</summary>
public class ZSteamMatchmaking
{
    public static ZSteamMatchmaking instance { get; private set; }

    private ServerJoinData m_joinData = ServerJoinData.None;

    internal static void Create()
    {
        if (instance == null) instance = new ZSteamMatchmaking();
    }

    internal static void ResetStatics() => instance = null;

    /// <summary>Queues "host:port", "host" (port 2456) or "[v6]:port"; an address that does not parse is dropped.</summary>
    public void QueueServerJoin(string addr)
    {
        if (ValheimStandIn.TryParseAddress(addr, out string host, out ushort port))
            m_joinData = new ServerJoinData(new ServerJoinDataDedicated(host, port));
    }

    /// <summary>Hands out the queued request once.</summary>
    public bool GetJoinHost(out ServerJoinData joinData)
    {
        joinData = m_joinData;
        m_joinData = ServerJoinData.None;
        return joinData.IsValid;
    }
}

/// <summary>What a lobby or server list knows about a server; dedicated servers have none of it.</summary>
public class ServerMatchmakingData
{
    public string m_joinCode = "";
    public PlatformUserID m_hostUser;
}

public class MultiBackendMatchmaking : MonoBehaviour
{
    public static MultiBackendMatchmaking Instance { get; private set; }

    internal static void Create()
    {
        var owner = new GameObject("MultiBackendMatchmaking");
        owner.AddComponent<MultiBackendMatchmaking>();
        DontDestroyOnLoad(owner);
    }

    internal static void ResetStatics() => Instance = null;

    private void Awake() => Instance = this;

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    /// <summary>
    /// The address a host resolved to: an IP literal is its own address, a registered server's name
    /// resolves to that server's address; anything else has not been resolved.
    /// </summary>
    public static bool GetServerIPCached(ServerJoinDataDedicated server, out IPEndPoint address)
    {
        address = null;
        if (string.IsNullOrEmpty(server.m_host)) return false;
        if (IPAddress.TryParse(server.m_host, out IPAddress literal))
            address = new IPEndPoint(literal, server.m_port);
        else if (ValheimStandIn.FindHost(server.m_host)?.Address is IPAddress resolved)
            address = new IPEndPoint(resolved, server.m_port);
        return address != null;
    }

    public static ServerMatchmakingData GetServerMatchmakingData(ServerJoinData server, DateTime cutoff) =>
        new ServerMatchmakingData();
}

namespace Splatform
{
    public struct PlatformUserID : IEquatable<PlatformUserID>
    {
        // Dedicated servers have no host user, so nothing here makes an id: every one is the invalid default.
        private readonly string m_id;

        public bool IsValid => !string.IsNullOrEmpty(m_id);

        public static bool operator ==(PlatformUserID left, PlatformUserID right) => left.Equals(right);
        public static bool operator !=(PlatformUserID left, PlatformUserID right) => !left.Equals(right);
        public bool Equals(PlatformUserID other) => string.Equals(m_id ?? "", other.m_id ?? "", StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is PlatformUserID other && Equals(other);
        public override int GetHashCode() => (m_id ?? "").GetHashCode();
    }
}
