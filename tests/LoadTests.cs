using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using SteamFriendsTab;
using Steamworks;
using Xunit;

[Collection("host")]
public class LoadTests
{
    [Fact]
    public void ThePluginLoadsBindsPatchesAndRegistersSteam()
    {
        Assert.Contains("[Info   : SteamFriends] SteamFriends 0.12.1", Host.Launch);
        Assert.IsType<Plugin>(Chainloader.PluginInfos[Plugin.Guid].Instance);
        var config = File.ReadAllText(Path.Combine(BepInEx.Paths.ConfigPath, "welvotra.steamfriends.cfg"));
        foreach (var section in new[] { "General", "Privacy", "Menu", "Team", "Notify", "Screenshots", "Chat", "Join" })
            Assert.Contains("[" + section + "]", config);
        // The old file's setting was carried over before the binds.
        Assert.Contains("ShowOffline = False", config);
        Assert.False(Plugin.ShowOffline.Value);
        var patched = Harmony.GetAllPatchedMethods().Where(m => Harmony.GetPatchInfo(m).Owners.Contains(Plugin.Guid)).Select(m => m.DeclaringType.Name + "." + m.Name).ToList();
        foreach (var method in new[] { "FejdStartup.Start", "SteamManager.OnDestroy", "SessionPlayerList.Start", "Localization.SetupLanguage", "Terminal.InitTerminal", "Hud.Awake", "Game.Start", "UIGamePad.ButtonPressed", "GameplaySettings.Initialize" })
            Assert.Contains(method, patched);
        Assert.True(Friends.Ready);
        Assert.Equal(1, Callback<PersonaStateChange_t>.Registered);
    }
}

public class ShutdownTests
{
    // The release holds for the rest of a process, so it runs in a start program of its own.
    [Fact]
    public void SteamCallbacksAreReleasedBeforeSteamManagerGoes()
    {
        var dir = Directory.CreateTempSubdirectory("steamfriends-quit").FullName;
        Directory.CreateDirectory(Path.Combine(dir, "BepInEx", "config"));
        File.WriteAllText(Path.Combine(dir, "BepInEx", "config", "welvotra.steamfriends.cfg"), "[General]\nDebugLog = true\n");
        var root = new DirectoryInfo(System.AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(root.FullName, "SteamFriendsTab.slnx"))) root = root.Parent;
        var start = new System.Diagnostics.ProcessStartInfo("dotnet", $"run --no-build --project \"{Path.Combine(root.FullName, "example")}\"")
        { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true };
        using var process = System.Diagnostics.Process.Start(start);
        process.StandardInput.WriteLine("quit");
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Contains("Steam callbacks registered", output);
        Assert.Contains("Steam callbacks released before Steam's shutdown", output);
    }
}
