/*
 * Entry point of a BepInEx plugin that adds a Steam friends tab and party features to the game.
 * Awake carries over old settings once, binds every setting, wires their change events to the
 * Presence, Party, Team and Demo classes, applies all Harmony patches, and hands the current
 * localization to Texts. Update then drives each subsystem's Tick once per frame in a fixed order.
 * NameOf gives the other classes the friend name a window should show, swapping in session-stable
 * made-up names for screenshots.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Steamworks;
using UnityEngine;

namespace SteamFriendsTab;

/// <summary>
/// Guid serves both as the BepInEx plugin id and as the Harmony id in Awake.
/// </summary>
[BepInPlugin(Guid, "SteamFriends", Version)]
public sealed class Plugin : BaseUnityPlugin
{
    public const string Guid = "welvotra.steamfriends";
    public const string Version = "0.12.1";

    /// <summary>
    /// Stays null until Awake assigns Logger; Log, Warn and Debug use ?. so messages sent before
    /// then are dropped rather than throwing.
    /// </summary>
    static BepInEx.Logging.ManualLogSource log = null!;

    // Made-up first names so the friends in screenshots don't give away who they are; the same friend keeps the same name for the session.
    static readonly string[] madeUp = { "Bjorn", "Astrid", "Ulf", "Sigrun", "Halvard", "Ingrid", "Leif", "Ragna", "Torvald", "Eira", "Gunnar", "Solveig", "Arne", "Hilda", "Knut", "Thyra", "Erik", "Freydis", "Harald", "Gudrun", "Sven", "Helga", "Olaf", "Ylva", "Ragnar", "Sigrid", "Sigurd", "Runa", "Ivar", "Asta", "Hakon", "Bodil", "Einar", "Dagny", "Thorstein", "Estrid", "Asbjorn", "Frida", "Bard", "Gunhild", "Dag", "Gyda", "Egil", "Hallveig", "Finn", "Inga", "Geir", "Jorunn", "Grim", "Liv", "Hallstein", "Ragnhild", "Hemming", "Ronja", "Ingvar", "Saga", "Jarl", "Signe", "Ketil", "Svanhild", "Kolbjorn", "Thora", "Magnus", "Tove", "Njal", "Unn", "Orm", "Vigdis", "Ottar", "Alfhild", "Rolf", "Aslaug", "Rune", "Borghild", "Skarde", "Brynja", "Snorre", "Edda", "Steinar", "Embla", "Styrbjorn", "Grima", "Svein", "Gunnvor", "Toke", "Halla", "Tore", "Herdis", "Trygve", "Hrefna", "Ulfar", "Idun", "Vali", "Jofrid", "Vidar", "Ljot", "Yngvar", "Oddny", "Alrik", "Rannveig", "Arnstein", "Sassa", "Bersi", "Steinunn", "Brand", "Thordis", "Eystein", "Torunn", "Frode", "Ulfhild", "Gisli", "Valdis", "Gorm", "Yrsa", "Halfdan", "Arnora", "Hrafn", "Disa", "Hrolf", "Aud", "Kari", "Bera", "Kjartan", "Eydis", "Ragnvald", "Geirny", "Sindri", "Groa", "Starkad", "Hervor", "Sturla", "Ingunn", "Thrain", "Katla", "Valgard", "Lofn", "Vemund", "Nanna", "Asmund", "Osk", "Bolli", "Rind", "Gudmund", "Sif", "Hjalmar", "Solrun", "Hogni", "Thurid", "Ingolf", "Una", "Odd", "Vor", "Solvi", "Alva", "Tostig", "Hlif" };
    /// <summary>
    /// Maps a Steam ID number to the made-up name it was first given; it is never cleared here, so
    /// a friend keeps that name until the game closes.
    /// </summary>
    static readonly Dictionary<ulong, string> given = new();

    /// <summary>
    /// These entries are null until Awake binds them; NameOf and Debug check for null so they still
    /// work if called earlier.
    /// </summary>
    internal static ConfigEntry<bool> ShowOffline = null!, DebugLog = null!, ShareWorld = null!, GameNames = null!, NotifyFriends = null!, InGameChat = null!, MadeUpNames = null!, AutoJoin = null!;
    internal static ConfigEntry<bool> NativeScreen = null!, TeamInWorld = null!;
    internal static ConfigEntry<float> TeamScale = null!;
    internal static ConfigEntry<bool> TeamPortrait = null!;
    internal static ConfigEntry<bool> TeamBar = null!, TeamHealth = null!, TeamStamina = null!, TeamEitr = null!, TeamSteamName = null!, TeamDirection = null!, TeamDistance = null!, TeamMap = null!;
    // Which tab the player list opens on (0 players, 1 friends).
    internal static ConfigEntry<int> LastTab = null!;
    internal static ConfigEntry<int> DemoParty = null!, CharacterRows = null!;
    internal static ConfigEntry<CharacterListMode> CharacterList = null!;
    internal static ConfigEntry<Demo.Role> DemoRole = null!;
    internal static ConfigEntry<KeyboardShortcut> DemoInviteKey = null!, DemoOnlineKey = null!, DemoReadyKey = null!;

    /// <summary>
    /// Runs once on load: the config migration has to come before the Bind calls so they read the
    /// carried-over values, and the patches go in after the settings exist.
    /// </summary>
    void Awake()
    {
        log = Logger;

        // The settings of the old config file are carried over once.
        string old = System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "local.valheim.steamfriends.cfg");
        // Copies only when the new file does not exist yet, so current settings are never
        // overwritten; Reload makes the Bind calls below see the copied values. If the copy fails,
        // a warning is logged and the defaults are used.
        if (System.IO.File.Exists(old) && !System.IO.File.Exists(Config.ConfigFilePath))
        {
            try { System.IO.File.Copy(old, Config.ConfigFilePath); Config.Reload(); }
            catch (Exception e) { Warn("old settings not carried over: " + e.Message); }
        }

        ShowOffline = Config.Bind("General", "ShowOffline", true, "Show offline friends (at the end of the list); search finds them anyway.");
        // The tab of the player list opened last (0 players, 1 friends).
        LastTab = Config.Bind("General", "LastTab", 0, new ConfigDescription("The tab of the player list opened last: 0 - players, 1 - Steam friends.", new AcceptableValueRange<int>(0, 1)));
        DebugLog = Config.Bind("General", "DebugLog", false, "Details in the log (invites, lobbies, joining a party, window layout).");
        GameNames = Config.Bind("General", "GameNames", true, "Names of the games friends play, from the Steam store (by the game's number, cached on disk). Off: \"In another game\".");
        ShareWorld = Config.Bind("Privacy", "ShareWorld", false, "Show Steam friends my world and server and let them Join (Steam rich presence). The same tick is in the Steam friends tab.");
        // Presence.Changed resets its timer to 0, so the next Presence.Tick publishes the new rich
        // presence at once instead of up to 5 seconds later.
        ShareWorld.SettingChanged += (_, _) => Presence.Changed();
        CharacterList = Config.Bind("Menu", "CharacterList", CharacterListMode.Joining, "The characters' list at the right of the character screen (portraits, one click to switch, New character): Joining - when going to a friend (a party or joining a friend), Always - always, Off - as in the game.");
        CharacterRows = Config.Bind("Menu", "CharacterRows", 0, new ConfigDescription("How many characters the list at the right shows at once (more scroll; the buttons stay under the list): 0 - by the screen, 3 to 5; 1-10 - that many.", new AcceptableValueRange<int>(0, 10)));
        NativeScreen = Config.Bind("Menu", "NativeCharacterScreen", false, "Off: Start game opens your party at once (you are its host; the Steam lobby is made when you call a friend), the game's bottom bar and arrows are hidden: their buttons are in the party and the characters' list. On: the game's own character screen with \"Create a party\".");
        // The party view is refreshed only after Friends reports Ready; before that the change is
        // simply read when the party is next built.
        NativeScreen.SettingChanged += (_, _) => { if (Friends.Ready) Party.Refresh(); };
        TeamInWorld = Config.Bind("Team", "PartyInWorld", true, "As a party's host: the party stays a party in the world - its members see each other on the map and in the party bar (the tick on the party's panel).");
        // Party.WriteTeam is called on every change of the tick, whether the party is real or not.
        TeamInWorld.SettingChanged += (_, _) => Party.WriteTeam();
        TeamBar = Config.Bind("Team", "Bar", true, "The party bar at the left of the screen in a world.");
        TeamScale = Config.Bind("Team", "Scale", 0.85f, new ConfigDescription("The party bar's size: 0.5 - half, 1 - full.", new AcceptableValueRange<float>(0.5f, 1.5f)));
        TeamHealth = Config.Bind("Team", "Health", true, "Health in the party bar.");
        TeamStamina = Config.Bind("Team", "Stamina", true, "Stamina in the party bar.");
        TeamEitr = Config.Bind("Team", "Eitr", true, "Eitr in the party bar (only for those who have it).");
        TeamSteamName = Config.Bind("Team", "SteamName", true, "The party bar shows Steam nicknames; off: character names.");
        TeamPortrait = Config.Bind("Team", "CharacterPortrait", false, "The party bar shows each member's character (a portrait made at the main menu's fire from the look they have in the party); off, or with no portrait: the Steam avatar.");
        // Both portrait and name changes only increment Team.Revision rather than redrawing
        // anything here.
        TeamPortrait.SettingChanged += (_, _) => Team.Revision++;
        TeamSteamName.SettingChanged += (_, _) => Team.Revision++;
        TeamDirection = Config.Bind("Team", "Direction", true, "An arrow toward each member in the party bar.");
        TeamDistance = Config.Bind("Team", "Distance", true, "The distance to each member in the party bar.");
        TeamMap = Config.Bind("Team", "Map", true, "Party members on the map and the minimap (even with their position hidden from others).");
        NotifyFriends = Config.Bind("Notify", "FriendsOnline", true, "In a world, a line at the top left when a Steam friend comes online or starts Valheim. The same tick is in the Steam friends tab.");
        MadeUpNames = Config.Bind("Screenshots", "MadeUpNames", false, "For screenshots and streams: friends' names in the mod's windows are replaced with made-up ones (Bjorn, Astrid...), avatars stay; your own name is kept. Best turned on before starting the game.");
        // Any value above 0 also turns on made-up names in NameOf, even with MadeUpNames off.
        DemoParty = Config.Bind("Screenshots", "DemoParty", 0, new ConfigDescription("Stand-in friends for screenshots and videos when no friend is at hand: 1-5 of your Steam friends (their avatars, made-up names) sit at the main menu's fire as a party, chat a little and show as in Valheim in the Steam friends tab. Nothing is sent to them or to Steam; Leave the party hides them until this changes. 0 - off.", new AcceptableValueRange<int>(0, 5)));
        DemoRole = Config.Bind("Screenshots", "DemoRole", Demo.Role.Host, "In the stand-in party you are the Host, or a Member of the first stand-in friend's party.");
        DemoInviteKey = Config.Bind("Screenshots", "DemoInviteKey", new KeyboardShortcut(KeyCode.F8), "With DemoParty: the invite window (Accept / Decline) from a stand-in friend.");
        DemoOnlineKey = Config.Bind("Screenshots", "DemoOnlineKey", new KeyboardShortcut(KeyCode.F9), "With DemoParty, in a world: the line at the top left that a stand-in friend started Valheim.");
        DemoReadyKey = Config.Bind("Screenshots", "DemoReadyKey", new KeyboardShortcut(KeyCode.F10), "With DemoParty: the stand-in friends switch between one not ready and everyone ready.");
        DemoParty.SettingChanged += (_, _) => Demo.Changed();
        DemoRole.SettingChanged += (_, _) => Demo.Changed();
        InGameChat = Config.Bind("Chat", "InGame", true, "Steam friends' messages come to the game (the game's chat and the chat in the Steam friends tab), answers go from the game; chat commands /f name text and /r text. Off: messages stay in Steam as usual (after restarting the game).");
        AutoJoin = Config.Bind("Join", "AutoJoinWhenReady", true, "When a friend's world you wait for (Wait in the Steam friends tab, or the host of your party when you are Ready) is open: join it by itself. Off: the game asks first.");

        // PatchAll finds every [HarmonyPatch] class in this assembly, the settings page patch
        // included.
        new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
        // The private static m_instance is read by reflection; if localization has not been
        // created yet it is null and Texts.Use is skipped.
        var lang = HarmonyLib.Traverse.Create(typeof(Localization)).Field("m_instance").GetValue<Localization>();
        if (lang != null) Texts.Use(lang, lang.GetSelectedLanguage());
        Log($"SteamFriends {Version}");
    }

    void Update()
    {
        // A throw in any Tick skips the ticks after it for this frame only; it is logged as a
        // warning and the next frame starts over.
        try
        {
            Friends.Tick();
            Presence.Tick();
            AppNames.Tick(this);
            // Friends, Presence and AppNames run every frame; everything below depends on the
            // friends data and waits until Friends.Ready is true.
            if (!Friends.Ready) return;
            Demo.Tick();
            WorldLoad.Tick();
            WorldWait.Tick();
            Party.Tick();
            Team.Tick();
            InviteNotice.Tick();
            Social.Tick();
        }
        catch (Exception e) { Warn("update: " + e); }
    }

    // The name a window shows for this friend: off, the real one; on, a made-up one kept for the whole session.
    internal static string NameOf(CSteamID id)
    {
        // Falls back to an empty string if Steam returns null for the persona name.
        string real = Steamworks.SteamFriends.GetFriendPersonaName(id) ?? "";
        // && binds tighter than ||, so the real name is returned when both MadeUpNames and
        // DemoParty are off (or not bound yet), or when the ID is the player's own, whatever the
        // settings.
        if ((MadeUpNames == null || !MadeUpNames.Value) && (DemoParty == null || DemoParty.Value <= 0) || id == Friends.Me) return real;
        if (!given.TryGetValue(id.m_SteamID, out var name))
        {
            // The next name is chosen by how many friends already have one, so names follow the
            // order in which friends are first asked about.
            int n = given.Count;
            // With L names in madeUp, the first friend (n = 0) gets "Bjorn"; n = L wraps to
            // madeUp[0] and gets " 2" because L / L + 1 = 2, giving "Bjorn 2"; n = 2L + 1 gives
            // "Astrid 3".
            name = madeUp[n % madeUp.Length] + (n >= madeUp.Length ? " " + (n / madeUp.Length + 1) : "");
            given[id.m_SteamID] = name;
        }
        return name;
    }

    /// <summary>
    /// Info-level message, dropped silently if the logger is not set yet.
    /// </summary>
    internal static void Log(string text) => log?.LogInfo(text);
    internal static void Warn(string text) => log?.LogWarning(text);
    /// <summary>
    /// Detailed log lines written only when the DebugLog setting is bound and on.
    /// </summary>
    internal static void Debug(string text)
    {
        if (DebugLog != null && DebugLog.Value) log?.LogInfo(text);
    }
}
