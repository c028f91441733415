/*
 * Tests the party bar and map pins that show party mates inside a world, and the settings page
 * that controls them. PartyInWorld builds a party with Astrid ready, starts the player's world and
 * adds her as a player. From hands a State package to ZRoutedRpc as if a peer sent it under the
 * team method. Row, Text, Fill and Arrow then read the resulting HUD objects by path. State writes
 * fields in the order the first test reads the plugin's own package back, so the two must change
 * together.
 */
using System.Linq;
using HarmonyLib;
using SteamFriendsTab;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Valheim.SettingsGui;
using Xunit;

[Collection("host")]
public class TeamTests
{
    /// <summary>
    /// The routed method name under which team state is both sent and received.
    /// </summary>
    const string Rpc = "SteamFriends_Team";

    // My party with Astrid in it, started into my open world, her character there too.
    static SteamUserState PartyInWorld()
    {
        Host.ToMenu();
        Party.Create();
        Frame.Run(3);
        var astrid = Host.Friend("Astrid");
        // Astrid enters and sets ready so the world start does not stop to ask; the frames let
        // these lobby changes land.
        SteamHost.Enter(astrid, Party.Lobby);
        SteamHost.SetMemberData(astrid, Party.Lobby, "ready", "1");
        Frame.Run(3);
        // Character start, then world start; 40 frames bring the world up, and the 21 after her
        // join let state go out to her.
        FejdStartup.instance.OnCharacterStart();
        FejdStartup.instance.OnWorldStart();
        Frame.Run(40);
        Host.Do("player Astrid join", 21);
        return astrid;
    }

    static void Out(SteamUserState astrid)
    {
        // Astrid leaves the party lobby before returning to the menu closes the world.
        SteamHost.Leave(astrid.Id, Party.Lobby);
        Host.ToMenu();
    }

    /// <summary>
    /// The user id of a listed player's character, used as the peer that sends or receives the team
    /// method.
    /// </summary>
    static long Peer(string name) => ZNet.instance.GetPlayerList().First(p => p.m_name == name).m_characterID.UserID;

    // A mate's state, built as Team.Tick builds it: health of 120, stamina 50 of 100, eitr half full.
    static ZPackage State(Vector3 at, float health = 80, float maxEitr = 0, byte format = 1, long lobby = 0)
    {
        var p = new ZPackage();
        // Layout is a format byte, a lobby id that defaults to the current party, a position, six
        // floats for health, max health, stamina, max stamina, eitr and max eitr, and a name.
        p.Write(format);
        p.Write(lobby != 0 ? lobby : (long)Party.Lobby.m_SteamID);
        p.Write(at);
        // Eitr is half of maxEitr, so with the default 0 both are 0.
        foreach (var v in new[] { health, 120f, 50f, 100f, maxEitr / 2, maxEitr }) p.Write(v);
        p.Write("Astra");
        return p;
    }

    static void From(string name, ZPackage state, long peer = 0)
    {
        // Receive must report the method as handled, and two frames let the bar and pins update.
        Assert.True(ZRoutedRpc.instance.Receive(peer != 0 ? peer : Peer(name), Rpc, state));
        Frame.Run(2);
    }

    static Vector3 Mine => Player.m_localPlayer.transform.position;
    /// <summary>
    /// The mate's row in the party bar under the HUD root; part picks a child such as /status or
    /// /bar0.
    /// </summary>
    static Transform Row(string part = "") => Hud.instance.m_rootObject.transform.Find("SteamFriends party bar/member" + part);
    static string Text(string part) => Row(part).GetComponent<TMP_Text>().text;
    /// <summary>
    /// The right anchor of a bar's fill is its ratio, from 0 to 1.
    /// </summary>
    static float Fill(int bar) => ((RectTransform)Row($"/bar{bar}/fill")).anchorMax.x;

    static float Arrow()
    {
        var z = Row("/arrow").localEulerAngles.z;
        // Euler angles come back between 0 and 360; values above 180 are made negative, so 323.13
        // reads as -36.87.
        return z > 180 ? z - 360 : z;
    }

    [Fact]
    public void PartyMatesInOneWorldSendAndReadTheirStateAndShowOnTheBarAndTheMap()
    {
        var astrid = PartyInWorld();
        try
        {
            // The last team message went to Astrid's peer, and its fields, read in the order State
            // writes them, match the local player.
            var sent = ZRoutedRpc.instance.m_sent.Last(s => s.method == Rpc);
            Assert.Equal(Peer("Astrid"), sent.target);
            var me = Player.m_localPlayer;
            var p = sent.package;
            p.SetPos(0);
            Assert.Equal(1, p.ReadByte());
            Assert.Equal((long)Party.Lobby.m_SteamID, p.ReadLong());
            Assert.Equal(Mine, p.ReadVector3());
            Assert.Equal(new[] { me.GetHealth(), me.GetMaxHealth(), me.GetStamina(), me.GetMaxStamina(), me.GetEitr(), me.GetMaxEitr() },
                Enumerable.Range(0, 6).Select(_ => p.ReadSingle()));
            Assert.Equal(me.GetPlayerName(), p.ReadString());

            // Astrid at 3 m across and 4 m ahead is 5 m away; both rows read in the world and
            // Meadows.
            From("Astrid", State(Mine + new Vector3(3, 0, 4)));
            Frame.Run(20);
            var screen = Host.Screen();
            Assert.Contains("Party\n2/2\nViking\nin the world\n0 m\nMeadows\nAstrid\nin the world\n5 m\nMeadows", screen);
            Assert.Contains("pin: Astrid (13, 24)", screen);
            var bar = Row().parent;
            // The player's own row sits at sibling index 1 with the host mark shown; Astrid's row
            // hides the mark and shows her Steam avatar.
            Assert.Equal(1, bar.Find("you").GetSiblingIndex());
            Assert.True(bar.Find("you/host").gameObject.activeSelf);
            Assert.False(Row("/host").gameObject.activeSelf);
            Assert.NotNull(Friends.Avatar(astrid.Id));
            Assert.Equal(Friends.Avatar(astrid.Id), Row("/frame/portrait").GetComponent<Image>().sprite);
        }
        finally { Out(astrid); }
    }

    [Fact]
    public void TheDemoPartysStandInsCircleMeOnTheBarAndTheMap()
    {
        // Two demo members with no real party make the count 3/3.
        Plugin.DemoParty.Value = 2;
        try
        {
            Host.ToWorld();
            var screen = Host.Screen();
            Assert.Contains("3/3", screen);
            foreach (var (id, orbit) in Demo.Ids.Zip(new[] { 20, 50 }))
            {
                Assert.Contains(Plugin.NameOf(id) + "\nin the world\n" + orbit + " m", screen);
                var pin = Minimap.instance.m_pins.Single(p => p.m_name == Plugin.NameOf(id));
                // Each demo member is listed and pinned at its orbit of 20 or 50 m from the
                // player, to one decimal place.
                Assert.Equal(orbit, Vector3.Distance(pin.m_pos, Mine), 1);
            }
        }
        finally { Plugin.DemoParty.Value = 0; Host.ToMenu(); }
    }

    [Fact]
    public void EachTeamSettingShowsOrHidesItsPartAndScaleSizesTheBar()
    {
        var entries = new[] { Plugin.TeamBar, Plugin.TeamHealth, Plugin.TeamStamina, Plugin.TeamEitr, Plugin.TeamDirection, Plugin.TeamDistance, Plugin.TeamMap, Plugin.TeamSteamName };
        // One demo member gives the bar a row to check.
        Plugin.DemoParty.Value = 1;
        try
        {
            Host.ToWorld();
            Assert.Equal("Viking", Row().parent.Find("you/name").GetComponent<TMP_Text>().text);
            // Health, stamina, eitr, direction and distance pair with bar0, bar1, bar2, arrow and
            // distance, and each part shows until its setting is turned off.
            foreach (var (entry, part) in entries.Skip(1).Take(5).Zip(new[] { "/bar0", "/bar1", "/bar2", "/arrow", "/distance" }))
            {
                Assert.True(Row(part).gameObject.activeSelf);
                entry.Value = false;
                Frame.Run(1);
                Assert.False(Row(part).gameObject.activeSelf);
            }
            var face = Row().parent.Find("you/frame/portrait").GetComponent<Image>();
            Assert.Equal(Friends.Avatar(Friends.Me), face.sprite);
            // Portrait on shows the character's own portrait, Steam name off shows the character
            // name, map off removes the pins, and the scale sizes the bar; 21 frames let all of
            // these apply.
            Plugin.TeamPortrait.Value = true;
            Plugin.TeamSteamName.Value = false;
            Plugin.TeamMap.Value = false;
            Plugin.TeamScale.Value = 1.2f;
            Frame.Run(21);
            Assert.Equal("Ragnar", Row().parent.Find("you/name").GetComponent<TMP_Text>().text);
            Assert.Equal(CharacterMenu.OwnPortrait(Game.instance.GetPlayerProfile()), face.sprite);
            Assert.NotNull(face.sprite);
            Assert.Empty(Minimap.instance.m_pins);
            Assert.Equal(1.2f, Row().parent.localScale.x, 3);
            // With the bar off, the row is gone and the bar's background image is disabled.
            Plugin.TeamBar.Value = false;
            Frame.Run(2);
            Assert.True(Row() == null);
            Assert.False(Hud.instance.m_rootObject.transform.Find("SteamFriends party bar").GetComponent<Image>().enabled);
        }
        finally
        {
            // Settings go back to the values the other tests start from.
            foreach (var entry in entries) entry.Value = true;
            Plugin.TeamPortrait.Value = false;
            Plugin.TeamScale.Value = 0.85f;
            Plugin.DemoParty.Value = 0;
            Host.ToMenu();
        }
    }

    [Fact]
    public void OnlyThisPartysStateFromAListedMemberIsTaken()
    {
        var astrid = PartyInWorld();
        try
        {
            // Bjorn is a player in the world but not in the party.
            Host.Do("player Bjorn join");
            // A wrong format, another lobby id, an unknown peer and a player outside the party are
            // each ignored; only Astrid's proper state adds her.
            From("Astrid", State(Mine, format: 2));
            From("Astrid", State(Mine, lobby: 12345));
            From("Astrid", State(Mine), peer: 4242);
            From("Bjorn", State(Mine));
            Assert.Empty(Team.Mates);
            From("Astrid", State(Mine));
            Assert.Equal(astrid.Id, Team.Mates.Single().Id);
        }
        finally { Out(astrid); }
    }

    [Fact]
    public void AMateNotHeardLosesTheSignalAfterThreeSecondsAndIsDroppedAfterFive()
    {
        var astrid = PartyInWorld();
        try
        {
            // Heard only once, Astrid still reads in the world after 48 frames, shows no signal
            // but keeps her pin after 68, and is dropped with her row and pin after 118.
            From("Astrid", State(Mine + Vector3.right * 30));
            Frame.Run(48);
            Assert.Equal("in the world", Text("/status"));
            Frame.Run(20);
            Assert.Equal("no signal", Text("/status"));
            Assert.Contains("pin: Astrid", Host.Screen());
            Frame.Run(50);
            Assert.Empty(Team.Mates);
            Assert.True(Row() == null);
            Assert.DoesNotContain("pin: Astrid", Host.Screen());
        }
        finally { Out(astrid); }
    }

    [Fact]
    public void AMatesPinMovesWithThemAndGoesWhenTheGameShowsThemItself()
    {
        var astrid = PartyInWorld();
        try
        {
            From("Astrid", State(Mine + Vector3.right * 40));
            // TakeUpdate clears the map's update flag, so the later true shows that moving her pin
            // asked for a redraw.
            Minimap.instance.TakeUpdate();
            From("Astrid", State(Mine + Vector3.right * 60));
            Assert.Equal(Mine.x + 60, Minimap.instance.m_pins.Single(p => p.m_name == "Astrid").m_pos.x);
            Assert.True(Minimap.instance.TakeUpdate());
            // Once the game itself shows her position, the next state removes the plugin's pin.
            ZNet.instance.GetPlayerList().First(p => p.m_name == "Astrid").m_publicPosition = true;
            Frame.Run(21);
            From("Astrid", State(Mine));
            Assert.DoesNotContain(Minimap.instance.m_pins, p => p.m_name == "Astrid");
        }
        finally { Out(astrid); }
    }

    [Fact]
    public void BarsFillByTheirRatioAndEitrShowsOnlyWithAMaximum()
    {
        var astrid = PartyInWorld();
        try
        {
            // Health 30 of 120 fills 0.25 and stamina 50 of 100 fills 0.5; with max eitr 0 the
            // eitr bar is hidden.
            From("Astrid", State(Mine, health: 30));
            Assert.Equal(0.25f, Fill(0), 3);
            Assert.Equal(0.5f, Fill(1), 3);
            Assert.False(Row("/bar2").gameObject.activeSelf);
            // Health 500 of 120 stops at a full bar; max eitr 80 with eitr 40 shows the eitr bar
            // at 0.5.
            From("Astrid", State(Mine, health: 500, maxEitr: 80));
            Assert.Equal(1f, Fill(0), 3);
            Assert.True(Row("/bar2").gameObject.activeSelf);
            Assert.Equal(0.5f, Fill(2), 3);
        }
        finally { Out(astrid); }
    }

    [Fact]
    public void TheDistanceIsInMetresAndTheArrowPointsAtTheMateFromTheCamerasHeading()
    {
        var astrid = PartyInWorld();
        try
        {
            // An offset of (3, 0, 4) is 5 m away at atan2(3, 4) = 36.87°, which the arrow shows as
            // -36.87.
            From("Astrid", State(Mine + new Vector3(3, 0, 4)));
            Assert.Equal("5 m", Text("/distance"));
            Assert.Equal(-36.87f, Arrow(), 1);
            // A camera yaw of 90 puts the same point 90 - 36.87 = 53.13 the other way; the pitch
            // of 30 does not change the arrow.
            GameCamera.instance.transform.rotation = Quaternion.Euler(30, 90, 0);
            Frame.Run(1);
            Assert.Equal(53.13f, Arrow(), 1);
            // A point 0.05 m along the new heading rounds to 0 m, and the arrow points at 0.
            From("Astrid", State(Mine + new Vector3(0.05f, 0, 0)));
            Assert.Equal("0 m", Text("/distance"));
            Assert.Equal(0f, Arrow(), 1);
        }
        finally { Out(astrid); }
    }

    [Fact]
    public void GameplaySettingsGetOneSteamFriendsButtonWhosePageWritesTheBarsSettings()
    {
        // Each page label is paired with the setting it writes; starting values are saved for the
        // checks and for finally.
        var toggles = new[] { (S.TeamBar, Plugin.TeamBar), (S.TeamHealth, Plugin.TeamHealth), (S.TeamStamina, Plugin.TeamStamina), (S.TeamEitr, Plugin.TeamEitr), (S.TeamSteamName, Plugin.TeamSteamName), (S.TeamPortrait, Plugin.TeamPortrait), (S.TeamDirection, Plugin.TeamDirection), (S.TeamDistance, Plugin.TeamDistance), (S.TeamMap, Plugin.TeamMap) };
        var values = toggles.Select(t => t.Item2.Value).ToArray();
        Host.ToWorld();
        var window = Scenes.OpenSettings();
        try
        {
            // The page hides the game's own gameplay items such as Always run, and its back button
            // takes the Language item's position.
            Host.Do("click SteamFriends");
            var screen = Host.Screen();
            Assert.DoesNotContain("Always run", screen);
            var page = window.transform.Find("Gameplay/SteamFriends settings page");
            Assert.Equal(window.transform.Find("Gameplay/Language").position, page.Find("back").position);
            foreach (var (s, entry) in toggles)
            {
                Assert.Contains((entry.Value ? "[x] " : "[ ] ") + Texts.Get(s), screen);
                // Each click flips its setting; only the Steam name and portrait settings raise
                // Team.Revision.
                int revision = Team.Revision;
                Host.Do("click " + Texts.Get(s));
                Assert.NotEqual(values[System.Array.IndexOf(toggles, (s, entry))], entry.Value);
                Assert.Equal(s == S.TeamSteamName || s == S.TeamPortrait, Team.Revision != revision);
            }
            // Back hides the page and brings the gameplay items back; opening gameplay again must
            // not add a second button.
            Host.Do("click Back");
            Assert.False(page.gameObject.activeSelf);
            Assert.Contains("[ ] Always run", Host.Screen());
            window.OnGameplay();
            Frame.Run(1);
            Assert.Single(window.GetComponentsInChildren<Button>(true), b => b.name == "SteamFriends settings button");
        }
        finally
        {
            for (int i = 0; i < toggles.Length; i++) toggles[i].Item2.Value = values[i];
            Object.DestroyImmediate(window.gameObject);
            Host.ToMenu();
        }
    }

    [Fact]
    public void TheButtonGoesOnePitchPastTheRadialButtonOrByItsWidthWithoutANeighbour()
    {
        Host.ToMenu();
        var window = Scenes.OpenSettings();
        try
        {
            var gameplay = window.GetComponentInChildren<GameplaySettings>(true);
            var radial = Traverse.Create(gameplay).Field("m_radialSettingsButton").GetValue<Button>().transform;
            var delete = Traverse.Create(gameplay).Field("m_deleteAccount").GetValue<Button>().transform;
            // With the delete button 100 to the left of the radial one, the new button goes the
            // same distance to the radial's right.
            delete.localPosition += new Vector3(-100, 0, 0);
            Frame.Run(1);
            Assert.Equal(radial.position + (radial.position - delete.position), radial.parent.Find("SteamFriends settings button").position);
            // With the button removed and no delete button, Initialize places a new one 220 to the
            // right of the radial.
            Object.DestroyImmediate(radial.parent.Find("SteamFriends settings button").gameObject);
            Traverse.Create(gameplay).Field("m_deleteAccount").SetValue(null);
            gameplay.Initialize();
            Frame.Run(1);
            Assert.Equal(radial.position + new Vector3(220, 0, 0), radial.parent.Find("SteamFriends settings button").position);
        }
        finally { Object.DestroyImmediate(window.gameObject); }
    }

    [Fact]
    public void WhileAPluginFieldIsTypedInAndAQuarterSecondAfterThePadsPressIsNotTaken()
    {
        int tab = Plugin.LastTab.Value;
        Host.ToWorld();
        try
        {
            Host.Do("players");
            Host.Do("click Steam friends");
            var list = Object.FindObjectOfType<Valheim.UI.SessionPlayerList>();
            // While the search field is focused, pad button 1 does not close the list.
            Host.Do("type Search = a");
            Host.Do("key JoystickButton1");
            Assert.True(list != null);
            // After leaving the field, a press is still ignored until a quarter second has passed;
            // then it closes the list, which Unity's null check reports.
            MenuUi.Fields.Single(f => f.isFocused).DeactivateInputField();
            Host.Do("key JoystickButton1");
            Assert.True(list != null);
            Host.Do("wait 0.25");
            Host.Do("key JoystickButton1");
            Assert.True(list == null);
        }
        finally { Plugin.LastTab.Value = tab; Host.ToMenu(); }
    }
}
