// Stand-in for the game Valheim: the host's side (not part of the game). The example host and the
// tests start the game, register dedicated servers and characters, and type console lines here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using UnityEngine;

/// <summary>A dedicated server the stand-in client can connect to; no socket is opened.</summary>
public sealed class DedicatedServer
{
    internal DedicatedServer(string host, ushort port, string password, IPAddress address)
    {
        Host = host;
        Port = port;
        Password = password ?? "";
        Address = address;
        Salt = Guid.NewGuid().ToString("N").Substring(0, 16);
    }

    public string Host { get; }
    public ushort Port { get; }

    /// <summary>Empty for a server without a password.</summary>
    public string Password { get; }

    /// <summary>
    /// What the host name resolves to. An IP literal resolves to itself; a name gets an address in
    /// the IPv6 documentation range derived from the name, which the host may replace to make a name
    /// and an IP literal the same machine.
    /// </summary>
    public IPAddress Address { get; set; }

    /// <summary>Every password a client sent in its peer info, in order.</summary>
    public List<string> ReceivedPasswords { get; } = new List<string>();

    /// <summary>The character names of the clients that were let in, in order.</summary>
    public List<string> Players { get; } = new List<string>();

    internal string Salt { get; }

    internal bool Accepts(string password) => Password.Length == 0 || password == Password;

    public override string ToString() => ValheimStandIn.Endpoint(Host, Port);
}

public static class ValheimStandIn
{
    internal const ushort DefaultPort = 2456;
    internal static readonly List<DedicatedServer> Servers = new List<DedicatedServer>();
    internal static readonly List<PlayerProfile> Characters = new List<PlayerProfile>();
    private static long s_lastPlayerId;

    /// <summary>The engine's reset, then every static of the game: a fresh process.</summary>
    public static void Reset()
    {
        StandIn.Reset();
        FejdStartup.ResetStatics();
        Game.ResetStatics();
        ZNet.ResetStatics();
        Menu.ResetStatics();
        Hud.ResetStatics();
        UnifiedPopup.ResetStatics();
        TextInput.ResetStatics();
        Terminal.ResetStatics();
        Console.ResetStatics();
        AudioMan.ResetStatics();
        MultiBackendMatchmaking.ResetStatics();
        ZSteamMatchmaking.ResetStatics();
        PlatformPrefs.ResetStatics();
        Gui.ResetStatics();
        Servers.Clear();
        Characters.Clear();
        s_lastPlayerId = 0;
    }

    /// <summary>
    /// Starts the game as it boots: the objects that live across scenes, then the frontend scene
    /// ("start"), built now so its Awake has run when this returns; Start runs in the first frame.
    /// </summary>
    public static void StartGame()
    {
        if (FejdStartup.instance || Game.instance)
            throw new InvalidOperationException("The game is running already: call Reset first.");
        StandIn.SceneBuilder = BuildScene;
        if (!Console.instance) Console.Create();
        if (!AudioMan.instance) AudioMan.Create();
        if (!MultiBackendMatchmaking.Instance) MultiBackendMatchmaking.Create();
        ZSteamMatchmaking.Create();
        BuildScene("start");
    }

    /// <summary>Registers a server at "host:port", "host" (port 2456) or "[v6 address]:port".</summary>
    public static DedicatedServer RegisterServer(string address, string password = "")
    {
        if (!TryParseAddress(address, out string host, out ushort port))
            throw new ArgumentException("Not a server address: " + address, nameof(address));
        if (FindServer(host, port) != null)
            throw new ArgumentException("A server is already registered at " + address, nameof(address));
        // A second port on a known host name resolves to the same machine.
        DedicatedServer sameHost = Servers.Find(server => SameHost(server.Host, host));
        IPAddress resolved = IPAddress.TryParse(host, out IPAddress literal) ? literal :
            sameHost != null ? sameHost.Address : DocumentationAddress(host);
        var registered = new DedicatedServer(host, port, password, resolved);
        Servers.Add(registered);
        return registered;
    }

    /// <summary>Adds a character to the list the frontend loads; its file name is its name in lower case.</summary>
    public static PlayerProfile AddCharacter(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("A character needs a name.", nameof(name));
        string filename = name.Trim().ToLowerInvariant();
        if (Characters.Exists(profile => profile.GetFilename() == filename))
            throw new ArgumentException("A character file named " + filename + " exists already.", nameof(name));
        var profile = new PlayerProfile(filename, name.Trim(), ++s_lastPlayerId, FileHelpers.FileSource.Local);
        Characters.Add(profile);
        return profile;
    }

    /// <summary>Types the line into the game's console and returns the lines it printed for it.</summary>
    public static string RunConsole(string line)
    {
        if (!Console.instance) throw new InvalidOperationException("The game is not running: call StartGame first.");
        return Console.instance.Submit(line);
    }

    private static void BuildScene(string sceneName)
    {
        if (sceneName == "start") FejdStartup.BuildScene();
        else if (sceneName == "main") Game.BuildScene();
    }

    internal static DedicatedServer FindServer(string host, ushort port) =>
        Servers.Find(server => server.Port == port && SameHost(server.Host, host));

    internal static DedicatedServer FindHost(string host) => Servers.Find(server => SameHost(server.Host, host));

    /// <summary>Host names compare without case; IP literals compare as addresses.</summary>
    private static bool SameHost(string left, string right)
    {
        if (string.Equals(left, right, StringComparison.OrdinalIgnoreCase)) return true;
        return IPAddress.TryParse(left ?? "", out IPAddress a) && IPAddress.TryParse(right ?? "", out IPAddress b) && a.Equals(b);
    }

    /// <summary>A stable address in 2001:db8::/32, the range reserved for examples, from the name.</summary>
    private static IPAddress DocumentationAddress(string host)
    {
        uint hash = 2166136261;
        foreach (char character in host.ToLowerInvariant()) hash = (hash ^ character) * 16777619;
        var bytes = new byte[16];
        bytes[0] = 0x20;
        bytes[1] = 0x01;
        bytes[2] = 0x0d;
        bytes[3] = 0xb8;
        BitConverter.GetBytes(hash).CopyTo(bytes, 12);
        return new IPAddress(bytes);
    }

    /// <summary>IPv6 hosts are bracketed so the port separator stays unambiguous.</summary>
    internal static string Endpoint(string host, ushort port) =>
        (host != null && host.Contains(":") ? "[" + host + "]" : host) + ":" + port;

    /// <summary>Reads "host", "host:port", "[v6]:port", "[v6]" or a bare IPv6 literal.</summary>
    internal static bool TryParseAddress(string address, out string host, out ushort port)
    {
        host = null;
        port = DefaultPort;
        string value = (address ?? "").Trim();
        string portText = null;
        if (value.StartsWith("["))
        {
            int close = value.IndexOf(']');
            if (close < 0) return false;
            host = value.Substring(1, close - 1);
            string rest = value.Substring(close + 1);
            if (rest.Length > 0)
            {
                if (!rest.StartsWith(":")) return false;
                portText = rest.Substring(1);
            }
        }
        else if (value.IndexOf(':') != value.LastIndexOf(':'))
            host = value; // several colons and no brackets: an IPv6 literal without a port
        else if (value.Contains(":"))
        {
            host = value.Substring(0, value.IndexOf(':'));
            portText = value.Substring(value.IndexOf(':') + 1);
        }
        else
            host = value;
        if (portText != null &&
            (!ushort.TryParse(portText, NumberStyles.None, CultureInfo.InvariantCulture, out port) || port == 0))
            return false;
        // A host with colons must be an IPv6 literal.
        return host.Length > 0 && host.IndexOf(' ') < 0 && (!host.Contains(":") || IPAddress.TryParse(host, out _));
    }
}
