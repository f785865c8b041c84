// Stands in for the iOS native plug-in: Game Center (GameCenterManager and its leaderboard, score,
// signature and result types), the base of its feature previews, and the iOS dialog result.
// In this Android build nothing registers the handlers that hear these, so nothing raises them;
// the calls only report.
using System;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable CS0067 // events nothing raises on Android

public class BaseIOSFeaturePreview : MonoBehaviour
{
}

public enum IOSDialogResult
{
	RATED,
	REMIND,
	DECLINED,
}

public static class GameCenterManager
{
	public static event Action<ISN_Result> OnLeaderboardSetsInfoLoaded;
	public static event Action<ISN_Result> OnScoreSubmitted;
	public static event Action<GK_PlayerSignatureResult> OnPlayerSignatureRetrieveResult;

	public static List<GK_LeaderboardSet> LeaderboardSets { get; } = new List<GK_LeaderboardSet>();

	public static void LoadLeaderboardInfo(string leaderboardId)
	{
		Debug.Log("[gamecenter] load leaderboard info " + leaderboardId);
	}
}

public class ISN_Result
{
	public bool IsSucceeded { get; }
}

public class ISN_Error
{
	public int Code { get; }
	public string Description { get; }
}

public class GK_LeaderboardSet
{
	public event Action<ISN_LoadSetLeaderboardsInfoResult> OnLoaderboardsInfoLoaded;

	public string Title { get; }
	public string Identifier { get; }
	public string GroupIdentifier { get; }
	public List<GK_LeaderBoardInfo> BoardsInfo { get; } = new List<GK_LeaderBoardInfo>();

	public void LoadLeaderBoardsInfo()
	{
		Debug.Log("[gamecenter] load leaderboards info of set " + Identifier);
	}
}

public class ISN_LoadSetLeaderboardsInfoResult : ISN_Result
{
	public GK_LeaderboardSet LeaderBoardsSet { get; }
}

public class GK_LeaderBoardInfo
{
	public string Title { get; }
	public string Description { get; }
	public string Identifier { get; }
}

// The time span and collection are GK_TimeSpan and GK_CollectionType of src/PluginEnums.cs, which
// this assembly cannot name, so they come in as System.Enum.
public class GK_Leaderboard
{
	public GK_Score GetCurrentPlayerScore(Enum timeSpan, Enum collection) => new GK_Score();
}

public class GK_LeaderboardResult : ISN_Result
{
	public GK_Leaderboard Leaderboard { get; }
}

public class GK_Score
{
	public long LongScore { get; }
}

public class GK_PlayerSignatureResult : ISN_Result
{
	public string PublicKeyUrl { get; }
	public string Signature { get; }
	public string Salt { get; }
	public long Timestamp { get; }
	public ISN_Error Error { get; }
}
