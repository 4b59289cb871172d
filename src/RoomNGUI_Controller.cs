/*
 * Drives the NGUI in-room interface for a Photon match and reads its state from RoomController rc
 * every frame. Once rc is assigned, Update does a one-time setup: it picks the TDM or FFA panels,
 * links the chat and buy menu, and shows the pause screen. After that it refreshes the HUD labels
 * and the action-report list every frame. Button handlers switch among the pause, armory and
 * gameplay screens, send team choices to rc.PrepareRespawn and buy weapons through BuyWeapon,
 * which uses the bm taken from rc during setup. ShowTeams rebuilds the scoreboard rows, and
 * reklamBas counts calls to load and show interstitial ads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RoomNGUI_Controller : MonoBehaviour
{
    [Header("NGUI Mode Screen")]
    public GameObject pauseScreen;
    public GameObject armoryScreen;
    public GameObject gamePlayScreen;
    public GameObject menu_tdm;
    public GameObject menu_ffa;
    public GameObject scroll_tdm;
    public GameObject scroll_ffa;
    public GameObject board_TDM;
    public GameObject board_DM;

    [Header("NGUI Labels")]
    public UILabel lbl_RoomDetails;
    public UILabel lbl_DeltaTeam;
    public UILabel lbl_BravoTeam;
    public UILabel lbl_DeathmatchText;
    public UILabel lbl_Time;
    public UILabel lbl_Money;
    public UILabel lbl_Health;
    public UILabel lbl_Ammo;
    public UILabel lbl_hint_Armory;
    public UILabel lbl_hint_Respawn;
    public UILabel lbl_SwatPoint;
    public UILabel lbl_ChaosPoint;
    public UILabel lbl_Rating;
    public UILabel lbl_armoryMoney;

    [Header("NGUI Scroll Items")]
    public GameObject delta_scroll;
    public GameObject bravo_scroll;
    public GameObject dm_scroll;
    public GameObject delta_grid;
    public GameObject bravo_grid;
    public GameObject dm_grid;
    public GameObject delta_scroll_player;
    public GameObject bravo_scroll_player;
    public GameObject dm_scroll_player;


    [Header("NGUI Scroll Items")]
    public GameObject btnArmory;

    [Header("Armory Tabs")]
    public GameObject primary_Screen;
    public GameObject secondary_Screen;
    public GameObject special_Screen;

    [Header("Report Screen")]
    public GameObject report_scroll;
    public GameObject report_grid;
    public GameObject report_prefab;

    public GameObject sniperScope;

    /// <summary>
    /// Row counter and vertical offset used while DisplayTeamPlayers builds rows; both are reset at
    /// the start of each call.
    /// </summary>
    int sira;
    float yPos;

    /// <summary>
    /// Guards the automatic ShowTeams start in Update. Update sets it and nothing in this class
    /// clears it, so that start happens once.
    /// </summary>
    bool isRefreshing;
    
    /// <summary>
    /// The per-frame HUD block runs only once this is true, beginning in the same frame as the
    /// setup that sets it.
    /// </summary>
    public bool isSetted;

    public bool isMobile;

    public RoomController rc;
    private MultiplayerChat mc;
    private BuyMenu bm;

    public GameObject joystick;

    /// <summary>
    /// Position within reklamBas's three-call cycle.
    /// </summary>
    int reklamSayac = 0;

    bool isAd = false;

    

    void Start()
    {
        mc = this.GetComponent<MultiplayerChat>();

        // Installs the five key strings that EncryptedPlayerPrefs needs before Update reads kills
        // and deaths through it; VersionControl.Start fills the same array.
        EncryptedPlayerPrefs.keys = new string[5];
        EncryptedPlayerPrefs.keys[0] = "PREFS_KEY_PLACEHOLDER_0";
        EncryptedPlayerPrefs.keys[1] = "PREFS_KEY_PLACEHOLDER_1";
        EncryptedPlayerPrefs.keys[2] = "PREFS_KEY_PLACEHOLDER_2";
        EncryptedPlayerPrefs.keys[3] = "PREFS_KEY_PLACEHOLDER_3";
        EncryptedPlayerPrefs.keys[4] = "PREFS_KEY_PLACEHOLDER_4";

        // On iPad models the gameplay screen is moved to y = 140, keeping its x and z.
        if (SystemInfo.deviceModel.Contains("iPad"))
        {
            Vector3 temp = gamePlayScreen.transform.localPosition;
            temp.y = 140f;

            gamePlayScreen.transform.localPosition = temp;
        }

        // The ad manager is initialised before the interstitial is started.
        UM_AdManager.Init();

        UM_AdManager.StartInterstitialAd();


    }

    /// <summary>
    /// Works in cycles of three calls. The first call loads an interstitial, the second does
    /// nothing, and the third shows it after a two-second wait and resets the count to 0, so calls
    /// 4 to 6 repeat the pattern.
    /// </summary>
    public void reklamBas()
    {
        reklamSayac += 1;

        if (reklamSayac == 1)
        {
            UM_AdManager.LoadInterstitialAd();
        }
        if (reklamSayac == 3)
        {
            StartCoroutine(reklamIcinBekle());
            reklamSayac = 0;
        }
    }


    IEnumerator isAdClose()
    {
        isAd = true;
        yield return new WaitForSeconds(10f);
        isAd = false;
    }

    IEnumerator reklamIcinBekle()
    {
        yield return new WaitForSeconds(2);
        UM_AdManager.ShowInterstitialAd();
    }

    #region NGUI Button Listeners

    /// <summary>
    /// Returns to gameplay from the pause or armory screen. The joystick is hidden whenever pause
    /// or armory opens, so on mobile it is shown again here.
    /// </summary>
    public void act_CloseBoard()
    {
        pauseScreen.SetActive(false);
        gamePlayScreen.SetActive(true);
        armoryScreen.SetActive(false);

        if (isMobile)
            joystick.gameObject.SetActive(true);
    }

    /// <summary>
    /// Delta is team 1. The armory button becomes available once a team is chosen.
    /// </summary>
    public void act_DeltaJoin()
    {
        rc.PrepareRespawn(1, true);

        pauseScreen.SetActive(false);
        btnArmory.SetActive(true);
        if (isMobile)
            joystick.gameObject.SetActive(true);
    }

    public void act_BravoJoin()
    {
        rc.PrepareRespawn(2, true);

        pauseScreen.SetActive(false);
        btnArmory.SetActive(true);
        if (isMobile)
            joystick.gameObject.SetActive(true);
    }

    /// <summary>
    /// Deathmatch joins pass team 1, the same value as Delta.
    /// </summary>
    public void act_DeathmatcjJoin()
    {
        rc.PrepareRespawn(1, true);

        pauseScreen.SetActive(false);
        btnArmory.SetActive(true);
        if (isMobile)
            joystick.gameObject.SetActive(true);
    }

    public void act_Refresh()
    {
        StartCoroutine(ShowTeams());
    }

    public void act_LeaveRoom()
    {
        // Marks the leave on rc before calling PhotonNetwork.LeaveRoom.
        rc.leavingRoom = true;
        pauseScreen.SetActive(false);
        PhotonNetwork.LeaveRoom();
    }

    public void act_GamePlay_Pause()
    {
        pauseScreen.SetActive(true);
        gamePlayScreen.SetActive(false);
        armoryScreen.SetActive(false);

        // The player list is rebuilt 0.1 seconds after the pause screen opens, not within this
        // call.
        StartCoroutine(triggerRefreshPlayerList());

        if (isMobile)
            joystick.gameObject.SetActive(false);
    }

    IEnumerator triggerRefreshPlayerList()
    {
        yield return new WaitForSeconds(0.1f);
        StartCoroutine(ShowTeams());
    }

    public void act_GamePlay_Armory()
    {
        armoryScreen.SetActive(true);
        pauseScreen.SetActive(false);
        gamePlayScreen.SetActive(false);

        if (isMobile)
            joystick.gameObject.SetActive(false);
    }

    public void act_Armory_Close()
    {
        armoryScreen.SetActive(false);
        pauseScreen.SetActive(false);
        gamePlayScreen.SetActive(true);

        if (isMobile)
            joystick.gameObject.SetActive(true);
    }

    public void act_Armory_Primary()
    {
        primary_Screen.SetActive(true);
        secondary_Screen.SetActive(false);
        special_Screen.SetActive(false);
    }

    public void act_Armory_Secondary()
    {
        primary_Screen.SetActive(false);
        secondary_Screen.SetActive(true);
        special_Screen.SetActive(false);
    }

    public void act_Armory_Special()
    {
        primary_Screen.SetActive(false);
        secondary_Screen.SetActive(false);
        special_Screen.SetActive(true);
    }

    #endregion

    #region Buy Weapon

    /// <summary>
    /// Each buy button passes a weapon list, a slot type (1 primary, 2 secondary, 3 special) and an
    /// index into that list. bm is null until Update's setup has run.
    /// </summary>
    public void act_Primary_UMP40()
    {
        BuyWeapon(bm.primaryWeaponsTmp, 1, 0);
    }

    public void act_Primary_REMINGTON870()
    {
        print("remington");
        BuyWeapon(bm.primaryWeaponsTmp, 1, 1);
    }

    public void act_Primary_AWP05()
    {
        BuyWeapon(bm.primaryWeaponsTmp, 1, 2);
    }

    public void act_Secondary_USP()
    {
        BuyWeapon(bm.secondaryWeaponsTmp, 2, 0);
    }

    public void act_Special_KNIFE()
    {
        BuyWeapon(bm.specialWeaponsTmp, 3, 0);
    }

    

    

    /// <summary>
    /// Buys only when rc.GetCash() is at least the price, computed as GameSettings.cnst minus the
    /// weapon's stored price value; otherwise nothing happens and the armory stays open. On success
    /// it records the slot selection in bm, calls rc.SubstractCash with the slot type, applies the
    /// weapon at once if our player exists, and closes the armory.
    /// </summary>
    private void BuyWeapon(List<PlayerWeapons.WeaponSet> weaponList, int weaponType, int weaponIndex)
    {
        print(weaponList[weaponIndex].weaponCost);

        if (rc.GetCash() >= GameSettings.cnst - weaponList[weaponIndex].obfuscatedPrice)
        {
            if (weaponType == 1)
            {
                bm.selectedPrimary = weaponIndex;
                rc.SubstractCash(1);
            }

            if (weaponType == 2)
            {
                bm.selectedSecondary = weaponIndex;
                rc.SubstractCash(2);
            }

            if (weaponType == 3)
            {
                bm.selectedSpecial = weaponIndex;
                rc.SubstractCash(3);
            }

            // Without a spawned player the selection is only stored in bm and is not applied.
            if (rc.ourPlayer)
            {
                bm.lastSelectedWeapon = weaponType;
                bm.InvokeApplyWeapon();
            }

            act_Armory_Close();
        }
    }

    
    #endregion

    /// <summary>
    /// The zero-second wait defers the rebuild to a later frame. TDM fills the Delta and Bravo
    /// lists from teamAPlayers and teamBPlayers, and FFA puts teamAPlayers into the single
    /// deathmatch list. Any other mode leaves the lists unchanged.
    /// </summary>
    public IEnumerator ShowTeams()
    {
        yield return new WaitForSeconds(0f);

        if (rc.currentGameMode == "TDM")
        {
            print("oyun tdm");
            DisplayTeamPlayers(rc.teamAPlayers, delta_grid, delta_scroll,delta_scroll_player);
            DisplayTeamPlayers(rc.teamBPlayers, bravo_grid, bravo_scroll, bravo_scroll_player);
        }

        if (rc.currentGameMode == "FFA")
        {
            print("oyun dm");
            DisplayTeamPlayers(rc.teamAPlayers, dm_grid, dm_scroll, dm_scroll_player);
        }
    }

    
    void Update()
    {
        // Nothing in Update runs, not even the Tab shortcut, until rc has been assigned.
        if (rc == null)
            return;

        // One-time setup; any mode other than TDM gets the FFA menus and board. It also links chat
        // and rc both ways, takes bm from rc, enables chat and opens the pause screen so the
        // player picks a team first.
        if(isSetted == false)
        {
            if (rc.currentGameMode == "TDM")
            {
                menu_ffa.SetActive(false);
                scroll_ffa.SetActive(false);
                menu_tdm.SetActive(true);
                scroll_tdm.SetActive(true);

                board_TDM.SetActive(true);
                board_DM.SetActive(false);
            }
            else
            {
                menu_ffa.SetActive(true);
                scroll_ffa.SetActive(true);
                menu_tdm.SetActive(false);
                scroll_tdm.SetActive(false);

                board_TDM.SetActive(false);
                board_DM.SetActive(true);
            }

            lbl_RoomDetails.text = "Room Name: " + PhotonNetwork.room.name + "       Total Players: " + PhotonNetwork.room.playerCount;
            mc.rc = rc;
            rc.mc = mc;
            bm = rc.bm;
            mc.enabled = true;
            pauseScreen.SetActive(true);
            isSetted = true;
        }
        

        if (isSetted)
        {
            int deaths = EncryptedPlayerPrefs.GetInt("deaths");
            int kills = EncryptedPlayerPrefs.GetInt("kills");

            // Rating starts at 1500, rises by one per kill and falls by one per death; for example
            // 12 kills and 5 deaths show 1507.
            lbl_Rating.text = (1500 + kills - deaths).ToString();

            print(kills + " " + deaths);

            lbl_Time.text = rc.roundTimeString;
            // Both money labels show GameSettings.cnst minus rc.totalCash, the same subtraction
            // BuyWeapon uses for prices.
            lbl_Money.text = (GameSettings.cnst - rc.totalCash).ToString();
            lbl_armoryMoney.text = (GameSettings.cnst - rc.totalCash).ToString();
            lbl_Health.text = rc.currentHP.ToString();

            if (rc.currentGameMode == "TDM")
            {
                lbl_SwatPoint.text = rc.teamAScore.ToString();
                lbl_ChaosPoint.text = rc.teamBScore.ToString();
            }

            // Ammo is updated only while our player is alive and has a selected weapon; otherwise
            // the label keeps its last text.
            if (rc.ourPlayer && !rc.ourPlayer.playerKilled)
            {
                if (rc.ourPlayer.playerWeapons.currentSelectedWeapon)
                {
                    lbl_Ammo.text = rc.ourPlayer.playerWeapons.currentSelectedWeapon.wSettings.bulletsPerClip.ToString() + " / " + rc.ourPlayer.playerWeapons.currentSelectedWeapon.wSettings.reserveBullets.ToString();
                }
            }

            // The armory hint appears only on the gameplay screen, and only when no player exists
            // or purchase time remains. The seconds suffix needs both a player and time left, so
            // before spawning the hint shows no countdown.
            if (!rc.ourPlayer || rc.timeToPurchase > 0)
            {
                if (gamePlayScreen.activeSelf)
                {
                    string str = "Tap ARMORY to open buy menu";

                    str += (rc.timeToPurchase > 0 && rc.ourPlayer) ? " - " + rc.timeToPurchase.ToString() + " seconds left" : string.Empty;

                    lbl_hint_Armory.text = str;
                }
                else
                {
                    lbl_hint_Armory.text = string.Empty;
                }
            }
            else
            {
                lbl_hint_Armory.text = string.Empty;
            }

            // Any value above -1 counts as a pending respawn, so 0 still shows "You will respawn
            // in: 0 seconds".
            if (rc.currentRespawnTime > -1)
            {
                lbl_hint_Respawn.text = "You will respawn in: " + rc.currentRespawnTime.ToString() + " seconds";
            }
            else
            {
                lbl_hint_Respawn.text = string.Empty;
            }

            // The report list is destroyed and rebuilt every frame from rc.actionReports.
            DisplayActionReports(report_grid, report_scroll, report_prefab);
        }

        // Starts the one automatic ShowTeams; later rebuilds come from Tab, pause and the refresh
        // button.
        if (!isRefreshing)
        {
            isRefreshing = true;
            StartCoroutine(ShowTeams());
        }

        // Show nGUI pause screen with TAB
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            pauseScreen.SetActive(true);
            gamePlayScreen.SetActive(false);
            armoryScreen.SetActive(false);

            StartCoroutine(ShowTeams());
        }
    }

    

    /// <summary>
    /// Clears the grid and adds one row per player, anchored to the scroll's left and right edges
    /// with no offset. The first four UILabels of each row get the player's name and the Kills,
    /// Deaths and Ping custom properties, so every player must have those keys. Rows step down 50
    /// units from y = -40, giving -40, -90 and -140 for three players.
    /// </summary>
    void DisplayTeamPlayers(List<PhotonPlayer> teamTmp, GameObject grid, GameObject scroll, GameObject scrollPlayer)
    {
        yPos = -40f;

        sira = 0;

        NGUITools.DestroyChildren(grid.transform);
        if (teamTmp.Count == 0)
        {
            print("boş takım");
        }
        else
        {
            print("takım boş değil");
            for (int i = 0; i < teamTmp.Count; i++)
            {
                GameObject go = NGUITools.AddChild(grid, scrollPlayer);

                go.GetComponent<UIRect>().leftAnchor.target = scroll.transform;
                go.GetComponent<UIRect>().rightAnchor.target = scroll.transform;

                go.GetComponent<UIRect>().leftAnchor.absolute = 0;
                go.GetComponent<UIRect>().rightAnchor.absolute = 0;

                go.name = "_PlayerPrefab" + sira;

                UILabel lblPName = go.GetComponentsInChildren<UILabel>()[0];
                lblPName.text = teamTmp[i].name;

                UILabel lblKill = go.GetComponentsInChildren<UILabel>()[1];
                lblKill.text = teamTmp[i].customProperties["Kills"].ToString();

                UILabel lblDeath = go.GetComponentsInChildren<UILabel>()[2];
                lblDeath.text = teamTmp[i].customProperties["Deaths"].ToString();

                UILabel lblPing = go.GetComponentsInChildren<UILabel>()[3];
                lblPing.text = teamTmp[i].customProperties["Ping"].ToString();

                go.transform.localScale = new Vector3(1, 1, 1);

                go.transform.localPosition = new Vector3(0, yPos, 0);

                sira += 1;
                yPos += -50f;
            }
        }
    }

    /// <summary>
    /// Reports are placed 30 units apart starting at y = 60 (index 0 at 60, 1 at 30, 2 at 0), so
    /// later reports sit lower.
    /// </summary>
    void DisplayActionReports(GameObject grid, GameObject scroll, GameObject prefab)
    {
        NGUITools.DestroyChildren(grid.transform);

        for (int i = 0; i < rc.actionReports.Count; i++)
        {
            GameObject reportTmp = NGUITools.AddChild(grid, prefab);

            reportTmp.GetComponent<UIRect>().leftAnchor.target = scroll.transform;
            reportTmp.GetComponent<UIRect>().rightAnchor.target = scroll.transform;

            reportTmp.GetComponent<UIRect>().leftAnchor.absolute = 0;
            reportTmp.GetComponent<UIRect>().rightAnchor.absolute = 0;

            reportTmp.name = "_ReportPrefab" + sira;

            UILabel lblReport = reportTmp.GetComponentsInChildren<UILabel>()[0];
            lblReport.text = rc.actionReports[i].leftText + " " + rc.actionReports[i].middleText + " " + rc.actionReports[i].rightText;

            reportTmp.transform.localScale = new Vector3(1, 1, 1);

            reportTmp.transform.localPosition = new Vector3(0, 60 + (i * -30), 0);
        }
    }
}
