/*
 * Passes a click up the parent chain as an OnClick message.
 */
using UnityEngine;

public class Clickable : MonoBehaviour
{
    public void ReceiveClick()
    {
        gameObject.SendMessageUpwards("OnClick", gameObject, SendMessageOptions.DontRequireReceiver);
    }
}
