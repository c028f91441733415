/*
 * Checks that Texts gives the English string for chosen keys once English is selected, and that a
 * language with no row, an unknown language or a null language falls back to English. Texts keeps
 * the chosen language between calls, so each test picks one first through Use.
 */
using SteamFriendsTab;
using Xunit;

[Collection("host")]
public class TextsTests
{
    /// <summary>
    /// Every language switch goes through the game's Localization instance, so the tests pick
    /// languages the same way the game does.
    /// </summary>
    static void Use(string language)
    {
        Texts.Use(Localization.instance, language);
    }

    [Theory]
    [InlineData((int)S.Players, "Players")]
    [InlineData((int)S.HostNotFriend, "The host is not your Steam friend: no invite from here")]
    [InlineData((int)S.Playing, "Playing: {0}")]
    [InlineData((int)S.ShareWorld, "Show friends my world and server")]
    [InlineData((int)S.PartyCreate, "Create a party")]
    [InlineData((int)S.PartyWaiting, "Waiting for the host")]
    [InlineData((int)S.InviteTitle, "Invitation")]
    [InlineData((int)S.Send, "Send")]
    [InlineData((int)S.WorldStarting, "Starting the world «{0}»")]
    [InlineData((int)S.TeamLost, "no signal")]
    public void EachTableEdgeGivesItsEnglishText(int key, string english)
    {
        Use("English");
        Assert.Equal(english, Texts.Get((S)key));
    }

    [Fact]
    public void MissingRowsAndLanguagesFallBackToEnglish()
    {
        // German has no row in the fifth table; its first table is its own.
        Use("German");
        Assert.Equal("Starting the world «{0}»", Texts.Get(S.WorldStarting));
        Assert.NotEqual("Players", Texts.Get(S.Players));
        // A language Texts has no table for gets the English text.
        Use("Klingon");
        Assert.Equal("Players", Texts.Get(S.Players));
        // Null is treated like an unknown language and also falls back to English.
        Use(null);
        Assert.Equal("Steam friends", Texts.Get(S.SteamFriends));
        // The tests in the shared "host" collection run one after another, so this puts English
        // back for whichever test runs next.
        Use("English");
    }
}
