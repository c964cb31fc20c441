// Stand-in for NGUI's UICamera: delivers the player's input (the example's taps) to the object
// touched as NGUI's event messages (OnPress, OnSelect, OnClick). onCustomInput, when set,
// is asked once per input and blocks it by answering false; input aimed at nothing goes to fallThrough.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ClickNotification
	{
		None, Always
	}

	/// <summary>What NGUI knows of one mouse button or finger.</summary>
	public class MouseOrTouch
	{
		public Vector2 pos, delta, totalDelta;
		public Camera pressedCam;
		public GameObject current, pressed, dragged;
		public float clickTime;
		public ClickNotification clickNotification = ClickNotification.Always;
		public bool touchBegan = true, pressStarted, dragStarted;
	}

	public delegate bool OnCustomInput();
	public static OnCustomInput onCustomInput;
	public static GameObject fallThrough;
	public static GameObject selectedObject;
	/// <summary>The finger of the event being delivered; -1 is the left mouse button.</summary>
	public static int currentTouchID = -1;
	static Dictionary<int, MouseOrTouch> mTouches = new Dictionary<int, MouseOrTouch>();

	public bool allowMultiTouch = true;

	public static MouseOrTouch GetTouch(int id, bool createIfMissing)
	{
		MouseOrTouch t;
		if (!mTouches.TryGetValue(id, out t) && createIfMissing)
		{
			mTouches[id] = t = new MouseOrTouch();
		}
		return t;
	}

	/// <summary>NGUI hits only what is drawn: the object and its parents are active, and none is a disabled or transparent widget or panel.</summary>
	public static bool IsDrawn(GameObject target)
	{
		if (!target.activeInHierarchy)
		{
			return false;
		}
		for (Transform t = target.transform; t != null; t = t.parent)
		{
			if (!Draws(t))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>The object itself is drawn: active, and not a disabled or transparent widget or panel.</summary>
	public static bool Draws(Transform t)
	{
		UIRect rect = t.GetComponent<UIRect>();
		return t.gameObject.activeSelf && (rect == null || (rect.enabled && rect.alpha > 0));
	}

	/// <summary>A tap on target (null: on nothing): OnPress(true), OnSelect, OnPress(false), OnClick. False when the input was blocked or nobody was there.</summary>
	public static bool Tap(GameObject target)
	{
		if (target == null)
		{
			target = fallThrough;
		}
		if ((onCustomInput != null && !onCustomInput()) || target == null || !IsDrawn(target))
		{
			return false;
		}
		currentTouchID = -1;
		MouseOrTouch t = GetTouch(currentTouchID, true);
		t.pos = Input.mousePosition;
		t.current = t.pressed = target;
		t.delta = t.totalDelta = Vector2.zero;
		t.dragged = null;
		t.touchBegan = t.pressStarted = true;
		t.dragStarted = false;
		target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		if (selectedObject != target)
		{
			if (selectedObject != null)
			{
				selectedObject.SendMessage("OnSelect", false, SendMessageOptions.DontRequireReceiver);
			}
			selectedObject = target;
			target.SendMessage("OnSelect", true, SendMessageOptions.DontRequireReceiver);
		}
		t.touchBegan = false;
		target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		t.clickTime = RealTime.time;
		t.pressed = null;
		t.pressStarted = false;
		return true;
	}
}
