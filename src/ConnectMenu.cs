/*
 * Runs the main menu. On start it seeds stored kill and death counts to derive a rating and rank
 * title, restores the player name and saved create-room choices, and starts a room-list refresh
 * over Photon. Rooms can be browsed and created through NGUI callbacks or through an OnGUI window
 * chosen by currentWindow, and both paths end in JoinCreateRoom. Photon callbacks then either load
 * the map scene or set GameSettings.errorText, which Update reads through loadingMap. The object
 * survives the scene load so OnLevelWasLoaded can set up the map, then destroys itself.
 */
using UnityEngine;
using System.Collections;

public class ConnectMenu : Photon.MonoBehaviour
{
    /// <summary>
    /// Main and None draw nothing in OnGUI. Only Profile and PlayNow open a window.
    /// </summary>
    public enum CurrentWindow { Main, PlayNow, Profile, None }
    /// <summary>
    /// Start sets this to Profile when no name is stored. act_JoinServer sets it to PlayNow.
    /// </summary>
    [HideInInspector]public CurrentWindow currentWindow;
	public GameObject roomControllerPrefab;
	public GameObject buySpotPrefab;
	public Texture2D background, defaultMapPreview;
	
	/// <summary>
	/// Each entry's mapName becomes the MapName room property, and OnJoinedRoom loads a scene by
	/// that string, so it must match a scene name.
	/// </summary>
	[System.Serializable] 
	public class AvailableMaps
	{
		public string mapName;
		/// <summary>
		/// This can be left empty, because the create window draws defaultMapPreview in its place.
		/// </summary>
		public Texture mapPreview;
	};
	
	/// <summary>
	/// The OnGUI create form indexes this by selectedMap, which Start clamps to 0, so it needs at
	/// least one entry.
	/// </summary>
	public AvailableMaps[] availableMaps;
	
	//MY PART
	Vector2 browseWindowSize = new Vector2(750f, 500f);
	/// <summary>
	/// The OnGUI browser's scroll offset, kept between frames.
	/// </summary>
	Vector2 roomBrowserScroll = Vector2.zero;
	/// <summary>
	/// Passed to ConnectUsingSettings as the game version. Photon keeps clients with different
	/// version strings apart, so they see only rooms made with the same string.
	/// </summary>
	string networkVersion = "v7.4.9";
		
	//ROOM SETTINGS
	string roomName = string.Empty;
	/// <summary>
	/// Indexed by selectedPlayerLimit. The fallback index is Length / 2 = 4, which gives 10
	/// players.
	/// </summary>
	int[] playerLimits = new int[] { 2, 4, 6, 8, 10, 12, 14, 16 };
	string[] gameModes = new string[] { "TDM", "FFA" };
	/// <summary>
	/// Indexed by selectedGameMode rather than by a duration choice, so TDM gets 600 and FFA gets
	/// 900; it must stay as long as gameModes.
	/// </summary>
	int[] roundDurations = new int[] {600, 900};
	int[] killLimits = new int[] { 25, 50, 75, 100 };
	/// <summary>
	/// Starts at index 1, which is 50 kills. Unlike the other choices, it is never saved to
	/// PlayerPrefs.
	/// </summary>
	int selectedKillLimit = 1;
	
	//ROOM BROWSING
	int roomFieldCurrentlyHovering = -1, selectedRoom = -1, currentPing = -1;
	/// <summary>
	/// Starts empty so the Length checks work before the first refresh. RefreshRooms replaces the
	/// whole array.
	/// </summary>
	RoomInfo[] availableRooms = new RoomInfo[0];
	
	//PLAYER INFOS
	string playerName = string.Empty, playerNamePrefsName = "PlayerName";
	
	//SELECTED 
	CloudRegionCode selectedRegion;
	/// <summary>
	/// createRoom switches the OnGUI window between the room list and the create form. Once
	/// loadingMap is true, Update drives the screens from errorText. refreshingRooms is true while
	/// RefreshRooms runs and greys out the buttons.
	/// </summary>
	bool createRoom, loadingMap, refreshingRooms;
	/// <summary>
	/// Indexes into playerLimits, gameModes and availableMaps; Start keeps each one in range.
	/// </summary>
	int selectedPlayerLimit, selectedGameMode, selectedMap;	
	string playerLimitPrefsName = "SelectedPlayerLimit", gameModePrefsName = "SelectedGameMode", selectedMapPrefsName = "SelectedMap";
	/// <summary>
	/// Edited in the profile window and copied to playerName only on Save. Start seeds it only when
	/// no name is stored.
	/// </summary>
	string tmpPlayerName;
    public int rating;
    /// <summary>
    /// The create* fields hold the NGUI create-panel choices. Start gives them defaults that match
    /// the buttons it highlights green.
    /// </summary>
    int createMaxPlayer;
    string createGameMode;
    string createMapName;

    [Header("NGUI Menu Screens")]
    public GameObject mainScreen;
    public GameObject menuScreen, menuLobbyScreen, menuCreateScreen, menuErrorTextScreen;
    public UISprite bg_RoomName;

    [Header("NGUI Menu Labels")]
    public UILabel lbl_OnlinePlayers; 
    public UILabel lbl_TotalRooms,lbl_TotalPlayersRoom, lbl_RoomName, lbl_Error, lbl_PlayerName, lbl_Ranking,lbl_Rating;
    public UILabel lbl_Kills, lbl_Deaths; 
    public UILabel lbl_ServerMessage;
    
    [Header("NGUI Menu Buttons")]
	public GameObject btn_JoinServer;
	public UIButton btn_4Player, btn_8Player, btn_12Player, btn_16Player, btn_TDM, btn_DM;
    public GameObject btn_RestartApp, btn_NoInternet;
    public UIButton btn_Desert, btn_Forest;

    [Header("NGUI ScrollView")]
    public GameObject roomItemScroll;
	public GameObject roomItemGrid, roomItemPrefab;
    /// <summary>
    /// Layout state for ShowRoomLists: each row goes 80 units below the previous one, and sira
    /// numbers the row object names. Both reset on each rebuild.
    /// </summary>
    float positiony = 260;
    int sira;

    // Use this for initialization
    void Start ()
	{
        EncryptedPlayerPrefs.keys = new string[]
                    {
            "PREFS_KEY_PLACEHOLDER_0", "PREFS_KEY_PLACEHOLDER_1", "PREFS_KEY_PLACEHOLDER_2", "PREFS_KEY_PLACEHOLDER_3", "PREFS_KEY_PLACEHOLDER_4",
                    };
        // First-run defaults, so the reads below always find a value.
        if (!EncryptedPlayerPrefs.HasKey("rating"))
            EncryptedPlayerPrefs.SetInt("rating", 1500);
        if (!EncryptedPlayerPrefs.HasKey("kills"))
            EncryptedPlayerPrefs.SetInt("kills", 0);
        if (!EncryptedPlayerPrefs.HasKey("deaths"))
            EncryptedPlayerPrefs.SetInt("deaths", 0);
        if (!EncryptedPlayerPrefs.HasKey("rank"))
            EncryptedPlayerPrefs.SetString("rank", "Private");
        // The rating is recomputed on every start from the counts rather than kept. For example,
        // 120 kills and 40 deaths give 1500 + 80 = 1580.
        EncryptedPlayerPrefs.SetInt("rating", 1500 + (EncryptedPlayerPrefs.GetInt("kills") - EncryptedPlayerPrefs.GetInt("deaths")));
        lbl_Rating.text = EncryptedPlayerPrefs.GetInt("rating").ToString();
        lbl_Kills.text = EncryptedPlayerPrefs.GetInt("kills").ToString();
        lbl_Deaths.text = EncryptedPlayerPrefs.GetInt("deaths").ToString();
        rating = EncryptedPlayerPrefs.GetInt("rating");
        // The bounds are tested in ascending order, so the first one the rating falls under picks
        // the title. 1580 fails < 1550 and passes < 1600, so it gets Specialist.
        if (rating < 1550)
            lbl_Ranking.text = "Private";
        else if (rating < 1600)
            lbl_Ranking.text = "Specialist";
        else if (rating < 1700)
            lbl_Ranking.text = "Corporal";
        else if (rating < 1800)
            lbl_Ranking.text = "Sergeant";
        else if (rating < 1900)
            lbl_Ranking.text = "Captain";
        else if (rating < 2200)
            lbl_Ranking.text = "Lieutenant General";
        else if (rating < 2500)
            lbl_Ranking.text = "General";
        else
            lbl_Ranking.text = "MVP";
        EncryptedPlayerPrefs.SetString("rank", lbl_Ranking.text);

        Application.targetFrameRate = 30;
        AudioListener.volume = 0.5f;
        // Keeps the menu alive through Application.LoadLevel, so OnLevelWasLoaded runs in the map
        // scene.
        DontDestroyOnLoad(gameObject);

		// A non-empty error at start sets loadingMap, so Update shows the menu screen and blanks
		// lbl_Error from the first frame.
		if (GameSettings.errorText != string.Empty)
			loadingMap = true;
		
		//Variables
		PhotonNetwork.PhotonServerSettings.PreferredRegion = selectedRegion;

		//UI Settings
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
		lbl_RoomName.text = "Enter Room Name";

		//Player Settings
		playerName = "Player " + Random.Range(11111, 99999).ToString();
		if (PlayerPrefs.HasKey(playerNamePrefsName))
        {
			playerName = PlayerPrefs.GetString(playerNamePrefsName);
        }
		else
		{
			// With no stored name, OnGUI shows the profile window, prefilled with the random name.
			currentWindow = CurrentWindow.Profile;
			tmpPlayerName = playerName;
		}
        lbl_PlayerName.text = playerName;

        

        //Create Room
        createGameMode = "FFA";
        createMaxPlayer = 8;
        createMapName = "Desert";
        //effects
        btn_Desert.defaultColor = Color.green;
        btn_8Player.defaultColor = Color.green;
        btn_DM.defaultColor = Color.green;


		// A missing or out-of-range stored index falls back to the middle entry. For example, a
		// stored 9 becomes 4.
		selectedPlayerLimit = PlayerPrefs.HasKey(playerLimitPrefsName) ? PlayerPrefs.GetInt(playerLimitPrefsName) : playerLimits.Length / 2;
		selectedPlayerLimit = selectedPlayerLimit > -1 && selectedPlayerLimit < playerLimits.Length ? selectedPlayerLimit : playerLimits.Length / 2;

		// The same fallback applies to game mode and map, with 0 as the default.
		selectedGameMode = PlayerPrefs.HasKey(gameModePrefsName) ? PlayerPrefs.GetInt(gameModePrefsName) : 0;
		selectedGameMode = selectedGameMode > -1 && selectedGameMode < gameModes.Length ? selectedGameMode : 0;
		
		selectedMap = PlayerPrefs.HasKey(selectedMapPrefsName) ? PlayerPrefs.GetInt(selectedMapPrefsName) : 0;
		selectedMap = selectedMap > -1 && selectedMap < availableMaps.Length ? selectedMap : 0;
        UM_AdManager.Init();
        // These run as coroutines on this behaviour. Any later StopAllCoroutines call also ends
        // them if they are still pending.
        StartCoroutine(RefreshRooms());
        StartCoroutine(getServerMessage());
        GoogleAnalytics.StartTracking();
	}
	
	void Update()
	{
		// While loading, an empty errorText means an attempt is in progress, so the connecting
		// screen covers the menu. A failure callback fills errorText, which brings the menu back.
		if (loadingMap)
        {
			if (GameSettings.errorText == string.Empty)
            {
                menuScreen.SetActive(false);
                menuErrorTextScreen.SetActive(true);
                lbl_Error.text = "Connecting, please wait...";
			}
			else
            {
                menuScreen.SetActive(true);
                menuErrorTextScreen.SetActive(false);
                lbl_Error.text = string.Empty;
            }
        }
        // Without a Photon connection, the join button is swapped for the no-internet one.
        // OnJoinedLobby swaps them back.
        if (PhotonNetwork.connected == false)
        {
            btn_JoinServer.SetActive(false);
            btn_NoInternet.SetActive(true);
        }
        
    }


    /// <summary>
    /// Puts the downloaded text into the server message label once the request finishes.
    /// </summary>
    IEnumerator getServerMessage()
    {     
       WWW www = new WWW("http://gamestudio.example//chaosstrike/servermessage.txt");
        yield return www;
        lbl_ServerMessage.text = www.text;
    }
    /*--------------------------------------------------------------NGUI-------------------------------------------*/
    public void act_BugReport()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.chaosstrike2");
    }
    /// <summary>
    /// Takes the name from the NGUI label's current text and stores it.
    /// </summary>
    public void ChangeName()
    {
        PlayerPrefs.SetString(playerNamePrefsName, lbl_PlayerName.text);
        playerName = PlayerPrefs.GetString(playerNamePrefsName);
    }
    public void act_JoinServer(int no)
    {
        // The interstitial ad is skipped only when the stored "menuReklam" value is exactly "0".
        if (EncryptedPlayerPrefs.GetString("menuReklam") != "0")
        {
            UM_AdManager.StartInterstitialAd();
            print("show ad");
        }
        
        // Opens both the OnGUI browser in list mode and the NGUI menu screen. A refresh is forced
        // only when no rooms are cached.
        currentWindow = CurrentWindow.PlayNow;
        createRoom = false;
        if (availableRooms.Length == 0)
        {
            // StopAllCoroutines ends every coroutine on this behaviour, including any refresh in
            // progress, so only one RefreshRooms runs at a time.
            StopAllCoroutines();
            StartCoroutine(RefreshRooms());
        }
        mainScreen.SetActive(false);
        menuScreen.SetActive(true);
    }

    /// <summary>
    /// Started after each JoinOrCreateRoom request. It reveals the restart button after 15 seconds
    /// unless a failure callback stops it first.
    /// </summary>
    IEnumerator resetAppTimer()
    {
        yield return new WaitForSeconds(15);
        btn_RestartApp.SetActive(true);
    }
    public void act_Facebook()
    {
        Application.OpenURL("https://www.facebook.com/groups/1000000000000000/");
    }
    public void act_Refreshing()
    {
        StopAllCoroutines();
        StartCoroutine(RefreshRooms());
    }
    public void act_CreateRoom()
    {
        createRoom = true;
        menuLobbyScreen.SetActive(false);
        menuCreateScreen.SetActive(true);
    }
    /// <summary>
    /// whichRoom indexes availableRooms; ShowRoomLists stores that index in each row. The casts
    /// expect the lobby properties JoinCreateRoom writes, and a missing KillLimit becomes -1.
    /// </summary>
    public void act_JoinRoom(int whichRoom)
    {
        print("buttonName: " + whichRoom);
        StartCoroutine(JoinCreateRoom(availableRooms[whichRoom].name, (string)availableRooms[whichRoom].customProperties["MapName"], availableRooms[whichRoom].maxPlayers, (string)availableRooms[whichRoom].customProperties["GameMode"], (float)availableRooms[whichRoom].customProperties["RoundDuration"], availableRooms[whichRoom].customProperties["KillLimit"] != null ? (int)availableRooms[whichRoom].customProperties["KillLimit"] : -1));
    }
    public void act_ReturnLobby()
    {
        menuLobbyScreen.SetActive(true);
        menuCreateScreen.SetActive(false);
    }
    public void act_CreateSelectMap(string i)
    {
        createMapName = i;
        print(createMapName);
        // Any map name other than "Desert" highlights the Forest button.
        if (i == "Desert")
        {
            btn_Forest.defaultColor = Color.white;
            btn_Desert.defaultColor = Color.green;
        }
        else
        {
            btn_Forest.defaultColor = Color.green;
            btn_Desert.defaultColor = Color.white;
        }
    }
    public void act_CreateMaxPlayer(int i)
    {
        createMaxPlayer = i;
        print(createMaxPlayer);
        // Values other than 4, 8, 12 and 16 are still stored but change no highlight.
        if (i == 4)
        {
            btn_4Player.defaultColor = Color.green;
            btn_8Player.defaultColor = Color.white;
            btn_12Player.defaultColor = Color.white;
            btn_16Player.defaultColor = Color.white;
        }
        else if (i == 8)
        {
            btn_4Player.defaultColor = Color.white;
            btn_8Player.defaultColor = Color.green;
            btn_12Player.defaultColor = Color.white;
            btn_16Player.defaultColor = Color.white;
        }
        else if (i == 12)
        {
            btn_4Player.defaultColor = Color.white;
            btn_8Player.defaultColor = Color.white;
            btn_12Player.defaultColor = Color.green;
            btn_16Player.defaultColor = Color.white;
        }
        else if (i == 16)
        {
            btn_4Player.defaultColor = Color.white;
            btn_8Player.defaultColor = Color.white;
            btn_12Player.defaultColor = Color.white;
            btn_16Player.defaultColor = Color.green;
        }
        
    }
    public void act_CreateGameMode(string i)
    {
        createGameMode = i;
        print(createGameMode);
        // A mode other than TDM or FFA is stored with the highlight left unchanged.
        if (i == "TDM")
        {
            btn_TDM.defaultColor = Color.green;
            btn_DM.defaultColor = Color.white;
        }
        else if (i == "FFA")
        {
            btn_TDM.defaultColor = Color.white;
            btn_DM.defaultColor = Color.green;
        }
        
    }

    public void act_CreateBattle()
    {
        // The placeholder text counts as empty. Otherwise the room is created with a fixed
        // duration of 600 and a kill limit of 50.
        if(lbl_RoomName.text == "Enter Room Name" || lbl_RoomName.text == string.Empty)
        {
            bg_RoomName.color = Color.red;
            lbl_RoomName.text = "Enter Room Name";
        }
        else
            StartCoroutine(JoinCreateRoom(lbl_RoomName.text, createMapName, createMaxPlayer, createGameMode, 600, 50));
    }
    /// <summary>
    /// Rebuilds the NGUI grid from availableRooms, fullest rooms first.
    /// </summary>
    void ShowRoomLists()
    {
        positiony = 0f;
        sira = 0;
        //grid
        NGUITools.DestroyChildren(roomItemGrid.transform);

        if (availableRooms.Length == 0)
        {
            print("no available");
        }
        else
        {
            // Scanning player counts from 20 down to 1 orders rows by fullness; rooms with 0 or
            // more than 20 players get no row. For example, counts [3, 7, 3] list indices 1, 0, 2.
            for (int k = 20; k > 0; k--)
            {
                for (int i = 0; i < availableRooms.Length; i++)
                {
                    if (availableRooms[i].playerCount == k)
                    {
                        GameObject room = NGUITools.AddChild(roomItemGrid, roomItemPrefab);
                        room.GetComponent<UIRect>().leftAnchor.target = roomItemScroll.transform;
                        room.GetComponent<UIRect>().rightAnchor.target = roomItemScroll.transform;
                        room.GetComponent<UIRect>().leftAnchor.absolute = 0;
                        room.GetComponent<UIRect>().rightAnchor.absolute = 0;
                        room.name = "_ValueJoinroomPrefab" + sira;

                        // The labels are taken by child order: name, map, mode, capacity, then a
                        // fifth whose parent carries the index. The prefab needs at least five
                        // UILabels in that order.
                        UILabel roomName = room.GetComponentsInChildren<UILabel>()[0];
                        roomName.text = availableRooms[i].name;

                        UILabel roomMap = room.GetComponentsInChildren<UILabel>()[1];
                        roomMap.text = (string)availableRooms[i].customProperties["MapName"];

                        UILabel roomType = room.GetComponentsInChildren<UILabel>()[2];
                        roomType.text = (string)availableRooms[i].customProperties["GameMode"];

                        UILabel roomCapacity = room.GetComponentsInChildren<UILabel>()[3];
                        roomCapacity.text = availableRooms[i].playerCount.ToString() + " / " + availableRooms[i].maxPlayers.ToString();

                        UILabel lastRoomText = room.GetComponentsInChildren<UILabel>()[4];
                        // The parent's name carries the index into availableRooms, which
                        // act_JoinRoom takes, because the rows are reordered above.
                        lastRoomText.transform.parent.name = i.ToString();

                        // Rows start at y = 0, then go to -80, -160 and so on.
                        room.transform.localScale = new Vector3(1, 1, 1);
                        room.transform.localPosition = new Vector3(0f, positiony, 0f);
                        ++sira;
                        positiony -= 80f;
                    }
                }
            }
        }
        
    }
    /*---------------------------------------------------------------------------------------------------*/

	void OnGUI()
	{
		// The profile window is 300x200 and the browser is 750x500, each centred on screen.
		if (currentWindow == CurrentWindow.Profile)
			GUI.Window(0, new Rect(Screen.width / 2 - 150, Screen.height / 2 - 100, 300, 200), ProfileWindow, string.Empty);
		if (currentWindow == CurrentWindow.PlayNow)
			GUI.Window(1, new Rect(Screen.width / 2 - browseWindowSize.x / 2, Screen.height / 2 - browseWindowSize.y / 2, browseWindowSize.x, browseWindowSize.y), BrowseRoomsWindow, string.Empty);
	}
	
	void ProfileWindow(int windowID)
	{
		GUI.Label(new Rect(15, 0, 300, 35), "User Profile");
		GUI.Label(new Rect(15, 40, 300, 30), "Player Name");
		tmpPlayerName = GUI.TextField(new Rect(15, 70, 270, 25), tmpPlayerName, 19);
	
		// Spaces are stripped only for this check, so Save needs at least one non-space character;
		// the saved name keeps its spaces. The field allows 19 characters.
		string oriName = tmpPlayerName.ToLower().Replace(" ", string.Empty);		
		GUI.enabled = oriName.Length > 0;
		if (GUI.Button(new Rect(160, 160, 125, 25), "Save"))
		{
			playerName = tmpPlayerName;
			PlayerPrefs.SetString(playerNamePrefsName, playerName);
			currentWindow = CurrentWindow.Main;
		}
		GUI.enabled = true;
	}
	
	void BrowseRoomsWindow(int windowID)
	{		
		if (!createRoom)
		{			
			//Options
			if (refreshingRooms)
				GUI.enabled = false;
			else
				GUI.enabled = true;
						
			if (GUI.Button(new Rect(browseWindowSize.x - 360, browseWindowSize.y - 40, 165, 25), "Create New Room"))
				createRoom = true;
            if (GUI.Button(new Rect(browseWindowSize.x - 180, browseWindowSize.y - 40, 75, 25), "Refresh"))
            {
                StopAllCoroutines();
                StartCoroutine(RefreshRooms());
            }


            // Connect stays disabled until a row is clicked and no refresh is running.
            if (refreshingRooms || selectedRoom == -1)
				GUI.enabled = false;
			else
				GUI.enabled = true;
			if (GUI.Button(new Rect(browseWindowSize.x - 90, browseWindowSize.y - 40, 75, 25), "Connect"))
			{
				// Uses the same property casts and KillLimit fallback as act_JoinRoom.
				StartCoroutine(JoinCreateRoom(availableRooms[selectedRoom].name,
											(string)availableRooms[selectedRoom].customProperties["MapName"],
											availableRooms[selectedRoom].maxPlayers,
											(string)availableRooms[selectedRoom].customProperties["GameMode"],
											(float)availableRooms[selectedRoom].customProperties["RoundDuration"],
											availableRooms[selectedRoom].customProperties["KillLimit"] != null ? (int)availableRooms[selectedRoom].customProperties["KillLimit"] : -1));
			}
			GUI.enabled = true;
			
			//Rooms
			GUILayout.Space(50f);
			roomBrowserScroll = GUILayout.BeginScrollView(roomBrowserScroll, true, true, GUILayout.Height(browseWindowSize.y - 115));					
			if (!refreshingRooms)
			{
				if (availableRooms.Length == 0)
				{
					GUILayout.Space(15);
					GUILayout.BeginHorizontal();
					GUILayout.Space(15);
					GUILayout.Label("No rooms created at the moment, be first one to create", GUILayout.Width(browseWindowSize.x - 50));
					GUILayout.EndHorizontal();
				}
				else
				{
					// Rows are dim unless hovered, and selected rows get yellow text. The ping
					// column shows one value from the last refresh, not a per-room ping.
					for (int i = 0; i < availableRooms.Length; i++)
					{
						//Highlight background when hovering onto a room field
						if (roomFieldCurrentlyHovering != i)
							GUI.color = new Color(1, 1, 1, 0.35f);
						else
							GUI.color = Color.white;
						
						GUILayout.BeginHorizontal("box");
							GUI.color = selectedRoom == i ? Color.yellow : Color.white; //Highlight font if selected
							GUILayout.Label(availableRooms[i].name, GUILayout.Width(260), GUILayout.Height(20));
							GUILayout.Space(18);
							GUILayout.Label((string)availableRooms[i].customProperties["GameMode"], GUILayout.Width(90), GUILayout.Height(20));
							GUILayout.Space(18);
							GUILayout.Label(availableRooms[i].playerCount.ToString() + " / " + availableRooms[i].maxPlayers.ToString(), GUILayout.Width(90), GUILayout.Height(20));
							GUILayout.Space(18);
							GUILayout.Label((string)availableRooms[i].customProperties["MapName"], GUILayout.Width(90), GUILayout.Height(20));
							GUILayout.Space(18);
							GUILayout.Label(currentPing.ToString(), GUILayout.Width(90), GUILayout.Height(20));						
						GUILayout.EndHorizontal();
						// GetLastRect returns the row just laid out, so hover and click selection
						// are tested against that row's rectangle.
						if (GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition))
						{
							roomFieldCurrentlyHovering = i;
							if (Input.GetMouseButtonDown(0))
								selectedRoom = i;
						}
					}
					// An empty stretch after the rows. Hovering over it clears the hover
					// highlight.
					GUILayout.BeginVertical();
					GUILayout.FlexibleSpace();
					GUILayout.EndVertical();
					if (GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition))
						roomFieldCurrentlyHovering = -1;
				}
			}
			GUILayout.EndScrollView();
			// The list spans y = 60 to 60 + 385 = 445 in the window; a pointer outside that band
			// clears the hover.
			if (Event.current.mousePosition.y < 60 || Event.current.mousePosition.y > 60 + (browseWindowSize.y - 115))
				roomFieldCurrentlyHovering = -1;
		}
		else
		{		
			GUI.Label(new Rect(15, 40, 300, 30), "Room Name");
			// The room name is limited to 55 characters.
			roomName = GUI.TextField(new Rect(15, 70, (int)(browseWindowSize.x * 0.75f), 25), roomName, 55);
			
			GUI.Label(new Rect(15, 100, 300, 30), "Player Limit");
			// Each arrow is disabled at its end of the list, which keeps the index in range for
			// the lookups beside it.
			GUI.enabled = selectedPlayerLimit > 0;
			if (GUI.Button(new Rect(15, 130, 25, 25), "<"))
				selectedPlayerLimit--;
			GUI.enabled = true;
			GUI.Label(new Rect(45, 130, 75, 25), playerLimits[selectedPlayerLimit].ToString(), GameSettings.createRoomOptionsStyle);
			GUI.enabled = selectedPlayerLimit < playerLimits.Length - 1;
			if (GUI.Button(new Rect(125, 130, 25, 25), ">"))
				selectedPlayerLimit++;
			GUI.enabled = true;
			
			
			GUI.Label(new Rect(15, 160, 300, 30), "Game Mode");
			GUI.enabled = selectedGameMode > 0;
			if (GUI.Button(new Rect(15, 190, 25, 25), "<"))
				selectedGameMode--;
			GUI.enabled = true;
			GUI.Label(new Rect(45, 190, 75, 25), gameModes[selectedGameMode], GameSettings.createRoomOptionsStyle);
			GUI.enabled = selectedGameMode < gameModes.Length - 1;
			if (GUI.Button(new Rect(125, 190, 25, 25), ">"))
				selectedGameMode++;
			
			// The kill limit is shown only for FFA. Other modes pass -1, so no KillLimit property
			// is written.
			if (gameModes[selectedGameMode] == "FFA")
			{
				GUI.enabled = true;
				GUI.Label(new Rect(185, 160, 300, 30), "Kill Limit");
				GUI.enabled = selectedKillLimit > 0;
				if (GUI.Button(new Rect(185, 190, 25, 25), "<"))
					selectedKillLimit--;
				GUI.enabled = true;
				GUI.Label(new Rect(210, 190, 75, 25), killLimits[selectedKillLimit].ToString(), GameSettings.createRoomOptionsStyle);
				GUI.enabled = selectedKillLimit < killLimits.Length - 1;
				if (GUI.Button(new Rect(290, 190, 25, 25), ">"))
					selectedKillLimit++;
			}
			
			GUI.enabled = true;
			GUI.Label(new Rect(15, 220, 300, 30), "Game Map");
			GUI.enabled = selectedMap > 0;
			if (GUI.Button(new Rect(15, 250, 25, 25), "<"))
				selectedMap--;
			GUI.enabled = true;
			GUI.Label(new Rect(45, 250, 240, 30), availableMaps[selectedMap].mapName, GameSettings.createRoomOptionsStyle);    // basligi
			GUI.enabled = selectedMap < availableMaps.Length - 1;
			if (GUI.Button(new Rect(290, 250, 25, 25), ">"))
				selectedMap++;
			GUI.enabled = true;
			GUI.DrawTexture(new Rect(15, 285, 300, 150), availableMaps[selectedMap].mapPreview ? availableMaps[selectedMap].mapPreview : defaultMapPreview); // preview				

			// The index choices are saved only when Create is pressed. Cancelling with Back keeps
			// the earlier stored values.
			if (GUI.Button(new Rect(browseWindowSize.x - 90, browseWindowSize.y - 40, 75, 25), "Create"))
			{
				StartCoroutine(JoinCreateRoom(roomName, availableMaps[selectedMap].mapName, playerLimits[selectedPlayerLimit], gameModes[selectedGameMode], roundDurations[selectedGameMode], gameModes[selectedGameMode] == "FFA" ? killLimits[selectedKillLimit] : -1));
				PlayerPrefs.SetInt(playerLimitPrefsName, selectedPlayerLimit);
				PlayerPrefs.SetInt(gameModePrefsName, selectedGameMode);
				PlayerPrefs.SetInt(selectedMapPrefsName, selectedMap);
			}
			if (GUI.Button(new Rect(15, browseWindowSize.y - 40, 75, 25), "Back"))
				createRoom = false;
		}
		
		if (refreshingRooms)
			GUI.Box(new Rect(browseWindowSize.x / 2 - 75, browseWindowSize.y / 2 - 30, 150, 30), "Refreshing...");
	}
	
	/// <summary>
	/// Forces a fresh connection: it disconnects, checking once per frame until disconnected,
	/// reconnects, waits 0.75 s, then reads the ping and the room list Photon holds and rebuilds
	/// the NGUI grid.
	/// </summary>
	IEnumerator RefreshRooms()
	{
		refreshingRooms = true;
		selectedRoom = -1;
		while (PhotonNetwork.connected)
		{
			PhotonNetwork.Disconnect();
			yield return null;
		}
		while (PhotonNetwork.connected == false)
		{
			// Connecting is requested only when no connection is starting, ending or already up,
			// so waiting frames do not send duplicate requests.
			if (PhotonNetwork.connectionState != ConnectionState.InitializingApplication && PhotonNetwork.connectionState != ConnectionState.Connecting && PhotonNetwork.connectionState != ConnectionState.Disconnecting && PhotonNetwork.connectionState != ConnectionState.Connected)
				PhotonNetwork.ConnectUsingSettings(networkVersion);
			yield return null;
		}
		
		yield return new WaitForSeconds(0.75f);
		
		currentPing = PhotonNetwork.GetPing();
		availableRooms = PhotonNetwork.GetRoomList();
        ShowRoomLists();
		//Finished refreshing
		refreshingRooms = false;
	}
	
	IEnumerator JoinCreateRoom(string newRoomName, string newMapName, int newMaxPlayers, string newGameMode, float roundDuration, int newKillLimit)
	{
		// Sets the flag Update reads, so the connecting screen shows until a callback writes an
		// error.
		loadingMap = true;
		// An error left from an earlier attempt would show the menu instead of the connecting screen.
		GameSettings.errorText = string.Empty;
		
		print("Begin joining/creating new room");
		while (PhotonNetwork.connected == false)
		{
			if (PhotonNetwork.connectionState != ConnectionState.InitializingApplication && PhotonNetwork.connectionState != ConnectionState.Connecting && PhotonNetwork.connectionState != ConnectionState.Disconnecting && PhotonNetwork.connectionState != ConnectionState.Connected)
				PhotonNetwork.ConnectUsingSettings(networkVersion);
			yield return null;
		}
		
		yield return new WaitForSeconds(0.5f);
		
		// Set before joining, so the name is in place when the room is entered.
		PhotonNetwork.playerName = playerName;
		if (PhotonNetwork.connected == true)
		{
			// MapName, GameMode and RoundDuration are always written. KillLimit is written only
			// when positive, which is why readers check it for null.
			ExitGames.Client.Photon.Hashtable roomProperties = new ExitGames.Client.Photon.Hashtable();
			roomProperties["MapName"] = newMapName;
			roomProperties["GameMode"] = newGameMode;
			roomProperties["RoundDuration"] = roundDuration;
			if (newKillLimit > 0)
				roomProperties["KillLimit"] = newKillLimit;
			
			// Listing properties for the lobby makes them readable from RoomInfo in other clients'
			// room lists. A kill limit of -1 gives 3 names; a limit of 50 gives 4.
			string[] exposedProps = new string[newKillLimit > 0 ? 4 : 3];
			exposedProps[0] = "MapName";
			exposedProps[1] = "GameMode";
			exposedProps[2] = "RoundDuration";
			if (newKillLimit > 0)
				exposedProps[3] = "KillLimit";
			RoomOptions roomOptions = new RoomOptions();
			roomOptions.cleanupCacheOnLeave = true;
			roomOptions.isOpen = true;
			roomOptions.isVisible = true;
			// The byte cast keeps only the low 8 bits, so player counts above 255 would wrap.
			roomOptions.maxPlayers = (byte)newMaxPlayers;
			roomOptions.customRoomProperties = roomProperties;
			roomOptions.customRoomPropertiesForLobby = exposedProps;
			
			// Joins the room if the name exists, otherwise creates it with these options.
			PhotonNetwork.JoinOrCreateRoom(newRoomName, roomOptions, null);
            StartCoroutine(resetAppTimer());
        }
        else
        {
                GameSettings.errorText = "Unable to connect to Photon Server, please try again";
            yield return null;
        }
	}
	
	void OnJoinedRoom()
	{
        
		print("Done joining/creating new room");
		// Stops Photon dispatching incoming messages so none are handled during the level load.
		PhotonNetwork.isMessageQueueRunning = false;
		// Loads the scene named by the room's MapName, whether this client created the room or
		// joined it.
		Application.LoadLevel((string)PhotonNetwork.room.customProperties["MapName"]);      // no harita yüklendiğini sunar
	}
	
	void OnPhotonCreateGameFailed()
	{
		// The error makes Update show the menu again. StopAllCoroutines ends the pending join, the
		// restart timer and any refresh.
		GameSettings.errorText = "Unable to create / join new room, please try again";
		StopAllCoroutines();
	}

	void OnPhotonJoinRoomFailed()
	{
		GameSettings.errorText = "Unable to create / join new room, please try again";
		StopAllCoroutines();
	}

	void OnFailedToConnectToPhoton()
	{
        print("failed connect photon");
		// Also ends any refresh waiting in its connect loop, so refreshingRooms stays as it was.
		GameSettings.errorText = "Connection problem, pelase try again";
		StopAllCoroutines();
	}
	
	void OnLevelWasLoaded(int index)
	{
		// Runs in any scene except index 0 and "_MaintMenu". It expects a "_ReferencePoints"
		// object with WelcomeCamera, BuySpots, Ladders and SpawnPoints children.
		if (index > 0 && Application.loadedLevelName != "_MaintMenu")
        {
			Transform refPoints = GameObject.Find("_ReferencePoints").transform;
			Transform welcomeCamera = refPoints.Find("WelcomeCamera");
			// The room controller spawns at the WelcomeCamera pose, and every buy spot gets a
			// reference to it.
			GameObject roomController = Instantiate(roomControllerPrefab, welcomeCamera.position, welcomeCamera.rotation) as GameObject;
			RoomController rc = roomController.GetComponent<RoomController>();
	
			Transform buySpots = refPoints.Find("BuySpots");
			foreach (Transform buySpot in buySpots)
			{
				GameObject bsp = Instantiate(buySpotPrefab, buySpot.position, buySpot.rotation) as GameObject;
				AmmoSpot buySpotP = bsp.GetComponent<AmmoSpot>();
				buySpotP.rc = rc;
				buySpotP.thisT = bsp.transform;
			}
					
			Transform ladders = refPoints.Find("Ladders");
			foreach (Transform ladder in ladders)
				ladder.gameObject.AddComponent<LadderScript>();		
			
			Transform spawnPoints = refPoints.Find("SpawnPoints");
			foreach (Transform spawnPoint in spawnPoints)
            {
				// Spawn points are sorted into teams by name prefix; a name with neither prefix is
				// ignored.
				if (spawnPoint.name.StartsWith("TeamASpawn"))
					rc.teamASpawnPoints.Add(spawnPoint);
				if (spawnPoint.name.StartsWith("TeamBSpawn"))
					rc.teamBSpawnPoints.Add(spawnPoint);			
			}
					
			// The menu object is no longer needed once the map is set up.
			Destroy(gameObject);
		}
	}

    void OnJoinedLobby()
    {
        // The counts come from the lobby's statistics when the lobby is joined. Joining also
        // re-enables the join button.
        lbl_OnlinePlayers.text = PhotonNetwork.countOfPlayers.ToString();
        lbl_TotalRooms.text = PhotonNetwork.countOfRooms.ToString();
        lbl_TotalPlayersRoom.text = PhotonNetwork.countOfPlayersInRooms.ToString();
        btn_JoinServer.SetActive(true);
        btn_NoInternet.SetActive(false);
    }
}
