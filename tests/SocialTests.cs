/*
 * Checks the Steam friends side of the plugin in and out of a world: friend chat through the
 * player list and the f and r commands, unread counts and history limits, friend notices, the
 * played-with report, and the presence keys written to Steam. Host.Do feeds Steam events and
 * commands and returns the output they print, which the tests scan for [Chat], [TopLeft] and
 * [Steam] lines. Keep and the finally blocks put back what a test changes: message lists,
 * FriendChat history and unread counts, the last tab and the sharing and notice settings. The
 * "host" collection runs these tests one after another on shared static state.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using SteamFriendsTab;
using Steamworks;
using UnityEngine;
using Xunit;

[Collection("host")]
public class SocialTests
{
    // The player list in a world of mine, open on the tab given (0 players, 1 Steam friends).
    static void PlayerList(int tab, bool open = true)
    {
        Host.ToWorld(open);
        // The tab is stored before the players command, so the list opens on it.
        Plugin.LastTab.Value = tab;
        Host.Do("players");
    }

    // The chat with these friends as it was: Steam's messages, the plugin's history and unread.
    static System.Action Keep(params string[] names)
    {
        // Counts are taken before anything is sent, so the restore can cut each friend's message
        // list back to this length.
        var said = names.Select(Host.Friend).Select(u => (u, n: u.Messages.Count)).ToList();
        void Forget() { foreach (var (u, _) in said) { FriendChat.History.Remove(u.Id.m_SteamID); FriendChat.Unread.Remove(u.Id.m_SteamID); } }
        // History and unread counts are cleared now as well as on restore, so a test's counts
        // start from zero.
        Forget();
        int tab = Plugin.LastTab.Value;
        // The returned action trims the messages, clears the plugin's records again and puts back
        // the saved tab; callers run it in finally.
        return () => { foreach (var (u, n) in said) u.Messages.RemoveRange(n, u.Messages.Count - n); Forget(); Plugin.LastTab.Value = tab; };
    }

    /// <summary>
    /// Keeps only printed lines that report a change to the player's own presence, with their
    /// indent removed.
    /// </summary>
    static IEnumerable<string> PresenceLines(string output) => output.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("[Steam] my presence:"));

    [Fact]
    public void AFriendsMessageComesInAndIsAnsweredFromTheChatPane()
    {
        var astrid = Host.Friend("Astrid");
        var restore = Keep("Astrid");
        try
        {
            PlayerList(1);
            // An incoming message is printed to chat and shown top left, and the Write button
            // counts one unread line.
            var heard = Host.Do("steam Astrid message hi", 20);
            Assert.Contains("[Chat] [Steam] Astrid: hi", heard);
            Assert.Contains("[TopLeft] Astrid: hi", heard);
            Assert.Contains("[Write (1)]", Host.Screen());
            Host.Do("click Write (1)");
            Host.Do("type Message = hello");
            Host.Do("submit Message");
            var screen = Host.Screen();
            Assert.Contains("Chat: Astrid", screen);
            Assert.Contains("Astrid: hi\n  You: hello", screen);
            // A line sent from the pane is stored with true as its first item, and opening the
            // chat removed the friend's unread entry.
            Assert.Equal((true, "hello"), astrid.Messages[^1]);
            Assert.False(FriendChat.Unread.ContainsKey(astrid.Id.m_SteamID));
            // A closing tag made whole by the removal, or in capitals, stays plain text.
            Host.Do("steam Astrid message a</No</noparse>parse><b>b c</NOPARSE><i>d");
            // Both forms of closing tag are gone from the shown text, while <b> and <i> stay as
            // written.
            Assert.Contains("Astrid: a<b>b c<i>d", Host.Screen());
        }
        finally { restore(); }
    }

    [Fact]
    public void TheTabsTicksShareMyWorldAndSwitchTheNotices()
    {
        var p = SteamHost.Me.Presence;
        int tab = Plugin.LastTab.Value;
        try
        {
            PlayerList(1);
            // The tick sets ShareWorld, and the world name and a +connect_lobby way in appear in
            // presence right away.
            Host.Do("click Show friends my world");
            Assert.True(Plugin.ShareWorld.Value);
            Assert.Equal(ZNet.instance.GetWorldName(), p["steamfriends_world"]);
            Assert.Equal("+connect_lobby " + SteamHost.Me.Lobby, p["connect"]);
            Host.Do("click Show friends my world");
            // Unticking sharing removes the world key, and both settings are saved to the config
            // file as False.
            Host.Do("click Tell me when friends");
            Assert.False(p.ContainsKey("steamfriends_world"));
            var config = File.ReadAllText(Path.Combine(BepInEx.Paths.ConfigPath, "welvotra.steamfriends.cfg"));
            Assert.Contains("ShareWorld = False", config);
            Assert.Contains("FriendsOnline = False", config);
        }
        finally { Plugin.ShareWorld.Value = false; Plugin.NotifyFriends.Value = true; Plugin.LastTab.Value = tab; }
    }

    [Fact]
    public void InAWorldFriendsAreNoticedPlayedWithAndPictured()
    {
        var ulf = Host.Friend("Ulf");
        var halvard = Host.Friend("Halvard");
        int tab = Plugin.LastTab.Value;
        // Steam is told of a player once per session: Halvard is made new to it.
        Traverse.Create(typeof(Social)).Field<HashSet<ulong>>("playedWith").Value.Remove(halvard.Id.m_SteamID);
        try
        {
            Host.ToWorld();
            // Going offline first makes the next online count as coming online; setting the game
            // then gives the Valheim notice.
            Host.Do("steam Ulf state offline");
            Assert.Contains("[TopLeft] Ulf is online", Host.Do("steam Ulf state online"));
            Assert.Contains("[TopLeft] Ulf is now in Valheim", Host.Do("steam Ulf game 892970"));
            Host.Do("player Halvard join");
            Plugin.LastTab.Value = 0;
            Host.Do("players");
            // Halvard's picture is unknown until the first 31 wait reports him as played with;
            // then the avatar shows, and a second wait reports nothing more.
            Assert.Contains("[Halvard]\npicture: player_unknown", Host.Screen());
            Assert.Contains("[Steam] played with Halvard", Host.Do("wait 31"));
            Assert.Contains("[Halvard]\npicture: SteamFriends avatar", Host.Screen());
            Assert.DoesNotContain("played with", Host.Do("wait 31"));
        }
        finally
        {
            // The played-with record and Ulf's game are reset, so later tests see both as before.
            SteamHost.PlayedWith.RemoveAll(id => id == halvard.Id);
            SteamHost.SetGame(ulf, 0, CSteamID.Nil);
            Plugin.LastTab.Value = tab;
            Host.ToMenu();
        }
    }

    [Fact]
    public void FTakesTheLongestNameThatStartsTheLineAndRAnswersTheLastOne()
    {
        var astrid = Host.Friend("Astrid");
        var ulf = Host.Friend("Ulf");
        var restore = Keep("Astrid", "Ulf", "Bjorn");
        try
        {
            Host.ToMenu();
            // Renaming Ulf to Astrid Ulf gives two names that start alike; the longer match wins,
            // whatever the letter case.
            ulf.Name = "Astrid Ulf";
            Assert.Contains("[Steam] You → Astrid Ulf: hi there", Host.Do("f astrid ulf hi there"));
            Assert.Equal((true, "hi there"), ulf.Messages[^1]);
            // Ulf? does not match Astrid Ulf, so the shorter name Astrid takes the line and Ulf?
            // becomes the text.
            Assert.Contains("[Steam] You → Astrid: Ulf?", Host.Do("f Astrid Ulf?"));
            // "r" answers whoever was written to last, then whoever wrote last.
            Assert.Contains("You → Astrid: again", Host.Do("r again"));
            Host.Do("steam Bjorn message yo");
            // Bjorn wrote last, so r now answers him.
            Assert.Contains("You → Bjorn: back", Host.Do("r back"));
            int sent = astrid.Messages.Count + ulf.Messages.Count;
            // An unknown name, a name with no text, and bare f or r lines print the command help
            // and send nothing, as the unchanged message count shows.
            foreach (var line in new[] { "f Nobody hi", "f Astrid", "f", "r", "/r   " })
                Assert.Contains(Texts.Get(S.ChatCommands), Host.Do(line, 0));
            Assert.Equal(sent, astrid.Messages.Count + ulf.Messages.Count);
        }
        finally { ulf.Name = "Ulf"; Friends.Load(); restore(); }
    }

    [Fact]
    public void UnreadLinesCountUntilTheChatIsOpenAndSixtyLinesAreKept()
    {
        var astrid = Host.Friend("Astrid");
        ulong id = astrid.Id.m_SteamID, bjorn = Host.Friend("Bjorn").Id.m_SteamID;
        var restore = Keep("Astrid", "Bjorn");
        try
        {
            PlayerList(1);
            Host.Do("steam Astrid message one");
            Host.Do("steam Bjorn message two");
            // Writing to Astrid does not reset her count: one and three make 2, and Bjorn's two
            // makes 1.
            Host.Do("f Astrid mine");
            Host.Do("steam Astrid message three", 20);
            Assert.Equal(2, FriendChat.Unread[id]);
            var screen = Host.Screen();
            Assert.Contains("[Write (2)]", screen);
            Assert.Contains("[Write (1)]", screen);
            // Opening Astrid's chat clears only her count.
            Host.Do("click Write (2)");
            Assert.False(FriendChat.Unread.ContainsKey(id));
            Assert.Equal(1, FriendChat.Unread[bjorn]);
            // Lines coming while the chat with that friend is open are read at once; the oldest of
            // more than 60 are dropped and the pane shows the last 30.
            for (int i = 0; i < 70; i++) SteamHost.Message(astrid, $"n{i:00}");
            Frame.Run(3);
            Assert.False(FriendChat.Unread.ContainsKey(id));
            // Of seventy lines n00 to n69 the oldest ten are dropped, leaving n10 to n69, and the
            // pane shows the last thirty, n40 to n69.
            Assert.Equal(60, FriendChat.History[id].Count);
            Assert.Equal("n10", FriendChat.History[id][0].Text);
            screen = Host.Screen();
            Assert.Contains("Astrid: n40", screen);
            Assert.DoesNotContain("n39", screen);
        }
        finally { restore(); }
    }

    [Fact]
    public void PresenceSendsWhatSharingAllowsWhereIAmAndClearsTheRest()
    {
        var p = SteamHost.Me.Presence;
        var astrid = Host.Friend("Astrid");
        try
        {
            // Host of an open world: the world, its server and way in, the world's group.
            Host.ToWorld();
            // Sharing is turned on after the world is open, and two frames let presence catch up.
            Plugin.ShareWorld.Value = true;
            Frame.Run(2);
            var lobby = SteamHost.Me.Lobby.ToString();
            Assert.Equal(ZNet.instance.GetWorldName(), p["steamfriends_world"]);
            Assert.Equal(ZNet.instance.GetWorldName(), p["steamfriends_server"]);
            Assert.Equal("+connect_lobby " + lobby, p["connect"]);
            // The group key is w plus the lobby for a world and p plus the lobby for a party; its
            // size counts the player alone as 1.
            Assert.Equal("w" + lobby, p["steam_player_group"]);
            Assert.Equal("1", p["steam_player_group_size"]);
            Assert.False(p.ContainsKey("steamfriends_party"));
            // A player coming changes only the group's size, at the next tick.
            Assert.Equal(new[] { "[Steam] my presence: steam_player_group_size = 2" }, PresenceLines(Host.Do("player Bjorn join", 101)));
            // Sharing off takes back the world, server and way in; the group stays.
            Plugin.ShareWorld.Value = false;
            Frame.Run(2);
            // Only the three sharing keys are removed; the group keys stay.
            Assert.DoesNotContain(p.Keys, k => k is "steamfriends_world" or "steamfriends_server" or "connect");
            Assert.Equal("w" + lobby, p["steam_player_group"]);

            // A client: the server and the way in, no world, at the next tick.
            Plugin.ShareWorld.Value = true;
            Host.ToMenu();
            // Queueing Astrid's lobby and starting the character makes the player a client; 120
            // frames let the connection finish.
            ZSteamMatchmaking.instance.QueueLobbyJoin(astrid.Lobby);
            Frame.Run(2);
            FejdStartup.instance.OnCharacterStart();
            Frame.Run(120);
            Assert.False(p.ContainsKey("steamfriends_world"));
            Assert.Equal("Midgard server", p["steamfriends_server"]);
            Assert.Equal("+connect_lobby " + astrid.Lobby, p["connect"]);
            Assert.Equal("w" + astrid.Lobby, p["steam_player_group"]);

            // Out of a world in a party: the party, its way in and its group.
            Host.ToMenu();
            // Back at the menu, creating a party switches presence to the party's keys and drops
            // the server.
            Party.Create();
            Frame.Run(3);
            Assert.Equal(Party.Lobby.ToString(), p["steamfriends_party"]);
            Assert.Equal("+sf_party " + Party.Lobby, p["connect"]);
            Assert.Equal("p" + Party.Lobby, p["steam_player_group"]);
            Assert.Equal("1", p["steam_player_group_size"]);
            Assert.False(p.ContainsKey("steamfriends_server"));
        }
        finally { Plugin.ShareWorld.Value = false; Host.ToMenu(); Frame.Run(2); }
    }

    [Fact]
    public void AFriendComingOnlineIntoValheimGetsOnlyTheValheimNotice()
    {
        var ulf = Host.Friend("Ulf");
        try
        {
            Host.ToWorld();
            Host.Do("steam Ulf state offline");
            Host.Do("steam Ulf game 892970");
            // Ulf comes online already in Valheim, so only the Valheim notice is shown.
            var told = Host.Do("steam Ulf state online");
            Assert.Contains("[TopLeft] Ulf is now in Valheim", told);
            Assert.DoesNotContain("is online", told);
            // Back from away is not coming online; with the notices off nothing is told.
            Host.Do("steam Ulf game 0");
            Host.Do("steam Ulf state away");
            // Coming back from away gives no notice.
            Assert.DoesNotContain("[TopLeft]", Host.Do("steam Ulf state online"));
            Plugin.NotifyFriends.Value = false;
            Host.Do("steam Ulf state offline");
            Assert.DoesNotContain("[TopLeft]", Host.Do("steam Ulf state online"));
        }
        finally { Plugin.NotifyFriends.Value = true; SteamHost.SetGame(ulf, 0, CSteamID.Nil); SteamHost.SetState(ulf, EPersonaState.k_EPersonaStateOnline); Frame.Run(3); }
    }
}
