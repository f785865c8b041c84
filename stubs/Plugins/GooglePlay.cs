// Stands in for the Google Play part of the Android native plug-in: its singleton access
// (SA_Singleton), sign-in (GooglePlayConnection) and leaderboards (GooglePlayManager).
// Connecting signs a local player in; the result arrives at the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class SA_Singleton<T> where T : new()
{
	static T single;

	public static T instance => Instance;

	public static T Instance
	{
		get
		{
			if (single == null)
				single = new T();
			return single;
		}
	}
}

// Not in src/PluginEnums.cs; only the code this stand-in gives.
public enum GP_ConnectionResultCode
{
	SUCCESS = 0,
}

public class GooglePlayConnectionResult
{
	public GP_ConnectionResultCode code { get; }

	public bool IsSuccess => code == GP_ConnectionResultCode.SUCCESS;

	internal GooglePlayConnectionResult(GP_ConnectionResultCode code)
	{
		this.code = code;
	}
}

public class GooglePlayConnection
{
	public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;

	public void Connect()
	{
		Debug.Log("[gplay] connect: the local player signs in");
		Engine.Later(() => ActionConnectionResultReceived?.Invoke(new GooglePlayConnectionResult(GP_ConnectionResultCode.SUCCESS)));
	}
}

public class GooglePlayManager
{
	readonly Dictionary<string, long> best = new Dictionary<string, long>();

	public void SubmitScoreById(string leaderboardId, long score)
	{
		if (!best.TryGetValue(leaderboardId, out long kept) || score > kept)
			best[leaderboardId] = score;
		Debug.Log("[gplay] submit score " + score + " to " + leaderboardId + ", best " + best[leaderboardId]);
	}

	public void ShowLeaderBoardById(string leaderboardId)
	{
		string kept = best.TryGetValue(leaderboardId, out long score) ? score.ToString() : "none";
		Debug.Log("[gplay] show leaderboard " + leaderboardId + ", kept score " + kept);
	}
}
