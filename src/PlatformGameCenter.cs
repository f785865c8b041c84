/*
 * Handles leaderboards. On Android, the first ShowLeaderboards call connects to Google Play, and
 * the connection result then submits Settings.level and opens the leaderboard; once connected,
 * later calls open it directly. The other methods are Game Center result handlers that log what
 * they receive, go from a leaderboard set to its boards, and resubmit the level when it is at
 * least the stored score. Awake must run before ShowLeaderboards, because the connection handler
 * is reached through the static This.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlatformGameCenter : BaseIOSFeaturePreview
{
	public static PlatformGameCenter This;

	public string leaderBoardNameIOS = "YOUR_IOS_LEADERBOARD_ID";
	private static string leaderBoardNameAndroid = "YOUR_ANDROID_LEADERBOARD_ID";

	static public void SetScore(int newScore)
	{
		SA_Singleton<GooglePlayManager>.instance.SubmitScoreById (leaderBoardNameAndroid, newScore);
	}

	static public void ShowLeaderboards()
	{
		if(!IsInitialized)
		{
			GooglePlayConnection.ActionConnectionResultReceived += This.ActionConnectionResultReceived;
			SA_Singleton<GooglePlayConnection>.Instance.Connect();
		}
		else
		{
			SA_Singleton<GooglePlayManager>.Instance.ShowLeaderBoardById(leaderBoardNameAndroid);
		}
	}

	/// <summary>
	/// Changed only by the connection result; it stays false after a failed connect, so the next
	/// ShowLeaderboards call connects again.
	/// </summary>
	static bool IsInitialized = false;
	/// <summary>
	/// Unsubscribes itself first so each Connect gets a single response. It shows the result code
	/// in a dialog, ignores a repeat success, and on failure asks the user to log in.
	/// </summary>
	void ActionConnectionResultReceived (GooglePlayConnectionResult result) {
		GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
		
		AndroidMessage.Create("ActionConnectionResultReceived", result.code.ToString());
		
		if(IsInitialized && result.IsSuccess) 
		{
			return;
		}
		
		IsInitialized = result.IsSuccess;
		
		if(IsInitialized) 
		{
			StartCoroutine(GPSubmitAndShowLeaderboard());
			
		} 
		else 
		{
			AndroidMessage.Create("Error", "Log into Google Play to see the leaderboard.");
		}
	}
	
	IEnumerator GPSubmitAndShowLeaderboard()
	{
		// Waits half a second after connecting before it submits the level and shows the board.
		yield return new WaitForSeconds(0.5f);
		SA_Singleton<GooglePlayManager>.Instance.SubmitScoreById(leaderBoardNameAndroid, Settings.level);
		SA_Singleton<GooglePlayManager>.Instance.ShowLeaderBoardById(leaderBoardNameAndroid);
	}
	
	//--------------------------------------
	// INITIALIZE
	//--------------------------------------

	void Awake()
	{
		This = this;
	}



//GAMECENTER

	void OnLeaderboardSetsInfoLoaded(ISN_Result res) {
		// Runs once per subscription. Sets are logged only on success, but the first set's boards
		// are loaded whenever any set exists.
		GameCenterManager.OnLeaderboardSetsInfoLoaded -= OnLeaderboardSetsInfoLoaded;
		
		if(res.IsSucceeded) {
			foreach(GK_LeaderboardSet lSet in GameCenterManager.LeaderboardSets) {
				Debug.Log(lSet.Title);
				Debug.Log(lSet.Identifier);
				Debug.Log(lSet.GroupIdentifier);
			}
		}
		
		if (GameCenterManager.LeaderboardSets.Count == 0) {
			
			return;
		}
		
		GK_LeaderboardSet set = GameCenterManager.LeaderboardSets[0];
		set.OnLoaderboardsInfoLoaded += OnLoaderboardsInfoLoaded;
		set.LoadLeaderBoardsInfo();
	}
	
	void OnLoaderboardsInfoLoaded(ISN_LoadSetLeaderboardsInfoResult res) {
		res.LeaderBoardsSet.OnLoaderboardsInfoLoaded -= OnLoaderboardsInfoLoaded;
				
		if(res.IsSucceeded) {
			foreach(GK_LeaderBoardInfo info in res.LeaderBoardsSet.BoardsInfo) {
				Debug.Log(info.Title);
                Debug.Log(info.Description);
                Debug.Log(info.Identifier);
            }
		}
	}

	void OnScoreSubmitted(GK_LeaderboardResult result) {
		if(result.IsSucceeded) {
			result.Leaderboard.GetCurrentPlayerScore(GK_TimeSpan.ALL_TIME, GK_CollectionType.GLOBAL);
		}
	}

	 /// <summary>
	 /// When the stored all-time global score is not above Settings.level, it submits the level
	 /// through SetScore, which goes to the Google Play leaderboard.
	 /// </summary>
	 private void OnLeaderboardInfoLoaded(GK_LeaderboardResult result) {
	 	if(result.IsSucceeded) {
			GK_Score score = result.Leaderboard.GetCurrentPlayerScore(GK_TimeSpan.ALL_TIME, GK_CollectionType.GLOBAL);
			if(score.LongScore <= Settings.level)
			{
				SetScore(Settings.level);
			}
	 	}
	 }

	void OnScoreSubmitted(ISN_Result result) {
		GameCenterManager.OnScoreSubmitted -= OnScoreSubmitted;
		
		if(result.IsSucceeded) {
			Debug.Log("Score Submitted");
			
		} else {
			Debug.Log("Score Submit Failed");
		}
	}

	/// <summary>
	/// After a successful sign-in, it loads the info for the iOS leaderboard id.
	/// </summary>
	void OnAuthFinished(ISN_Result res) {
		if(res.IsSucceeded) {
			GameCenterManager.LoadLeaderboardInfo(leaderBoardNameIOS);
		}
	}

	private void OnPlayerSignatureRetrieveResult(GK_PlayerSignatureResult result) {
		Debug.Log("OnPlayerSignatureRetrieveResult");
		
		if(result.IsSucceeded) {
			Debug.Log("PublicKeyUrl: " + result.PublicKeyUrl);
			Debug.Log("Signature: " + result.Signature);
			Debug.Log("Salt: " + result.Salt);
			Debug.Log("Timestamp: " + result.Timestamp);
		} else {
			Debug.Log("Error code: " + result.Error.Code);
			Debug.Log("Error description: " + result.Error.Description);
		}
		
		GameCenterManager.OnPlayerSignatureRetrieveResult -= OnPlayerSignatureRetrieveResult;
	}
	
}
