using UnityEngine;

public class TestFairyController : MonoBehaviour {
	// Use this for initialization
	void Start () {
	}
}
