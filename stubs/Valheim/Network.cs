// Stand-in for the game Valheim: the game scene ("main") with Game and the client side of ZNet,
// which connects to a registered DedicatedServer and plays the password handshake frame by frame.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>The channel to one peer; the stand-in's messages are method calls, so it carries nothing.</summary>
public class ZRpc
{
}

public class ZNetPeer
{
    public ZRpc m_rpc;
    public bool m_server;
}

public class Game : MonoBehaviour
{
    public static Game instance { get; private set; }

    // The character chosen on the frontend, handed to the next game scene.
    private static PlayerProfile s_profileToLoad;

    private PlayerProfile m_playerProfile;
    private bool m_shuttingDown;

    internal static void ResetStatics()
    {
        instance = null;
        s_profileToLoad = null;
    }

    internal static void SetProfile(PlayerProfile profile) => s_profileToLoad = profile;

    /// <summary>The game scene: HUD, pause menu, text dialog, popup, then Game and ZNet, which connects.</summary>
    internal static void BuildScene()
    {
        Canvas canvas = Gui.RootCanvas("GUI");
        Gui.AddEventSystem();
        UnifiedPopup popup = UnifiedPopup.Create(canvas.transform);
        Hud.Create(canvas.transform);
        Menu.Create(canvas.transform);
        TextInput.Create(canvas.transform);
        popup.transform.SetAsLastSibling();
        var main = new GameObject("GameMain");
        main.AddComponent<Game>();
        main.AddComponent<ZNet>();
    }

    private void Awake()
    {
        instance = this;
        m_playerProfile = s_profileToLoad;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    // A connection that ends in an error leaves the world; the frontend then shows why.
    private void Update()
    {
        if (!m_shuttingDown && ZNet.IsError(ZNet.GetConnectionStatus())) Logout();
    }

    public PlayerProfile GetPlayerProfile() => m_playerProfile;

    public bool IsShuttingDown() => m_shuttingDown;

    public void Logout()
    {
        if (m_shuttingDown) return;
        ContinueLogout();
    }

    public void ContinueLogout()
    {
        m_shuttingDown = true;
        SceneManager.LoadScene("start");
    }
}

public class ZNet : MonoBehaviour
{
    public enum ConnectionStatus
    {
        None,
        Connecting,
        Connected,
        ErrorVersion,
        ErrorDisconnected,
        ErrorConnectFailed,
        ErrorPassword,
        ErrorAlreadyConnected,
        ErrorBanned,
        ErrorFull
    }

    public static ZNet instance { get; private set; }

    // Static as in the game, so an error outlives the scene and the frontend can report it.
    private static ConnectionStatus m_connectionStatus = ConnectionStatus.None;
    private static ServerJoinDataDedicated s_serverTarget;

    private readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();
    private DedicatedServer m_server;
    private bool m_handshakeSent;
    // The server's answer to the peer info, delivered in the frame after it was sent.
    private bool m_answerPending;
    private bool m_answerAccepted;
    private ZRpc m_answerRpc;

    internal static void ResetStatics()
    {
        instance = null;
        m_connectionStatus = ConnectionStatus.None;
        s_serverTarget = default(ServerJoinDataDedicated);
    }

    internal static void SetServerTarget(ServerJoinDataDedicated target) => s_serverTarget = target;

    internal static void ResetConnectionStatus() => m_connectionStatus = ConnectionStatus.None;

    internal static bool IsError(ConnectionStatus status) => status >= ConnectionStatus.ErrorVersion;

    public static ConnectionStatus GetConnectionStatus() => m_connectionStatus;

    /// <summary>Connects to the target the frontend chose: one peer, the server.</summary>
    private void Awake()
    {
        instance = this;
        m_connectionStatus = ConnectionStatus.Connecting;
        m_server = ValheimStandIn.FindServer(s_serverTarget.m_host, s_serverTarget.m_port);
        m_peers.Add(new ZNetPeer { m_server = true, m_rpc = new ZRpc() });
        Hud.SetStatus("Connecting to " + s_serverTarget);
    }

    public void OnDestroy()
    {
        if (instance == this) instance = null;
        if (!IsError(m_connectionStatus)) m_connectionStatus = ConnectionStatus.None;
    }

    private void Update()
    {
        ZNetPeer peer = GetServerPeer();
        if (m_answerPending)
        {
            m_answerPending = false;
            if (m_answerAccepted) RPC_PeerInfo(m_answerRpc);
            else RPC_Error(m_answerRpc, (int)ConnectionStatus.ErrorPassword);
            return;
        }
        if (m_handshakeSent || peer == null) return;
        m_handshakeSent = true;
        // The server was unregistered after the frontend found it.
        if (m_server == null)
        {
            m_connectionStatus = ConnectionStatus.ErrorConnectFailed;
            return;
        }
        // The server opens with its handshake, saying whether it wants a password.
        RPC_ClientHandshake(peer.m_rpc, m_server.Password.Length > 0, m_server.Salt);
    }

    public bool IsServer() => false;

    public ZNetPeer GetServerPeer() => m_peers.Find(peer => peer.m_server);

    public List<ZNetPeer> GetPeers() => m_peers;

    /// <summary>
    /// The server's handshake: the client answers with its peer info, which carries the password
    /// entered for this join, or asks the player for one when none was entered.
    /// </summary>
    public void RPC_ClientHandshake(ZRpc rpc, bool needPassword, string serverPasswordSalt)
    {
        if (!needPassword)
            SendPeerInfo(rpc, null);
        else if (!string.IsNullOrEmpty(FejdStartup.ServerPassword))
            SendPeerInfo(rpc, FejdStartup.ServerPassword);
        else
            TextInput.RequestText("Password required", OnPasswordCancel);
    }

    /// <summary>The server reads the peer info now and answers in the next frame.</summary>
    private void SendPeerInfo(ZRpc rpc, string password)
    {
        if (password != null) m_server.ReceivedPasswords.Add(password);
        m_answerRpc = rpc;
        m_answerAccepted = m_server.Accepts(password ?? "");
        m_answerPending = true;
    }

    private void OnPasswordCancel()
    {
        if (Game.instance) Game.instance.Logout();
    }

    /// <summary>The server let the client in.</summary>
    public void RPC_PeerInfo(ZRpc rpc)
    {
        m_connectionStatus = ConnectionStatus.Connected;
        PlayerProfile profile = Game.instance ? Game.instance.GetPlayerProfile() : null;
        string name = profile != null ? profile.GetName() : "";
        m_server.Players.Add(name);
        Hud.SetStatus("Connected to " + s_serverTarget + " as " + name);
    }

    /// <summary>The server refused the client; Game leaves the world on the error.</summary>
    public void RPC_Error(ZRpc rpc, int error)
    {
        m_connectionStatus = (ConnectionStatus)error;
        Hud.SetStatus("Disconnected: " + m_connectionStatus);
    }
}
