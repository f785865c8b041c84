/*
 * Declares inspector settings for game screenshots (a folder path, a key, cameras, render textures
 * and UI canvas references) plus two private fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameScreenShotMaker : MonoBehaviour 
{
	public string			location = "C:/Screenshots";
	public KeyCode			key;
	public Camera[]			cameras;
	public RenderTexture[]	rts;
	public CanvasScaler		canvasScaler;
	public Canvas			canvas;
	public bool				restoreTimeScale;

	private int number;
	private bool waitForCapture;
}
