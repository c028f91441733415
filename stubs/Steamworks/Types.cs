// Stand-in for the Steam client's API types (Steamworks namespace): ids, enums and the callback
// structs, with the field names the plugin reads.
using System;

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public static readonly CSteamID Nil = new CSteamID(0);
        /// <summary>
        /// Any nonzero id counts as valid here; Steamworks.NET also checks the account type,
        /// universe and instance bits, so an id such as 1 is invalid there.
        /// </summary>
        public bool IsValid() => m_SteamID != 0;
        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
        public static bool operator !=(CSteamID a, CSteamID b) => a.m_SteamID != b.m_SteamID;
        public bool Equals(CSteamID other) => other.m_SteamID == m_SteamID;
        public override bool Equals(object o) => o is CSteamID c && c.m_SteamID == m_SteamID;
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public override string ToString() => m_SteamID.ToString();
    }

    public struct AppId_t
    {
        public uint m_AppId;
        public AppId_t(uint id) { m_AppId = id; }
        public override string ToString() => m_AppId.ToString();
    }

    public struct CGameID
    {
        public ulong m_GameID;
        public CGameID(ulong id) { m_GameID = id; }
        public CGameID(AppId_t app) { m_GameID = app.m_AppId; }
        public bool IsValid() => m_GameID != 0;
        public AppId_t AppID() => new AppId_t((uint)(m_GameID & 0xFFFFFF));
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;
        public SteamAPICall_t(ulong id) { m_SteamAPICall = id; }
    }

    public struct FriendGameInfo_t
    {
        public CGameID m_gameID;
        public uint m_unGameIP;
        public ushort m_usGamePort, m_usQueryPort;
        public CSteamID m_steamIDLobby;
    }

    [Flags]
    public enum EFriendFlags { k_EFriendFlagNone = 0, k_EFriendFlagImmediate = 4, k_EFriendFlagAll = 65535 }

    public enum EPersonaState
    {
        k_EPersonaStateOffline = 0, k_EPersonaStateOnline = 1, k_EPersonaStateBusy = 2, k_EPersonaStateAway = 3,
        k_EPersonaStateSnooze = 4, k_EPersonaStateLookingToTrade = 5, k_EPersonaStateLookingToPlay = 6, k_EPersonaStateInvisible = 7,
    }

    public enum ELobbyType { k_ELobbyTypePrivate = 0, k_ELobbyTypeFriendsOnly = 1, k_ELobbyTypePublic = 2, k_ELobbyTypeInvisible = 3 }
    /// <summary>
    /// Only a few members of these enums are named, with the Steamworks values; the real EResult
    /// and EChatRoomEnterResponse have many more, so a value cast from a callback field may have no
    /// name here.
    /// </summary>
    public enum EResult { k_EResultOK = 1, k_EResultFail = 2, k_EResultNoConnection = 3 }
    public enum EChatRoomEnterResponse { k_EChatRoomEnterResponseSuccess = 1, k_EChatRoomEnterResponseDoesntExist = 2, k_EChatRoomEnterResponseFull = 4, k_EChatRoomEnterResponseError = 5 }
    public enum EChatEntryType { k_EChatEntryTypeInvalid = 0, k_EChatEntryTypeChatMsg = 1, k_EChatEntryTypeTyping = 2 }
    [Flags]
    public enum EChatMemberStateChange { k_EChatMemberStateChangeEntered = 1, k_EChatMemberStateChangeLeft = 2 }

    public struct PersonaStateChange_t { public ulong m_ulSteamID; public int m_nChangeFlags; }
    public struct AvatarImageLoaded_t { public CSteamID m_steamID; public int m_iImage, m_iWide, m_iTall; }
    public struct GameRichPresenceJoinRequested_t { public CSteamID m_steamIDFriend; public string m_rgchConnect; }
    public struct GameLobbyJoinRequested_t { public CSteamID m_steamIDLobby, m_steamIDFriend; }
    public struct FriendRichPresenceUpdate_t { public CSteamID m_steamIDFriend; public AppId_t m_nAppID; }
    public struct GameConnectedFriendChatMsg_t { public CSteamID m_steamIDUser; public int m_iMessageID; }
    public struct LobbyDataUpdate_t { public ulong m_ulSteamIDLobby, m_ulSteamIDMember; public byte m_bSuccess; }
    public struct LobbyCreated_t { public EResult m_eResult; public ulong m_ulSteamIDLobby; }
    public struct LobbyEnter_t { public ulong m_ulSteamIDLobby; public uint m_rgfChatPermissions; public bool m_bLocked; public uint m_EChatRoomEnterResponse; }
    public struct LobbyChatUpdate_t { public ulong m_ulSteamIDLobby, m_ulSteamIDUserChanged, m_ulSteamIDMakingChange; public uint m_rgfChatMemberStateChange; }
    public struct LobbyChatMsg_t { public ulong m_ulSteamIDLobby, m_ulSteamIDUser; public byte m_eChatEntryType; public uint m_iChatID; }
    public struct LobbyInvite_t { public ulong m_ulSteamIDUser, m_ulSteamIDLobby, m_ulGameID; }
}
