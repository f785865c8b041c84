/*
 * On enable, sets local scale to a start value and starts an iTween scale toward, or punch by, the
 * end value, forwarding iTween's onstart callback as OnScaleStart to an optional listener.
 */
using UnityEngine;

public class ScaleTween : MonoBehaviour 
{
	public Vector2 startScale = new Vector3(1f,1f,1f);
	public Vector2 endScale   = new Vector3(1f,1f,1f);
	
	public float time = 1f;
	public float delay = 0.1f;
	public bool isPunchScale = false;
	public iTween.EaseType easeType;
	public iTween.LoopType loopType 	= iTween.LoopType.none;
	
	public GameObject			onStartListener = null;

	void OnEnable()
	{
		gameObject.transform.localScale = startScale;
		if (isPunchScale == false) 
		{
			iTween.ScaleTo(gameObject, iTween.Hash("x", endScale.x, "y", endScale.y, "easeType", easeType, "loopType", loopType, "time", time, "delay", delay, "onstart", "OnScaleStart"));
		}
		else
		{
			// In punch mode iTween uses endScale as the punch amount around the current scale
			// rather than as a final target.
			iTween.PunchScale(gameObject, iTween.Hash("x", endScale.x, "y", endScale.y, "easeType", easeType, "loopType", loopType, "time", time, "delay", delay, "onstart", "OnScaleStart"));
		}


	}
	
	void OnScaleStart()
	{
		// With no listener set, the start callback is simply ignored.
		if (onStartListener != null) 
		{
			onStartListener.SendMessage("OnScaleStart");
		}
	}
	
	void Update()
	{
		
	}
}
