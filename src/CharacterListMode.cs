namespace SteamFriendsTab
{
    // When the characters' list shows at the right of the character screen (Plugin.CharacterList).
    internal enum CharacterListMode { Joining, Always, Off }
}
