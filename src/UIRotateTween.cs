/*
 * On enable, either punches the z rotation by angle or rotates to it with iTween, using the
 * configured time, delay, ease and loop type.
 */
using UnityEngine;

public class UIRotateTween : MonoBehaviour 
{
	public float angle;
	public float time;
	public float delay = 0f;

	public iTween.EaseType easeType;
	public iTween.LoopType loopType 	= iTween.LoopType.none;

	public bool punchMode = false;

	void OnEnable()
	{
		if(punchMode)
		{
			// Punch mode swings around the current rotation and settles back rather than ending at
			// angle.
			iTween.PunchRotation(gameObject, iTween.Hash("z", angle, "time", time, "delay", delay, "easetype", easeType, "loopType", loopType));
		}
		else
		{
			iTween.RotateTo(gameObject, iTween.Hash("z", angle, "time", time, "delay", delay, "easetype", easeType, "loopType", loopType));
		}
	}

	void Update()
	{

	}
}
