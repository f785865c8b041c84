using UnityEngine;

/// <summary>
/// Holds a screenshot manager reference and a frame rate, with no behaviour of its own.
/// </summary>
public class GIFMaker : MonoBehaviour 
{
	public Screenshot screenshotManager;
	public int frameRate = 12;

	#region Mono
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
	#endregion
}
