/*
 * Connects to the platform game service on start and keeps a label showing whether the player is
 * connected. Each connection, and each request to show leaderboards, submits cMenu.rating to the
 * "Top Soldiers" leaderboard. HandleActionScoreSubmitted logs the result, and OnDestroy detaches
 * all three handlers.
 */
using UnityEngine;

public class GameServices_Manager : MonoBehaviour
{
	public UILabel lbl_GameCenterInfo;
	public ConnectMenu cMenu;

	private void Start()
	{
		SA_Singleton<UM_GameServiceManager>.Instance.Connect();
		UM_GameServiceManager.OnPlayerConnected += OnPlayerConnected;
		UM_GameServiceManager.OnPlayerDisconnected += OnPlayerDisconnected;
	}

	private void OnDestroy()
	{
		UM_GameServiceManager.OnPlayerConnected -= OnPlayerConnected;
		UM_GameServiceManager.OnPlayerDisconnected -= OnPlayerDisconnected;
		UM_GameServiceManager.ActionScoreSubmitted -= HandleActionScoreSubmitted;
	}

	public void act_ShowLeaderBoards()
	{
		SA_Singleton<UM_GameServiceManager>.Instance.ShowLeaderBoardsUI();
		// Removing before adding keeps exactly one subscription, so repeated taps or reconnects
		// log each result once instead of once per earlier subscription.
		UM_GameServiceManager.ActionScoreSubmitted -= HandleActionScoreSubmitted;
		UM_GameServiceManager.ActionScoreSubmitted += HandleActionScoreSubmitted;
		SA_Singleton<UM_GameServiceManager>.Instance.SubmitScore("Top Soldiers", this.cMenu.rating);
	}

	private void OnPlayerConnected()
	{
		this.lbl_GameCenterInfo.text = "Connected";
		UM_GameServiceManager.ActionScoreSubmitted -= HandleActionScoreSubmitted;
		UM_GameServiceManager.ActionScoreSubmitted += HandleActionScoreSubmitted;
		SA_Singleton<UM_GameServiceManager>.Instance.SubmitScore("Top Soldiers", this.cMenu.rating);
	}

	private void OnPlayerDisconnected()
	{
		this.lbl_GameCenterInfo.text = "Disconnected";
	}

	private void HandleActionScoreSubmitted(UM_LeaderboardResult res)
	{
		if (res.IsSucceeded)
		{
			// On success the logged value is the all-time global score the service reports for the
			// player, which can differ from the rating just sent.
			UM_Score currentPlayerScore = res.Leaderboard.GetCurrentPlayerScore(UM_TimeSpan.ALL_TIME, UM_CollectionType.GLOBAL);
			Debug.Log("Score submitted, new player high score: " + currentPlayerScore.LongScore);
		}
		else
		{
			Debug.Log("Score submission failed: " + res.Error.Code + " / " + res.Error.Description);
		}
	}
}
