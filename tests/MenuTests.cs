using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class MenuTests : GameTest
{
    /// <summary>
    /// Port 0 makes the system pick a free port. Once Stop runs, nothing listens there, so
    /// connecting to it fails.
    /// </summary>
    static int ClosedPort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static void SeedRoom(string name, int players, int maxPlayers)
    {
        lock (server)
        {
            // lobbyKeys names the properties the lobby lists. These seeded rooms all show Forest,
            // FFA and a 900 s round.
            PhotonStandInServer.Room room = new PhotonStandInServer.Room { name = name, maxPlayers = maxPlayers, isOpen = true, isVisible = true, lobbyKeys = new[] { "MapName", "GameMode", "RoundDuration" } };
            room.props = new Dictionary<object, object> { ["MapName"] = "Forest", ["GameMode"] = "FFA", ["RoundDuration"] = 900f };
            for (int i = 0; i < players; i++) room.players.Add(new PhotonStandInServer.Player { name = "Bot" + i });
            server.rooms[name] = room;
        }
    }

    [Theory] // ad flags and version from the served files
    [InlineData("0", "1", "v2.0", "_MaintMenu")]
    [InlineData("1", "0", "v2.0\n", "_Version")]
    public void StartUpCheckStoresAdFlagsAndChecksTheVersion(string menuAd, string deathAd, string version, string scene)
    {
        Serve("menureklam.txt", menuAd);
        Serve("olureklam.txt", deathAd);
        Serve("versionAndroid.txt", version);
        Start();
        // Label changes are written to log. \r is removed so the two lines also match on Windows
        // line endings.
        Assert.Contains("lbl_ConnectionText: Connecting\nlbl_ConnectionText: Checking Version", log.ToString().Replace("\r", ""));
        Assert.Equal(menuAd, EncryptedPlayerPrefs.GetString("menuReklam"));
        Assert.Equal(deathAd, EncryptedPlayerPrefs.GetString("oluReklam"));
        Assert.Equal(scene, Application.loadedLevelName);
        if (scene == "_Version")
        {
            Assert.StartsWith("New version available", Text("lbl_ConnectionText"));
            Assert.True(Find("oldVersion").activeSelf);
            Object.FindObjectOfType<VersionControl>().act_UpdateGame();
            Assert.Contains("OpenURL https://play.google.com/store/apps/details?id=com.example.chaosstrike2", log.ToString());
        }
        else
            Assert.Contains("lbl_ConnectionText: Loading...", log.ToString());
    }

    [Fact]
    public void StartUpCheckWithoutConnection()
    {
        IWebProxy proxy = WebRequest.DefaultWebProxy;
        // Only this test's requests go through the closed port. The old proxy is put back even
        // when Start throws.
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ClosedPort());
        try { Start(); }
        finally { WebRequest.DefaultWebProxy = proxy; }
        Assert.Equal("No Internet Connection", Text("lbl_ConnectionText"));
        Assert.Equal("_Version", Application.loadedLevelName);
    }

    [Theory] // rating, rank thresholds, and kills written by the match under the same keys
    [InlineData(49, 0, false, "1549", "Private")]
    [InlineData(50, 0, false, "1550", "Specialist")]
    [InlineData(1000, 0, false, "2500", "MVP")]
    [InlineData(1000, 0, true, "1500", "Private")]
    public void PlayerStatsGiveRatingAndRank(int kills, int deaths, bool otherKeys, string rating, string rank)
    {
        // The kills and deaths are written under the keys set here. With the OTHER_ prefix they
        // are not read back as the game's stats, so the last row shows 1500 and Private.
        EncryptedPlayerPrefs.keys = Enumerable.Range(0, 5).Select(i => (otherKeys ? "OTHER_" : "PREFS_KEY_PLACEHOLDER_") + i).ToArray();
        EncryptedPlayerPrefs.SetInt("kills", kills);
        EncryptedPlayerPrefs.SetInt("deaths", deaths);
        Start();
        Assert.Equal(rating, Text("lbl_Rating"));
        Assert.Equal(rank, Text("lbl_Ranking"));
        Assert.Equal(rank, EncryptedPlayerPrefs.GetString("rank"));
    }

    [Fact]
    public void NewPlayerNamesThemselvesInTheProfileWindow()
    {
        Start();
        // A new player gets "Player" plus five digits and is shown the User Profile window.
        Assert.Matches(new Regex(@"^Player \d{5}$"), Text("lbl_PlayerName"));
        Assert.Contains(GUI.controls, c => c.text == "User Profile");
        ClickGui(Text("lbl_PlayerName"));
        // A name of only spaces is not saved.
        Engine.Type("   ");
        ClickGui("Save");
        Assert.False(PlayerPrefs.HasKey("PlayerName"));
        Engine.Type("Sniper");
        ClickGui("Save");
        Assert.Equal("Sniper", PlayerPrefs.GetString("PlayerName"));

        // After a reset, the saved name loads and the profile window no longer opens.
        Engine.Reset();
        Start();
        Assert.Equal("Sniper", Text("lbl_PlayerName"));
        Assert.DoesNotContain(GUI.controls, c => c.text == "User Profile");
        Find("lbl_PlayerName").GetComponent<UILabel>().text = "Medic";
        // ChangeName stores whatever text the name label holds.
        Menu.ChangeName();
        Assert.Equal("Medic", PlayerPrefs.GetString("PlayerName"));
    }

    [Fact]
    public void MenuShowsServerMessageAndSubmitsRating()
    {
        Start();
        Assert.Equal("Double money this weekend", Text("lbl_ServerMessage"));
        Assert.Equal("Connected", Text("lbl_GameCenterInfo"));
        // On start-up the rating, 1500 here, is sent as the score.
        Assert.Contains("Score submitted, new player high score: 1500", log.ToString());
        int submitted = Regex.Matches(log.ToString(), "Score submitted").Count;
        Object.FindObjectOfType<GameServices_Manager>().act_ShowLeaderBoards();
        Assert.Contains("leaderboards shown", log.ToString());
        // Opening the leaderboards sends the score again.
        Assert.True(Regex.Matches(log.ToString(), "Score submitted").Count > submitted);
    }

    [Fact] // counts from the server; a dropped connection hides the join button
    public void LobbyShowsServerCountsAndConnectionLoss()
    {
        // SeedRoom fills the shared server, not this one. So the lobby here sees only our own
        // player and no rooms.
        PhotonStandInServer own = new PhotonStandInServer(0, www);
        PhotonNetwork.PhotonServerSettings.ServerPort = own.Port;
        SeedRoom("Busy", 2, 8);
        Start();
        Assert.Equal("1", Text("lbl_OnlinePlayers"));
        Assert.Equal("0", Text("lbl_TotalRooms"));
        Assert.True(Find("btn_JoinServer").activeSelf);
        own.Stop();
        Until(() => !PhotonNetwork.connected);
        // Half a second lets the menu swap the join button for the no-internet button.
        Engine.Run(0.5f);
        Assert.False(Find("btn_JoinServer").activeSelf);
        Assert.True(Find("btn_NoInternet").activeSelf);
        PhotonNetwork.PhotonServerSettings.ServerPort = server.Port;
        Engine.Reset();
        Start();
        // Back on the shared server, the counts must equal its rooms and the sum of their players.
        Assert.Equal(ServerHolds(s => s.rooms.Count).ToString(), Text("lbl_TotalRooms"));
        Assert.Equal(ServerHolds(s => s.rooms.Values.Sum(r => r.players.Count)).ToString(), Text("lbl_TotalPlayersRoom"));
    }

    [Theory] // the menu ad follows the stored flag
    [InlineData("1", true)]
    [InlineData("0", false)]
    public void JoiningTheServerShowsLobbyAndAd(string menuAd, bool adShown)
    {
        Serve("menureklam.txt", menuAd);
        Start();
        // Lobby refreshes log "no available"; the count taken before joining shows that joining
        // adds at least one.
        int refreshes = Regex.Matches(log.ToString(), "no available").Count;
        Menu.act_JoinServer(0);
        Engine.Run(1);
        Assert.Equal(adShown, log.ToString().Contains("interstitial shown"));
        Assert.False(Find("mainScreen").activeSelf);
        Assert.True(Find("menuScreen").activeSelf);
        Assert.True(Regex.Matches(log.ToString(), "no available").Count > refreshes);
    }

    [Fact] // fullest first, counts outside 1 to 20 left out, each button joins its own room
    public void RoomListShowsRoomsFullestFirst()
    {
        SeedRoom("Lonely", 1, 8);
        SeedRoom("Crowded", 3, 8);
        // Huge has 21 players, so it falls outside 1 to 20 and is not listed. Lonely, with 1
        // player, is kept.
        SeedRoom("Huge", 21, 30);
        Start();
        Menu.act_Refreshing();
        Engine.Run(1);
        // Rows are ordered by player count, highest first: name, map, mode, players / max, then
        // the join text.
        Assert.Equal(new[] { "Crowded|Forest|FFA|3 / 8|JOIN", "Lonely|Forest|FFA|1 / 8|JOIN" }, Rows("roomItemGrid"));
        string crowdedButton = Find("roomItemGrid").transform.Cast<Transform>().First().GetComponentInChildren<UIButton>().name;
        // The button's name is the room's index, 1 for Crowded even though it is the first row.
        // The name, not the row position, picks the room to join.
        Assert.Equal("1", crowdedButton);
    }

    [Fact]
    public void CreateRoomUsesTheChosenSettings()
    {
        Start();
        Menu.act_JoinServer(0);
        Menu.act_CreateRoom();
        Assert.True(Find("menuCreateScreen").activeSelf);
        Menu.act_CreateSelectMap("Forest");
        Menu.act_CreateMaxPlayer(4);
        Menu.act_CreateGameMode("TDM");
        // The chosen map, size and mode buttons turn green, and the others stay white.
        Assert.Equal(Color.green, Find("btn_Forest").GetComponent<UIButton>().defaultColor);
        Assert.Equal(Color.white, Find("btn_Desert").GetComponent<UIButton>().defaultColor);
        Assert.Equal(Color.green, Find("btn_4Player").GetComponent<UIButton>().defaultColor);
        Assert.Equal(Color.white, Find("btn_8Player").GetComponent<UIButton>().defaultColor);
        Assert.Equal(Color.green, Find("btn_TDM").GetComponent<UIButton>().defaultColor);
        // This first create is refused: the name field turns red and no room reaches the server.
        Menu.act_CreateBattle();
        Engine.Run(2);
        Assert.Equal(Color.red, Find("bg_RoomName").GetComponent<UISprite>().color);
        Assert.Empty(server.rooms);
        Menu.act_ReturnLobby();
        Assert.True(Find("menuLobbyScreen").activeSelf);
        Find("lbl_RoomName").GetComponent<UILabel>().text = "Canyon";
        Menu.act_CreateBattle();
        Engine.Run(2);
        Assert.Equal("Forest", Application.loadedLevelName);
        PhotonStandInServer.Room room = server.rooms["Canyon"];
        Assert.Equal(4, room.maxPlayers);
        // The room carries the chosen map and mode, a 600 s round and a kill limit of 50.
        Assert.Equal(new object[] { "Forest", "TDM", 600f, 50 }, new[] { "MapName", "GameMode", "RoundDuration", "KillLimit" }.Select(k => room.props[k]));
    }

    [Fact] // a listed room is joined with its own settings, and the first player is seen
    public void JoinListedRoomOfAnotherGame()
    {
        // The other game creates Alpha without choosing anything. Joining it shows Desert, FFA,
        // 600 s and 50, which that game used.
        SecondGame("wait 2\ncall ConnectMenu.act_JoinServer 0\ncall ConnectMenu.act_CreateRoom\ninput lbl_RoomName Alpha\ncall ConnectMenu.act_CreateBattle\nwait 2");
        Until(() => ServerHolds(s => s.rooms.ContainsKey("Alpha")));
        Start();
        Menu.act_JoinServer(0);
        Engine.Run(1);
        // Each join label sits under a row named by its room index, so the parent's name gives the
        // index to join.
        Menu.act_JoinRoom(int.Parse(Find("lbl_Join").transform.parent.name));
        Engine.Run(2);
        Assert.Equal("Desert", Application.loadedLevelName);
        Hashtable properties = PhotonNetwork.room.customProperties;
        Assert.Equal(new object[] { "FFA", 600f, 50 }, new[] { "GameMode", "RoundDuration", "KillLimit" }.Select(k => properties[k]));
        // Both games are now in the room: the other game's first player and ours.
        Assert.Equal(2, PhotonNetwork.playerList.Length);
        Assert.EndsWith("Total Players: 2", Text("lbl_RoomDetails"));
    }

    [Fact] // a full room, a failed create, an unreachable server and no answer at all
    public void JoinAndConnectionErrorsBringTheMenuBack()
    {
        SeedRoom("Full", 1, 1);
        Start();
        Menu.act_JoinServer(0);
        Engine.Run(1);
        // Index 0 is the seeded room Full, which holds 1 player out of a maximum of 1, so the join
        // fails.
        Menu.act_JoinRoom(0);
        Engine.Run(1);
        Assert.Equal("Unable to create / join new room, please try again", GameSettings.errorText);
        Assert.True(Find("menuScreen").activeSelf);
        Assert.False(Find("menuErrorTextScreen").activeSelf);

        GameSettings.errorText = string.Empty;
        // Broadcasting the callback directly checks that a failed create gives the same error as a
        // failed join.
        Engine.Broadcast("OnPhotonCreateGameFailed");
        Assert.Equal("Unable to create / join new room, please try again", GameSettings.errorText);

        // With the message queue stopped, no answer comes back. After 15 seconds the menu shows
        // its wait text and a restart button.
        PhotonNetwork.isMessageQueueRunning = false;
        CreateRoom("Silent", "TDM");
        Engine.Run(15);
        Assert.Equal("Connecting, please wait...", Text("lbl_Error"));
        Assert.True(Find("btn_RestartApp").activeSelf);

        PhotonNetwork.isMessageQueueRunning = true;
        // Refreshing against a port that nothing listens on gives the connection error.
        PhotonNetwork.PhotonServerSettings.ServerPort = ClosedPort();
        Menu.act_Refreshing();
        Engine.Run(1);
        Assert.Equal("Connection problem, pelase try again", GameSettings.errorText);
    }

    [Theory] // the room browser window; the kill limit and round duration follow the mode
    [InlineData(0, "TDM", 600f, null)]
    [InlineData(1, "FFA", 900f, 50)]
    public void RoomBrowserWindowCreatesAndRemembersChoices(int modeClicks, string mode, float duration, object killLimit)
    {
        SeedRoom("Listed", 1, 8);
        Start();
        Menu.act_JoinServer(0);
        Engine.Run(1);
        // Connect stays disabled until a listed room is selected.
        Assert.False(GUI.controls.Single(c => c.text == "Connect").enabled);
        ClickGui("Listed");
        Engine.Frame();
        Assert.True(GUI.controls.Single(c => c.text == "Connect").enabled);
        ClickGui("Create New Room");
        Engine.Frame();
        ClickGui("TextField");
        Engine.Type("Gamma");
        // The arrows are told apart by their order. The second one steps the mode. When the Kill
        // Limit row appears it adds an arrow, so the last one clicked moves from index 2 to 3.
        ClickGui(">", 0);
        for (int i = 0; i < modeClicks; i++) ClickGui(">", 1);
        Engine.Frame();
        Assert.Equal(killLimit != null, GUI.controls.Any(c => c.text == "Kill Limit"));
        ClickGui(">", killLimit != null ? 3 : 2);
        ClickGui("Create");
        Engine.Run(2);
        PhotonStandInServer.Room room = server.rooms["Gamma"];
        // Max players ends at 12.
        Assert.Equal(12, room.maxPlayers);
        Assert.Equal(new object[] { "Forest", mode, duration, killLimit }, new[] { "MapName", "GameMode", "RoundDuration", "KillLimit" }.Select(k => room.props.GetValueOrDefault(k)));
        // KillLimit is listed in the lobby only when the mode has one.
        Assert.Equal(killLimit != null, room.lobbyKeys.Contains("KillLimit"));

        // SelectedMap is set to 7 before the reset, and the reopened window shows Desert with the
        // remembered 12 and mode.
        PlayerPrefs.SetInt("SelectedMap", 7);
        Engine.Reset();
        Start();
        Menu.act_JoinServer(0);
        Engine.Run(1);
        ClickGui("Create New Room");
        Engine.Frame();
        // Intersect keeps the order of the GUI's texts, so this also checks that players, mode and
        // map appear in that order.
        Assert.Equal(new[] { "12", mode, "Desert" }, GUI.controls.Select(c => c.text).Intersect(new[] { "12", mode, "Desert" }));
        ClickGui("Back");
        Engine.Frame();
        Assert.Contains(GUI.controls, c => c.text == "Create New Room");
    }

    [Fact]
    public void MapIsSetUpWhenItLoads()
    {
        Start();
        // The bug report and Facebook actions each open a URL, which the engine writes to log.
        Menu.act_BugReport();
        Menu.act_Facebook();
        Assert.Contains("OpenURL https://play.google.com/store/apps/details?id=com.example.chaosstrike2", log.ToString());
        Assert.Contains("OpenURL https://www.facebook.com/groups/1000000000000000/", log.ToString());
        CreateRoom("Oasis", "FFA");
        RoomController rc = Object.FindObjectOfType<RoomController>();
        // The RoomController starts at the WelcomeCamera's position.
        Assert.Equal(Find("WelcomeCamera").transform.position, rc.transform.position);
        // The map has two AmmoSpots among the roots. Each one is linked to the RoomController and
        // keeps its own transform in thisT.
        AmmoSpot[] spots = Engine.roots.Select(r => r.GetComponent<AmmoSpot>()).Where(s => s).ToArray();
        Assert.Equal(2, spots.Length);
        Assert.All(spots, s => Assert.Same(rc, s.rc));
        Assert.All(spots, s => Assert.Same(s.transform, s.thisT));
        Assert.NotNull(Find("Ladder1").GetComponent<LadderScript>());
        Assert.Equal(new[] { "TeamASpawn1", "TeamASpawn2", "TeamASpawn3" }, rc.teamASpawnPoints.Select(t => t.name));
        Assert.Equal(new[] { "TeamBSpawn1", "TeamBSpawn2", "TeamBSpawn3" }, rc.teamBSpawnPoints.Select(t => t.name));
        // The menu's objects are gone once the map scene has loaded.
        Assert.Null(Menu);
    }
}
