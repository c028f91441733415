using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HarmonyLib;
using Steamworks;
using UnityEngine;

namespace SteamFriendsTab
{
    // A party: one Steam lobby whose members see each other's character and
    // readiness, and know where to join when the host's server is open.
    // Everything rides on lobby member data and lobby chat.
    internal static class Party
    {
        internal const int MaxMembers = 10;
        // the command-line token that joins a lobby: `<game> +sf_party <lobby id>`
        internal const string Line = "+sf_party";

        internal static CSteamID Lobby = CSteamID.Nil;
        // bumped on every change
        internal static int Revision;
        internal static string Password;
        internal static bool Busy;

        internal sealed class Member
        {
            internal CSteamID Id;
            internal string Name;
            internal string Look;
            internal string Emote;
            internal bool Ready;
            internal bool Host;
        }

        internal sealed class Message
        {
            internal string From;
            internal string Text;
        }

        internal static readonly List<Member> Members = new List<Member>();
        internal static readonly List<Message> Chat = new List<Message>();

        static CallResult<LobbyCreated_t> created;
        static CallResult<LobbyEnter_t> entered;
        static Callback<LobbyChatUpdate_t> chatUpdate;
        static Callback<LobbyChatMsg_t> chatMessage;
        static Callback<LobbyDataUpdate_t> dataUpdate;

        static bool ready;
        static bool joining;
        static string look = "";
        static string joinedConnect;
        static float nextCheck;
        static bool allowStart;
        static string seenConnect;
        static string seenLoading;
        static string askedConnect;
        static string seenTeam;
        static CSteamID owner = CSteamID.Nil;
        // Invites that went out while the party did not exist yet.
        static readonly List<CSteamID> pendingInvites = new List<CSteamID>();
        static bool pendingWindow;

        internal static bool Real => Lobby.IsValid();
        internal static bool Solo => !Real && !Demo.On && Plugin.NativeScreen != null && !Plugin.NativeScreen.Value && Friends.Ready;
        internal static bool InParty => Real || Demo.On || Solo;
        // `Solo` is included, so every host path runs for the solo party as well
        internal static bool IsHost => Real ? owner == Friends.Me : (Demo.On ? Demo.Hosting : Solo);
        internal static bool Ready => ready;
        // the look we broadcast
        internal static string OwnLook => look;
        // the game is connecting to the host's world
        internal static bool Joining => joining;
        internal static bool Team => Real && seenTeam == "1";
        internal static string World => Real ? SteamMatchmaking.GetLobbyData(Lobby, "sf_world") : "";
        // the way in the host published, if there is one (`sf_connect`)
        internal static string Connect => Real ? (seenConnect ?? "") : "";
        internal static string ConnectLine => Real ? (string.Format("{0} {1}", Line, Lobby.m_SteamID)) : null;
        internal static string HostName => Members.FirstOrDefault(m => m.Host)?.Name ?? "";
        // the host's world load, as read from the lobby
        internal static WorldLoad.Info HostLoad;

        internal static void Init()
        {
            // Init is idempotent. `created` marks the callbacks as registered, and Release clears
            // it.
            if (created != null) { return; }
            created = CallResult<LobbyCreated_t>.Create(OnCreated);
            entered = CallResult<LobbyEnter_t>.Create(OnEntered);
            // Callbacks for any lobby other than the current one are ignored.
            chatUpdate = Callback<LobbyChatUpdate_t>.Create(d => { if (d.m_ulSteamIDLobby == Lobby.m_SteamID) { Refresh(); } });
            chatMessage = Callback<LobbyChatMsg_t>.Create(OnChat);
            dataUpdate = Callback<LobbyDataUpdate_t>.Create(d => { if (d.m_ulSteamIDLobby == Lobby.m_SteamID) { Refresh(); } });
            InviteNotice.Init();
            Refresh();
            StartupLine();
        }

        internal static void Release()
        {
            created?.Dispose();
            entered?.Dispose();
            chatUpdate?.Dispose();
            chatMessage?.Dispose();
            dataUpdate?.Dispose();
            created = null;
            entered = null;
            chatUpdate = null;
            chatMessage = null;
            dataUpdate = null;
            InviteNotice.Release();
        }

        // ---- lobby ----

        internal static void Create()
        {
            if (Real || Demo.On || Busy || created == null) { return; }
            Busy = true;
            ++Revision;
            // This creates a friends-only lobby of at most MaxMembers. Revision is bumped first so
            // the UI can show Busy.
            created.Set(SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly, MaxMembers));
        }

        static void OnCreated(LobbyCreated_t data, bool failure)
        {
            Busy = false;
            if (failure || data.m_eResult != EResult.k_EResultOK)
            {
                Plugin.Warn(string.Format("party: not created ({0})", data.m_eResult));
                // A failed creation drops the queued invites and the window request. Neither
                // survives into a later attempt.
                pendingInvites.Clear();
                pendingWindow = false;
                ++Revision;
                return;
            }
            Lobby = new CSteamID(data.m_ulSteamIDLobby);
            SteamMatchmaking.SetLobbyData(Lobby, "sf_party", "1");
            SteamMatchmaking.SetLobbyData(Lobby, "sf_version", Plugin.Version);
            // sf_team is written before Entered, which clears `seenTeam`. Refresh then reads it
            // back from the lobby.
            WriteTeam();
            Entered();
            Plugin.Log(string.Format("party created: {0}", Lobby));
            // the invites the host sent while there was no party yet
            foreach (CSteamID friend in pendingInvites)
            {
                Plugin.Log(string.Format("party: invite {0}: {1}", friend,
                    SteamMatchmaking.InviteUserToLobby(Lobby, friend) ? "sent" : "failed"));
            }
            pendingInvites.Clear();
            // the window the host opened before there was a party
            if (pendingWindow)
            {
                pendingWindow = false;
                InviteWindow();
            }
        }

        internal static void Join(ulong id)
        {
            // A second join to the lobby already entered is ignored. `Busy` keeps create and join
            // from overlapping.
            if (entered == null || Busy || (InParty && Lobby.m_SteamID == id)) { return; }
            // already in a party: leave the old one first
            if (Real) { Leave(); }
            // the invites from the party we left do not apply to this one
            pendingInvites.Clear();
            pendingWindow = false;
            Busy = true;
            ++Revision;
            entered.Set(SteamMatchmaking.JoinLobby(new CSteamID(id)));
            Plugin.Log(string.Format("party: joining {0}", id));
        }

        static void OnEntered(LobbyEnter_t data, bool failure)
        {
            Busy = false;
            var id = new CSteamID(data.m_ulSteamIDLobby);
            if (failure || data.m_EChatRoomEnterResponse != (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
            {
                Plugin.Warn(string.Format("party: could not join ({0})", data.m_EChatRoomEnterResponse));
                ++Revision;
                return;
            }
            // The lobby data is readable once entered. A non-party lobby is left at once and never
            // becomes `Lobby`.
            if (SteamMatchmaking.GetLobbyData(id, "sf_party") != "1")
            {
                Plugin.Warn("party: that lobby is not a party");
                SteamMatchmaking.LeaveLobby(id);
                ++Revision;
                return;
            }
            Lobby = id;
            Entered();
        }

        static void Entered()
        {
            ready = false;
            // Everything learned from a previous lobby is cleared before this lobby's data is
            // read.
            Chat.Clear();
            Password = null;
            joinedConnect = null;
            seenConnect = null;
            seenLoading = null;
            askedConnect = null;
            HostLoad = default(WorldLoad.Info);
            seenTeam = null;
            owner = CSteamID.Nil;
            // our member data exists only now
            SteamMatchmaking.SetLobbyMemberData(Lobby, "look", look);
            SteamMatchmaking.SetLobbyMemberData(Lobby, "ready", "0");
            Presence.Changed();
            Refresh();
        }

        internal static void Leave()
        {
            if (!Real)
            {
                if (Demo.On) { Demo.Dismiss(); }
                Refresh();
                return;
            }
            SteamMatchmaking.LeaveLobby(Lobby);
            Plugin.Log(string.Format("party left: {0}", Lobby));
            Lobby = CSteamID.Nil;
            Members.Clear();
            Chat.Clear();
            ready = false;
            Password = null;
            joining = false;
            owner = CSteamID.Nil;
            HostLoad = default(WorldLoad.Info);
            seenLoading = null;
            seenTeam = null;
            Presence.Changed();
            Refresh();
        }

        // Rebuilds Members from the lobby, keeping the host first.
        // A party whose host left the lobby ends.
        internal static void Refresh()
        {
            Members.Clear();
            // Demo members appear only when no real lobby exists. A real lobby replaces them.
            if (!Real && Demo.On) { Demo.Fill(Members); }
            else if (Solo)
            {
                Members.Add(new Member { Id = Friends.Me, Name = Plugin.NameOf(Friends.Me), Look = look, Host = true });
            }
            if (Real)
            {
                var previous = owner;
                owner = SteamMatchmaking.GetLobbyOwner(Lobby);
                int count = SteamMatchmaking.GetNumLobbyMembers(Lobby);
                for (int i = 0; i < count; ++i)
                {
                    var id = SteamMatchmaking.GetLobbyMemberByIndex(Lobby, i);
                    Members.Add(new Member
                    {
                        Id = id,
                        Name = Plugin.NameOf(id),
                        Host = id == owner,
                        Look = SteamMatchmaking.GetLobbyMemberData(Lobby, id, "look"),
                        Ready = SteamMatchmaking.GetLobbyMemberData(Lobby, id, "ready") == "1",
                        Emote = SteamMatchmaking.GetLobbyMemberData(Lobby, id, "emote")
                    });
                }
                // The host sorts first, then names in case-insensitive order.
                Members.Sort((a, b) => a.Host != b.Host ? (a.Host ? -1 : 1) : string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));
                // the host left his lobby: the party ends
                if (previous.IsValid() && previous != owner && Members.All(m => m.Id != previous))
                {
                    Plugin.Log(string.Format("party: the host {0} left: the party ends", previous));
                    Leave();
                    // a note, not a dialog waiting for a button
                    if (UnifiedPopup.IsAvailable())
                    {
                        UnifiedPopup.Push(new WarningPopup(Texts.Get(S.PartyTitle), Texts.Get(S.HostLeft), UnifiedPopup.Pop, false));
                    }
                    // Leave has already cleared Lobby and run Refresh again, so the rest of this
                    // pass must not read lobby data.
                    return;
                }
                var connect = SteamMatchmaking.GetLobbyData(Lobby, "sf_connect");
                if (connect != seenConnect)
                {
                    seenConnect = connect;
                    if (owner != Friends.Me)
                    {
                        Plugin.Log(string.IsNullOrEmpty(connect)
                            ? "party: the host's server is not open (yet)"
                            : string.Format("party: the host's way in received: {0} (ready: {1}, in the menu: {2})",
                                connect, ready, FejdStartup.instance != null));
                    }
                }
                seenTeam = SteamMatchmaking.GetLobbyData(Lobby, "sf_team");
                // the host's own load, for the members' waiting screen
                var loading = SteamMatchmaking.GetLobbyData(Lobby, "sf_loading");
                // `seenLoading` gates this, so the waiting screen and its logs react once per
                // distinct value.
                if (loading != seenLoading)
                {
                    bool was = HostLoad.Active;
                    seenLoading = loading;
                    HostLoad = WorldLoad.Parse(loading);
                    if (owner != Friends.Me)
                    {
                        if (HostLoad.Active && !was) { Plugin.Log("party: the host is starting the world"); }
                        // the host backed out before the way in was written
                        else if (!HostLoad.Active && was && string.IsNullOrEmpty(connect))
                        {
                            Plugin.Log("party: the host cancelled the world start");
                            WorldWait.Notice(Texts.Get(S.PartyHostCancelled), true, S.PartyTitle);
                        }
                    }
                }
            }
            ++Revision;
        }

        // ---- own state ----

        internal static void SetLook(string value) { look = value ?? ""; if (Real) { SteamMatchmaking.SetLobbyMemberData(Lobby, "look", look); } }

        internal static void SetReady(bool value)
        {
            ready = value;
            if (Real) { SteamMatchmaking.SetLobbyMemberData(Lobby, "ready", value ? "1" : "0"); }
            else if (Demo.On) { Refresh(); }
            ++Revision;
        }

        // the count makes every emote a change of the member data
        internal static void SetEmote(string name)
        {
            PartyFire.PlayOwn(name);
            // Each call writes "name|n" with a rising n, so the value differs from the last.
            if (Real) { SteamMatchmaking.SetLobbyMemberData(Lobby, "emote", name + "|" + (++emoteCount)); }
        }

        internal static void SetWorld(string name)
        {
            if (Real && IsHost) { SteamMatchmaking.SetLobbyData(Lobby, "sf_world", name ?? ""); }
        }
        static int emoteCount;

        // ---- chat ----

        internal static void Say(string text)
        {
            text = (text ?? "").Trim();
            if (!InParty || text.Length == 0) { return; }
            if (text.Length > 200) { text = text.Substring(0, 200); }
            if (!Real)
            {
                // without a lobby the chat echoes locally
                Chat.Add(new Message { From = Plugin.NameOf(Friends.Me), Text = text });
                ++Revision;
                return;
            }
            // "c:" marks a chat text, "p:" the host's server password
            Send("c:" + text);
        }

        static void Send(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            SteamMatchmaking.SendLobbyChatMsg(Lobby, bytes, bytes.Length);
        }

        static void OnChat(LobbyChatMsg_t data)
        {
            if (data.m_ulSteamIDLobby != Lobby.m_SteamID) { return; }
            // Say caps chat at 200 characters, at most about 800 UTF-8 bytes plus the "c:" prefix,
            // so a text from Say fits in 4096 bytes.
            var buffer = new byte[4096];
            int size = SteamMatchmaking.GetLobbyChatEntry(Lobby, (int)data.m_iChatID, out var from, buffer, buffer.Length, out var type);
            if (size <= 0 || type != EChatEntryType.k_EChatEntryTypeChatMsg) { return; }
            // A trailing NUL is dropped if the sender included one. Send itself writes none.
            var text = Encoding.UTF8.GetString(buffer, 0, size).TrimEnd('\0');
            if (text.StartsWith("p:"))
            {
                // Only a "p:" from the current owner sets the password, so another member's
                // message cannot replace it.
                if (from == owner) { Password = text.Substring(2); }
                return;
            }
            if (!text.StartsWith("c:")) { return; }
            Chat.Add(new Message { From = Plugin.NameOf(from), Text = text.Substring(2) });
            // Only the last 30 messages are kept.
            if (Chat.Count > 30) { Chat.RemoveAt(0); }
            ++Revision;
        }

        // ---- inviting ----

        // Without a party yet, the invite waits for the lobby a solo host is
        // creating.
        internal static bool Invite(CSteamID friend)
        {
            if (Real) { return SteamMatchmaking.InviteUserToLobby(Lobby, friend); }
            if (Demo.On) { return true; }
            if (!Solo) { return false; }
            // A friend is queued once, however often invited. Create returns early while a
            // creation is already Busy.
            if (!pendingInvites.Contains(friend)) { pendingInvites.Add(friend); }
            Create();
            return true;
        }

        internal static void InviteWindow()
        {
            // The overlay passes ConnectLine, which is the same text TryLine parses on the
            // friend's side.
            if (Real) { SteamFriends.ActivateGameOverlayInviteDialogConnectString(ConnectLine); }
            else if (Solo) { pendingWindow = true; Create(); }
        }

        // leaves the party, or without one goes back from the character screen
        internal static void LeaveOrBack()
        {
            if (Real || Demo.On) { Leave(); }
            else
            {
                var fs = FejdStartup.instance;
                if (fs != null) { fs.OnSelelectCharacterBack(); }
            }
        }

        // `<game> +sf_party <lobby id>`: gets a member into the party at
        // startup
        internal static bool TryLine(string line)
        {
            var tokens = (line ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // `i + 1 < Length` ensures the token has a value after it. The first numeric one wins,
            // and a non-numeric value lets the scan continue.
            for (int i = 0; i + 1 < tokens.Length; ++i)
            {
                if (tokens[i] != Line) { continue; }
                if (ulong.TryParse(tokens[i + 1], out var id))
                {
                    Join(id);
                    return true;
                }
            }
            return false;
        }

        static void StartupLine()
        {
            // A failure is only logged, so Init still completes.
            try { TryLine(string.Join(" ", Environment.GetCommandLineArgs())); }
            catch (Exception e) { Plugin.Warn("party: " + e.Message); }
        }

        // Clears the way in the members wait on and moves the host on to the
        // world screen.
        internal static void HostChooseWorld()
        {
            if (!IsHost || FejdStartup.instance == null) { return; }
            // Clearing sf_connect first stops members from joining the previous way in.
            if (Real) { WriteConnect(""); }
            Plugin.Log(string.Format("party: the host goes to the world screen (ready: {0} of {1})",
                Members.Count(m => !m.Host && m.Ready), Members.Count(m => !m.Host)));
            FejdStartup.instance.OnCharacterStart();
        }

        // ---- per-frame work ----

        internal static void Tick()
        {
            if (!Real) { return; }
            if (IsHost) { HostTick(); }
            else { MemberTick(); }
        }

        static void HostTick()
        {
            if (ZNet.instance == null)
            {
                // back on the menus: clear the announcements the waiting
                // members listen to
                if (FejdStartup.instance != null && !WorldLoad.Active)
                {
                    if (Connect.Length > 0) { WriteConnect(""); }
                    if (HostLoad.Active) { HostStarting(""); }
                }
                return;
            }
            // checked every five seconds once the host is in the world
            if (Player.m_localPlayer == null || Time.unscaledTime < nextCheck) { return; }
            nextCheck = Time.unscaledTime + 5f;
            Invites.Refresh(false);
            var line = Invites.ConnectLineOrNull ?? "";
            if (Connect != line)
            {
                bool listed = WriteConnect(line);
                Plugin.Log(line.Length > 0
                    ? "party: the way in for the members written: " + line + " (" + (listed ? "ok" : "Steam refused") + ")"
                    : "party: no way in yet: " + (Invites.Why ?? "the server's lobby is not there"));
            }
            // the way in is up and the load is over
            if (line.Length > 0 && HostLoad.Active && !WorldLoad.Active) { HostStarting(""); }
        }

        // The host's team setting, read off the lobby by both sides.
        internal static void WriteTeam()
        {
            // On creation this runs before Entered and Refresh have read the owner. Owner is still
            // Nil then, which lets the creator write.
            if (!Real || (owner.IsValid() && !IsHost)) { return; }
            seenTeam = Plugin.TeamInWorld.Value ? "1" : "0";
            SteamMatchmaking.SetLobbyData(Lobby, "sf_team", seenTeam);
            ++Revision;
        }

        // `value`: empty when the host is no longer loading
        internal static void HostStarting(string value)
        {
            if (!Real || !IsHost) { return; }
            value = value ?? "";
            // HostTick calls this with "" on every frame on the menus. Only a real change reaches
            // Steam. `seenLoading` is updated here so Refresh does not parse the host's own write
            // again as news.
            if (value == (seenLoading ?? "")) { return; }
            seenLoading = value;
            HostLoad = WorldLoad.Parse(value);
            SteamMatchmaking.SetLobbyData(Lobby, "sf_loading", value);
        }

        // hands the host's way in to the members; returns whether Steam kept it
        static bool WriteConnect(string line)
        {
            // Connect reads `seenConnect`, so setting it first makes HostTick's comparison see the
            // new value at once. A later Refresh also sees the host's own write as no change and
            // does not log it.
            seenConnect = line;
            return SteamMatchmaking.SetLobbyData(Lobby, "sf_connect", line);
        }

        // the member's end: once Ready they wait on the menu for the host's
        // way in, then join it
        static void MemberTick()
        {
            // only on the menu screens
            if (FejdStartup.instance == null || !ready || joining) { return; }
            var connect = Connect;
            // `joinedConnect` keeps a member who came back to the menu from joining the same way
            // in again. Only a new value from the host starts another join.
            if (connect.Length == 0 || connect == joinedConnect) { return; }
            if (Plugin.AutoJoin.Value) { JoinHost(); return; }
            // auto-join is off: one prompt per distinct way in
            if (connect == askedConnect) { return; }
            askedConnect = connect;
            Chime.Play();
            InviteNotice.Ask(string.Format(Texts.Get(S.WorldReady), HostName), JoinHost);
        }

        // Joins the host's server, with the password the host passed on.
        internal static void JoinHost()
        {
            var connect = Connect;
            if (string.IsNullOrEmpty(connect) || FejdStartup.instance == null || joining) { return; }
            joinedConnect = connect;
            joining = true;
            // ServerPassword is set through reflection. An empty password becomes null.
            AccessTools.Property(typeof(FejdStartup), "ServerPassword").SetValue(null, string.IsNullOrEmpty(Password) ? null : Password);
            Plugin.Log(string.Format("party: joining the host (password from the host: {0})", !string.IsNullOrEmpty(Password)));
            FejdStartup.instance.StartCoroutine(MemberJoin(connect));
        }

        // Hands the way in to the game and starts with the chosen character
        // once the game has queued the join; gives up after ten seconds.
        static IEnumerator MemberJoin(string connect)
        {
            Plugin.Log("party: join started (" + connect + ")");
            Invites.JoinLine(connect);
            var fs = FejdStartup.instance;
            float until = Time.realtimeSinceStartup + 10f;
            bool started = false;
            // With no menu instance the loop never runs and the default Traverse is never touched.
            var traverse = fs == null ? default(Traverse) : Traverse.Create(fs);
            while (fs != null && Time.realtimeSinceStartup < until)
            {
                // This waits until the game has queued the join and the character screen is
                // showing. OnCharacterStart then runs with `allowStart` set, so MemberStartPatch
                // lets it through instead of turning it into Ready.
                if (traverse.Field("m_queuedJoinServer").GetValue<ServerJoinData>().IsValid &&
                    fs.m_characterSelectScreen.activeInHierarchy)
                {
                    Plugin.Log("party: the game took the join, starting with the chosen character");
                    allowStart = true;
                    try { fs.OnCharacterStart(); }
                    finally { allowStart = false; }
                    started = true;
                    break;
                }
                yield return new WaitForSecondsRealtime(0.25f);
            }
            if (!started && fs != null)
            {
                Plugin.Warn("party: the join did not start in 10 s (the host's server lobby gave no data?): use \"Join the host\"");
            }
            // This runs on success and on timeout alike. After a timeout `joinedConnect` still
            // holds the way in, so MemberTick does not retry it and the member uses "Join the
            // host".
            joining = false;
            ++Revision;
        }

        // A member's Start on the character screen declares ready instead of
        // starting the game: the host chooses the world.
        [HarmonyPatch(typeof(FejdStartup), "OnCharacterStart")]
        static class MemberStartPatch
        {
            static bool Prefix()
            {
                // The vanilla start runs for the host, outside a party, and during MemberJoin's
                // own call.
                if (allowStart || !InParty || IsHost) { return true; }
                SetReady(true);
                Plugin.Log("party: Start on the character screen = Ready (the host chooses the world)");
                return false;
            }
        }

        // Party lobbies are joined here instead: the vanilla handler is
        // skipped for them.
        [HarmonyPatch(typeof(ZSteamMatchmaking), "OnJoinRequest")]
        static class LobbyInvitePatch
        {
            static bool Prefix(GameLobbyJoinRequested_t data)
            {
                // The rich presence check catches party lobbies whose "sf_party" does not read as
                // "1" here. Either sign routes the invite to Join.
                bool mine = SteamMatchmaking.GetLobbyData(data.m_steamIDLobby, "sf_party") == "1" ||
                    SteamFriends.GetFriendRichPresence(data.m_steamIDFriend, Presence.PartyKey) == data.m_steamIDLobby.m_SteamID.ToString();
                if (!mine) { return true; }
                Join(data.m_steamIDLobby.m_SteamID);
                return false;
            }
        }

        // The host's world screen has the game's "Start server" switched on.
        [HarmonyPatch(typeof(FejdStartup), "RefreshWorldSelection")]
        static class WorldScreenPatch
        {
            static void Postfix(FejdStartup __instance)
            {
                // This writes only when the switch is off, so an already-on toggle is left alone.
                if (!Real || !IsHost || __instance.m_openServerToggle == null || __instance.m_openServerToggle.isOn) { return; }
                __instance.m_openServerToggle.isOn = true;
            }
        }

        // The host's world start opens the server and passes the password
        // to the members.
        [HarmonyPatch(typeof(FejdStartup), "OnWorldStart")]
        static class WorldStartPatch
        {
            static void Prefix(FejdStartup __instance)
            {
                if (!Real || !IsHost) { return; }
                if (!__instance.m_openServerToggle.isOn)
                {
                    __instance.m_openServerToggle.isOn = true;
                    Plugin.Log("party: \"Start server\" turned on (the party joins this world)");
                }
                // The password is read at the moment of the start. It is sent as a "p:" chat
                // message only when non-empty, so members keep whatever they had otherwise.
                Password = __instance.m_serverPassword != null ? __instance.m_serverPassword.text : null;
                if (!string.IsNullOrEmpty(Password)) { Send("p:" + Password); }
                Plugin.Log(string.Format("party: the host starts the world (password: {0})", !string.IsNullOrEmpty(Password)));
            }
        }
    }
}
