/*
 * On enable, optionally resets local scale to startScale, tweens x and y toward endScale, and
 * sends listenerMessage to an optional listener when iTween reports completion.
 */
using UnityEngine;

public class UIScaleTween : MonoBehaviour 
{
	public Vector3 startScale = new Vector3(1f,1f,1f);
	public Vector3 endScale   = new Vector3(1f,1f,1f);

	public float time = 1f;
	public float delay = 0.1f;

	public iTween.EaseType easeType;
	public iTween.LoopType loopType 	= iTween.LoopType.none;
	
	[HideInInspector]
	public GameObject 			listener;
	[HideInInspector]
	public string				listenerMessage;

	public bool setStartScale = true;

	void OnEnable()
	{
		if (setStartScale)
		{
			gameObject.transform.localScale = startScale;
		}

		// Only x and y are tweened, so z keeps startScale.z or whatever scale it had before.
		iTween.ScaleTo(gameObject, iTween.Hash("x", endScale.x, "y", endScale.y, "easeType", easeType, "loopType", loopType, "time", time, "delay", delay, "oncomplete", "OnScaleComplete"));
	}
	
	void Update()
	{

	}

	void OnScaleComplete()
	{
		// A null listener skips notification; a set listener needs a method named by
		// listenerMessage.
		if (listener != null) 
		{
			listener.SendMessage(listenerMessage);
		}
	}
}
