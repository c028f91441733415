// Stand-in for the Steam client (Steamworks: SteamFriends, SteamMatchmaking, SteamUser, SteamUtils).
// SteamHost keeps the state: me, my friends, lobbies, my rich presence, friend messages, invites
// and overlay calls. Each call does its work on that state and posts what Steam would post. The
// other users act through SteamHost's own methods (the console's `steam` command and the tests).
//
// The account and friends come from a data file; one entry a line, words split by spaces:
//   me ID NAME                                   my account
//   friend ID STATE APP NAME                     STATE: online offline away busy snooze invisible; APP 0: no game
//   lobby ID OWNER [key=value ...]               a lobby its owner is in (a friend's game in Valheim)
//   presence ID key value                        a friend's rich presence
// '#' starts a comment; in a value, '_' stands for a space.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Steamworks
{
    public sealed class SteamUserState
    {
        public CSteamID Id;
        public string Name = "";
        public EPersonaState State;
        public uint App;
        public CSteamID Lobby = CSteamID.Nil;
        public readonly Dictionary<string, string> Presence = new Dictionary<string, string>();
        public bool AvatarAsked;
        public readonly List<(bool mine, string text)> Messages = new List<(bool, string)>();
    }

    public sealed class SteamLobby
    {
        public CSteamID Id;
        public CSteamID Owner;
        public ELobbyType Type;
        public int Limit;
        public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
        public readonly List<CSteamID> Members = new List<CSteamID>();
        public readonly Dictionary<ulong, Dictionary<string, string>> MemberData = new Dictionary<ulong, Dictionary<string, string>>();
        public readonly List<(CSteamID from, byte[] data)> Chat = new List<(CSteamID, byte[])>();
    }

    public static class SteamHost
    {
        public static SteamUserState Me = new SteamUserState { Id = new CSteamID(76561190000000001), Name = "Me", State = EPersonaState.k_EPersonaStateOnline };
        public static readonly List<SteamUserState> Friends = new List<SteamUserState>();
        public static readonly Dictionary<ulong, SteamLobby> Lobbies = new Dictionary<ulong, SteamLobby>();
        // Lobbies whose data reached me: those I am in, and those asked for.
        internal static readonly HashSet<ulong> known = new HashSet<ulong>();
        public static readonly List<string> Overlay = new List<string>();
        public static readonly List<(CSteamID to, string what)> Invites = new List<(CSteamID, string)>();
        public static readonly List<CSteamID> PlayedWith = new List<CSteamID>();
        public static bool OverlayEnabled = true, Listening;
        static ulong nextLobby = 109775240000000001;

        public static SteamUserState User(CSteamID id) => id == Me.Id ? Me : Friends.FirstOrDefault(f => f.Id == id);
        public static SteamUserState Friend(string name) => Friends.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase))
            ?? Friends.FirstOrDefault(f => f.Name.StartsWith(name, StringComparison.OrdinalIgnoreCase));
        public static SteamLobby Lobby(CSteamID id) => Lobbies.TryGetValue(id.m_SteamID, out var l) ? l : null;
        internal static bool Knows(CSteamID lobby) => known.Contains(lobby.m_SteamID) || (Lobby(lobby)?.Members.Contains(Me.Id) ?? false);

        public static void Load(string path)
        {
            Friends.Clear();
            Lobbies.Clear();
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Split('#')[0].Trim();
                var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0) continue;
                var id = new CSteamID(ulong.Parse(w[1]));
                switch (w[0])
                {
                    case "me": Me = new SteamUserState { Id = id, Name = string.Join(" ", w.Skip(2)), State = EPersonaState.k_EPersonaStateOnline }; break;
                    case "friend":
                        Friends.Add(new SteamUserState { Id = id, State = ParseState(w[2]), App = uint.Parse(w[3]), Name = string.Join(" ", w.Skip(4)) });
                        break;
                    case "lobby":
                        var owner = new CSteamID(ulong.Parse(w[2]));
                        var lobby = NewLobby(id, owner, ELobbyType.k_ELobbyTypePublic, 10);
                        foreach (var kv in w.Skip(3)) { int eq = kv.IndexOf('='); lobby.Data[kv.Substring(0, eq)] = kv.Substring(eq + 1).Replace('_', ' '); }
                        var user = User(owner);
                        if (user != null) user.Lobby = id;
                        break;
                    case "presence": User(id).Presence[w[2]] = string.Join(" ", w.Skip(3)).Replace('_', ' '); break;
                }
            }
        }

        public static EPersonaState ParseState(string word) => (EPersonaState)Enum.Parse(typeof(EPersonaState), "k_EPersonaState" + word, true);

        static SteamLobby NewLobby(CSteamID id, CSteamID owner, ELobbyType type, int limit)
        {
            var lobby = new SteamLobby { Id = id, Owner = owner, Type = type, Limit = limit };
            lobby.Members.Add(owner);
            lobby.MemberData[owner.m_SteamID] = new Dictionary<string, string>();
            Lobbies[id.m_SteamID] = lobby;
            return lobby;
        }

        internal static SteamLobby Create(CSteamID owner, ELobbyType type, int limit) => NewLobby(new CSteamID(nextLobby++), owner, type, limit);

        static void Persona(SteamUserState u) => SteamAPI.Post(new PersonaStateChange_t { m_ulSteamID = u.Id.m_SteamID });
        static void LobbyChanged(SteamLobby l, CSteamID member) =>
            SteamAPI.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = l.Id.m_SteamID, m_ulSteamIDMember = member.m_SteamID, m_bSuccess = 1 });

        // ---- the other users ----

        public static void SetState(SteamUserState u, EPersonaState state) { u.State = state; Persona(u); }

        public static void SetGame(SteamUserState u, uint app, CSteamID lobby)
        {
            u.App = app;
            u.Lobby = lobby;
            Persona(u);
        }

        public static void SetPresence(SteamUserState u, string key, string value)
        {
            if (string.IsNullOrEmpty(value)) u.Presence.Remove(key); else u.Presence[key] = value;
            SteamAPI.Post(new FriendRichPresenceUpdate_t { m_steamIDFriend = u.Id, m_nAppID = new AppId_t(u.App) });
        }

        public static void Message(SteamUserState u, string text)
        {
            u.Messages.Add((false, text));
            if (Listening) SteamAPI.Post(new GameConnectedFriendChatMsg_t { m_steamIDUser = u.Id, m_iMessageID = u.Messages.Count - 1 });
        }

        // A party or game lobby the user owns (made when they have none), with the data given.
        public static SteamLobby OwnLobby(SteamUserState u, params (string key, string value)[] data)
        {
            var lobby = Lobby(u.Lobby) ?? Create(u.Id, ELobbyType.k_ELobbyTypeFriendsOnly, 10);
            u.Lobby = lobby.Id;
            foreach (var (k, v) in data) lobby.Data[k] = v;
            LobbyChanged(lobby, lobby.Id);
            return lobby;
        }

        public static void InviteMe(SteamUserState u, CSteamID lobby) =>
            SteamAPI.Post(new LobbyInvite_t { m_ulSteamIDUser = u.Id.m_SteamID, m_ulSteamIDLobby = lobby.m_SteamID, m_ulGameID = 892970 });

        public static bool Enter(SteamUserState u, CSteamID id)
        {
            var lobby = Lobby(id);
            if (lobby == null || lobby.Members.Contains(u.Id) || lobby.Members.Count >= lobby.Limit) return false;
            lobby.Members.Add(u.Id);
            lobby.MemberData[u.Id.m_SteamID] = new Dictionary<string, string>();
            SteamAPI.Post(new LobbyChatUpdate_t { m_ulSteamIDLobby = id.m_SteamID, m_ulSteamIDUserChanged = u.Id.m_SteamID, m_ulSteamIDMakingChange = u.Id.m_SteamID, m_rgfChatMemberStateChange = (uint)EChatMemberStateChange.k_EChatMemberStateChangeEntered });
            return true;
        }

        // The owner's leaving hands the lobby on to the next member; the last one's ends it.
        public static void Leave(CSteamID user, CSteamID id)
        {
            var lobby = Lobby(id);
            if (lobby == null || !lobby.Members.Remove(user)) return;
            lobby.MemberData.Remove(user.m_SteamID);
            if (lobby.Owner == user && lobby.Members.Count > 0) lobby.Owner = lobby.Members[0];
            if (lobby.Members.Count == 0) Lobbies.Remove(id.m_SteamID);
            foreach (var u in Friends.Append(Me)) if (u.Lobby == id && u.Id == user) u.Lobby = CSteamID.Nil;
            SteamAPI.Post(new LobbyChatUpdate_t { m_ulSteamIDLobby = id.m_SteamID, m_ulSteamIDUserChanged = user.m_SteamID, m_ulSteamIDMakingChange = user.m_SteamID, m_rgfChatMemberStateChange = (uint)EChatMemberStateChange.k_EChatMemberStateChangeLeft });
        }

        public static void SetMemberData(SteamUserState u, CSteamID id, string key, string value)
        {
            var lobby = Lobby(id);
            if (lobby == null || !lobby.MemberData.TryGetValue(u.Id.m_SteamID, out var data)) return;
            data[key] = value;
            LobbyChanged(lobby, u.Id);
        }

        public static bool SetLobbyData(CSteamID user, CSteamID id, string key, string value)
        {
            var lobby = Lobby(id);
            if (lobby == null || lobby.Owner != user) return false;
            lobby.Data[key] = value;
            LobbyChanged(lobby, id);
            return true;
        }

        public static bool Say(CSteamID user, CSteamID id, byte[] data)
        {
            var lobby = Lobby(id);
            if (lobby == null || !lobby.Members.Contains(user)) return false;
            lobby.Chat.Add((user, data));
            if (lobby.Members.Contains(Me.Id))
                SteamAPI.Post(new LobbyChatMsg_t { m_ulSteamIDLobby = id.m_SteamID, m_ulSteamIDUser = user.m_SteamID, m_eChatEntryType = (byte)EChatEntryType.k_EChatEntryTypeChatMsg, m_iChatID = (uint)lobby.Chat.Count - 1 });
            return true;
        }

        // A friend's Join from Steam: a connect line, or their click on my lobby.
        public static void AskToJoin(SteamUserState u, string connect) =>
            SteamAPI.Post(new GameRichPresenceJoinRequested_t { m_steamIDFriend = u.Id, m_rgchConnect = connect });
        public static void AskToJoinLobby(SteamUserState u, CSteamID lobby) =>
            SteamAPI.Post(new GameLobbyJoinRequested_t { m_steamIDFriend = u.Id, m_steamIDLobby = lobby });

        internal static void Log(string text)
        {
            Overlay.Add(text);
            Console.WriteLine("[Steam] " + text);
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => SteamHost.Me.Id;
    }

    public static class SteamUtils
    {
        public static bool IsOverlayEnabled() => SteamHost.OverlayEnabled;

        // A small solid image a user, 8 x 8; the handle is the user's place in the list plus one.
        const int Side = 8;
        internal static int Handle(SteamUserState u) => u == SteamHost.Me ? 1 : SteamHost.Friends.IndexOf(u) + 2;
        static SteamUserState ByHandle(int h) => h == 1 ? SteamHost.Me : h >= 2 && h - 2 < SteamHost.Friends.Count ? SteamHost.Friends[h - 2] : null;

        public static bool GetImageSize(int image, out uint width, out uint height)
        {
            bool ok = ByHandle(image) != null;
            width = height = ok ? (uint)Side : 0;
            return ok;
        }

        public static bool GetImageRGBA(int image, byte[] dest, int size)
        {
            var u = ByHandle(image);
            if (u == null || size < Side * Side * 4) return false;
            var id = u.Id.m_SteamID;
            for (int i = 0; i < Side * Side; i++)
            {
                // Steam's medium avatars are 64 by 64 with a real picture; each image here is one
                // solid colour worked out from the low bits of the user's ID.
                dest[i * 4] = (byte)(id * 37); dest[i * 4 + 1] = (byte)(id * 91); dest[i * 4 + 2] = (byte)(id * 53); dest[i * 4 + 3] = 255;
            }
            return true;
        }
    }

    public static class SteamFriends
    {
        /// <summary>
        /// flags are ignored, so every entry in SteamHost.Friends counts whatever its relationship,
        /// and GetFriendByIndex ignores them too; the real call counts only friends matching the
        /// flags.
        /// </summary>
        public static int GetFriendCount(EFriendFlags flags) => SteamHost.Friends.Count;
        public static CSteamID GetFriendByIndex(int i, EFriendFlags flags) => i >= 0 && i < SteamHost.Friends.Count ? SteamHost.Friends[i].Id : CSteamID.Nil;
        public static string GetFriendPersonaName(CSteamID id) => SteamHost.User(id)?.Name ?? "[unknown]";
        public static string GetPersonaName() => SteamHost.Me.Name;
        public static EPersonaState GetFriendPersonaState(CSteamID id) => SteamHost.User(id)?.State ?? EPersonaState.k_EPersonaStateOffline;

        public static bool GetFriendGamePlayed(CSteamID id, out FriendGameInfo_t info)
        {
            info = default;
            var u = SteamHost.User(id);
            if (u == null || u.App == 0 || u.State == EPersonaState.k_EPersonaStateOffline) return false;
            info.m_gameID = new CGameID(new AppId_t(u.App));
            info.m_steamIDLobby = u.Lobby;
            return true;
        }

        public static void RequestFriendRichPresence(CSteamID id)
        {
            var u = SteamHost.User(id);
            if (u != null) SteamAPI.Post(new FriendRichPresenceUpdate_t { m_steamIDFriend = id, m_nAppID = new AppId_t(u.App) });
        }

        public static string GetFriendRichPresence(CSteamID id, string key) =>
            SteamHost.User(id) is SteamUserState u && u.Presence.TryGetValue(key, out var v) ? v : "";

        public static bool SetRichPresence(string key, string value)
        {
            SteamHost.Me.Presence.TryGetValue(key, out var was);
            if (string.IsNullOrEmpty(value)) SteamHost.Me.Presence.Remove(key); else SteamHost.Me.Presence[key] = value;
            if ((was ?? "") != (value ?? "")) Console.WriteLine($"[Steam] my presence: {key} = {value}");
            // Always true, with no limits; the real SetRichPresence returns false when a key or
            // value is too long or too many keys are set.
            return true;
        }

        // 0 until asked for; then AvatarImageLoaded_t and the image's handle.
        public static int GetMediumFriendAvatar(CSteamID id)
        {
            var u = SteamHost.User(id);
            if (u == null) return 0;
            // Never -1, and asking never starts a load: Steam returns -1 for an avatar not yet
            // loaded and begins fetching it, while here only RequestUserInformation makes the
            // handle appear; 0 in Steam means the user has no avatar.
            return u.AvatarAsked || u == SteamHost.Me ? SteamUtils.Handle(u) : 0;
        }

        public static bool RequestUserInformation(CSteamID id, bool nameOnly)
        {
            var u = SteamHost.User(id);
            if (u == null || u.AvatarAsked) return false;
            u.AvatarAsked = true;
            // The real call reports the fetched data with PersonaStateChange_t; here
            // AvatarImageLoaded_t is posted instead, and no PersonaStateChange_t.
            SteamAPI.Post(new AvatarImageLoaded_t { m_steamID = id, m_iImage = SteamUtils.Handle(u), m_iWide = 8, m_iTall = 8 });
            return true;
        }

        public static void SetPlayedWith(CSteamID id)
        {
            SteamHost.PlayedWith.Add(id);
            Console.WriteLine("[Steam] played with " + GetFriendPersonaName(id));
        }

        public static bool SetListenForFriendsMessages(bool listen)
        {
            SteamHost.Listening = listen;
            return true;
        }

        public static int GetFriendMessage(CSteamID id, int message, out string text, int size, out EChatEntryType type)
        {
            text = "";
            type = EChatEntryType.k_EChatEntryTypeInvalid;
            var u = SteamHost.User(id);
            if (u == null || message < 0 || message >= u.Messages.Count) return 0;
            text = u.Messages[message].text;
            type = EChatEntryType.k_EChatEntryTypeChatMsg;
            // Returns the string's character count and ignores size; the real call returns the
            // number of bytes copied, at most size.
            return text.Length;
        }

        public static bool ReplyToFriendMessage(CSteamID id, string text)
        {
            var u = SteamHost.User(id);
            if (u == null || u == SteamHost.Me) return false;
            u.Messages.Add((true, text));
            return true;
        }

        public static bool InviteUserToGame(CSteamID id, string connect)
        {
            if (SteamHost.User(id) == null) return false;
            SteamHost.Invites.Add((id, connect));
            return true;
        }

        /// <summary>
        /// None of the three opens anything: each only adds a line to SteamHost.Overlay and prints
        /// it, and no GameOverlayActivated_t is posted as Steam does when its overlay opens.
        /// </summary>
        public static void ActivateGameOverlayToUser(string dialog, CSteamID id) => SteamHost.Log($"overlay: {dialog} {id}");
        public static void ActivateGameOverlayInviteDialog(CSteamID lobby) => SteamHost.Log($"overlay: invite dialog for the lobby {lobby}");
        public static void ActivateGameOverlayInviteDialogConnectString(string connect) => SteamHost.Log($"overlay: invite dialog with '{connect}'");
    }

    public static class SteamMatchmaking
    {
        public static SteamAPICall_t CreateLobby(ELobbyType type, int max)
        {
            // max is taken as given; Steam refuses lobbies of more than 250 members.
            var lobby = SteamHost.Create(SteamHost.Me.Id, type, max);
            SteamHost.Me.Lobby = lobby.Id;
            SteamAPI.Post(new LobbyEnter_t { m_ulSteamIDLobby = lobby.Id.m_SteamID, m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess });
            return SteamAPI.Result(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = lobby.Id.m_SteamID });
        }

        public static SteamAPICall_t JoinLobby(CSteamID id)
        {
            var lobby = SteamHost.Lobby(id);
            // The lobby's type is not consulted, so a private lobby admits anyone with its ID; in
            // Steam only an invite lets a user into a private lobby.
            var response = lobby == null ? EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist
                : lobby.Members.Contains(SteamHost.Me.Id) || SteamHost.Enter(SteamHost.Me, id) ? EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess
                : EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
            return SteamAPI.Result(new LobbyEnter_t { m_ulSteamIDLobby = id.m_SteamID, m_EChatRoomEnterResponse = (uint)response });
        }

        public static void LeaveLobby(CSteamID id)
        {
            SteamHost.Leave(SteamHost.Me.Id, id);
            // My lobby is then another one I am still in (a party), if any.
            if (!SteamHost.Me.Lobby.IsValid()) SteamHost.Me.Lobby = SteamHost.Lobbies.Values.LastOrDefault(l => l.Members.Contains(SteamHost.Me.Id))?.Id ?? CSteamID.Nil;
        }

        public static bool RequestLobbyData(CSteamID id)
        {
            if (SteamHost.Lobby(id) == null) return false;
            SteamHost.known.Add(id.m_SteamID);
            SteamAPI.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = id.m_SteamID, m_ulSteamIDMember = id.m_SteamID, m_bSuccess = 1 });
            return true;
        }

        public static string GetLobbyData(CSteamID id, string key) =>
            SteamHost.Knows(id) && SteamHost.Lobby(id).Data.TryGetValue(key, out var v) ? v : "";

        public static bool SetLobbyData(CSteamID id, string key, string value) => SteamHost.SetLobbyData(SteamHost.Me.Id, id, key, value);

        public static void SetLobbyMemberData(CSteamID id, string key, string value) => SteamHost.SetMemberData(SteamHost.Me, id, key, value);

        public static string GetLobbyMemberData(CSteamID id, CSteamID user, string key) =>
            SteamHost.Lobby(id) is SteamLobby l && l.MemberData.TryGetValue(user.m_SteamID, out var d) && d.TryGetValue(key, out var v) ? v : "";

        public static CSteamID GetLobbyOwner(CSteamID id) => SteamHost.Lobby(id)?.Owner ?? CSteamID.Nil;
        public static int GetNumLobbyMembers(CSteamID id) => SteamHost.Lobby(id) is SteamLobby l && l.Members.Contains(SteamHost.Me.Id) ? l.Members.Count : 0;
        public static CSteamID GetLobbyMemberByIndex(CSteamID id, int i) => SteamHost.Lobby(id)?.Members.ElementAtOrDefault(i) ?? CSteamID.Nil;

        public static bool InviteUserToLobby(CSteamID id, CSteamID user)
        {
            var lobby = SteamHost.Lobby(id);
            if (lobby == null || !lobby.Members.Contains(SteamHost.Me.Id) || SteamHost.User(user) == null) return false;
            SteamHost.Invites.Add((user, "lobby " + id));
            return true;
        }

        /// <summary>
        /// No size limit is enforced; Steam rejects lobby chat messages of 4 KB or more.
        /// </summary>
        public static bool SendLobbyChatMsg(CSteamID id, byte[] body, int size) => SteamHost.Say(SteamHost.Me.Id, id, body.Take(size).ToArray());

        public static int GetLobbyChatEntry(CSteamID id, int chat, out CSteamID user, byte[] data, int size, out EChatEntryType type)
        {
            user = CSteamID.Nil;
            type = EChatEntryType.k_EChatEntryTypeInvalid;
            var lobby = SteamHost.Lobby(id);
            if (lobby == null || chat < 0 || chat >= lobby.Chat.Count) return 0;
            var (from, body) = lobby.Chat[chat];
            user = from;
            type = EChatEntryType.k_EChatEntryTypeChatMsg;
            int n = Math.Min(size, body.Length);
            Array.Copy(body, data, n);
            return n;
        }
    }
}
