/*
 * Serializable settings record with a name, enable flag, level range, forbidden counters,
 * parameter vectors and delay fields.
 */
using System;
using UnityEngine;

[Serializable]
public class SocketVariant
{
	public string name = "var";
	public bool enable = true;
	public int levelFrom = 1;
	public int levelTo = -1;
	public int forbiddenStarted;
	public int forbiddenFor = 1;
	public Vector2[] parameters;

	[HideInInspector]
	public int index = 0;

	public float lastDelay;
	
	[HideInInspector]
	public int currentDelay = 0;
}
