/*
 * Serializable colour settings: a base colour with value and saturation offset ranges, and a
 * scheme grouping background, glow and fog colours.
 */
using System;
using UnityEngine;

[Serializable]
public class ColorSchemeColor
{
	public Color color = Color.white;
	public float valueOffsetMin;
	public float valueOffsetMax;
	public float saturationOffsetMin;
	public float saturationOffsetMax;

	public Color random
	{
		get
		{
			return color;
		}
	}
}

[Serializable]
public class ColorSchemeData
{
	public ColorSchemeColor background;
	public ColorSchemeColor glow;
	public ColorSchemeColor fog;
}
