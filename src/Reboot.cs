using UnityEngine;

public class Reboot : MonoBehaviour 
{

	// Use this for initialization
	void Start () 
	{
		// Loads the "Boot" scene as soon as this starts, restarting the game flow.
		Application.LoadLevel("Boot");
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
