using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// The state of the running match, read by RoomNGUI_Controller. ConnectMenu places it in each map
/// and fills the spawn point lists.
/// </summary>
public class RoomController : Photon.MonoBehaviour
{
    [System.Serializable]
    public class ActionReport
    {
        public string leftText, middleText, rightText;
    }

    public string currentGameMode;
    // Team 1 is Delta (team A) and every FFA player, team 2 is Bravo (team B).
    public List<PhotonPlayer> teamAPlayers = new List<PhotonPlayer>(), teamBPlayers = new List<PhotonPlayer>();
    public List<Transform> teamASpawnPoints = new List<Transform>(), teamBSpawnPoints = new List<Transform>();
    public string roundTimeString;
    // cnst minus the money, see GameSettings.cnst.
    public int totalCash;
    public int currentHP;
    public int teamAScore, teamBScore;
    public PlayerNetwork ourPlayer;
    public int timeToPurchase;
    // -1 while no respawn is pending.
    public int currentRespawnTime = -1;
    public List<ActionReport> actionReports = new List<ActionReport>();
    // Set before an asked-for leave, so that leaving shows no error.
    public bool leavingRoom;
    public MultiplayerChat mc;
    public BuyMenu bm;

    public int startCash = 800, maxHP = 100, respawnTime = 5, purchaseTime = 15;
    float roundEnd, purchaseEnd;

    void Start()
    {
        currentGameMode = (string)PhotonNetwork.room.customProperties["GameMode"];
        roundEnd = Time.time + (float)PhotonNetwork.room.customProperties["RoundDuration"];
        // ConnectMenu paused the message queue while the map loaded.
        PhotonNetwork.isMessageQueueRunning = true;
        bm = gameObject.AddComponent<BuyMenu>();
        bm.rc = this;
        FindObjectOfType<RoomNGUI_Controller>().rc = this;

        // The scoreboard reads Kills, Deaths and Ping; Team 0 lists no one until a team is chosen.
        Hashtable properties = new Hashtable();
        properties["Team"] = 0;
        properties["Kills"] = 0;
        properties["Deaths"] = 0;
        properties["Ping"] = PhotonNetwork.GetPing();
        PhotonNetwork.player.SetCustomProperties(properties);
        totalCash = GameSettings.cnst - startCash;
    }

    void Update()
    {
        int secondsLeft = Math.Max(0, (int)Math.Ceiling(roundEnd - Time.time));
        roundTimeString = (secondsLeft / 60).ToString("00") + ":" + (secondsLeft % 60).ToString("00");
        timeToPurchase = Math.Max(0, (int)Math.Ceiling(purchaseEnd - Time.time));
        teamAPlayers = PhotonNetwork.playerList.Where(p => Equals(p.customProperties["Team"], 1)).ToList();
        teamBPlayers = PhotonNetwork.playerList.Where(p => Equals(p.customProperties["Team"], 2)).ToList();
    }

    public int GetCash()
    {
        return GameSettings.cnst - totalCash;
    }

    /// <summary>
    /// Takes the price of the weapon bm has selected for the type: 1 primary, 2 secondary, 3 special.
    /// </summary>
    public void SubstractCash(int weaponType)
    {
        if (weaponType == 1)
            totalCash += bm.primaryWeaponsTmp[bm.selectedPrimary].weaponCost;
        if (weaponType == 2)
            totalCash += bm.secondaryWeaponsTmp[bm.selectedSecondary].weaponCost;
        if (weaponType == 3)
            totalCash += bm.specialWeaponsTmp[bm.selectedSpecial].weaponCost;
    }

    /// <summary>
    /// Puts our player in the team, then spawns it there once the respawn countdown ends.
    /// </summary>
    public void PrepareRespawn(int team, bool joinedTeam)
    {
        Hashtable properties = new Hashtable();
        properties["Team"] = team;
        PhotonNetwork.player.SetCustomProperties(properties);
        StartCoroutine(Respawn(team));
    }

    IEnumerator Respawn(int team)
    {
        for (currentRespawnTime = respawnTime; currentRespawnTime > 0; currentRespawnTime--)
            yield return new WaitForSeconds(1);
        currentRespawnTime = -1;

        List<Transform> spawnPoints = team == 2 ? teamBSpawnPoints : teamASpawnPoints;
        Transform spawnPoint = spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Count)];
        GameObject player = new GameObject(PhotonNetwork.playerName);
        player.transform.position = spawnPoint.position;
        player.transform.rotation = spawnPoint.rotation;
        ourPlayer = player.AddComponent<PlayerNetwork>();
        ourPlayer.playerWeapons = player.AddComponent<PlayerWeapons>();
        currentHP = maxHP;
        purchaseEnd = Time.time + purchaseTime;
    }

    void OnLeftRoom()
    {
        ReturnToMenu();
    }

    void OnDisconnectedFromPhoton()
    {
        ReturnToMenu();
    }

    void ReturnToMenu()
    {
        if (!leavingRoom)
            GameSettings.errorText = "Connection to the room was lost, please try again";
        Application.LoadLevel("_MaintMenu");
    }
}
