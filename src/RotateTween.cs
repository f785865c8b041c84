/*
 * Each time the object is enabled, iTween rotates it to a fixed z angle and, on completion, sends
 * OnRotateTween to every listener registered since that enable.
 */
using UnityEngine;
using System.Collections.Generic;

public class RotateTween : MonoBehaviour 
{
	public float angle;
	public float time;
	public float delay = 0f;
	
	public iTween.EaseType easeType;
	
	[HideInInspector]
	public List<GameObject> listeners      = new List<GameObject>();
	
	
	void OnEnable()
	{
		listeners.Clear();
		iTween.RotateTo(gameObject, iTween.Hash("z", angle, "time", time, "delay", delay, "easetype", easeType, "oncomplete", "OnTween"));
	}
	
	void Update()
	{

	}
	
	public void OnTween()
	{
		foreach(GameObject listener in listeners)
		{
			listener.SendMessage("OnRotateTween");
		}
	}
}
