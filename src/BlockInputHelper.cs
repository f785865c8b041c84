using UnityEngine;

/// <summary>
/// Start and Update are empty, so this component runs no per-frame logic.
/// </summary>
public class BlockInputHelper : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
