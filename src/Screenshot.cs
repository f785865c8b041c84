using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Screenshot
/// 
/// This captures a screenshot of the level into
/// a render texture. All variables are public
/// in order for designers to modify them easily.
/// </summary>
public class Screenshot : MonoBehaviour 
{
	/// <summary>
	/// The this singleton instance. Used to 
	/// ensure global access
	/// </summary>
	private static Screenshot This;

	/// <summary>
	/// The render texture used to 
	/// capture a full screenshot
	/// </summary>
	public RenderTexture rt1;

	/// <summary>
	/// The delay from which the 
	/// render of the scene happens
	/// </summary>
	public float time1Min;
	
	/// <summary>
	/// The max delay from which the 
	/// render of the scene happens
	/// </summary>
	public float time1Max;

	public Text levelText;
	public Text levelCounter;

	/// <summary>
	/// The camera used to render the
	/// image.
	/// </summary>
	private Camera camera;

	/// <summary>
	/// The full screenshot array.
	/// </summary>
	private static Texture2D capture1;

	private RenderTexture finalRT;

	/// <summary>
	/// Is the current capture dirty
	/// </summary>
	private bool dirty;

	private bool enablingFromCapture;

	/// <summary>
	/// Valid only once OnEnable has set the singleton.
	/// </summary>
	public static Camera activeCamera { get { return This.camera; } }
	
	public static Texture2D texture1 
	{ 
		get 
		{ 
			// The render texture is copied lazily on the first read after the camera has rendered
			// it; until then the previous capture is returned.
			if (This.dirty) 
			{
				// ReadPixels reads from the active render texture, which stays set to rt1
				// afterwards.
				RenderTexture.active = This.rt1;
				capture1.ReadPixels(new Rect(0, 0, capture1.width, capture1.height), 0, 0);
				capture1.Apply();

				This.dirty = false;
			}
			return capture1; 
		} 
	}

	void OnEnable()
	{
		This = this;

		camera = GetComponent<Camera>();
		camera.targetTexture = rt1;
		// capture1 is static and sized from the first rt1. Later instances reuse it, so rt1 must
		// keep that size.
		if (capture1 == null)
		{
			capture1 = new Texture2D(camera.targetTexture.width, camera.targetTexture.height, TextureFormat.RGB24, false);
		}
		// The camera stays off and renders only when TakeOne enables it.
		camera.enabled = false;
	}

	/// <summary>
	/// Returns time1Max, the longest possible delay. The render itself lands a frame or two later.
	/// </summary>
	public static float Take(int level)
	{
		This.levelCounter.text = level.ToString();
		This.TakeImpl();
		return This.time1Max;
	}

	public void TakeImpl()
	{
		// The float Random.Range includes both ends, so 0.5 and 1.5 allow any delay from 0.5 to
		// 1.5 seconds.
		StartCoroutine(TakeOne(Random.Range(time1Min, time1Max), rt1));
	}
	
	IEnumerator Disable()
	{
		// Two end-of-frame waits keep the camera on for at least one render into the texture.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		camera.enabled = false;
		dirty = true;
	}
	
	IEnumerator TakeOne(float delay, RenderTexture texture)
	{
		yield return new WaitForSeconds(delay);
		
		camera.targetTexture = texture;
		camera.enabled = true;
		
		StartCoroutine(Disable());
	}
}
