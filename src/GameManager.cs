using UnityEngine;
using System.Collections;

/// <summary>
/// Scene-wide singleton for delayed jobs that must outlive the objects they act on.
/// </summary>
public class GameManager : MonoBehaviour
{
	public static GameManager This;

	void Awake()
	{
		This = this;
	}

	/// <summary>
	/// Turns obj on or off after delay seconds of game time.
	/// </summary>
	public void EnableObject(GameObject obj, float delay, bool enable)
	{
		StartCoroutine(EnableObjectDelayed(obj, delay, enable));
	}

	IEnumerator EnableObjectDelayed(GameObject obj, float delay, bool enable)
	{
		yield return new WaitForSeconds(delay);

		if (obj != null)
		{
			obj.SetActive(enable);
		}
	}
}
