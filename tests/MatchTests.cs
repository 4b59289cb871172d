/*
 * Plays matches in the in-process game. EnterMatch loads the start scene, creates a room through
 * the menu and runs one frame so that the map's HUD and RoomController exist. The tests then call
 * HUD actions directly, move time on with Engine.Frame and Engine.Run, and read widgets by name.
 * One test fills the other team with a second game process through the shared server. Rc and Hud
 * are looked up on every access, so they always refer to the objects in the current scene.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class MatchTests : GameTest
{
    static RoomController Rc => Object.FindObjectOfType<RoomController>();

    static void EnterMatch(string mode)
    {
        Start();
        CreateRoom("Arena", mode);
        Engine.Frame();
    }

    [Theory]
    [InlineData("TDM")]
    [InlineData("FFA")]
    public void MatchSetUpFollowsTheMode(string mode)
    {
        EnterMatch(mode);
        // A TDM room turns on the team menu and board. An FFA room turns on the deathmatch menu
        // and scroll list instead.
        Assert.Equal(mode == "TDM", Find("menu_tdm").activeSelf);
        Assert.Equal(mode == "TDM", Find("board_TDM").activeSelf);
        Assert.Equal(mode == "FFA", Find("menu_ffa").activeSelf);
        Assert.Equal(mode == "FFA", Find("scroll_ffa").activeSelf);
        // Only this game is in the room, so the total is 1.
        Assert.Equal("Room Name: Arena       Total Players: 1", Text("lbl_RoomDetails"));
        Assert.Same(Rc, Hud.GetComponent<MultiplayerChat>().rc);
        Assert.True(Hud.GetComponent<MultiplayerChat>().enabled);
        Assert.True(Find("pauseScreen").activeSelf);
    }

    [Fact] // the HUD through a team choice, respawn and purchase time
    public void HudFollowsTheMatch()
    {
        EnterMatch("TDM");
        Assert.Equal("1500", Text("lbl_Rating"));
        Assert.Equal("800", Text("lbl_Money"));
        Assert.Equal("0", Text("lbl_SwatPoint"));
        Assert.Equal("Tap ARMORY to open buy menu", Text("lbl_hint_Armory"));
        // The clock is read now so it can be compared with a later reading.
        string time = Text("lbl_Time");
        Hud.act_BravoJoin();
        Engine.Frame();
        Assert.Equal("You will respawn in: 5 seconds", Text("lbl_hint_Respawn"));
        Assert.True(Find("btnArmory").activeSelf);
        // The 5.1 s run goes just past the 5-second respawn countdown.
        Engine.Run(5.1f);
        Assert.Equal(string.Empty, Text("lbl_hint_Respawn"));
        Assert.Equal("100", Text("lbl_Health"));
        Assert.Equal("Tap ARMORY to open buy menu - 15 seconds left", Text("lbl_hint_Armory"));
        // The regex accepts 09:50 to 10:00, so the first reading was taken within ten seconds of a
        // ten-minute clock. Both strings are zero-padded mm:ss, so ordinal order is time order:
        // "09:54" sorts before "09:59".
        Assert.True(Regex.IsMatch(time, @"^(09:5\d|10:00)$") && string.CompareOrdinal(Text("lbl_Time"), time) < 0);
        // Joining Bravo places the player on one of team B's spawn points.
        Assert.Contains(Rc.ourPlayer.transform.position, Rc.teamBSpawnPoints.Select(t => t.position));
        Assert.Equal(new[] { PhotonNetwork.player }, Rc.teamBPlayers);
        Assert.Empty(Rc.teamAPlayers);

        // The report is added straight to the list, and the next frame shows its three texts
        // joined by spaces.
        Rc.actionReports.Add(new RoomController.ActionReport { leftText = "Viper", middleText = "killed", rightText = "Ghost" });
        Engine.Frame();
        Assert.Equal(new[] { "Viper killed Ghost" }, Rows("report_grid"));
    }

    [Fact] // both games listed in their teams
    public void ScoreboardListsPlayersOfBothGames()
    {
        // The other game creates the TDM room Duel and joins Delta. The wait below ends when the
        // server shows that player with Team 1.
        SecondGame("wait 2\ncall ConnectMenu.act_JoinServer 0\ncall ConnectMenu.act_CreateRoom\ncall ConnectMenu.act_CreateGameMode TDM\ninput lbl_RoomName Duel\ncall ConnectMenu.act_CreateBattle\nwait 2\ncall RoomNGUI_Controller.act_DeltaJoin\nwait 1");
        Until(() => ServerHolds(s => s.rooms.TryGetValue("Duel", out var r) && Equals(r.players[0].props.GetValueOrDefault("Team"), 1)));
        string first = server.rooms["Duel"].players[0].name;
        Start();
        CreateRoom("Duel", "TDM");
        Hud.act_BravoJoin();
        Hud.act_GamePlay_Pause();
        Engine.Run(0.5f);
        // The last column is cut off, so only name, and the two zero counts are compared for the
        // Delta row.
        Assert.Equal(new[] { first + "|0|0" }, Rows("delta_grid").Select(r => r.Substring(0, r.LastIndexOf('|'))));
        // Our player keeps the default name of "Player" plus five digits and joins Bravo.
        Assert.Matches(@"^Player \d{5}\|0\|0\|\d+$", Assert.Single(Rows("bravo_grid")));
        Hud.act_CloseBoard();
        // With the board closed, Tab brings the pause screen back and hides gameplay.
        Engine.Press(KeyCode.Tab);
        Assert.True(Find("pauseScreen").activeSelf);
        Assert.False(Find("gamePlayScreen").activeSelf);
    }

    [Fact]
    public void ScreensAndArmoryTabsSwitch()
    {
        EnterMatch("FFA");
        Hud.act_DeathmatcjJoin();
        Hud.act_GamePlay_Armory();
        // Opening the armory hides the pause and gameplay screens and the joystick.
        Assert.Equal(new[] { true, false, false, false }, new[] { "armoryScreen", "pauseScreen", "gamePlayScreen", "joystick" }.Select(n => Find(n).activeSelf));
        Hud.act_Armory_Secondary();
        Assert.Equal(new[] { false, true, false }, new[] { "primary_Screen", "secondary_Screen", "special_Screen" }.Select(n => Find(n).activeSelf));
        Hud.act_Armory_Special();
        Assert.True(Find("special_Screen").activeSelf);
        Hud.act_Armory_Primary();
        Assert.True(Find("primary_Screen").activeSelf);
        Hud.act_Armory_Close();
        Assert.Equal(new[] { false, true, true }, new[] { "armoryScreen", "gamePlayScreen", "joystick" }.Select(n => Find(n).activeSelf));
        Hud.act_GamePlay_Pause();
        Hud.act_CloseBoard();
        // Closing the board from pause gives gameplay and the joystick back.
        Assert.Equal(new[] { false, true, true }, new[] { "pauseScreen", "gamePlayScreen", "joystick" }.Select(n => Find(n).activeSelf));
    }

    [Fact] // bought with enough money, refused without
    public void BuyingAWeaponTakesItsPrice()
    {
        EnterMatch("FFA");
        Hud.act_DeathmatcjJoin();
        // The respawn countdown must end before the armory is used.
        Engine.Run(5.1f);
        Hud.act_GamePlay_Armory();
        Hud.act_Secondary_USP();
        Engine.Frame();
        // The USP takes the money from 800 to 600 and fills its ammo. The purchase also closes the
        // armory.
        Assert.Equal("600", Text("lbl_Money"));
        Assert.Equal("12 / 24", Text("lbl_Ammo"));
        Assert.False(Find("armoryScreen").activeSelf);
        Hud.act_GamePlay_Armory();
        Hud.act_Primary_AWP05();
        Hud.act_Primary_UMP40();
        Hud.act_Primary_REMINGTON870();
        Engine.Frame();
        // None of the three primaries is bought with 600 left. Money and ammo stay the same, and
        // the armory stays open.
        Assert.Equal("600", Text("lbl_Money"));
        Assert.Equal("12 / 24", Text("lbl_Ammo"));
        Assert.True(Find("armoryScreen").activeSelf);
        Hud.act_Special_KNIFE();
        Engine.Frame();
        // The knife carries no ammo, so the label reads 0 / 0.
        Assert.Equal("0 / 0", Text("lbl_Ammo"));
    }

    [Fact] // an asked-for leave shows no error, a lost connection does
    public void LeavingReturnsToTheMenu()
    {
        EnterMatch("FFA");
        Hud.act_LeaveRoom();
        Engine.Run(2);
        Assert.Equal("_MaintMenu", Application.loadedLevelName);
        Assert.Equal(string.Empty, GameSettings.errorText);
        Assert.True(Find("mainScreen").activeSelf);
        // The room goes away once its only player leaves.
        Assert.Empty(server.rooms);

        // A server of this test's own is stopped here, so the shared server keeps running. The
        // menu is already loaded after the leave, so CreateRoom can be called without Start.
        PhotonStandInServer own = new PhotonStandInServer(0, www);
        PhotonNetwork.PhotonServerSettings.ServerPort = own.Port;
        CreateRoom("Outpost", "FFA");
        Engine.Frame();
        own.Stop();
        // Waits in real time for the game to notice the dropped server before the next frame
        // handles it.
        Until(() => !PhotonNetwork.connected);
        Engine.Frame();
        Assert.Equal("_MaintMenu", Application.loadedLevelName);
        Assert.Equal("Connection to the room was lost, please try again", GameSettings.errorText);
    }

    [Fact] // an ad on start, then one on every third reklamBas, 2 s later
    public void MatchAdsEveryThirdCall()
    {
        EnterMatch("FFA");
        Assert.Contains("interstitial shown", log.ToString());
        int shown = Regex.Matches(log.ToString(), "interstitial shown").Count;
        // The third call arms an ad. The runs of 1.9 s and then 0.2 s place it between 1.9 and 2.1
        // seconds later.
        for (int i = 0; i < 3; i++) Hud.reklamBas();
        Engine.Run(1.9f);
        Assert.Equal(shown, Regex.Matches(log.ToString(), "interstitial shown").Count);
        Engine.Run(0.2f);
        Assert.Equal(shown + 1, Regex.Matches(log.ToString(), "interstitial shown").Count);
        // A fourth call only loads the next interstitial and does not show it.
        Hud.reklamBas();
        Assert.EndsWith("interstitial loaded", log.ToString().TrimEnd());
    }
}
