using UnityEngine;
using System.Collections;

/// <summary>
/// The plug that hangs over the bar. It slides along the bar, sways while the game waits for a
/// tap, goes down into a lined-up socket and tells the scene's Director when each move is done.
/// </summary>
public class Fork : MonoBehaviour {

	public float appearTime = 0.5f;
	public float plugTime = 0.15f;
	// Height of the plug's hanging point above the socket it goes into.
	public float plugHeight = 0.5f;
	public float missTime = 0.12f;
	public float waveAngle = 8f;
	public float waveTime = 0.8f;
	public iTween.EaseType moveEaseType = iTween.EaseType.easeInOutSine;
	public iTween.EaseType plugEaseType = iTween.EaseType.easeInSine;

	[HideInInspector]
	public bool nextMovingLeft;

	private Director director;
	private bool waving;
	private float waveDir = 1f;
	private Vector3 hangPos;

	void Awake()
	{
		// Nothing hands the fork its director; it belongs to the scheme that is showing.
		director = ColorScheme.currentScheme.director;
	}

	void Start()
	{
		hangPos = transform.position;

		Color c = GetComponent<SpriteRenderer>().material.color;
		c.a = 0f;
		GetComponent<SpriteRenderer>().material.color = c;
		iTween.ColorTo(gameObject, iTween.Hash("a", 1f, "time", appearTime, "easetype", iTween.EaseType.easeInOutSine));
	}

	/// <summary>
	/// Slides along the bar from from to to; arriving starts the level. When the fork is not at
	/// from yet, the caller's own move takes it there first, over the same time.
	/// </summary>
	public void MoveFromTo(Vector3 from, Vector3 to, float time)
	{
		nextMovingLeft = to.x < from.x;
		hangPos = to;

		float delay = (transform.position - from).sqrMagnitude > 0.0001f ? time : 0f;
		iTween.MoveTo(gameObject, iTween.Hash("position", to, "time", time, "delay", delay, "easetype", moveEaseType, "oncomplete", "OnMovedAlong"));
	}

	void OnMovedAlong()
	{
		director.OnForkAppeared();
	}

	public void StartWaving()
	{
		waving = true;
		Wave();
	}

	public void StopWaving()
	{
		waving = false;
		iTween.RotateTo(gameObject, iTween.Hash("z", 0f, "time", 0.1f, "easetype", iTween.EaseType.linear));
	}

	void Wave()
	{
		if (!waving)
		{
			return;
		}
		waveDir *= -1f;
		iTween.RotateTo(gameObject, iTween.Hash("z", waveAngle * waveDir, "time", waveTime, "easetype", iTween.EaseType.easeInOutSine, "oncomplete", "Wave"));
	}

	/// <summary>
	/// Goes down into the socket over plugTime while the socket fades; the director then counts
	/// the hit in OnPluggedComplete.
	/// </summary>
	public void OnPlug(Socket socket, Director director)
	{
		this.director = director;
		socket.OnPlug(plugTime);

		Vector3 pos = transform.position;
		pos.y = socket.transform.position.y + plugHeight;
		iTween.MoveTo(gameObject, iTween.Hash("position", pos, "time", plugTime, "easetype", plugEaseType, "oncomplete", "OnPlugged"));
	}

	void OnPlugged()
	{
		director.gameObject.SendMessage("OnPluggedComplete");
	}

	/// <summary>
	/// Drops to the bar's height at position and comes back up; the director then handles the
	/// miss in OnMissedComplete.
	/// </summary>
	public void OnMissed(Vector3 position, Director director)
	{
		this.director = director;

		Vector3 pos = transform.position;
		pos.y = position.y + plugHeight;
		iTween.MoveTo(gameObject, iTween.Hash("position", pos, "time", missTime, "easetype", plugEaseType, "oncomplete", "OnMissedDown"));
	}

	void OnMissedDown()
	{
		Vector3 pos = transform.position;
		pos.y = hangPos.y;
		iTween.MoveTo(gameObject, iTween.Hash("position", pos, "time", missTime, "easetype", moveEaseType, "oncomplete", "OnMissedBack"));
	}

	void OnMissedBack()
	{
		director.gameObject.SendMessage("OnMissedComplete");
	}

	/// <summary>
	/// Goes back to its hanging point position at speed units a second. A move along the bar,
	/// rather than back up after a plug, also sets the way it went.
	/// </summary>
	public void Respawn(Vector3 position, float speed, bool afterPlug)
	{
		if (!afterPlug)
		{
			nextMovingLeft = position.x < transform.position.x;
		}
		hangPos = position;

		float time = Vector3.Distance(transform.position, position) / speed;
		iTween.MoveTo(gameObject, iTween.Hash("position", position, "time", time, "easetype", moveEaseType));
	}
}
