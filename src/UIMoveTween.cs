/*
 * On enable, places the RectTransform at a start anchored position and tweens a Vector3 toward an
 * end anchored position, applying each iTween update in OnUpdateValue.
 */
using UnityEngine;

public class UIMoveTween : MonoBehaviour 
{
	public float delay = 0f;
	public float time;
	
	public iTween.EaseType easeType;
	
	public RectTransform startMovePos;
	public RectTransform endMovePos;
	
	void OnEnable()
	{
		// Setting the start first means the object does not show its old position while the tween
		// delay runs.
		gameObject.GetComponent<RectTransform>().anchoredPosition3D = startMovePos.anchoredPosition3D;
		iTween.ValueTo(gameObject, iTween.Hash("from", startMovePos.anchoredPosition3D, "to", endMovePos.anchoredPosition3D, "time", time, "delay", delay, "easetype", easeType, 
			"onupdate", "OnUpdateValue"));
	}
	
	public void OnUpdateValue(Vector3 pos)
	{
		gameObject.GetComponent<RectTransform>().anchoredPosition3D = pos;
	}
}
