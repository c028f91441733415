/*
 * Tests how a world start is written to Steam presence under steamfriends_loading and to the party
 * lobby under sf_loading. They also cover how a friend's start is shown, waited on and joined, and
 * how the phase|percent|world line is parsed and described. The tests drive the game with Host
 * commands and step it with Frame.Run. They share the "host" collection, so xunit does not run
 * them in parallel. Each test puts settings and Astrid's presence back in its finally block so
 * that later tests start clean.
 */
using System.Linq;
using System.Text.RegularExpressions;
using HarmonyLib;
using SteamFriendsTab;
using Steamworks;
using UnityEngine;
using Xunit;

[Collection("host")]
public class WorldLoadTests
{
    /// <summary>
    /// Reads the private m_joinData of ZSteamMatchmaking through Harmony's Traverse. A queued join
    /// prints as "lobby " followed by the lobby id, as the join tests expect.
    /// </summary>
    static string JoinQueued() => Traverse.Create(ZSteamMatchmaking.instance).Field("m_joinData").GetValue<ServerJoinData>().ToString();

    /// <summary>
    /// Opens the Steam friends list in a running world and then sets Astrid's loading line, such as
    /// "generating|40|Fjord".
    /// </summary>
    static void FriendStarts(string line)
    {
        Host.ToWorld();
        Host.Do("players");
        Host.Do("click Steam friends", 10);
        Host.Do("steam Astrid presence steamfriends_loading " + line, 30);
    }

    [Fact]
    public void AFriendsWorldStartShowsAndIsJoinedWhenItOpens()
    {
        var astrid = Host.Friend("Astrid");
        try
        {
            FriendStarts("generating|40|Fjord");
            var screen = Host.Screen();
            // The world name and WorldLoad.Describe's text appear together, joined by a middle
            // dot.
            Assert.Contains("Starting the world «Fjord» · generating the world 40%", screen);
            Assert.Contains("[Wait]", screen);
            Host.Do("click Wait");
            Assert.Contains("[Waiting…]", Host.Screen());
            // Clearing Astrid's line means her world is open, so the wait ends and a join to her
            // lobby is queued.
            Host.Do("steam Astrid presence steamfriends_loading", 10);
            Assert.Equal("lobby " + astrid.Lobby, JoinQueued());
            Assert.False(WorldWait.Is(Friends.Find(astrid.Id.m_SteamID)));
        }
        finally { SteamHost.SetPresence(astrid, "steamfriends_loading", ""); }
    }

    [Fact]
    public void WithoutAutoJoinTheOpenedWorldIsAskedAbout()
    {
        var astrid = Host.Friend("Astrid");
        // With AutoJoin off, the open world leads to a question instead of a join, and the join is
        // queued only after Accept.
        Plugin.AutoJoin.Value = false;
        try
        {
            FriendStarts("loading|0|Fjord");
            Host.Do("click Wait");
            Host.Do("steam Astrid presence steamfriends_loading", 10);
            Assert.Contains("Astrid: the world is ready. Join now?", Host.Screen());
            Host.Do("click Accept");
            Assert.Equal("lobby " + astrid.Lobby, JoinQueued());
        }
        finally { Plugin.AutoJoin.Value = true; SteamHost.SetPresence(astrid, "steamfriends_loading", ""); }
    }

    [Fact]
    public void AStartThatEndsWithoutAWorldIsToldAndTheWaitEnds()
    {
        var astrid = Host.Friend("Astrid");
        try
        {
            FriendStarts("loading|0|Fjord");
            Host.Do("click Wait");
            // If the friend goes offline during the wait, the start counts as cancelled and the
            // wait is dropped.
            Host.Do("steam Astrid state offline", 10);
            Assert.Contains("Astrid: the world start was cancelled", Host.Screen());
            Assert.False(WorldWait.Is(Friends.Find(astrid.Id.m_SteamID)));
        }
        finally { SteamHost.SetState(astrid, EPersonaState.k_EPersonaStateOnline); SteamHost.SetPresence(astrid, "steamfriends_loading", ""); Frame.Run(3); }
    }

    [Fact]
    public void MyWorldStartIsPublishedToFriendsAndToMyParty()
    {
        Host.ToMenu();
        Plugin.ShareWorld.Value = true;
        try
        {
            Party.Create();
            // Over 5 s on the menu: the party looks for the way in as the player stands in the world.
            Frame.Run(101);
            // The world name holds the bar separator, yet Parse gives back "Ash|Vale" whole, so
            // the world field takes everything after the second bar.
            Traverse.Create(FejdStartup.instance).Field("m_world").SetValue(new World("Ash|Vale"));
            FejdStartup.instance.OnCharacterStart();
            FejdStartup.instance.OnWorldStart();
            Frame.Run(12);
            var published = WorldLoad.Parse(SteamHost.Me.Presence["steamfriends_loading"]);
            Assert.True(published.Active);
            Assert.Equal("Ash|Vale", published.World);
            Assert.Equal(WorldLoad.Phase.Generating, published.Phase);
            // The party lobby carries the same line under sf_loading, so party members see the
            // start too.
            Assert.StartsWith("generating|", SteamMatchmaking.GetLobbyData(Party.Lobby, "sf_loading"));
            // Waits at most 40 frames for the local player to appear in the world.
            for (int i = 0; i < 40 && Player.m_localPlayer == null; i++) Frame.Run(1);
            // Steam is slow to make the server's lobby: it comes after the player stands in the
            // world, and the party keeps the load line until the way in is written.
            SteamManager.instance.enabled = false;
            // With SteamManager disabled, the line reaches the Opening phase and stays there.
            Frame.Run(10);
            Assert.Equal(WorldLoad.Phase.Opening, WorldLoad.Parse(SteamHost.Me.Presence["steamfriends_loading"]).Phase);
            Assert.StartsWith("opening|", SteamMatchmaking.GetLobbyData(Party.Lobby, "sf_loading"));
            SteamManager.instance.enabled = true;
            // Once Steam runs again, waits up to 200 frames for sf_loading to be cleared. By then
            // sf_connect must be written.
            for (int i = 0; i < 200 && SteamMatchmaking.GetLobbyData(Party.Lobby, "sf_loading") != ""; i++) Frame.Run(1);
            Assert.NotEqual("", SteamMatchmaking.GetLobbyData(Party.Lobby, "sf_connect"));
            Frame.Run(2);
            Assert.False(WorldLoad.Active);
            Assert.False(SteamHost.Me.Presence.ContainsKey("steamfriends_loading"));
        }
        finally { SteamManager.instance.enabled = true; Plugin.ShareWorld.Value = false; Host.ToMenu(); }
    }

    [Fact]
    public void AJoinPublishesNoWorldNameUntilTheServersOwn()
    {
        Host.ToMenu();
        Plugin.ShareWorld.Value = true;
        try
        {
            Host.Do("steam Astrid request");
            var log = Host.Capture(() => { FejdStartup.instance.OnCharacterStart(); Frame.Run(20); });
            var lines = Regex.Matches(log, "steamfriends_loading = (.*)").Select(m => m.Groups[1].Value);
            // The server's name is published only once it is known, and the empty string marks the
            // line being cleared.
            Assert.Equal(new[] { "loading|0|", "loading|0|Midgard server", "" }, lines);
        }
        finally { Plugin.ShareWorld.Value = false; Host.ToMenu(); }
    }

    [Fact]
    public void TheLineIsReadBackAndDescribed()
    {
        Host.ToMenu();
        // Null, empty, no bars, a percent that is not a number and an unknown phase all parse as
        // inactive.
        foreach (var garbled in new[] { null, "", "nonsense", "loading|x|W", "1|2|W", "flying|3|W" })
            Assert.False(WorldLoad.Parse(garbled).Active);
        // An empty world field gives a null World. Opening and loading at 0 are described without
        // a percent, while generating shows one.
        var info = WorldLoad.Parse("opening|100|");
        Assert.Null(info.World);
        Assert.Equal("opening to friends", WorldLoad.Describe(info));
        Assert.Equal("loading", WorldLoad.Describe(WorldLoad.Parse("loading|0|W")));
        Assert.Equal("generating the world 35%", WorldLoad.Describe(WorldLoad.Parse("generating|35|W")));
    }

    [Fact]
    public void WithShareWorldOffFriendsAreNotToldOfMyStart()
    {
        Host.ToMenu();
        FejdStartup.instance.OnCharacterStart();
        FejdStartup.instance.OnWorldStart();
        Frame.Run(10);
        // The start is still tracked locally, but with ShareWorld off there is nothing to publish.
        Assert.True(WorldLoad.Active);
        Assert.Null(WorldLoad.Presence);
        Assert.False(SteamHost.Me.Presence.ContainsKey("steamfriends_loading"));
        Frame.Run(40);
    }
}
