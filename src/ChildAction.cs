/*
 * Passes a click on this child, as the named message, to its parent and that parent's ancestors,
 * with the child as the argument.
 */
using UnityEngine;

public class ChildAction : MonoBehaviour 
{
	public string functionName;

	void OnClick()
	{
		transform.parent.SendMessageUpwards( functionName,
		                                    gameObject,
		                                    SendMessageOptions.DontRequireReceiver );
	}
}
