// Stand-ins for the Ultimate Mobile plug-in (ads and game services) and for Google Analytics. No
// ad network or game-services account is reached: each call logs what it did.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class UM_AdManager
{
    static bool loaded;

    public static void Init() => Debug.Log("UM_AdManager: initialized");

    public static void StartInterstitialAd()
    {
        LoadInterstitialAd();
        ShowInterstitialAd();
    }

    public static void LoadInterstitialAd()
    {
        loaded = true;
        Debug.Log("UM_AdManager: interstitial loaded");
    }

    public static void ShowInterstitialAd()
    {
        Debug.Log(loaded ? "UM_AdManager: interstitial shown" : "UM_AdManager: no interstitial loaded");
        loaded = false;
    }
}

public static class GoogleAnalytics
{
    public static void StartTracking() => Debug.Log("GoogleAnalytics: tracking started");
}

public class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour, new()
{
    static T instance;

    public static T Instance
    {
        get
        {
            if (!instance)
            {
                instance = new GameObject(typeof(T).Name).AddComponent<T>();
                DontDestroyOnLoad(instance);
            }
            return instance;
        }
    }
}

public enum UM_TimeSpan { ALL_TIME }
public enum UM_CollectionType { GLOBAL }

public class UM_Score
{
    public long LongScore;
}

public class UM_Leaderboard
{
    internal long best;
    /// <summary>
    /// This ignores the time span and collection, unlike the plug-in, which returns the score for
    /// them.
    /// </summary>
    public UM_Score GetCurrentPlayerScore(UM_TimeSpan timeSpan, UM_CollectionType collection) => new UM_Score { LongScore = best };
}

public class UM_Error
{
    public int Code;
    public string Description;
}

public class UM_LeaderboardResult
{
    public bool IsSucceeded;
    public UM_Leaderboard Leaderboard;
    public UM_Error Error;
}

/// <summary>Signs in on a later frame; keeps the best score of each leaderboard.</summary>
public class UM_GameServiceManager : SA_Singleton<UM_GameServiceManager>
{
    public static event Action OnPlayerConnected = delegate { };
    public static event Action OnPlayerDisconnected = delegate { };
    public static event Action<UM_LeaderboardResult> ActionScoreSubmitted = delegate { };
    readonly Dictionary<string, UM_Leaderboard> leaderboards = new Dictionary<string, UM_Leaderboard>();
    bool signedIn;

    public void Connect() => StartCoroutine(SignIn());

    IEnumerator SignIn()
    {
        yield return null;
        signedIn = true;
        Debug.Log("UM_GameServiceManager: player signed in");
        OnPlayerConnected();
    }

    public void ShowLeaderBoardsUI() => Debug.Log("UM_GameServiceManager: leaderboards shown");

    public void SubmitScore(string leaderboardId, long score)
    {
        UM_LeaderboardResult result = new UM_LeaderboardResult();
        if (!signedIn)
            result.Error = new UM_Error { Code = 1, Description = "The player is not signed in" };
        else
        {
            if (!leaderboards.TryGetValue(leaderboardId, out UM_Leaderboard board))
                leaderboards[leaderboardId] = board = new UM_Leaderboard { best = score };
            board.best = Math.Max(board.best, score);
            result.IsSucceeded = true;
            result.Leaderboard = board;
        }
        ActionScoreSubmitted(result);
    }
}
