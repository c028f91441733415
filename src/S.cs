/*
 * Names the texts looked up through Texts.Get: each key is an int from its place in the enum,
 * counting from Players as 0, so the order of the members, not their names, decides which text a
 * key picks.
 */
namespace SteamFriendsTab
{
    // The keys of Texts.Get: one flat index over the five English rows in Texts.cs (0-22, 23-29,
    // 30-43, 44-69, 70-99), so each name stands where its text does.
    internal enum S
    {
        Players, SteamFriends, MenuButton, InviteWindow, Search, Join, Invite, Invited, NotSent, InThisGame, InValheim,
        OpenGame, InAnotherGame, Offline, Away, Busy, Online, NoFriends, NoOneFound,
        NoNetworkGame, NotOpen, LobbyPending,
        HostNotFriend,

        /// <summary>
        /// Blank lines only group the rows: Playing takes 23, right after HostNotFriend at 22, and
        /// a member put in anywhere moves every later key up by one.
        /// </summary>
        Playing, JoinOtherGame, JoinNotInGame, JoinClosed, JoinVersion, JoinPassword, ShareWorld,

        PartyCreate, PartyLeave, PartyInviteSteam, PartyReady, PartyStart, PartyJoinHost, PartyWorld, PartyPassword, PartyChat, PartyHost,
        PartyCallFriend, PartyNoWorlds, PartyTitle, PartyWaiting,

        InviteTitle, InviteParty, InviteGame, InviteGameNoName, InviteAccept, InviteDecline, PartySearch, PartyEmotes, PartyWaitingFor, PartyAllReady,
        PartyStartAnyway, PartyChooseAndReady, RoleHost, RoleMember, HostLeft, Write, ChatWith, You, FriendOnline, FriendInValheim,
        NotifyFriends, ChatCommands, Characters, NewCharacter, CharacterBusy, Send,

        WorldStarting, WorldStartingNoName, WorldLoading, WorldGenerating, WorldOpening, Wait, StopWaiting, WorldReady, WorldJoining, WorldCancelled,
        PartyHostStarting, PartyHostCancelled, RemoveCharacter, RemoveInParty, RemoveBusy, TeamInWorld, SettingsButton, TeamBar, TeamHealth, TeamStamina,
        TeamEitr, TeamSteamName, TeamDirection, TeamDistance, TeamMap, TeamPortrait, TeamInWorldTip, TeamTitle, TeamHere, TeamLost,
    }
}
