/*
 * Works out how the local player can invite friends into the current game and how to join friends'
 * games. Refresh runs at most once a second unless forced. It rebuilds the set of Steam players
 * present and picks a route: the host's own lobby, a lobby found through a player's game info, or
 * a direct address. When none applies it stores a reason text in Why. Invite and OpenOverlay force
 * a refresh, then send through that route, while CanJoin and Join read each friend's lobby or
 * shared connect line. Several values come from private game fields through reflection.
 */
using HarmonyLib;

using Splatform;

using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

namespace SteamFriendsTab;

internal static class Invites
{
    internal static bool CanInvite { get => route != Route.None; }
    internal static CSteamID Lobby { get => lobby; }
    internal static string? ServerName { get; private set; }
    internal static string? Why { get; private set; }
    /// <summary>
    /// Null when no route was found, otherwise the connect line for the current route.
    /// </summary>
    internal static string? ConnectLineOrNull => route != Route.None ? ConnectLine : null;

    private enum Route { None, OwnLobby, HostLobby, Address }
    internal enum JoinState { Hidden, Disabled, Enabled }

    private static CSteamID lobby = CSteamID.Nil;
    private static Route route = Route.None;
    private static string? address;
    private static float next;

    internal static readonly HashSet<ulong> Invited = new HashSet<ulong>();

    internal static void Refresh(bool now = false)
    {
        // A call within one second of the last one keeps the previous results, unless now is set.
        if (!now && Time.unscaledTime < next) return;
        next = Time.unscaledTime + 1f;
        // Everything is reset first, so a refresh that stops early leaves no stale route or
        // reason.
        route = Route.None; lobby = CSteamID.Nil; address = null;
        Why = null; ServerName = null;
        try { RefreshRoute(); }
        finally
        {
            //  Named at every exit.
            if (lobby.IsValid())
            {
                string name = SteamMatchmaking.GetLobbyData(lobby, "name");
                // An empty lobby name is stored as null.
                ServerName = string.IsNullOrEmpty(name) ? null : name;
            }
        }
    }

    //  Everyone actually on the server, as the game tells it.
    internal static readonly HashSet<ulong> Here = new HashSet<ulong>();

    private static void RefreshRoute()
    {
        Here.Clear();
        var znet = ZNet.instance;
        // With no network instance or Steam friends not ready, Here stays empty and no route is
        // set.
        if (znet == null || !Friends.Ready) { Why = Texts.Get(S.NoNetworkGame); return; }

        // Only players whose id is a non-zero Steam id are counted.
        foreach (var player in znet.GetPlayerList())
            if (SteamOf(player.m_userInfo.m_id, out var id)) Here.Add(id);

        if (znet.IsServer())
        {
            //  As the game computes it: a private host opens no lobby, and one that
            //  hasn't promoted itself to a server yet holds nothing to join.
            if (!ZNet.IsOpenServer()) { Why = Texts.Get(S.NotOpen); return; }

            lobby = OwnLobby();
            if (lobby.IsValid()) route = Route.OwnLobby;
            else Why = Texts.Get(S.LobbyPending);
            return;
        }

        var net = Traverse.Create(typeof(ZNet));
        ulong host = net.Field("m_serverSteamID").GetValue<ulong>();

        var wanted = new List<ulong>();
        // A zero host id is skipped. The host is tried first, then each player present.
        if (host != 0) wanted.Add(host);
        wanted.AddRange(Here);

        // The first of these whose Steam game info shows a valid lobby sets the route, and the
        // search stops there.
        foreach (ulong u in wanted)
            if (SteamFriends.GetFriendGamePlayed(new CSteamID(u), out var info) && info.m_steamIDLobby.IsValid())
            { lobby = info.m_steamIDLobby; route = Route.HostLobby; return; }

        string addr = net.Field("m_serverHost").GetValue<string>();
        int port = net.Field("m_serverHostPort").GetValue<int>();
        // The address route needs a host address and no host Steam id. For example, host h and
        // port 2456 give "h:2456".
        if (!string.IsNullOrEmpty(addr) && host == 0)
        { address = addr + ":" + port; route = Route.Address; return; }

        // Reached only when neither a lobby nor a direct address was found.
        Why = Texts.Get(S.HostNotFriend);
    }

    /// <summary>
    /// Reads the matchmaking instance's private lobby field, and returns Nil when there is no
    /// instance.
    /// </summary>
    internal static CSteamID OwnLobby() => ZSteamMatchmaking.instance != null
        ? Traverse.Create(ZSteamMatchmaking.instance).Field("m_myLobby").GetValue<CSteamID>() : CSteamID.Nil;

    private static bool SteamOf(PlatformUserID user, out ulong id)
    {
        id = 0;
        if (!user.IsValid) return false;
        if (user.m_platform.ToString() != "Steam") return false;   //  not a crossplay player from another platform
        // Fails when the id does not parse or parses to zero.
        return user.TryParseAsUInt64(out id) && id != 0;
    }

    /// <summary>
    /// For the address route this is "+connect h:2456". Otherwise it is "+connect_lobby" followed
    /// by the lobby's numeric id.
    /// </summary>
    private static string ConnectLine => route == Route.Address ? "+connect " + address : "+connect_lobby " + lobby.m_SteamID;

    internal static bool Invite(Friend f)
    {
        //  The demo's stand-in: nothing is sent.
        if (Demo.Is(f.Id))
        {
            // The demo friend is still recorded as invited and reported as sent.
            Invited.Add(f.Id.m_SteamID);
            Plugin.Log("demo: invite to " + f.Name + " shown, nothing sent");
            return true;
        }

        // Forced, so the invite uses the current server rather than a result up to a second old.
        Refresh(true);

        bool sent = false;
        switch (route)
        {
            // The host's own lobby gets a direct lobby invite, and other routes send the connect
            // line as a game invite. With no route, sent stays false.
            case Route.OwnLobby:
                sent = SteamMatchmaking.InviteUserToLobby(lobby, f.Id);
                break;
            case Route.HostLobby:
            case Route.Address:
                sent = SteamFriends.InviteUserToGame(f.Id, ConnectLine);
                break;
        }

        Plugin.Log($"invite {f.Name} ({f.Id}) via {route} {(route == Route.Address ? address : lobby.ToString())}: {(sent ? "sent" : "failed")}");
        // Only successful sends are recorded in Invited.
        if (sent) Invited.Add(f.Id.m_SteamID);
        return sent;
    }

    internal static bool OverlayAvailable => Friends.Ready && SteamUtils.IsOverlayEnabled();

    internal static void OpenOverlay()
    {
        Refresh(true);
        // Uses the same route choice as Invite. With no route, no dialog opens.
        if (route == Route.OwnLobby) SteamFriends.ActivateGameOverlayInviteDialog(lobby);
        else if (route != Route.None) SteamFriends.ActivateGameOverlayInviteDialogConnectString(ConnectLine);
    }

    //  Which row gets a "Join" button, and why it may not be usable.
    internal static JoinState CanJoin(Friend f, out string? why)
    {
        why = null;
        // The button is hidden for friends who are offline, already on this server, or in this
        // same lobby.
        if (f.Offline || Here.Contains(f.Id.m_SteamID) || (f.Lobby.IsValid() && f.Lobby == lobby)) return JoinState.Hidden;
        if (f.InOtherGame) { why = Texts.Get(S.JoinOtherGame); return JoinState.Disabled; }
        if (!f.InValheim) { why = Texts.Get(S.JoinNotInGame); return JoinState.Disabled; }
        // A friend without a lobby needs a shared line in which "+connect_lobby" or "+connect" is
        // followed by a target.
        if (!f.Lobby.IsValid() && JoinTarget(f.ConnectShared) == null) { why = Texts.Get(S.JoinClosed); return JoinState.Disabled; }

        //  The one mismatch Steam never reports: a lobby is found to join regardless of
        //  version, and the game refuses afterwards.
        if (f.Lobby.IsValid() && !string.IsNullOrEmpty(f.LobbyVersion)
            && f.LobbyVersion != Version.CurrentVersion.ToString())
        { why = string.Format(Texts.Get(S.JoinVersion), f.LobbyVersion); return JoinState.Disabled; }

        //  A warning, not a block: the game itself asks for the password later.
        if (f.LobbyPassword) why = Texts.Get(S.JoinPassword);
        // Reached with why either null or holding the password warning.
        return JoinState.Enabled;
    }

    internal static void Join(Friend f)
    {
        if (Demo.Is(f.Id)) { Plugin.Log("demo: " + f.Name + " is a stand-in, no join"); return; }

        Plugin.Log($"join {f.Name} ({f.Id}): lobby {f.Lobby}, shared '{f.ConnectShared}'");

        //  Their own lobby is enough.
        if (f.Lobby.IsValid())
        {
            ZSteamMatchmaking.instance?.QueueLobbyJoin(f.Lobby);
            return;
        }

        //  One path for invites and joins alike.
        JoinLine(f.ConnectShared);
    }

    private static string? JoinTarget(string? line)
    {
        if (string.IsNullOrEmpty(line)) return null;
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // The i + 1 bound makes sure a flag has a word after it. For example, "+connect_lobby 123"
        // yields "123", while a trailing "+connect" yields null.
        for (int i = 0; i + 1 < words.Length; i++)
            if (words[i] == "+connect_lobby" || words[i] == "+connect") return words[i + 1];
        return null;
    }

    internal static void JoinLine(string? line)
    {
        // A null line becomes empty and does nothing. The first usable flag decides the action. A
        // "+connect_lobby" with a numeric id queues a lobby join, and "+connect" queues a server
        // join and then asks about leaving. A lobby flag followed by a non-numeric word is
        // skipped, and scanning goes on.
        string[] words = (line ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i + 1 < words.Length; i++)
        {
            if (words[i] == "+connect_lobby" && ulong.TryParse(words[i + 1], out ulong l))
            { ZSteamMatchmaking.instance?.QueueLobbyJoin(new CSteamID(l)); return; }
            if (words[i] == "+connect")
            { ZSteamMatchmaking.instance?.QueueServerJoin(words[i + 1]); AskToLeave(); return; }
        }
    }

    internal static void OnJoinRequested(GameRichPresenceJoinRequested_t data)
    {
        try
        {
            string line = data.m_rgchConnect ?? "";
            Plugin.Log($"join request from {data.m_steamIDFriend}: {line}");
            // Lines for which Party.TryLine returns false fall through to JoinLine.
            if (!Party.TryLine(line)) JoinLine(line);
        }
        catch (Exception e) { Plugin.Warn("join request: " + e); }
    }

    private static void AskToLeave()
    {
        //  At the start screen, or with no menu to log out from, there is nothing to ask.
        if (FejdStartup.instance != null || !UnifiedPopup.IsAvailable() || Menu.instance == null) return;

        // Yes pops the popup and logs out through the menu, checking again that the menu still
        // exists when the button is pressed.
        UnifiedPopup.Push(new YesNoPopup("$menu_joindifferentserver", "$menu_logoutprompt",
            () => { UnifiedPopup.Pop(); if (Menu.instance != null) Menu.instance.OnLogoutYes(); },
            () =>
            {
                UnifiedPopup.Pop();
                //  Staying: the queued join is dropped.
                if (ZSteamMatchmaking.instance != null)
                    Traverse.Create(ZSteamMatchmaking.instance).Field("m_joinData").SetValue(ServerJoinData.None);
            }, true, false));
    }
}
