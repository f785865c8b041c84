/*
 * On each enable, snaps the object to a start transform and uses iTween to move it to an end
 * transform, then sends OnMoveTween to every registered listener when the tween completes.
 * Separately, two countdowns started on enable each spawn an optional effect prefab at its own
 * position when they run out, and destroy it five seconds later.
 */
using UnityEngine;
using System.Collections.Generic;

public class MoveTween : MonoBehaviour 
{
	public float delay = 0f;
	public float time;
	public float vfxTime;
	public float vfxTime2;

	public iTween.EaseType easeType;

	public Transform startMovePos;
	public Transform endMovePos;
	public GameObject tweenEndVFX;
	public Transform tweenEndVFXPos;
	public GameObject tweenEndVFX2;
	public Transform tweenEndVFX2Pos;
	
	[HideInInspector]
	public List<GameObject> listeners      = new List<GameObject>();
	float curTime1;
	float curTime2;

	void OnEnable()
	{
		// A vfxTime of 0 or less never passes the check in Update, so that effect is not spawned
		// on this run.
		curTime1 = vfxTime;
		curTime2 = vfxTime2;
		// Listeners are cleared on every enable, so an object must register after this component
		// is enabled to hear about that run.
		listeners.Clear();
		gameObject.transform.position = startMovePos.position;
		iTween.MoveTo(gameObject, iTween.Hash("position", endMovePos.position, "time", time, "delay", delay, "easetype", easeType, 
			"oncomplete", "OnTween"));
	}


	void Update()
	{
		if (curTime1 > 0f)
		{
			curTime1 -= Time.deltaTime;
			if (curTime1 < 0.001f)
			{
				// Setting -1 stops this countdown from firing again until the next enable resets
				// it.
				curTime1 = -1f;

				if (tweenEndVFX != null)
				{
					GameObject vfx = Instantiate(tweenEndVFX, tweenEndVFXPos.position, Quaternion.identity);
					Destroy(vfx, 5f);
				}
			}
		}

		if (curTime2 > 0f)
		{
			curTime2 -= Time.deltaTime;
			if (curTime2 < 0.001f)
			{
				curTime2 = -1f;
				
				if (tweenEndVFX2 != null)
				{
					GameObject vfx = Instantiate(tweenEndVFX2, tweenEndVFX2Pos.position, Quaternion.identity);
					Destroy(vfx, 5f);
				}
			}
		}
	}

	public void OnTween()
	{
		// Listeners are called in the order they were added, by message name, so each needs an
		// OnMoveTween method.
		foreach(GameObject listener in listeners)
		{
			listener.SendMessage("OnMoveTween");
		}
	}
}
