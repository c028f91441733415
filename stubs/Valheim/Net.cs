// Stand-in for the game's network and world (ZNet, ZSteamMatchmaking, ZRoutedRpc, ZPackage,
// ZNetView, SteamManager, Game, ZoneSystem, WorldGenerator, Version). There is no network: the
// players here are the ones the host adds, and a routed call to another player is logged and kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Splatform;
using Steamworks;
using UnityEngine;

public struct ZDOID
{
    public long UserID;
    public uint ID;
    public ZDOID(long user, uint id) { UserID = user; ID = id; }
}

public struct UserInfo
{
    public string Name;
    public PlatformUserID m_id;
}

public class ZNet : MonoBehaviour
{
    public class PlayerInfo
    {
        public string m_name;
        public string m_host;
        public ZDOID m_characterID;
        public UserInfo m_userInfo;
        public bool m_publicPosition;
        public Vector3 m_position;
    }

    public static ZNet instance;
    private static ulong m_serverSteamID;
    private static string m_serverHost = "";
    private static int m_serverHostPort;
    private static bool m_openServer;
    private static long m_uid = 1;
    private bool m_isServer;
    private string m_worldName = "";
    private readonly List<PlayerInfo> m_players = new List<PlayerInfo>();

    public static bool IsSinglePlayer => instance != null && instance.m_isServer && !m_openServer;
    public static bool IsOpenServer() => instance != null && instance.m_isServer && m_openServer;
    public static long GetUID() => m_uid;
    public bool IsServer() => m_isServer;
    public string GetWorldName() => m_worldName;
    public List<PlayerInfo> GetPlayerList() => m_players;

    // The world this game hosts, or joins: a lobby's owner as the host, or an address.
    public void Setup(bool server, bool open, string world, ulong hostSteamId, string host, int port)
    {
        m_isServer = server;
        m_openServer = server && open;
        m_worldName = world;
        m_serverSteamID = server ? 0 : hostSteamId;
        m_serverHost = server ? "" : host ?? "";
        m_serverHostPort = server ? 0 : port;
        m_uid = new System.Random().Next(1000, 99999);
    }

    private void Awake() { instance = this; ZRoutedRpc.instance = new ZRoutedRpc(); }
    private void OnDestroy() { if (instance == this) { instance = null; ZRoutedRpc.instance = null; } }
}

public struct ServerJoinData
{
    public enum Kind { None, Lobby, Address }
    public Kind m_type;
    public CSteamID m_lobby;
    public string m_host;
    public int m_port;
    public static ServerJoinData None => default;
    public bool IsValid => m_type != Kind.None;
    public override string ToString() => m_type == Kind.Lobby ? "lobby " + m_lobby : m_type == Kind.Address ? m_host + ":" + m_port : "none";
}

public class ZSteamMatchmaking
{
    public static ZSteamMatchmaking instance;
    private CSteamID m_myLobby = CSteamID.Nil;
    private ServerJoinData m_joinData;
    private readonly CallResult<LobbyCreated_t> m_lobbyCreated;
    private readonly Callback<GameLobbyJoinRequested_t> m_joinRequest;
    private string m_registeredName;
    private bool m_registeredPassword;

    public static void Initialize() { if (instance == null) instance = new ZSteamMatchmaking(); }

    private ZSteamMatchmaking()
    {
        m_lobbyCreated = CallResult<LobbyCreated_t>.Create(OnLobbyCreated);
        m_joinRequest = Callback<GameLobbyJoinRequested_t>.Create(OnJoinRequest);
    }

    public void QueueLobbyJoin(CSteamID lobby)
    {
        m_joinData = new ServerJoinData { m_type = ServerJoinData.Kind.Lobby, m_lobby = lobby };
        Debug.Log("join queued: " + m_joinData);
    }

    public void QueueServerJoin(string address)
    {
        var parts = address.Split(':');
        m_joinData = new ServerJoinData { m_type = ServerJoinData.Kind.Address, m_host = parts[0], m_port = parts.Length > 1 && int.TryParse(parts[1], out var p) ? p : 2456 };
        Debug.Log("join queued: " + m_joinData);
    }

    // The queued join, taken once.
    public ServerJoinData TakeJoin()
    {
        var data = m_joinData;
        m_joinData = ServerJoinData.None;
        return data;
    }

    // An open server's lobby, made for friends to find it.
    public void RegisterServer(string name, bool password)
    {
        m_registeredName = name;
        m_registeredPassword = password;
        m_lobbyCreated.Set(SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, 10));
    }

    public void ReleaseLobby()
    {
        if (m_myLobby.IsValid()) SteamMatchmaking.LeaveLobby(m_myLobby);
        m_myLobby = CSteamID.Nil;
    }

    private void OnLobbyCreated(LobbyCreated_t data, bool failure)
    {
        if (failure || data.m_eResult != EResult.k_EResultOK || ZNet.instance == null) return;
        m_myLobby = new CSteamID(data.m_ulSteamIDLobby);
        SteamMatchmaking.SetLobbyData(m_myLobby, "name", m_registeredName);
        SteamMatchmaking.SetLobbyData(m_myLobby, "version", Version.CurrentVersion.ToString());
        SteamMatchmaking.SetLobbyData(m_myLobby, "password", m_registeredPassword ? "1" : "0");
        Debug.Log("server lobby made: " + m_myLobby);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnJoinRequest(GameLobbyJoinRequested_t data) => QueueLobbyJoin(data.m_steamIDLobby);
}

public class ZPackage
{
    private readonly MemoryStream m_stream;
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage() : this(new byte[0]) { }
    public ZPackage(byte[] data)
    {
        m_stream = new MemoryStream();
        m_stream.Write(data, 0, data.Length);
        m_stream.Position = 0;
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public void Write(byte v) => m_writer.Write(v);
    public void Write(int v) => m_writer.Write(v);
    public void Write(long v) => m_writer.Write(v);
    public void Write(float v) => m_writer.Write(v);
    public void Write(string v) => m_writer.Write(v ?? "");
    public void Write(Vector3 v) { m_writer.Write(v.x); m_writer.Write(v.y); m_writer.Write(v.z); }
    public byte ReadByte() => m_reader.ReadByte();
    public int ReadInt() => m_reader.ReadInt32();
    public long ReadLong() => m_reader.ReadInt64();
    public float ReadSingle() => m_reader.ReadSingle();
    public string ReadString() => m_reader.ReadString();
    public Vector3 ReadVector3() => new Vector3(m_reader.ReadSingle(), m_reader.ReadSingle(), m_reader.ReadSingle());
    public byte[] GetArray() => m_stream.ToArray();
    public void SetPos(int position) => m_stream.Position = position;
    public int Size() => (int)m_stream.Length;
}

public class ZRoutedRpc
{
    public static ZRoutedRpc instance;
    private readonly Dictionary<string, Action<long, ZPackage>> m_functions = new Dictionary<string, Action<long, ZPackage>>();
    // What went out: to whom, which call, the package.
    public readonly List<(long target, string method, ZPackage package)> m_sent = new List<(long, string, ZPackage)>();

    /// <summary>
    /// Only handlers that take a ZPackage can be registered in this stub; the game's Register also
    /// takes handlers with other parameter types.
    /// </summary>
    public void Register<T>(string name, Action<long, T> f) where T : ZPackage => m_functions[name] = (sender, package) => f(sender, (T)package);

    public void InvokeRoutedRPC(long target, string methodName, params object[] parameters)
    {
        // Only a first parameter that is a ZPackage is kept; any other parameters are dropped, and
        // nothing reaches the target, unlike the game, which sends them all over the network.
        var package = parameters.Length > 0 ? parameters[0] as ZPackage : null;
        m_sent.Add((target, methodName, package));
        Console.WriteLine($"[ZRoutedRpc] {methodName} to {target} ({package?.Size() ?? 0} bytes)");
    }

    // A call arriving from another player.
    public bool Receive(long sender, string methodName, ZPackage package)
    {
        if (!m_functions.TryGetValue(methodName, out var f)) return false;
        package.SetPos(0);
        f(sender, package);
        return true;
    }
}

public class ZNetView : MonoBehaviour
{
    public static bool m_forceDisableInit;
    private void Awake()
    {
        // This stub's Awake only reports a missing network, where the game's also ties the view to
        // its network object.
        if (!m_forceDisableInit && ZNet.instance == null) Debug.LogError("ZNetView awake without a network: " + gameObject.name);
    }
}

public class SteamManager : MonoBehaviour
{
    public const uint APP_ID = 892970;
    public static SteamManager instance;
    public static bool Initialized { get; private set; }

    private void Awake()
    {
        instance = this;
        Initialized = SteamAPI.Init();
        ZSteamMatchmaking.Initialize();
    }

    private void Update() => SteamAPI.RunCallbacks();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDestroy()
    {
        if (instance != this) return;
        instance = null;
        Initialized = false;
        SteamAPI.Shutdown();
    }
}

public class Game : MonoBehaviour
{
    public static Game instance;
    public PlayerProfile m_profile;
    public PlayerProfile GetPlayerProfile() => m_profile;
    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() => Debug.Log("game: started in " + (ZNet.instance != null ? ZNet.instance.GetWorldName() : "?"));

    private void Update()
    {
        if (Player.m_localPlayer == null && ZoneSystem.instance != null && ZoneSystem.instance.m_locationProgress >= 1f) Scenes.SpawnPlayer(this);
    }
}

// The world's location generation, a tenth a frame on a server; done at once on a client.
public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public float m_locationProgress;
    private void Awake() { instance = this; m_locationProgress = ZNet.instance != null && ZNet.instance.IsServer() ? 0f : 1f; }
    private void Update() { if (m_locationProgress < 1f) m_locationProgress = Math.Min(1f, m_locationProgress + 0.1f); }
    private void OnDestroy() { if (instance == this) instance = null; }
}

public static class Heightmap
{
    [Flags] public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512 }
}

// Rings round the world's centre, one biome each.
public class WorldGenerator
{
    public static WorldGenerator instance;
    private static readonly Heightmap.Biome[] rings = { Heightmap.Biome.Meadows, Heightmap.Biome.BlackForest, Heightmap.Biome.Swamp, Heightmap.Biome.Mountain, Heightmap.Biome.Plains, Heightmap.Biome.Mistlands };
    public Heightmap.Biome GetBiome(Vector3 point)
    {
        // Unlike the game, which reads its height and noise maps, the biome here depends only on
        // the distance from the centre. For example, a point at x 1500, z 0 gives 1500 / 1000 =
        // ring 1, Black Forest, and anything from 6000 outwards is Ocean.
        int ring = (int)(new Vector2(point.x, point.z).magnitude / 1000f);
        return ring < rings.Length ? rings[ring] : Heightmap.Biome.Ocean;
    }
}

public struct GameVersion
{
    public int m_major, m_minor, m_patch;
    public GameVersion(int major, int minor, int patch) { m_major = major; m_minor = minor; m_patch = patch; }
    public override string ToString() => $"{m_major}.{m_minor}.{m_patch}";
}

public static class Version
{
    public static GameVersion CurrentVersion = new GameVersion(0, 220, 5);
}
