/*
 * Passes a click on this child, as OnClick, to its parent and that parent's ancestors, with the
 * child as the argument.
 */
using UnityEngine;

public class ChildClick : MonoBehaviour {

	void Start ()
	{
	}
	
	void Update ()
	{
	}

	void OnClick()
	{
		transform.parent.SendMessageUpwards("OnClick", 
		                                    gameObject, 
		                                    SendMessageOptions.DontRequireReceiver);
	}
}
