namespace SteamFriendsTab;

internal sealed partial class PartyFire
{
    // Sitting is a pose that stays until it is toggled off; every other emote plays once.
    private static bool OneShot(string name) => name != "sit";
}
