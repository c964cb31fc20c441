using UnityEngine;

public class NoUnload : MonoBehaviour
{

	// Use this for initialization
	void Awake () {
		// Keeps this object alive across scene loads.
		DontDestroyOnLoad(this.transform.gameObject);
	}
}
