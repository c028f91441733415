using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[CollectionDefinition("host", DisableParallelization = true)]
public class HostCollection : ICollectionFixture<Host> { }

// One host for the process, started as example/ starts it, in a folder of its own.
public sealed class Host
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "steamfriends-tests-" + Environment.ProcessId);
    public static readonly string Data = Path.Combine(AppContext.BaseDirectory, "data");
    public static string Launch = "";
    static readonly Terminal console;

    static Host()
    {
        Paths.SetRoot(Path.Combine(Root, "BepInEx"));
        Directory.CreateDirectory(Paths.ConfigPath);
        // An old settings file, to be carried over.
        File.WriteAllText(Path.Combine(Paths.ConfigPath, "local.valheim.steamfriends.cfg"), "[General]\nShowOffline = false\n");
        Environment.SetEnvironmentVariable("STEAM_STORE_URL", SteamStore.Start(Path.Combine(Data, "apps.txt")));
        Launch = Capture(() => Scenes.Launch(Data, () => Chainloader.Start(typeof(SteamFriendsTab.Plugin).Assembly)));
        console = new GameObject("Console").AddComponent<Terminal>();
    }

    // What a console line prints, frames included.
    public static string Do(string line, int frames = 3) => Capture(() => { console.TryRunCommand(line); Frame.Run(frames); });

    public static string Capture(Action act)
    {
        var was = Console.Out;
        var text = new StringWriter();
        Console.SetOut(text);
        try { act(); }
        finally { Console.SetOut(was); }
        was.Write(text.ToString());
        return text.ToString();
    }

    public static SteamUserState Friend(string name) => SteamHost.Friend(name);

    public static string Screen() => Do("screen", 0);

    // Back at the main menu's character screen: out of any world, party lobby and popup.
    public static void ToMenu()
    {
        ZSteamMatchmaking.instance.TakeJoin();
        if (ZNet.instance != null) Do("menu");
        while (UnifiedPopup.IsVisible()) UnifiedPopup.Pop();
        HarmonyLib.Traverse.Create(FejdStartup.instance).Field("m_queuedJoinServer").SetValue(ServerJoinData.None);
        if (SteamFriendsTab.Party.Real) SteamFriendsTab.Party.Leave();
        FejdStartup.instance.OnStartGame();
        Frame.Run(3);
    }

    // In a world of my own, started from the world screen, the player standing in it.
    public static void ToWorld(bool open = true)
    {
        ToMenu();
        FejdStartup.instance.OnCharacterStart();
        FejdStartup.instance.m_openServerToggle.isOn = open;
        FejdStartup.instance.OnWorldStart();
        Frame.Run(40);
    }
}
