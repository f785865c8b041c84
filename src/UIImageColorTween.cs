/*
 * On enable, sets the Image color to a start color and runs an iTween value tween whose
 * interpolated colors OnUpdateValue writes onto the Image each update.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIImageColorTween : MonoBehaviour 
{
	public float delay = 0f;
	public float time;
	
	public iTween.EaseType easeType;
	
	public Color startColor;
	public Color endColor;
	
	void OnEnable()
	{
		gameObject.GetComponent<Image>().color = startColor;
		iTween.ValueTo(gameObject, iTween.Hash("from", startColor, "to", endColor, "time", time, "delay", delay, "easetype", easeType, 
			"onupdate", "OnUpdateValue"));
	}
	
	public void OnUpdateValue(Color col)
	{
		gameObject.GetComponent<Image>().color = col;
	}
}
