/*
 * Tests of the plugin's Steam friends tab, driven end to end through Host, which enters worlds and
 * menus and runs text commands ("click", "type", "steam", "wait"), and SteamHost, whose lists of
 * friends, invites and overlay calls stand in for Steam. The xUnit collection "host" keeps these
 * tests from running in parallel, because they all share one game, one Steam state and static
 * plugin state such as Plugin settings and Invites.Invited. Each test that changes that shared
 * state puts it back in finally, so the next test starts from the same friend list and an empty
 * join queue. Other tests call the static helpers FriendsWindow.Status, Invites.CanJoin,
 * Invites.JoinLine, Friend.Rank and AppNames.Get directly on hand-made values.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using SteamFriendsTab;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("host")]
public class FriendsTabTests
{
    /// <summary>
    /// Astrid's lobby id as the tests expect it: clicking the first enabled Join, or a Steam join
    /// request naming it, must queue exactly this lobby.
    /// </summary>
    const ulong AstridsLobby = 109775240000000100;

    /// <summary>
    /// Reads ZSteamMatchmaking's private m_joinData through Harmony's Traverse and renders it as
    /// text; the asserts compare it with "lobby &lt;id&gt;", "&lt;host&gt;:&lt;port&gt;" or "none".
    /// </summary>
    static string Queued() => Traverse.Create(ZSteamMatchmaking.instance).Field("m_joinData").GetValue<ServerJoinData>().ToString();

    // The friends tab of a fresh player list, in a world of my own.
    static string OpenTab(bool open = true)
    {
        // With open false the world is not offered to others, which is what makes Refresh report
        // S.NotOpen further down.
        Host.ToWorld(open);
        Host.Do("players");
        Host.Do("click Steam friends", 10);
        return Host.Screen();
    }

    // A world joined as a client, through a queued join taken at the character screen.
    static void JoinWorld(Action queue)
    {
        // The join is queued from the main menu and only taken when the character screen starts,
        // so the order ToMenu, queue, OnCharacterStart matters.
        Host.ToMenu();
        queue();
        Frame.Run(2);
        FejdStartup.instance.OnCharacterStart();
        Frame.Run(40);
    }

    /// <summary>
    /// The fixed id belongs to no listed friend, so the row-free helpers see nothing but the fields
    /// set here.
    /// </summary>
    static Friend Made(EPersonaState state, bool valheim = false, bool other = false) =>
        new Friend { Id = new CSteamID(76561190000000099), Name = "Test", State = state, InValheim = valheim, InOtherGame = other };

    [Fact]
    public void TheTabListsFriendsByRankThenNameAndFollowsSteam()
    {
        // Both settings are saved first and restored in finally, since later tests read them.
        int tab = Plugin.LastTab.Value;
        bool offline = Plugin.ShowOffline.Value;
        Plugin.ShowOffline.Value = true;
        try
        {
            var screen = OpenTab();
            // "(off)" marks a button that can't be clicked; here it is the tab already being
            // shown.
            Assert.Contains("[Players]\n[Steam friends] (off)", screen);
            Assert.Equal(1, Plugin.LastTab.Value);
            // Indices of each name on the screen; they must rise in this order, which is rank
            // first (Astrid in Valheim, Ulf online, Halvard away, Ingrid offline) and name second
            // within a rank.
            var order = new[] { "Astrid", "Bjorn", "Leif", "Sigrun", "Ulf", "Halvard", "Ingrid" }.Select(n => screen.IndexOf("[" + n + "]")).ToList();
            // A missing name gives -1, which would still sort first, so absence is ruled out
            // before the order check.
            Assert.DoesNotContain(-1, order);
            Assert.Equal(order.OrderBy(i => i), order);
            Assert.Contains("[Astrid]\nIn Valheim · «Midgard server»", screen);
            Assert.Contains("[Ulf]\nOnline", screen);
            Assert.Contains("[Halvard]\nAway", screen);
            Assert.Contains("[Ingrid]\nOffline", screen);
            var pic = GameObject.Find("friend " + Host.Friend("Ulf").Id.m_SteamID).transform.Find("Gamerpic").GetComponent<Image>();
            Assert.Equal("SteamFriends avatar", pic.sprite.name);

            // Steam's changes reach the rows within a second.
            Host.Do("steam Ulf state busy", 20);
            Host.Do("steam Bjorn presence steamfriends_world Ash", 20);
            Host.Do("steam Astrid data name Fjord", 20);
            screen = Host.Screen();
            Assert.Contains("[Ulf]\nBusy", screen);
            Assert.Contains("[Bjorn]\nIn Valheim · «Ash»", screen);
            Assert.Contains("[Astrid]\nIn Valheim · «Fjord»", screen);

            // Offline friends per ShowOffline; the list opens on the tab left open.
            Plugin.ShowOffline.Value = false;
            // Destroying the list makes "players" build a new one, which must read ShowOffline
            // again and reopen on LastTab, still 1 for the friends tab.
            UnityEngine.Object.DestroyImmediate(GameObject.Find("PlayerList"));
            Host.Do("players", 10);
            screen = Host.Screen();
            Assert.Contains("[Steam friends] (off)", screen);
            Assert.DoesNotContain("[Ingrid]", screen);
            Host.Do("click Players");
            // Tab indices are 0 for Players and 1 for Steam friends.
            Assert.Equal(0, Plugin.LastTab.Value);
        }
        finally
        {
            Plugin.ShowOffline.Value = offline;
            Plugin.LastTab.Value = tab;
            // Puts Steam back as the other tests expect to find it.
            Host.Do("steam Ulf state online");
            Host.Do("steam Bjorn presence steamfriends_world");
            Host.Do("steam Astrid data name Midgard server", 10);
        }
    }

    [Fact]
    public void SearchFiltersByNameAndSaysWhenNoOneIsThere()
    {
        // A copy, because Clear below empties the shared list that finally refills.
        var all = SteamHost.Friends.ToList();
        try
        {
            OpenTab();
            // "ing" matches "Ingrid" only if the search ignores case, since her name holds "Ing",
            // not "ing".
            Host.Do("type Search = ing");
            var screen = Host.Screen();
            Assert.Contains("[Ingrid]", screen);
            Assert.DoesNotContain("[Astrid]", screen);
            Host.Do("type Search = zzz");
            Assert.Contains("No one found", Host.Screen());

            // An empty friend list gives its own message, unlike a search that matches no one.
            SteamHost.Friends.Clear();
            OpenTab();
            Assert.Contains("No Steam friends yet", Host.Screen());
        }
        finally { SteamHost.Friends.Clear(); SteamHost.Friends.AddRange(all); }
    }

    [Fact]
    public void InviteGoesThroughMyLobbyAndTheOverlay()
    {
        // Only the entries this test appends are removed in finally.
        int invites = SteamHost.Invites.Count, overlay = SteamHost.Overlay.Count;
        var astrid = Host.Friend("Astrid").Id;
        try
        {
            OpenTab();
            var lobby = Invites.Lobby;
            // Astrid's row comes first, so hers is the first Invite button; from a world of my own
            // the invite goes to my lobby.
            Host.Do("click Invite");
            Assert.Equal((astrid, "lobby " + lobby), SteamHost.Invites.Last());
            // An invited friend who can still be joined shows both Join and Invited.
            Assert.Contains("[Astrid]\nIn Valheim · «Midgard server»\n[Join]\n[Invited]", Host.Screen());
            Host.Do("click Steam invite window");
            Host.Do("click Bjorn");
            // The invite window opens Steam's lobby invite dialog, and clicking a row there opens
            // that friend in the overlay.
            Assert.Equal(new[] { "overlay: invite dialog for the lobby " + lobby, "overlay: steamid " + Host.Friend("Bjorn").Id }, SteamHost.Overlay.Skip(overlay));

            // A lobby Steam lost: the invite fails and says so for four seconds.
            SteamHost.Leave(SteamHost.Me.Id, lobby);
            // The search leaves Bjorn's Invite as the only one on screen.
            Host.Do("type Search = Bjorn");
            Host.Do("click Invite");
            Assert.Contains("[Not sent]", Host.Screen());
            // Five seconds outlasts the four that "Not sent" stays up.
            Host.Do("wait 5");
            Assert.Contains("[Invite]", Host.Screen());
        }
        finally
        {
            SteamHost.Invites.RemoveRange(invites, SteamHost.Invites.Count - invites);
            SteamHost.Overlay.RemoveRange(overlay, SteamHost.Overlay.Count - overlay);
            // Clears the invited mark, so Astrid's row shows Invite again in later tests.
            Invites.Invited.Remove(astrid.m_SteamID);
            Host.ToMenu();
        }
    }

    [Fact]
    public void JoinQueuesTheLobbyOrAsksToLeaveForAServer()
    {
        try
        {
            // Bjorn now shares a dedicated-server address rather than a lobby.
            Host.Do("steam Bjorn presence connect +connect 127.0.0.1:2456");
            var screen = OpenTab(open: false);
            Assert.Contains("[Ulf]\nOnline\n[Join] (off) (tip: Your friend is not in a game right now)", screen);
            Assert.Contains("[Join] (off) (tip: Your friend is playing another game)", screen);
            Host.Do("click Join");
            Assert.Equal("lobby " + AstridsLobby, Queued());
            // Empties the queue so the next check starts from "none".
            ZSteamMatchmaking.instance.TakeJoin();

            Host.Do("type Search = Bjorn");
            Host.Do("click Join");
            // Joining Bjorn's server means leaving the current world first, so it asks; "No" must
            // leave nothing queued.
            Assert.Contains("Log out of this world?", Host.Screen());
            Host.Do("click No");
            Assert.Equal("none", Queued());

            // Steam's own Join request takes the same way.
            Host.Do("steam Leif request +connect_lobby " + AstridsLobby);
            Assert.Equal("lobby " + AstridsLobby, Queued());
        }
        finally { Host.Do("steam Bjorn presence connect"); Host.ToMenu(); }
    }

    [Fact]
    public void AFriendInAnotherGameShowsTheStoresNameCachedOnDisk()
    {
        try
        {
            OpenTab();
            // Polls up to 200 times, five frames each, since the store name arrives some frames
            // later rather than at once.
            for (int i = 0; i < 200 && !Host.Screen().Contains("[Leif]\nPlaying: Hades"); i++) Frame.Run(5);
            Assert.Contains("[Leif]\nPlaying: Hades", Host.Screen());
            // The cache keeps one id, tab, name line per app.
            Assert.Contains("1145360\tHades\n", File.ReadAllText(Path.Combine(BepInEx.Paths.CachePath, "SteamFriends", "appnames.txt")));
            // An app with no name to show falls back to the plain "In another game".
            Host.Do("steam Ulf game 4242", 100);
            Assert.Contains("[Ulf]\nIn another game", Host.Screen());
            // With GameNames off even a cached name is hidden.
            Plugin.GameNames.Value = false;
            Frame.Run(20);
            Assert.Contains("[Leif]\nIn another game", Host.Screen());
        }
        finally { Plugin.GameNames.Value = true; Host.Do("steam Ulf game 0"); }
    }

    [Theory]
    [InlineData(EPersonaState.k_EPersonaStateAway, true, false, 0)]
    [InlineData(EPersonaState.k_EPersonaStateBusy, false, true, 1)]
    [InlineData(EPersonaState.k_EPersonaStateOnline, false, false, 1)]
    [InlineData(EPersonaState.k_EPersonaStateLookingToPlay, false, false, 1)]
    [InlineData(EPersonaState.k_EPersonaStateSnooze, false, false, 2)]
    [InlineData(EPersonaState.k_EPersonaStateBusy, false, false, 2)]
    [InlineData(EPersonaState.k_EPersonaStateInvisible, false, false, 3)]
    [InlineData(EPersonaState.k_EPersonaStateOffline, false, false, 3)]
    public void RankPutsValheimThenOnlineOrAnotherGameThenAwayThenOffline(EPersonaState state, bool valheim, bool other, int rank) =>
        Assert.Equal(rank, Made(state, valheim, other).Rank);

    [Fact]
    public void StatusSaysTheFirstOfHereStartingValheimAnotherGameAndState()
    {
        // Strips rich-text tags so only the visible words are compared.
        static string Plain(string rich) => System.Text.RegularExpressions.Regex.Replace(rich, "<[^>]*>", "");
        var f = Made(EPersonaState.k_EPersonaStateAway, valheim: true);
        f.Lobby = new CSteamID(AstridsLobby);
        f.Loading = WorldLoad.Parse("loading|0|Ash");
        f.LobbyName = "Hall";
        f.ServerShared = "Server";
        f.WorldShared = "World";
        // True for the second argument wins over everything else.
        Assert.Equal("In this game", Plain(FriendsWindow.Status(f, true)));
        Assert.Equal("Starting the world «Ash» · loading", Plain(FriendsWindow.Status(f, false)));
        // Once loading is cleared the lobby name is used, then the shared server name, then the
        // world name, then S.OpenGame.
        f.Loading = default;
        Assert.Equal("In Valheim · «Hall»", Plain(FriendsWindow.Status(f, false)));
        f.LobbyName = null;
        Assert.Equal("In Valheim · «Server»", Plain(FriendsWindow.Status(f, false)));
        f.ServerShared = null;
        Assert.Equal("In Valheim · «World»", Plain(FriendsWindow.Status(f, false)));
        f.WorldShared = null;
        Assert.Equal("In Valheim · " + Texts.Get(S.OpenGame), Plain(FriendsWindow.Status(f, false)));
        // With no lobby only "In Valheim" remains.
        f.Lobby = CSteamID.Nil;
        Assert.Equal("In Valheim", Plain(FriendsWindow.Status(f, false)));
        f.InValheim = false;
        f.InOtherGame = true;
        Assert.Equal("In another game", Plain(FriendsWindow.Status(f, false)));
        f.InOtherGame = false;
        Assert.Equal("Away", Plain(FriendsWindow.Status(f, false)));
        f.State = EPersonaState.k_EPersonaStateInvisible;
        // Invisible shows as Offline, and an unlisted state such as LookingToTrade shows as
        // Online.
        Assert.Equal("Offline", Plain(FriendsWindow.Status(f, false)));
        f.State = EPersonaState.k_EPersonaStateLookingToTrade;
        Assert.Equal("Online", Plain(FriendsWindow.Status(f, false)));
    }

    [Fact]
    public void CanJoinHidesDisablesOrEnablesWithItsReason()
    {
        Host.ToMenu();
        // Refreshes the route state from the menu before CanJoin is asked.
        Invites.Refresh(true);
        Invites.JoinState Can(Friend f, out string why) => Invites.CanJoin(f, out why);
        string why;
        // An offline friend gets no Join button at all, even one marked as in Valheim.
        Assert.Equal(Invites.JoinState.Hidden, Can(Made(EPersonaState.k_EPersonaStateOffline, valheim: true), out _));
        Assert.Equal(Invites.JoinState.Disabled, Can(Made(EPersonaState.k_EPersonaStateOnline, other: true), out why));
        Assert.Equal(Texts.Get(S.JoinOtherGame), why);
        Assert.Equal(Invites.JoinState.Disabled, Can(Made(EPersonaState.k_EPersonaStateOnline), out why));
        Assert.Equal(Texts.Get(S.JoinNotInGame), why);
        var f = Made(EPersonaState.k_EPersonaStateOnline, valheim: true);
        // No line, a bare +connect, a bare +connect_lobby and a line with neither command all
        // count as closed.
        foreach (var closed in new[] { null, "+connect", "+connect_lobby", "status 5" })
        {
            f.ConnectShared = closed;
            Assert.Equal(Invites.JoinState.Disabled, Can(f, out why));
            Assert.Equal(Texts.Get(S.JoinClosed), why);
        }
        f.ConnectShared = "+connect 127.0.0.1:2456";
        Assert.Equal(Invites.JoinState.Enabled, Can(f, out why));
        Assert.Null(why);
        f.Lobby = new CSteamID(AstridsLobby);
        f.LobbyVersion = "0.219.0";
        // A lobby on another game version is refused, and the reason names that version.
        Assert.Equal(Invites.JoinState.Disabled, Can(f, out why));
        Assert.Equal(string.Format(Texts.Get(S.JoinVersion), "0.219.0"), why);
        f.LobbyVersion = Version.CurrentVersion.ToString();
        f.LobbyPassword = true;
        Assert.Equal(Invites.JoinState.Enabled, Can(f, out why));
        // A password still allows joining, but why then carries a note, so why is set for enabled
        // buttons too.
        Assert.Equal(Texts.Get(S.JoinPassword), why);
    }

    [Theory]
    [InlineData("+connect_lobby 42", "lobby 42")]
    [InlineData("+connect_lobby x +connect_lobby 43", "lobby 43")]
    [InlineData("+connect_lobby x +connect h:2457", "h:2457")]
    [InlineData("+connect  h:1", "h:1")]
    [InlineData("x +connect", "none")]
    [InlineData(null, "none")]
    public void JoinLineQueuesTheFirstUsableTarget(string line, string queued)
    {
        Host.ToMenu();
        try
        {
            Invites.JoinLine(line);
            Assert.Equal(queued, Queued());
        }
        finally { ZSteamMatchmaking.instance.TakeJoin(); }
    }

    [Fact]
    public void RefreshFindsTheRouteOrSaysWhyNot()
    {
        var stranger = new SteamUserState { Id = new CSteamID(76561190000000099), Name = "Stranger" };
        // The stranger owns a lobby named "Far" but is no friend, which gives the host reason at
        // the end.
        var far = SteamHost.OwnLobby(stranger, ("name", "Far"));
        int invites = SteamHost.Invites.Count;
        var bjorn = new Friend { Id = Host.Friend("Bjorn").Id, Name = "Bjorn" };
        void Expect(string why, string line)
        {
            Invites.Refresh(true);
            // Maps the short keys to their S texts, and null to no reason.
            Assert.Equal(why == null ? null : Texts.Get(why == "open" ? S.NotOpen : why == "pending" ? S.LobbyPending : why == "net" ? S.NoNetworkGame : S.HostNotFriend), Invites.Why);
            Assert.Equal(line, Invites.ConnectLineOrNull);
        }
        try
        {
            Host.ToMenu();
            Expect("net", null);
            Host.ToWorld(open: false);
            Expect("open", null);
            Host.ToWorld();
            // My lobby id is read through Traverse and then set to Nil to stand for a lobby not
            // created yet; it is restored right after.
            var mine = Traverse.Create(ZSteamMatchmaking.instance).Field("m_myLobby");
            var lobby = mine.GetValue<CSteamID>();
            Expect(null, "+connect_lobby " + lobby);
            mine.SetValue(CSteamID.Nil);
            Expect("pending", null);
            mine.SetValue(lobby);

            JoinWorld(() => ZSteamMatchmaking.instance.QueueLobbyJoin(new CSteamID(AstridsLobby)));
            Expect(null, "+connect_lobby " + AstridsLobby);
            Assert.True(Invites.Invite(bjorn));
            JoinWorld(() => ZSteamMatchmaking.instance.QueueServerJoin("127.0.0.1:2456"));
            Expect(null, "+connect 127.0.0.1:2456");
            Assert.True(Invites.Invite(bjorn));
            Assert.Equal(new[] { (bjorn.Id, "+connect_lobby " + AstridsLobby), (bjorn.Id, "+connect 127.0.0.1:2456") }, SteamHost.Invites.Skip(invites));
            JoinWorld(() => ZSteamMatchmaking.instance.QueueLobbyJoin(far.Id));
            // Joining through a non-friend's lobby leaves no route to share.
            Expect("host", null);
        }
        finally
        {
            SteamHost.Invites.RemoveRange(invites, SteamHost.Invites.Count - invites);
            Invites.Invited.Remove(bjorn.Id.m_SteamID);
            Host.ToMenu();
            // Removes the stranger's lobby from SteamHost again.
            SteamHost.Leave(stranger.Id, far.Id);
        }
    }

    [Fact]
    public void AppNamesReadTheCacheFileLaterLinesWinning()
    {
        var file = Path.Combine(BepInEx.Paths.CachePath, "SteamFriends", "appnames.txt");
        var was = File.Exists(file) ? File.ReadAllText(file) : null;
        // AppNames holds names in its static names field; setting it to null makes Get read the
        // file again, both here and after the file is restored.
        var names = Traverse.Create(typeof(AppNames)).Field("names");
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Lines: 7001 twice, a line with no tab, a non-numeric id, an empty name, and a name
            // holding a tab.
            File.WriteAllText(file, "7001\tOld\n7001\tNew name\nno tab\nx\tBad\n7003\t\n7004\tA\tB\n");
            names.SetValue(null);
            // The later 7001 line wins; the lines with no tab or a bad id change nothing.
            Assert.Equal("New name", AppNames.Get(7001));
            Assert.Null(AppNames.Get(7003));
            // Only the first tab separates the id, so the rest of the line, tab included, is the
            // name.
            Assert.Equal("A\tB", AppNames.Get(7004));
            Assert.Null(AppNames.Get(0));
        }
        finally
        {
            if (was == null) File.Delete(file); else File.WriteAllText(file, was);
            names.SetValue(null);
        }
    }
}
