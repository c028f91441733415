/*
 * Drives the party feature end to end through the shared host: each test scripts friends' Steam
 * actions and menu clicks with Host.Do, reads the rendered menu as text through Host.Screen, and
 * checks the lobby records SteamHost keeps along with the static Party state. JoinBjorn is the
 * common way into a member's party, and Clean is the common way out. Clean leaves every party
 * lobby for the player and the named friends, clears their party presence, closes the picker and
 * popups and empties the chat. Lists that only grow, such as SteamHost.Invites, are measured first
 * and trimmed back in finally. The "host" collection runs these tests one after another on that
 * shared state.
 */
using System.Linq;
using System.Text;
using HarmonyLib;
using SteamFriendsTab;
using Steamworks;
using UnityEngine;
using Xunit;

[Collection("host")]
public class PartyTests
{
    static SteamUserState Bjorn => Host.Friend("Bjorn");
    /// <summary>
    /// The lobby record SteamHost keeps for the current party; its Type, Limit, Data, Members and
    /// Chat are what the tests compare.
    /// </summary>
    static SteamLobby Mine => SteamHost.Lobby(Party.Lobby);
    static string Screen => Host.Screen();
    /// <summary>
    /// Counts sounds played through Chime's private source and is 0 while no source exists, so
    /// tests compare the count before and after an event rather than an absolute value.
    /// </summary>
    static int Chimes => Traverse.Create(typeof(Chime)).Field("source").GetValue<AudioSource>()?.played.Count ?? 0;
    /// <summary>
    /// An accepted game invite ends up in FejdStartup's private m_queuedJoinServer, not in a party.
    /// </summary>
    static ServerJoinData Queued => Traverse.Create(FejdStartup.instance).Field("m_queuedJoinServer").GetValue<ServerJoinData>();

    // A member of Bjorn's party, joined by accepting his invite.
    static CSteamID JoinBjorn()
    {
        Host.ToMenu();
        // The party must exist first so the invite carries a lobby; after Accept, the returned
        // Bjorn.Lobby is what callers treat as Party.Lobby.
        Host.Do("steam Bjorn party");
        Host.Do("steam Bjorn invite");
        Host.Do("click Accept");
        return Bjorn.Lobby;
    }

    // Out of every party lobby, the friends too; the picker closed, the chat and popups gone.
    static void Clean(params string[] friends)
    {
        Host.ToMenu();
        // The picker's search field shows only while it is open, so its text tells whether Toggle
        // will close it.
        if (Screen.Contains("<Find a friend…")) FriendPicker.Toggle();
        foreach (var f in friends.Select(Host.Friend))
        {
            // Only lobbies marked sf_party are left, so game lobbies such as Astrid's server
            // remain for later tests; matches are gathered into a list before any Leave call.
            foreach (var l in SteamHost.Lobbies.Values.Where(l => l.Members.Contains(f.Id) && l.Data.ContainsKey("sf_party")).ToList())
                SteamHost.Leave(f.Id, l.Id);
            // An emptied party presence keeps an old party from being offered as a way in to the
            // next test.
            SteamHost.SetPresence(f, "steamfriends_party", "");
        }
        // Frames run first so leave callbacks can raise their popups, which the loop then pops
        // until none is visible.
        Frame.Run(3);
        while (UnifiedPopup.IsVisible()) UnifiedPopup.Pop();
        // Lines left here would count toward the eight shown and thirty kept in later tests.
        Party.Chat.Clear();
    }

    // ---- one test a job ----

    [Fact]
    public void TheSoloPartyOpensAtOnceAndCreateMakesAFriendsOnlyLobby()
    {
        Host.ToMenu();
        try
        {
            // With no party, the menu shows the host view at once, with Back and without a Create
            // button.
            var solo = Screen;
            Assert.Contains("You are the host\nViking (host)", solo);
            Assert.Contains("[Back]", solo);
            Assert.DoesNotContain("[Create a party]", solo);
            // The frame after switching NativeScreen on lets the screen rebuild before the click.
            Plugin.NativeScreen.Value = true;
            Host.Do("frames 1");
            Host.Do("click Create a party");
            var lobby = Mine;
            // The new lobby is friends-only with ten places, and its data marks it as a party with
            // version and team values.
            Assert.Equal((ELobbyType.k_ELobbyTypeFriendsOnly, 10), (lobby.Type, lobby.Limit));
            Assert.Equal(new[] { "1", "0.12.1", "1" }, new[] { "sf_party", "sf_version", "sf_team" }.Select(k => lobby.Data[k]));
            Host.Do("steam Bjorn join");
            // Bjorn is listed as waited for until his ready member data switches the line to
            // Everyone is ready.
            Assert.Contains("Viking (host)\n  Bjorn\nWaiting for: Bjorn", Screen);
            Host.Do("steam Bjorn member ready 1");
            Assert.Contains("Bjorn  Ready\nEveryone is ready", Screen);
            // Leaving removes the player from the lobby's members and returns the menu to the
            // Create state, from which Back reaches the start screen.
            Host.Do("click Leave the party");
            Assert.False(Party.Real);
            Assert.DoesNotContain(SteamHost.Me.Id, lobby.Members);
            Assert.Contains("[Create a party]", Screen);
            Host.Do("click Back");
            Assert.StartsWith("[Start game]", Screen);
        }
        finally { Plugin.NativeScreen.Value = false; Clean("Bjorn"); }
    }

    [Fact]
    public void CallAFriendListsFriendsInValheimFirstAndInvitesThroughTheLobbyMadeForIt()
    {
        Host.ToMenu();
        // Both lists grow across tests, so their lengths are noted here and whatever is added
        // after them is removed in finally.
        int invites = SteamHost.Invites.Count, overlay = SteamHost.Overlay.Count;
        try
        {
            Host.Do("click Call a friend");
            var list = Screen;
            // Friends in Valheim come first, so Bjorn's entry must come before Leif's.
            Assert.True(list.IndexOf("Bjorn\n  In Valheim") < list.IndexOf("Leif\n"));
            // The filter keeps Bjorn and hides Astrid; Invite then creates the party lobby on
            // demand and sends Bjorn an invite naming it.
            Host.Do("type Find a friend = bj");
            Assert.DoesNotContain("Astrid", Screen);
            Host.Do("click Invite");
            Assert.True(Party.Real);
            Assert.Equal((Bjorn.Id, "lobby " + Party.Lobby), SteamHost.Invites.Last());
            Assert.Contains("Bjorn\n  In Valheim\n[Invited] (off)", Screen);
            Host.Do("click Invite via Steam");
            // The overlay dialog carries the +sf_party line with the lobby number, the form
            // TryLine accepts.
            Assert.Equal($"overlay: invite dialog with '+sf_party {Party.Lobby}'", SteamHost.Overlay.Last());
            Host.Do("steam Bjorn join");
            // Closing and reopening the picker rebuilds the list, and a frame lets it fill; Bjorn,
            // now a member, is no longer offered.
            FriendPicker.Toggle();
            FriendPicker.Toggle();
            Host.Do("frames 1");
            Assert.DoesNotContain("Bjorn\n  In Valheim", Screen);
        }
        finally { Clean("Bjorn"); SteamHost.Invites.RemoveRange(invites, SteamHost.Invites.Count - invites); SteamHost.Overlay.RemoveRange(overlay, SteamHost.Overlay.Count - overlay); }
    }

    [Fact]
    public void AFriendsPartyInviteIsAskedWithAChimeAndAcceptJoinsTheParty()
    {
        Host.ToMenu();
        try
        {
            int chimes = Chimes;
            Host.Do("steam Bjorn party");
            Host.Do("steam Bjorn invite");
            // An incoming party invite raises a popup with Decline and Accept and plays exactly
            // one chime.
            Assert.StartsWith("Invitation\nBjorn calls you to their party\n[Decline]\n[Accept]", Screen);
            Assert.Equal(chimes + 1, Chimes);
            Host.Do("click Accept");
            Assert.Equal(Bjorn.Lobby, Party.Lobby);
            // As a member, the player is the one waited for until a character is chosen and Ready
            // is pressed.
            Assert.Contains("You are in Bjorn's party\nBjorn (host)\n  Viking\nWaiting for: Viking\n  Choose your character and press Ready", Screen);
        }
        finally { Clean("Bjorn"); }
    }

    [Fact]
    public void InvitesShowOneAtATimeAndAGamesInviteQueuesItsLobby()
    {
        Host.ToMenu();
        var astrid = Host.Friend("Astrid");
        try
        {
            Host.Do("steam Bjorn party");
            // Astrid's game invite arrives first and is shown first; Bjorn's waits behind it
            // instead of replacing it.
            Host.Do("steam Astrid invite", 0);
            Host.Do("steam Bjorn invite");
            Assert.StartsWith("Invitation\nAstrid calls you to the game «Midgard server»", Screen);
            Host.Do("click Accept");
            // Accepting a game invite only queues that lobby for the start screen; no party is
            // joined, and declining the next invite leaves no popup.
            Assert.Equal(astrid.Lobby, Queued.m_lobby);
            Assert.False(Party.Real);
            Assert.StartsWith("Invitation\nBjorn calls you to their party", Screen);
            Host.Do("click Decline");
            Assert.False(Party.Real);
            Assert.False(UnifiedPopup.IsVisible());
        }
        finally { Clean("Bjorn"); }
    }

    [Fact]
    public void TheHostsStartAsksThenOpensTheWorldSendsThePasswordAndWritesTheWayIn()
    {
        Host.ToMenu();
        try
        {
            Host.Do("click Call a friend");
            Host.Do("click Invite");
            FriendPicker.Toggle();
            // Astrid joins but never sets ready, so Start asks first and names her.
            Host.Do("steam Astrid join");
            var lobby = Party.Lobby;
            Host.Do("click Start");
            Assert.StartsWith("Party\nNot everyone is ready: Astrid.", Screen);
            Host.Do("click Yes");
            // Yes leads to the server start page; pressing Start sends the typed password as a p:
            // line over the party lobby's chat before the world is up.
            Assert.Contains("[x] Start server", Screen);
            Host.Do("type Password = secret");
            Host.Do("click Start");
            Assert.Equal("p:secret", Encoding.UTF8.GetString(Mine.Chat.Last().data));
            Host.Do("wait 8");
            // Once the world runs, sf_connect holds +connect_lobby with the server's own
            // matchmaking lobby; going back to the menu empties it.
            var server = Traverse.Create(ZSteamMatchmaking.instance).Field("m_myLobby").GetValue<CSteamID>();
            Assert.Equal("+connect_lobby " + server, SteamMatchmaking.GetLobbyData(lobby, "sf_connect"));
            Host.Do("menu");
            Assert.Equal("", SteamMatchmaking.GetLobbyData(lobby, "sf_connect"));
        }
        finally { Clean("Astrid"); }
    }

    [Fact]
    public void AMembersStartIsReadyAndTheHostsWayInIsJoinedWithItsPassword()
    {
        // Astrid's lobby serves as the server the host points the party to.
        var into = Host.Friend("Astrid").Lobby;
        try
        {
            var lobby = JoinBjorn();
            // For a member, the character start only marks the player ready in the member data and
            // keeps the character select screen open.
            FejdStartup.instance.OnCharacterStart();
            Assert.True(Party.Ready);
            Assert.Equal("1", SteamMatchmaking.GetLobbyMemberData(lobby, SteamHost.Me.Id, "ready"));
            Assert.True(FejdStartup.instance.m_characterSelectScreen.activeSelf);
            // sf_loading holds the step, percent and world name separated by bars, so
            // generating|30|Fjord reads as generating the world 30%.
            Host.Do("steam Bjorn data sf_loading generating|30|Fjord");
            Assert.Contains("The host is starting the world: generating the world 30%", Screen);
            // An emptied sf_loading with no way in is taken as a cancelled start and raises a
            // popup.
            Host.Do("steam Bjorn data sf_loading");
            Assert.StartsWith("Party\nThe host cancelled the world start\n[OK]", Screen);
            Host.Do("click OK");
            // The password comes over chat before the way in, so the join started by sf_connect
            // uses it and connects to Astrid's server id.
            Host.Do("steam Bjorn say p:secret");
            Host.Do("steam Bjorn data sf_connect +connect_lobby " + into, 20);
            Assert.NotNull(ZNet.instance);
            Assert.Equal("secret", Traverse.Create(typeof(FejdStartup)).Property("ServerPassword").GetValue<string>());
            Assert.Equal(Host.Friend("Astrid").Id.m_SteamID, Traverse.Create(typeof(ZNet)).Field("m_serverSteamID").GetValue<ulong>());
        }
        finally { Traverse.Create(typeof(FejdStartup)).Property("ServerPassword").SetValue(null); Clean("Bjorn"); }
    }

    [Fact]
    public void PartyChatShowsTheLastEightLinesAndEchoesLocallyWithoutALobby()
    {
        Host.ToMenu();
        try
        {
            // Without a lobby, a sent line is echoed locally under the player's name and no party
            // is created.
            Host.Do("type Message = alone here");
            Host.Do("click Send");
            Assert.False(Party.Real);
            Assert.Contains("Viking: alone here\n<Message…: >", Screen);
            JoinBjorn();
            // Ten lines a to j plus the player's hello make eleven; the last eight are d to j and
            // hello, so c is gone and d is the first shown.
            foreach (var c in "abcdefghij") Host.Do("steam Bjorn say c:line " + c, 0);
            Host.Do("type Message = hello");
            Host.Do("click Send");
            // The player's own line goes out over the lobby chat with the c: prefix.
            Assert.Equal("c:hello", Encoding.UTF8.GetString(Mine.Chat.Last().data));
            var shown = Screen;
            Assert.DoesNotContain("line c", shown);
            Assert.Contains("Bjorn: line d\n  Bjorn: line e", shown);
            Assert.Contains("Bjorn: line j\n  Viking: hello\n<Message…: >", shown);
        }
        finally { Clean("Bjorn"); }
    }

    // ---- the rules the jobs rest on ----

    [Fact]
    public void MembersAreTheHostThenByNameAndTheHostsLeavingEndsTheParty()
    {
        try
        {
            var lobby = JoinBjorn();
            // Ulf enters before Astrid, yet the list reads host first and then by name: Bjorn,
            // Astrid, Ulf, Viking.
            foreach (var name in new[] { "Ulf", "Astrid" }) SteamHost.Enter(Host.Friend(name), lobby);
            Host.Do("frames 2");
            Assert.Equal(new[] { "Bjorn", "Astrid", "Ulf", "Viking" }, Party.Members.Select(m => m.Name));
            // A member leaving only shrinks the list to three; the host leaving ends the party
            // with a popup.
            Host.Do("steam Ulf leave");
            Assert.True(Party.Real);
            Assert.Equal(3, Party.Members.Count);
            Host.Do("steam Bjorn leave");
            Assert.False(Party.Real);
            Assert.StartsWith("Party\nThe host left: the party is over\n[OK]", Screen);
        }
        finally { Clean("Bjorn", "Ulf", "Astrid"); }
    }

    [Fact]
    public void OnlyTheOwnersPasswordIsKeptOnlyChatLinesShowAndThirtyAreKept()
    {
        try
        {
            var lobby = JoinBjorn();
            SteamHost.Enter(Host.Friend("Ulf"), lobby);
            // Ulf does not own the lobby, so his p: line sets no password; Bjorn's does.
            Host.Do("steam Ulf say p:mine");
            Assert.Null(Party.Password);
            Host.Do("steam Bjorn say p:hers");
            Host.Do("steam Bjorn say no prefix");
            Assert.Equal("hers", Party.Password);
            // Neither p: lines nor lines without a known prefix reach the chat.
            Assert.Empty(Party.Chat);
            // Thirty-two lines numbered 0 to 31 are sent; only the last thirty, 2 to 31, are kept.
            for (int i = 0; i < 32; i++) Host.Do("steam Ulf say c:" + i, 0);
            Host.Do("frames 1");
            Assert.Equal(Enumerable.Range(2, 30).Select(i => "Ulf " + i), Party.Chat.Select(m => m.From + " " + m.Text));
        }
        finally { Clean("Bjorn", "Ulf"); }
    }

    [Fact]
    public void APartyLineJoinsTheFirstNumberedLobbyAndOtherLinesNone()
    {
        Host.ToMenu();
        try
        {
            Host.Do("steam Bjorn party");
            // Each of these fails: no line, an empty one, no number, a word for a number, a longer
            // key, and a game lobby line.
            foreach (var line in new[] { null, "", "+sf_party", "+sf_party x", "+sf_partyy 5", "+connect_lobby " + Bjorn.Lobby })
                Assert.False(Party.TryLine(line));
            // With several +sf_party tokens, the first one that carries a number wins: x is
            // skipped, Bjorn's lobby is joined, and 7 is never used.
            Host.Do("steam Bjorn request +sf_party x +sf_party " + Bjorn.Lobby + " +sf_party 7");
            Assert.Equal(Bjorn.Lobby, Party.Lobby);
            Party.Leave();
            // After leaving, a request with no line still ends in Bjorn's lobby.
            Host.Do("steam Bjorn request");
            Assert.Equal(Bjorn.Lobby, Party.Lobby);
        }
        finally { Clean("Bjorn"); }
    }

    [Fact]
    public void JoinRefusesALobbyThatIsNoPartyAndLeavesTheOldPartyForANewOne()
    {
        Host.ToMenu();
        var astrid = Host.Friend("Astrid");
        try
        {
            // Astrid's lobby has no party mark, so Join refuses it and the player does not stay
            // among its members; a lobby number that does not exist fails the same way.
            Party.Join(astrid.Lobby.m_SteamID);
            Host.Do("frames 2");
            Assert.False(Party.Real);
            Assert.DoesNotContain(SteamHost.Me.Id, SteamHost.Lobby(astrid.Lobby).Members);
            Party.Join(123);
            Host.Do("frames 2");
            Assert.False(Party.Real);
            var first = JoinBjorn();
            // Joining the party already held changes nothing, so Revision stays the same.
            int revision = Party.Revision;
            Party.Join(first.m_SteamID);
            Assert.Equal(revision, Party.Revision);
            var ulf = Host.Friend("Ulf");
            Host.Do("steam Ulf party");
            // The old lobby is asked for again right after the switch, before any frame runs, yet
            // the party ends up in Ulf's lobby and the old one no longer holds the player.
            Party.Join(ulf.Lobby.m_SteamID);
            Party.Join(first.m_SteamID);
            Host.Do("frames 2");
            Assert.Equal(ulf.Lobby, Party.Lobby);
            Assert.DoesNotContain(SteamHost.Me.Id, SteamHost.Lobby(first).Members);
        }
        finally { Clean("Bjorn", "Ulf"); }
    }

    [Fact]
    public void InvitesMadeBeforeTheLobbyGoOutOnceEachWhenItIsMade()
    {
        Host.ToMenu();
        int invites = SteamHost.Invites.Count;
        var ulf = Host.Friend("Ulf");
        int owned = SteamHost.Lobbies.Values.Count(l => l.Owner == SteamHost.Me.Id);
        try
        {
            // Without a lobby, Invite accepts every call but sends nothing yet.
            Assert.True(Party.Invite(Bjorn.Id));
            Assert.True(Party.Invite(Bjorn.Id));
            Assert.True(Party.Invite(ulf.Id));
            Assert.Equal(invites, SteamHost.Invites.Count);
            // One frame creates a single lobby and sends the held invites in order, each naming
            // it; Bjorn, invited twice, gets only one invite.
            Host.Do("frames 1");
            Assert.Equal(new[] { (Bjorn.Id, "lobby " + Party.Lobby), (ulf.Id, "lobby " + Party.Lobby) }, SteamHost.Invites.Skip(invites));
            Assert.Equal(owned + 1, SteamHost.Lobbies.Values.Count(l => l.Owner == SteamHost.Me.Id));
        }
        finally { Clean(); SteamHost.Invites.RemoveRange(invites, SteamHost.Invites.Count - invites); }
    }

    [Fact]
    public void WithoutAutoJoinEachWayInIsAskedOnce()
    {
        // With AutoJoin off, a way in is asked about instead of followed; finally turns AutoJoin
        // back on.
        Plugin.AutoJoin.Value = false;
        try
        {
            JoinBjorn();
            Host.Do("click Ready");
            Host.Do("steam Bjorn data sf_connect +connect_lobby 5");
            Assert.StartsWith("Invitation\nBjorn: the world is ready. Join now?", Screen);
            Host.Do("click Decline");
            // A declined way in is not asked about again over ten frames; a different one is.
            Host.Do("frames 10");
            Assert.False(UnifiedPopup.IsVisible());
            Host.Do("steam Bjorn data sf_connect +connect_lobby " + Host.Friend("Astrid").Lobby);
            Assert.StartsWith("Invitation\nBjorn: the world is ready. Join now?", Screen);
            Host.Do("click Decline");
            Assert.False(UnifiedPopup.IsVisible());
            // After both declines, the Join the host button still joins.
            Host.Do("click Join the host", 20);
            Assert.NotNull(ZNet.instance);
        }
        finally { Plugin.AutoJoin.Value = true; Clean("Bjorn"); }
    }
}
