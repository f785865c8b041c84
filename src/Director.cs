/*
 * Runs the plug game on one Unity component: a fork waits at one of the fork points while sockets
 * slide across between two socket points, and a tap or Space press tries to plug the fork into a
 * socket that matches it. Init, Restore and ReloadMainMenu stage the intro by starting coroutines
 * with growing delays. Update then spawns sockets from the level's socket sequence, pauses time
 * for tutorial hints, and sends each accepted tap to one of four branches: start from the title,
 * reset after a failure, start a new level, or try a plug. The private OnPluggedComplete and
 * OnMissedComplete and the public OnFailed change the shared counters (currentLevel,
 * sockets2Spawn, failed, levelStarted) that the next Update reads. iTween value tweens call the
 * On...Update methods by name to fade texts and UI groups.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class Director : MonoBehaviour {

	/// <summary>
	/// Length of the lamp slide-in tween. It also sets the title fade time and one of the delay
	/// steps in Init, RestoreDelayed and ReloadMainMenu.
	/// </summary>
	public float lampApperaTime;
	public GameObject socketPrefab;
	public GameObject forkPrefab;
	public GameObject coinSocketPrefab;
	public GameObject coinSocketVFXPrefab;
	public int level;
	public Transform socketPoint1;
	public Transform socketPoint2;
	/// <summary>
	/// The code uses indices 0, 1 and 2 directly (2 or 0 for a side start, 1 for the middle), so it
	/// needs at least three points. The height of forkPoints[0] is where a dismissed fork goes back
	/// to.
	/// </summary>
	public Transform[] forkPoints;
	
	private SocketVariant lastVariant;

	public float dismissTime;
	public float socketFadeTime;
	public iTween.EaseType socketFadeEaseType;
	public float badSocketProbability;
	public float delayAfterBadForkMin;
	public float delayAfterBadForkMax;
	public int firstLevelsCount;
	/// <summary>
	/// Rate factor for easing Time.timeScale toward targetTimeScale in Update. A larger value makes
	/// the tutorial pause and resume more sharply.
	/// </summary>
	public int tutorialSlowdownFactor;

	public Text levelText;
	public Text coinsText;
	public GameObject coinsGroup;
	public GameObject leaderboardShortcut;
	public float textFadeTime;

	public GameObject titleText;

	public Text tutorText;
	public Text tutorCoinsText;
	public float tutorFadeTime;
	public iTween.EaseType tutorEaseType;
	public GameObject leftFog;
	public GameObject rightFog;
	public Image screenDim;
	
	public iTween.EaseType dismissEaseType = iTween.EaseType.linear;
	public iTween.EaseType moveAlongForkEaseType = iTween.EaseType.easeOutBack;
	/// <summary>
	/// A value of -1 means no index is forced. SpawnFork and the title-start tap set it to 2 or 0
	/// to pin the fork's start point.
	/// </summary>
	public int forceForkIndex = -1;
	/// <summary>
	/// forceSocketLeft and forceSocketRight override SpawnSocket's random side. SpawnFork and the
	/// title-start tap always set them as an opposite pair, so each new socket comes from the side
	/// that matches the fork's move.
	/// </summary>
	public bool forceSocketLeft = false;
	public bool forceSocketRight = false;

	[HideInInspector]
	public Fork fork;
	[HideInInspector]
	public List<Socket> sockets = new List<Socket>();
	
	/// <summary>
	/// True during the intro and title screen. While it is set, OnEnable returns early, so the
	/// enable from EnableSelf does not wipe the state Init just set. The first start tap fades the
	/// title out and then clears it.
	/// </summary>
	private bool firstTime = false;
	[HideInInspector]
	public bool started = false;
	[HideInInspector]
	public bool failed = false;
	
	/// <summary>
	/// Set by Reviwe. On the next reset the level keeps its progress instead of restarting, and
	/// DismissSocket leaves the fork alone.
	/// </summary>
	private bool reviwed = false;
	private bool allowReviwing = true;
	
	[HideInInspector]
	public bool ready = false;
	/// <summary>
	/// Blocks a second plug attempt until OnPluggedComplete or a reset clears it.
	/// </summary>
	private bool tryingToPlug = false;
	[HideInInspector]
	public bool levelStarted = false;
	/// <summary>
	/// Sockets still to plug in this level. It counts down from level, and a value of zero or less
	/// means the level is done, so the next tap starts a new level.
	/// </summary>
	private int currentLevel;
	
	/// <summary>
	/// Index of the fork point the fork last moved to. SpawnSocket reads it to choose Close, Middle
	/// or Far.
	/// </summary>
	private int lastForkIndex = 0;
	/// <summary>
	/// Sockets still to spawn this level. A coin socket adds one back, so coin sockets do not use
	/// up the level's quota.
	/// </summary>
	private int sockets2Spawn = 0;
	/// <summary>
	/// A shuffle bag of fork point indices. When empty it is refilled with a random order of all
	/// indices, then used from the end, so each index comes up once per cycle.
	/// </summary>
	private List<int> randomForkPoints = new List<int>();

	private bool isInputEnabled = true;
	
	/// <summary>
	/// Countdown to the next socket spawn. Update only counts down while it is positive, so it must
	/// be loaded from socketDelay before a level runs.
	/// </summary>
	private float time2SpawnSocket = -1f;
	private Socket plugSocket;
	/// <summary>
	/// Delay and speed pairs for the level from Settings.GetSocketSequence. socketSequenceIndex
	/// moves forward by one for each socket spawned.
	/// </summary>
	private Settings.SocketPair[] socketSequence;
	private int socketSequenceIndex;
	
	/// <summary>
	/// Update sets this every frame from the tutorial flags, except while a tutorial hint is
	/// waiting. In that case EnableInput sets it once the hint has faded in.
	/// </summary>
	private bool acceptInput = false;
	private bool waitForTutor = false;
	private bool waitForCoinsTutor = false;
	private bool socketFirst = true;
	
	/// <summary>
	/// Set to 0 to freeze play while a tutorial hint shows, and back to 1 on the next tap. Update
	/// eases Time.timeScale toward it.
	/// </summary>
	private float targetTimeScale = 1f;
	
	
	/// <summary>
	/// A one-frame fake tap. The next Update reads it and clears it, so it acts exactly once.
	/// </summary>
	public bool forceHasInput = false;

	
	/// <summary>
	/// Picks a speed multiplier by difficulty band of Settings.level: the hard value at or above
	/// hardLevels, the midpoint of normal and hard at or above mediumLevels, and the normal value
	/// below that. Example: normal 1.0 and hard 1.5 give 1.25 in the medium band.
	/// </summary>
	private float socketSpeedMultiplier
	{
		get
		{
			if (Settings.level >= Settings.hardLevels)
			{
				return Settings.instance.socketSpeedMultiplierHard;
			}
			else if (Settings.level >= Settings.mediumLevels)
			{
				return Mathf.Lerp(Settings.instance.socketSpeedMultiplierHard, Settings.instance.socketSpeedMultiplier, 0.5f);
			}
			else
			{
				return Settings.instance.socketSpeedMultiplier;
			}
		}
	}
	
	/// <summary>
	/// Works the same way as socketSpeedMultiplier, but for the delays between sockets.
	/// </summary>
	private float socketDelayMultiplier
	{
		get
		{
			if (Settings.level >= Settings.hardLevels)
			{
				return Settings.instance.socketDelayMultiplierHard;
			}
			else if (Settings.level >= Settings.mediumLevels)
			{
				return Mathf.Lerp(Settings.instance.socketDelayMultiplierHard, Settings.instance.socketDelayMultiplier, 0.5f);
			}
			else
			{
				return Settings.instance.socketDelayMultiplier;
			}
		}
	}
	
	private float socketDelayMin
	{
		get
		{
			return 0.100f;
		}
	}
	
	/// <summary>
	/// Gives the delay of the entry at socketSequenceIndex, scaled by the delay multiplier. Update
	/// reads this just after moving the index forward, so after the last entry the index equals
	/// Length and the 0.1 s fallback applies. Example: entry delay 0.8 with multiplier 0.5 gives
	/// 0.4 s.
	/// </summary>
	private float socketDelay
	{
		get
		{
			if (socketSequenceIndex >= socketSequence.Length)
			{
				return socketDelayMin * socketDelayMultiplier;
			}
			return socketSequence[socketSequenceIndex].delay * socketDelayMultiplier;
		}
	}
	
	/// <summary>
	/// Runs again on every enable. It resets the round flags and clears the socket list, unless
	/// firstTime marks an intro still in progress.
	/// </summary>
	void OnEnable()
	{
		if (firstTime)
		{
			return;
		}

		currentLevel = level;
		sockets2Spawn = level;
		levelText.text = level.ToString();
		started = false;
		sockets2Spawn = 0;
		failed = false;
		levelStarted = false;
		ready = false;
		tryingToPlug = false;
		firstTime = false;
		sockets.Clear();
		fork = null;
		
        if (levelText != null)
        {
			levelText.color = ColorScheme.textColor;
        }
	}

	/// <summary>
	/// Moves the lamp down by the camera's orthographic half-height so SpawnLamp can slide it up
	/// into place. It hides the HUD and removes pending iTweens on those groups so an old fade
	/// cannot show them again. It also sets the title texts to transparent for ShowTitle to fade
	/// in.
	/// </summary>
	public void PreInit()
	{      
		Vector3 lampPos = ColorScheme.currentLamp.lampInitialPos;
		lampPos.y -= Camera.main.orthographicSize;
		ColorScheme.currentLamp.transform.position = lampPos;

		levelText.gameObject.SetActive(false);
		coinsGroup.SetActive(false);
		Destroy(coinsGroup.GetComponent<iTween>());
		leaderboardShortcut.SetActive(false); 
		Destroy(leaderboardShortcut.GetComponent<iTween>());
		ColorScheme.currentLamp.HideSocketBackground();
		
		Text[] titleTexts = titleText.GetComponentsInChildren<Text>();
		foreach (Text tt in titleTexts)
		{
			Color c = tt.color;
			c.a = 0f;
			tt.color = c;
		}
	}

	/// <summary>
	/// Destroys every socket and the fork object, hides both tutorial texts, and clears the
	/// tutorial wait flags so the hints can show again.
	/// </summary>
	public void Reset()
	{
		targetTimeScale = 1f;
		foreach (Socket s in sockets)
		{
            if (s != null)
            {
				Destroy(s.gameObject);
            }
		}
		sockets.Clear();
        if (fork != null)
        {
			Destroy(fork.gameObject);         
		}
	
        if (tutorText != null)
		{
			tutorText.gameObject.SetActive(false);
        }  
      	if (tutorCoinsText != null)
      	{
      		tutorCoinsText.gameObject.SetActive(false);
      	}  
      	waitForTutor = false;
      	waitForCoinsTutor = false;
	}
	
	/// <summary>
	/// Sets levelStarted, which Update needs before it spawns sockets or accepts a plug.
	/// </summary>
	public void OnForkAppeared()
	{
		levelStarted = true;
		ColorScheme.currentScheme.PunchGaleryButton(false);
	}
	
	public void ShakeCoins()
	{
		iTween.ScaleFrom(coinsText.gameObject, iTween.Hash("scale", Vector3.zero, "time", 0.4f, "easetype", iTween.EaseType.easeOutBounce));
	}

	/// <summary>
	/// Returns the total length of the intro. Example: lampApperaTime 0.5 and fork appearTime 0.4
	/// give the lamp at 0.2 s, the fork at 0.7 s, the title at 1.1 s and the re-enable at 1.6 s,
	/// and it returns 1.6. The component is disabled in between, so Update does not run during the
	/// intro.
	/// </summary>
	public float Init(bool alreadyStarted)
	{
		level = Settings.level;
		sockets2Spawn = level;
		currentLevel = level;
		socketSequence = Settings.GetSocketSequence(level);
		socketSequenceIndex = 0;
		time2SpawnSocket = socketDelay;

		if (titleText != null)
		{
			titleText.SetActive (false);
		}
		
		screenDim.gameObject.SetActive(false);
		
		// Used by OnUnlockLamp. It sets currentLevel to 0 and started to true, so the next
		// accepted tap takes Update's new-level branch. The HUD is shown at full alpha and 0 is
		// returned.
		if (alreadyStarted)
		{
			levelText.gameObject.SetActive(true);
			coinsGroup.SetActive(true);
			coinsGroup.GetComponent<CanvasGroup>().alpha = 1;
			leaderboardShortcut.SetActive(false);
			leaderboardShortcut.GetComponent<CanvasGroup>().alpha = 1;
			currentLevel = 0; //legacy. this is fake restart to main menu (with alphas at 1)
			sockets2Spawn = 0;
			started = true;
			
			iTween.ValueTo(gameObject, iTween.Hash("from", levelText.color.a, "to", 0f, "time", textFadeTime, "onupdate", "OnTextUpdate"));
			return 0f;
		}
		
		started = false;
		levelStarted = false;
		failed = false;
		ready = false;
		tryingToPlug = false;

		levelText.text = level.ToString ();
		coinsText.text = Settings.coins.ToString();
		levelText.gameObject.SetActive(false);
		coinsGroup.SetActive(false);
		Destroy(coinsGroup.GetComponent<iTween>());
		leaderboardShortcut.SetActive(false);
		Destroy(leaderboardShortcut.GetComponent<iTween>());
		ColorScheme.currentLamp.HideSocketBackground();
		
		// Disabled until EnableSelf runs. firstTime makes OnEnable skip its reset at that point.
		enabled = false;
		firstTime = true;
		
		Sounds.PlayTitle();

		float delay = 0.2f;
		StartCoroutine(SpawnLamp(delay));
		
		delay += lampApperaTime;
		
		StartCoroutine(SpawnFork(delay, true, true));
		
		delay += forkPrefab.GetComponent<Fork>().appearTime;

		StartCoroutine(ShowTitle(delay));
		
		delay += lampApperaTime;
		
		StartCoroutine(EnableSelf(delay));
		return delay;
	}
	
	/// <summary>
	/// Starts the lamp at 0.2 s now, and the rest of the setup after the delay given.
	/// </summary>
	public void Restore(float delay)
	{
		float delayLamp = 0.2f;
		StartCoroutine(SpawnLamp(delayLamp));
		StartCoroutine(RestoreDelayed(delay));
	}
	
	/// <summary>
	/// Repeats the non-started path of Init, but it keeps the current socketSequence and index and
	/// also clears Settings.instance.inputLocked.
	/// </summary>
	private IEnumerator RestoreDelayed(float restoreDelay)
	{
		yield return new WaitForSeconds(restoreDelay);
		
		level = Settings.level;
		currentLevel = level;
		sockets2Spawn = level;
		time2SpawnSocket = socketDelay;

		if (titleText != null)
		{
			titleText.SetActive (false);
		}
		
		started = false;
		levelStarted = false;
		failed = false;
		ready = false;
		tryingToPlug = false;
		
		Settings.instance.inputLocked = false;
		
		levelText.text = level.ToString ();
		coinsText.text = Settings.coins.ToString();
		levelText.gameObject.SetActive(false);
		coinsGroup.SetActive(false);
		Destroy(coinsGroup.GetComponent<iTween>());
		leaderboardShortcut.SetActive(false);
		Destroy(leaderboardShortcut.GetComponent<iTween>());
		ColorScheme.currentLamp.HideSocketBackground();
		
		enabled = false;
		firstTime = true;
		
		// Restore has already started the lamp, so this only adds the lamp's time before the fork
		// appears.
		float delay = 0.2f;
		
		delay += lampApperaTime;
		
		StartCoroutine(SpawnFork(delay, true, true));
		
		delay += forkPrefab.GetComponent<Fork>().appearTime;
		
		StartCoroutine(ShowTitle(delay));
		
		delay += lampApperaTime;
		
		StartCoroutine(EnableSelf(delay));
	}
	
	/// <summary>
	/// Shows the fork and title again, without moving the lamp and without enabling this component
	/// again.
	/// </summary>
	public void ReloadMainMenu()
	{
		float delay = 0.2f;
		
		delay += lampApperaTime;
		
		StartCoroutine(SpawnFork(delay, true, true));
		
		delay += forkPrefab.GetComponent<Fork>().appearTime;
		
		StartCoroutine(ShowTitle(delay));
	}
	
	/// <summary>
	/// Fades every child Text of the title from transparent to opaque over lampApperaTime, through
	/// OnTitleTextUpdate.
	/// </summary>
	private IEnumerator ShowTitle(float delay)
	{
		yield return new WaitForSeconds(delay);

		titleText.gameObject.SetActive(true);
		
		Text[] titleTexts = titleText.GetComponentsInChildren<Text>();
		foreach (Text tt in titleTexts)
		{
			Color c = tt.color;
			c.a = 0f;
			tt.color = c;
		}
		
		iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "time", lampApperaTime, "easetype", iTween.EaseType.easeInOutSine, "onupdate", "OnTitleTextUpdate"));
	}
	
	private IEnumerator SpawnLamp(float delay)
	{
		yield return new WaitForSeconds(delay);
		iTween.MoveTo(ColorScheme.currentLamp.gameObject, iTween.Hash("time", lampApperaTime, "position", ColorScheme.currentLamp.lampInitialPos, "easetype", iTween.EaseType.easeOutBack));		
	}
	
	/// <summary>
	/// Turns Update back on at the end of the intro.
	/// </summary>
	private IEnumerator EnableSelf(float delay)
	{
		yield return new WaitForSeconds(delay);
		enabled = true;
	}
	
	/// <summary>
	/// Reloads the first scene in the build, which drops all runtime state.
	/// </summary>
	public void Restart()
	{
		Application.LoadLevel(0);
	}
	
	/// <summary>
	/// Moves the fork back to spawn height after the given delay, over 1.3 times dismissTime, and
	/// destroys it when the move ends. The fork field is not cleared.
	/// </summary>
	public void DestroyForkOnly(float delay)
	{
		Vector3 tPos = Vector3.zero;
		if (fork != null)
		{
			tPos = fork.transform.position;
			tPos.y = forkPoints[0].position.y; //reset to spawn pos height
			iTween.MoveTo(fork.gameObject, iTween.Hash("position", tPos, "delay", delay, "time", dismissTime * 1.3f, "easetype", dismissEaseType));
			Settings.DestroyDelayed(dismissTime * 1.3f + delay, fork.gameObject);
		}
	}
	
	/// <summary>
	/// Same move as DestroyForkOnly, without the extra delay. The fork also fades to transparent
	/// over the first 60% of the move.
	/// </summary>
	public void DismissForkOnly()
	{
		Vector3 tPos = Vector3.zero;
		if (fork != null)
		{
			tPos = fork.transform.position;
			tPos.y = forkPoints[0].position.y; //reset to spawn pos height
			iTween.MoveTo(fork.gameObject, iTween.Hash("position", tPos, "time", dismissTime, "easetype", dismissEaseType));
			iTween.ColorTo(fork.gameObject, iTween.Hash("a", 0f, "time", dismissTime * 0.6f, "easetype", dismissEaseType));
			Settings.DestroyDelayed(dismissTime, fork.gameObject);
		}
	}
	
	/// <summary>
	/// Removes each socket's running tweens first so the new move to its end point does not fight
	/// its current motion. The socket is destroyed when that move ends. The list is emptied at
	/// once, so Update and plug checks see no sockets from this point.
	/// </summary>
	public void DismissSocketOnly()
	{
		foreach (Socket s in sockets)
		{
			if (s != null)
			{
				iTween[] tweens = s.gameObject.GetComponents<iTween>();
				foreach (iTween tween in tweens)
				{
					Destroy(tween);
				}
				iTween.MoveTo(s.gameObject, iTween.Hash("position", s.to, "time", dismissTime, "easetype", dismissEaseType));
				Settings.DestroyDelayed(dismissTime, s.gameObject);
			}
		}
		sockets.Clear();
	}
	
	/// <summary>
	/// Takes only the plugged socket out of the list before destroying it, so the other sockets
	/// stay in play. The fork goes back to the spawn height through Fork.Respawn.
	/// </summary>
	private IEnumerator DismissSocketByRef(Socket socketRef, bool spawnNew, float extraDelay = 0f, bool afterReviwe = false)
	{
		Vector3 tPos = Vector3.zero;		
		sockets.Remove(socketRef);

		if (fork != null)
		{
			tPos = fork.transform.position;
			tPos.y = forkPoints[0].position.y; //reset to spawn pos height
			fork.Respawn(tPos, 5f, true);
		}
		if (socketRef != null)
		{
			Destroy(socketRef.gameObject);
		}
		
		yield return new WaitForSeconds(0f);
		
		socketRef = null;
	}
	
	/// <summary>
	/// Clears every socket. If afterReviwe is true, the current fork is left in place and no new
	/// fork is spawned. Otherwise the fork slides back and fades. It is then either replaced by a
	/// new fork (spawnNew) or dropped from the fork field.
	/// </summary>
	private IEnumerator DismissSocket(bool spawnNew, float extraDelay=0f, bool afterReviwe=false)
	{
		Vector3 tPos = Vector3.zero;
		
		if (fork != null && !afterReviwe)
		{
			tPos = fork.transform.position;
			tPos.y = forkPoints[0].position.y; //reset to spawn pos height
			iTween.MoveTo(fork.gameObject, iTween.Hash("position", tPos, "time", dismissTime, "easetype", dismissEaseType));
			iTween.ColorTo(fork.gameObject, iTween.Hash("a", 0f, "time", dismissTime * 0.6f, "easetype", dismissEaseType));
			Settings.DestroyDelayed(dismissTime, fork.gameObject);
		}
		
		foreach (Socket s in sockets)
		{
			if (s != null)
			{
				Destroy(s.gameObject);
			}
		}
		
		yield return new WaitForSeconds(0f);
		
		if (spawnNew)
		{
           if (!afterReviwe)
           {
		    // The new fork appears after socketDelayMin (0.1 s) and slides toward a random side.
		    StartCoroutine(SpawnFork(socketDelayMin, false, false));
           }
		}
		else
		{
           if (!afterReviwe)
           {
		    fork = null;
           }
		}
		sockets.Clear();
	}
	

	/// <summary>
	/// Flashes the fog on the chosen side, 0.3 s in and 0.3 s out. It asks Settings whether this
	/// socket is a coin socket, then sets the socket's path from the socket point on that side to
	/// the other one. Example with three fork points: a socket from socketPoint2 is Close when the
	/// fork is at index 2, Middle at index 1, and Far at index 0.
	/// </summary>
	private IEnumerator SpawnSocket(float extraDelay, float speed)
	{
	    bool first = Random.value > 0.5f;
		if (forceSocketLeft)
			first = true;
		if (forceSocketRight)
			first = false;
	
		if (first)
		{
			iTween.ColorTo(leftFog, iTween.Hash("a", 1f, "time", 0.3f, "easetype", iTween.EaseType.easeInOutSine));
			iTween.ColorTo(leftFog, iTween.Hash("a", 0f, "time", 0.3f, "delay", 0.3f, "easetype", iTween.EaseType.easeInOutSine));
		}
		else
		{
			iTween.ColorTo(rightFog, iTween.Hash("a", 1f, "time", 0.3f, "easetype", iTween.EaseType.easeInOutSine));
			iTween.ColorTo(rightFog, iTween.Hash("a", 0f, "time", 0.3f, "delay", 0.3f, "easetype", iTween.EaseType.easeInOutSine));
		}

		yield return new WaitForSeconds(0f);

		GameObject socketObj = null;
		// Only plain sockets step the coin counter here. A coin socket instead gives back one
		// spawn, so the number of plain sockets per level stays the same.
		if (Settings.instance.TryToSpawnCoinSocket(this) == false)
		{
			socketObj = Instantiate(socketPrefab);
			Settings.instance.StepCoinSocketCounter();
		}
		else
		{
			socketObj = Instantiate(coinSocketPrefab);
			sockets2Spawn++;
		}

		Socket socket = socketObj.GetComponent<Socket>();
		sockets.Add(socket);
		
		if (forceSocketLeft)
            first = true;
		if (forceSocketRight)
			first = false;
			
		socket.from = first ? socketPoint1.transform.position : socketPoint2.transform.position;
		socket.to = first ? socketPoint2.transform.position : socketPoint1.transform.position;
		socket.director = this;
		socket.extraDelay = extraDelay;
		socket.speed = speed;
		
		if ((first && lastForkIndex == 0) || (!first && lastForkIndex == forkPoints.Length - 1))
		{
			socket.position = Socket.Position.Close;
		}
		else if (lastForkIndex == 1)
		{
			socket.position = Socket.Position.Middle;
		}
		else
		{
			socket.position = Socket.Position.Far;
		}
		
		// Marks a socket as live. Every accepted tap in Update sets this back to false.
		ready = true;
	}
	
	/// <summary>
	/// Takes the next fork index from the shuffle bag, unless forceForkIndex pins it, and respawns
	/// the current fork at that point.
	/// </summary>
	private void RespawnFork()
	{
		if (forceForkIndex < 0)
		{
			if (randomForkPoints.Count == 0)
			{
				List<int> indices = new List<int>();
				for (int i = 0; i < forkPoints.Length; ++i)
				{
					indices.Add(i);
				}
				// Each pass moves one random remaining index into the bag. For example, [0,1,2]
				// may become [2,0,1], which is then used from the end as 1, 0, 2.
				while (indices.Count > 0)
				{
					int randomIndex = UnityEngine.Random.Range(0, indices.Count);
					randomForkPoints.Add(indices[randomIndex]);
					indices.RemoveAt(randomIndex);
				}
			}

			lastForkIndex = randomForkPoints[randomForkPoints.Count - 1];
			randomForkPoints.RemoveAt(randomForkPoints.Count - 1);
		}
		else
		{
			lastForkIndex = forceForkIndex;
		}
		
		fork.Respawn(forkPoints[lastForkIndex].position, 1f, false);
	}
	
	/// <summary>
	/// Intro calls (forceMiddle) place the fork at index 1 and leave it still. Other calls pick a
	/// random side before the wait, so the socket side flags are set at once. The fork then starts
	/// at index 2 or 0 and slides over 0.5 s to the opposite end at the same height, and a banner
	/// ad is shown.
	/// </summary>
	private IEnumerator SpawnFork(float delay, bool forceMiddle, bool wave)
	{
		int toIndex = 0;
		if (!forceMiddle)
		{
			bool first = Random.value > 0.5f;
			forceSocketLeft = first;
			forceSocketRight = !first;
			forceForkIndex = first ? 2 : 0;
			toIndex = first ? 0 : 2;
		}
		else
		{
			forceForkIndex = -1;
		}
		
		yield return new WaitForSeconds(delay);
		
		if (forceForkIndex < 0)
		{
			if (forceMiddle)
			{
				lastForkIndex = 1;
			}
			else
			{
				if (randomForkPoints.Count == 0)
				{
					List<int> indices = new List<int>();
					for (int i = 0; i < forkPoints.Length; ++i)
					{
						indices.Add(i);
					}
					while (indices.Count > 0)
					{
						int randomIndex = UnityEngine.Random.Range(0, indices.Count);
						randomForkPoints.Add(indices[randomIndex]);
						indices.RemoveAt(randomIndex);
					}
				}

				lastForkIndex = randomForkPoints[randomForkPoints.Count - 1];
				randomForkPoints.RemoveAt(randomForkPoints.Count - 1);
			}
		}
		else
		{
			lastForkIndex = forceForkIndex;
		}
		
		GameObject forkObj = Instantiate(forkPrefab);
		fork = forkObj.GetComponent<Fork>();
		
		if (wave)
		{
			fork.StartWaving();
		}
		
		Vector3 pos = forkPoints[lastForkIndex].position;
		forkObj.transform.position = pos;
		Vector3 posTo = pos;
		posTo.x = forkPoints[toIndex].position.x;
		
		if (!forceMiddle && !wave)
		{
			fork.MoveFromTo(pos, posTo, 0.5f);
			PlatformAdsManager.This.ShowBanner ();
		}
		
		Sounds.PlayPlugMove();
	}
	
	/// <summary>
	/// Started while targetTimeScale is 0. WaitForSeconds follows Time.timeScale, so the wait goes
	/// through CoroutineUtil.WaitForRealSeconds instead.
	/// </summary>
	public IEnumerator EnableInput(float delay)
	{
		yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(delay));
		acceptInput = true;
	}

	/// <summary>
	/// Returns true only if every touch, or the mouse when there are no touches, is over a UI
	/// object and the EventSystem also has a selected object. If any check fails, the press counts
	/// as gameplay input.
	/// </summary>
	private bool WasUI()
	{	
		if (Input.touches.Length > 0)
		{
			foreach (Touch t in Input.touches)
			{
 
				if (!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(t.fingerId))
				{
					return false;
				}
				if (!UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject)
				{
					return false;
				}
					
			}		
			return true;
		}
		if (!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
		{
			return false;
		}
		if (!UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject)
		{
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Fakes a tap for the next Update. With reviwed set, that tap takes the failed branch and
	/// keeps the level's progress. The new fork is the one spawned here, because DismissSocket
	/// leaves the fork alone after a revive.
	/// </summary>
	public void ContinueAfterReview()
	{
		forceHasInput = true;
		StartCoroutine(SpawnFork(socketDelayMin, false, false));
	}

	/// <summary>
	/// allowReviwing stays false until a later loss that was not revived resets it in Update. This
	/// way OnFailedOffers offers one revive per run of losses.
	/// </summary>
	public void Reviwe()
	{
		reviwed = true;
		allowReviwing = false;
	}
	
	public void OnPlugChangeFog(Color color)
	{
	}
	
	void Update () 
	{
		coinsText.text = Settings.coins.ToString();
		
		// Left click or Space, ignored when the press lands on a selected UI object.
		bool hasInput = (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Space)) && !WasUI();
		if (forceHasInput)
			hasInput = true;
		forceHasInput = false;

		// While no tutorial hint is waiting, input is accepted only once the main tutorial is
		// done. A waiting hint leaves acceptInput to EnableInput.
		if (!waitForTutor)
		{
        acceptInput = Settings.tutorialCompleted;
		}
		
		// On the first coin level, taps are ignored until the coin tutorial is done or its hint
		// has shown and EnableInput has run.
		if (Settings.tutorialCompleted && !waitForCoinsTutor && !ColorScheme.currentLamp.isTurnedOn && Settings.level == Settings.firstCoinLevel && levelStarted)
		{
			acceptInput = Settings.coinsTutorialCompleted;
		}

		// The first time a socket lines up with the fork before the tutorial is done, play eases
		// to a stop. The hint fades in on unscaled time, and taps are accepted 0.2 s after the
		// fade ends.
		if (!Settings.tutorialCompleted && sockets.Count > 0 && sockets[0] != null)
		{
		  if (fork != null && sockets[0].HasMatched(fork))
		  {
			if (!waitForTutor)
			{
			  targetTimeScale = 0f;

              tutorText.gameObject.SetActive(true);
              Color c = tutorText.color;
              c.a = 0f;
              tutorText.color = c;
				  
			  StartCoroutine(EnableInput(tutorFadeTime + 0.2f));
				  
			  iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "time", tutorFadeTime, "easetype", tutorEaseType, "ignoretimescale", true, "onupdate", "OnTutorTextUpdate"));
			  waitForTutor = true;
			}
		  }
		}
		
      	// Same pause for the first matching coin socket, with the coin hint text.
      	if (!Settings.coinsTutorialCompleted)
      	{
      		foreach (Socket s in sockets)
      		{
      			if (s != null && s.coinSocket && fork != null)
      			{
      				if (s.HasMatched(fork) && !waitForCoinsTutor)
      				{
      					targetTimeScale = 0f;
      	
      					tutorCoinsText.gameObject.SetActive(true);
      					Color c = tutorCoinsText.color;
      					c.a = 0f;
      					tutorCoinsText.color = c;
      						
      					StartCoroutine(EnableInput(tutorFadeTime + 0.2f));
      					
      					iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "time", tutorFadeTime, "easetype", tutorEaseType, "ignoretimescale", true, "onupdate", "OnTutorCoinsTextUpdate"));
      					waitForCoinsTutor = true;
      				}
      			}
      			
      		}
      	}
		
		// The first tap on the title stops the fork waving and sends it to index 2 or 0, then
		// along to the opposite end. hasInput is cleared so the same tap cannot also count as a
		// plug.
		if (!started)
		{
			if (hasInput)
			{
				started = true;
				
				fork.StopWaving();
				
				{
				    bool first = Random.value > 0.5f;
					forceSocketLeft = first;
					forceSocketRight = !first;
					
					forceForkIndex = first ? 2 : 0;
					lastForkIndex = forceForkIndex;
					
					Vector3 posFrom = fork.transform.position;
					Vector3 pos = forkPoints[forceForkIndex].position;
					posFrom.x = pos.x;
					iTween.MoveTo(fork.gameObject, iTween.Hash("position", posFrom, "time", 0.5f, "easetype", moveAlongForkEaseType));
					
					Vector3 posTo = fork.transform.position;
					posTo.x = forkPoints[first ? 0 : 2].position.x;
					fork.MoveFromTo(posFrom, posTo, 0.5f);
				}
				
				hasInput = false;
				
				// Only on the first start from the title: the title fades out over the lamp's
				// turnSocketBackOffTime and the level text fades in.
				if (firstTime)
				{
					iTween.ValueTo(gameObject, iTween.Hash("from", titleText.GetComponent<Text>().color.a, "to", 0f, "time", ColorScheme.currentLamp.turnSocketBackOffTime, "easetype", iTween.EaseType.easeInSine, "onupdate", "OnTitleTextUpdate"));
					
					levelText.gameObject.SetActive(true);
					coinsGroup.SetActive(false);
					Destroy(coinsGroup.GetComponent<iTween>());
					leaderboardShortcut.SetActive(false);
					Destroy(leaderboardShortcut.GetComponent<iTween>());
					Color c = levelText.color;
					c.a = 0f;
					levelText.color = c;

					iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "time", textFadeTime, "onupdate", "OnTextUpdate"));
					
					ColorScheme.currentLamp.ShowSocketBackground();
					firstTime = false;
				}
			}
		}
		
		// Uses unscaled time so the easing keeps going while paused. Example: factor 10 and 0.02 s
		// give a step of 0.2, so timeScale goes 1 → 0.8 → 0.64 toward 0 and only comes near it.
		Time.timeScale = Mathf.Lerp(Time.timeScale, targetTimeScale, Time.unscaledDeltaTime * tutorialSlowdownFactor);
		// The countdown uses scaled time, so it stops during a tutorial pause. Each spawn uses up
		// the current entry's speed, and the next socket waits for the following entry's delay.
		// Example: delays [1.0, 0.5] with multiplier 1 spawn at 1.0 s and then 0.5 s later.
		if (levelStarted && started && sockets2Spawn > 0)
		{
			if (time2SpawnSocket > 0f)
			{
				time2SpawnSocket -= Time.deltaTime;
				if (time2SpawnSocket < 0.001f)
				{
					float speed = socketSequence[socketSequenceIndex++].speed;
					time2SpawnSocket = socketDelay;
					sockets2Spawn--;
					
					StartCoroutine(SpawnSocket(0f, speed * socketSpeedMultiplier));
				}
			}
		}
		
		// Each accepted tap runs at most one of the branches below: failed reset, new level, or
		// plug attempt.
		if (!Settings.instance.inputLocked)
		{
		  if (acceptInput)
		  {
			if (hasInput)
			{
				// The first accepted tap after the tutorial hint fades the hint out and marks the
				// tutorial complete.
				if (!Settings.tutorialCompleted)
				{
					Destroy(GetComponent<iTween>());
					iTween.ValueTo(gameObject, iTween.Hash("from", tutorText.color.a, "to", 0f, "time", tutorFadeTime, "easetype", tutorEaseType, "ignoretimescale", true, "onupdate", "OnTutorTextUpdate"));
					Settings.DestroyDelayed(tutorFadeTime, tutorText.gameObject);
				}
				
				targetTimeScale = 1f;
				Settings.tutorialCompleted = true;

				ready = false;
				// Reloads the socket sequence from its start. Without a revive, the level restarts
				// from its full count and a revive is offered again. After a revive, sockets2Spawn
				// takes the remaining currentLevel, so plugged progress is kept. Then the lamp
				// turns off, the HUD hides, and DismissSocket clears the board.
				if (failed) //reset level
				{
                    Sounds.Stop();
                    Sounds.PlayForkRestart();
                    socketSequence = Settings.GetSocketSequence(level);
					socketSequenceIndex = 0;
					
					failed = false;
					tryingToPlug = false;
					if (!reviwed)
					{
						allowReviwing = true; //new lose -> reset reward videos
						currentLevel = level;
						sockets2Spawn = level;
						time2SpawnSocket = socketDelay;
						levelText.text = currentLevel.ToString();
					}
					else
					{
						sockets2Spawn = currentLevel;
						time2SpawnSocket = socketDelay;
					}
					ColorScheme.TurnOff();
					coinsGroup.SetActive(false);
					ColorScheme.currentScheme.OnCloseBuy ();
					Destroy(coinsGroup.GetComponent<iTween>());
					leaderboardShortcut.SetActive(false);
					Destroy(leaderboardShortcut.GetComponent<iTween>());
					iTween.ValueTo(gameObject, iTween.Hash("from", levelText.color.a, "to", 1f, "time", textFadeTime, "onupdate", "OnTextUpdate"));
					ColorScheme.currentScheme.RestoreSocketBar();
					
					StartCoroutine(DismissSocket(true, 0f, reviwed));
					reviwed = false;
				}
				else if (currentLevel <= 0) //new level
				{
					if (!ColorScheme.currentScheme.unlockSceneGO.activeSelf)  
					{
					    Sounds.Stop();
                        if (ColorScheme.currentLamp.isTurnedOn)
                        {
                            Sounds.PlayNote();
                        }
                        Sounds.PlayForkRestart();
                        currentLevel = level;
						sockets2Spawn = level;
						time2SpawnSocket = socketDelay;
						levelText.text = currentLevel.ToString();
						coinsText.text = Settings.coins.ToString();
					
						ColorScheme.currentScheme.RestoreSocketBar();
						ColorScheme.currentScheme.OnStartGameImpl();
						
						PlatformAdsManager.This.ShowBanner ();

						float delay = ColorScheme.TurnOff();
						coinsGroup.SetActive(false);
						Destroy(coinsGroup.GetComponent<iTween>());
						leaderboardShortcut.SetActive(false);
						Destroy(leaderboardShortcut.GetComponent<iTween>());
						iTween.ValueTo(gameObject, iTween.Hash("from", levelText.color.a, "to", 1f, "time", textFadeTime, "delay", delay, "onupdate", "OnTextUpdate"));
						StartCoroutine(SpawnFork(socketDelayMin+delay, false, false));
					}
				}
				else if (!tryingToPlug && levelStarted && !failed) //normal
				{
					tryingToPlug = true;
					
					foreach (Socket s in sockets)
					{
						// The first matching socket wins. Pitch is 1.1 − 0.6·(currentLevel/level):
						// with level 10, it is 0.5 with 10 sockets left, 0.8 with 5 left and 1.04
						// with 1 left. ColorScheme.OnPlug gets the progress 1 −
						// currentLevel/level.
						if (s != null && s.HasMatched(fork)) //success
						{
							fork.OnPlug(s, this);
							plugSocket = s;
							
							float pitch = Mathf.Lerp(1.1f, 0.5f, (float)currentLevel / level);
							Sounds.PlayPlug(s.coinSocket, pitch, false, 1.0f);
                            ColorScheme.OnPlug(1f - ((float)currentLevel / level));

							if (s.coinSocket && !Settings.coinsTutorialCompleted)
							{
								iTween.ValueTo(gameObject, iTween.Hash("from", tutorCoinsText.color.a, "to", 0f, "time", tutorFadeTime, "easetype", tutorEaseType, "ignoretimescale", true, "onupdate", "OnTutorCoinsTextUpdate"));
								Settings.DestroyDelayed(tutorFadeTime, tutorCoinsText.gameObject);
								Settings.coinsTutorialCompleted = true;
							}
							// Ends this frame's Update after a successful plug. Completion comes
							// later through OnPluggedComplete.
							return;
						}
					}
					
					//fail
					Socket closestSocket = null;
					float closestDist = float.MaxValue;
					foreach (Socket s in sockets)
					{
						float dist = s.transform.position.x;
						if (dist < closestDist)
						{
							closestDist = dist;
							closestSocket = s;
						}
					}
					
					// No socket matched. Clearing levelStarted stops spawning and further plugs
					// until a reset or a new level.
					levelStarted = false;
					ColorScheme.OnMissed();
					fork.OnMissed(socketPoint1.transform.position, this);
					Sounds.PlayMissed();
                    OnFailedOffers();
				}
			}
		  }
		}
	}

	/// <summary>
	/// Checks offers in a fixed priority: a revive (the video counter fires, a revive is still
	/// allowed, and a rewarded ad is ready), then an interstitial (its counter fires, and the
	/// method returns even if no ad is ready), then the buy-lamp prompt. The second argument is the
	/// number of sockets plugged this level. Example: level 8 with currentLevel 3 gives 5.
	/// </summary>
	private void OnFailedOffers()
	{
		if (PlatformAdsManager.This.StepVideoCounter(Settings.level, Settings.level - currentLevel))
		{
			if (allowReviwing)
			{
				if (PlatformAdsManager.This.RewardedVideoAdAvailable(true))
				{
					ColorScheme.currentScheme.ShowReviwe();
					return;
				}
			}
		}
		
		if (PlatformAdsManager.This.StepInterstitialCounter())
		{
			if (PlatformAdsManager.This.InterstitialAvailable(false))
			{
				screenDim.gameObject.SetActive(true);
				// The tween's target is read from the dim image's set alpha before that alpha is
				// set to 0. This lets the dim fade in up to its set opacity.
				iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", screenDim.color.a, "time", 0.3f, "easetype", iTween.EaseType.easeInOutSine, "onupdate", "OnDimScreenUpdate"));
				Color c = screenDim.color;
				c.a = 0f;
				screenDim.color = c;
			
				// The ad shows 1.2 s after the dim starts. Input is locked for 2 s, and the dim is
				// hidden after 2 s.
				PlatformAdsManager.This.ShowInterstitialDelayed(1.2f);
				
				Settings.instance.TryToLockInput(2f);
				
				StartCoroutine(HideScreenDim(2f));
			}
			return;
		}
		
		if (Settings.instance.StepBuyLampCounter())
		{
			ColorScheme.currentScheme.ShowBuyLamp ();
		}
	}
	
	private IEnumerator HideScreenDim(float delay)
	{
		yield return new WaitForSeconds(delay);
		
		screenDim.gameObject.SetActive(false);
	}
 
	private void OnDimScreenUpdate(float alpha)
	{
		Color c = screenDim.color;
		c.a = alpha;
		screenDim.color = c;
	}
  
    /// <summary>
    /// Init(true) puts the game in the state where the next tap starts a level. Then the board is
    /// cleared, fog tweens are removed, and both fogs are set to transparent on their materials.
    /// </summary>
    public void OnUnlockLamp()
    {
		Init (true);
		StartCoroutine(DismissSocket(false, 0f, false));
		iTween[] fogTweens = leftFog.GetComponents<iTween>();
		foreach (iTween tween in fogTweens)
		{
			Destroy(tween);
		}
		fogTweens = rightFog.GetComponents<iTween>();
		foreach (iTween tween in fogTweens)
		{
			Destroy(tween);
		}
		Color color = rightFog.GetComponent<SpriteRenderer>().material.color;
		color.a = 0f;
		rightFog.GetComponent<SpriteRenderer>().material.color = color;
		color = leftFog.GetComponent<SpriteRenderer>().material.color;
		color.a = 0f;
		leftFog.GetComponent<SpriteRenderer>().material.color = color;
    }
	
	/// <summary>
	/// Only plain sockets count down currentLevel. Example: level 3 goes 3 → 2 → 1 → 0. At 0, level
	/// becomes 4 and is saved and reported, the lamp turns on, input is locked for 1 s, and the
	/// next tap takes Update's new-level branch. Otherwise only the plugged socket is removed, and
	/// a coin socket adds its cost to the coins with a short-lived effect.
	/// </summary>
	private void OnPluggedComplete()
	{
		// Cleared first so the next tap can try to plug again.
		tryingToPlug = false;
		if (!plugSocket.coinSocket)
		{
			currentLevel--;
		}
		
		levelText.text = currentLevel.ToString();
		
		if (currentLevel <= 0)
		{
			Settings.instance.StepCoinSocketCounter();
			forceForkIndex = -1;
			levelStarted = false;
			level++;
			Settings.level = level;
            PlatformGameCenter.SetScore (level);

			if (PlatformAdsManager.This.StepRateCounter())
			{
				ColorScheme.currentScheme.ShowRate ();
			}
			
			ColorScheme.currentScheme.PunchGaleryButton(true);
			
			Settings.instance.TryToLockInput(1f);
			StartCoroutine(DismissSocket(false, 0f, false));
			// Set to transparent here. The new-level branch fades the level text back in.
			Color c = levelText.color;
			c.a = 0f;
			levelText.color = c;
			
			ColorScheme.TurnOn();
			Sounds.PlayTurnedOn();
			iTween[] fogTweens = leftFog.GetComponents<iTween>();
			foreach (iTween tween in fogTweens)
			{
				Destroy(tween);
			}
			fogTweens = rightFog.GetComponents<iTween>();
			foreach (iTween tween in fogTweens)
			{
				Destroy(tween);
			}
			Color color = rightFog.GetComponent<SpriteRenderer>().material.color;
			color.a = 0f;
			rightFog.GetComponent<SpriteRenderer>().material.color = color;
			color = leftFog.GetComponent<SpriteRenderer>().material.color;
			color.a = 0f;
			leftFog.GetComponent<SpriteRenderer>().material.color = color;
			
		}
		else
		{
			Settings.instance.StepCoinSocketCounter();
			
			StartCoroutine(DismissSocketByRef(plugSocket, false, 0f, false));
			
			levelText.text = currentLevel.ToString();

			if (plugSocket.coinSocket)
			{
				GameObject go = Instantiate(coinSocketVFXPrefab, plugSocket.gameObject.transform.position, Quaternion.identity);
				Settings.coins += plugSocket.coinSocketCost;
				coinsText.text = Settings.coins.ToString();
				Destroy(go, 5f);
			}
		}
	}

	/// <summary>
	/// iTween calls this by name with the tweened value. Only the alpha changes.
	/// </summary>
	private void OnTextUpdate(float value)
	{
		Color c = levelText.color;
		c.a = value;
		levelText.color = c;
	}
	
	/// <summary>
	/// The tutorial texts' objects go to Settings.DestroyDelayed once their tutorial ends. After
	/// that, the field compares equal to null and the update is skipped.
	/// </summary>
	private void OnTutorTextUpdate(float value)
	{
      if (tutorText != null)
      {
		Color c = tutorText.color;
		c.a = value;
		tutorText.color = c;
	  }
	}
  
	private void OnTutorCoinsTextUpdate(float value)
	{
      if (tutorCoinsText != null)
      {
		Color c = tutorCoinsText.color;
		c.a = value;
		tutorCoinsText.color = c;
	  }
	}
  
	/// <summary>
	/// Applies one alpha to every child Text, so the title fades as a whole.
	/// </summary>
	private void OnTitleTextUpdate(float value)
	{
      if (titleText != null)
      {
      	Text[] texts = titleText.GetComponentsInChildren<Text>();
      	foreach (Text text in texts)
		  {
            Color c = text.color;
		    c.a = value;
		    text.color = c;
		  }
	  }
	}

	/// <summary>
	/// Finishes a miss. It runs once per failure, thanks to the failed guard. The fork waves,
	/// sockets slide out, and the leaderboard shortcut and coins fade in over 0.3 s after a 0.3 s
	/// delay. The offers already ran in Update when the miss happened.
	/// </summary>
	private void OnMissedComplete()
	{
        if (failed)
        {
            return;
        }
        failed = true;
		
		ColorScheme.currentScheme.PunchGaleryButton(true);
		
		Settings.instance.StepCoinSocketCounter();
		
		fork.StartWaving();
		
		DismissSocketOnly();
			
		leaderboardShortcut.SetActive(true);
		leaderboardShortcut.GetComponent<CanvasGroup>().alpha = 0;
		coinsGroup.SetActive(true);
		coinsGroup.GetComponent<CanvasGroup>().alpha = 0;
		iTween.ValueTo(coinsGroup, iTween.Hash("from", 0f, "to", 1f, "time", 0.3f, "delay", 0.3f, "onupdate", "CoinsGroupUpdate", "onupdatetarget", gameObject));

		float intensity = 0.7f;
		iTween.ShakeRotation(Camera.main.gameObject, new Vector3(intensity, intensity, intensity), 0.2f);
	}
	
	/// <summary>
	/// The timeout version of OnMissedComplete. It also stops play by clearing levelStarted, uses
	/// ColorScheme.OnOverwait, fades the HUD after 1 s over 0.5 s, and runs the offers itself.
	/// </summary>
	public void OnFailed()
	{
        if (failed)
        {
           return;
        }
        failed = true;
        // Stops any further sockets from spawning after a timeout failure, until the next plug
        // has arrived.
        sockets2Spawn = 0;
        levelStarted = false;
			
		Settings.instance.StepCoinSocketCounter();
		
		ColorScheme.currentScheme.PunchGaleryButton(true);
		
		fork.StartWaving();
		DismissSocketOnly();
		
		Sounds.PlayMissed();
			
		ColorScheme.OnOverwait();
		
		leaderboardShortcut.SetActive(true);
		leaderboardShortcut.GetComponent<CanvasGroup>().alpha = 0;
		coinsGroup.SetActive(true);
		coinsGroup.GetComponent<CanvasGroup>().alpha = 0;
		iTween.ValueTo(coinsGroup, iTween.Hash("from", 0f, "to", 1f, "time", 0.5f, "delay", 1f, "onupdate", "CoinsGroupUpdate", "onupdatetarget", gameObject));
		
		float intensity = 0.7f;
		iTween.ShakeRotation(Camera.main.gameObject, new Vector3(intensity, intensity, intensity), 0.2f);
		
		OnFailedOffers();
	}
	
	/// <summary>
	/// One tween on coinsGroup drives the alpha of both HUD groups, so they fade together.
	/// </summary>
	private void CoinsGroupUpdate(float value)
	{
		coinsGroup.GetComponent<CanvasGroup>().alpha = value;
		leaderboardShortcut.GetComponent<CanvasGroup>().alpha = value;
	}
	
}
