/*
 * Singleton that wraps Unity's static Input calls behind a global enable switch and also collects
 * NGUI events. Start makes it UICamera's fall-through target, so NGUI sends it hover, press,
 * click, drag, drop, scroll and key callbacks, which set fields read through the public
 * properties. Per-event flags such as Pressed, Clicked and DragDelta hold only until LateUpdate
 * clears them, so readers must check them in the frame they were set. Hovering, Touching and the
 * tracked touch id persist across frames. LateUpdate also handles Escape by calling only the
 * newest back-pressed subscriber.
 */
using UnityEngine;

public class InputManager : MonoBehaviour
{ 
	public delegate void BackPressedDelegate();
	/// <summary>
	/// Handlers stack: Escape calls only the last one added, so removing a handler returns Back to
	/// the one added before it.
	/// </summary>
	public static event BackPressedDelegate backPressedEvent;
	
	protected InputManager(){}
	public static InputManager GetInstance()
	{
		return _instance;
	}
	
	/// <summary>
	/// A second instance destroys its whole GameObject, leaving the first as the one GetInstance
	/// returns.
	/// </summary>
	protected void Awake()
	{
		if( _instance != null && _instance != this )
		{
			Destroy( this.gameObject );
			return;
		}

		_instance = this;
	}
	
	private static InputManager _instance;
	/// <summary>
	/// Static, so the switch is shared and works before any Awake; it gates only the wrapper
	/// methods below.
	/// </summary>
	private static bool _allowInput = true;
	
	private bool mHovering = false;
	private bool mPressed = false;
	private bool mTouching = false;
	private bool mClicked = false;
	private bool mDoubleClicked = false;
	private bool mSelectedNewObject = false;
	private bool mDraggedSinceDown = false;
	private Vector2 mDragDelta = Vector2.zero;
	private GameObject mDragObject = null;
	private Transform mClickedObject = null;
	private float mScrollDelta = 0;
	private KeyCode mKey = 0;
	/// <summary>
	/// int.MinValue marks that no touch is being tracked.
	/// </summary>
	private int mDownId = int.MinValue;

	
	public Vector3 mousePosition
	{
		get
		{
			return Input.mousePosition;
		}
	}
	
	public static void EnableInputs()
	{
		_allowInput = true;
	}
	public static void DisableInputs()
	{
		_allowInput = false;
	}
	public static bool InputEnabled()
	{
		return _allowInput;
	}
	
	// overloaded input functions that first check for the global enable/disable	
	public static float GetAxis(string axisName)
	{
		if( _allowInput )
		{
			return Input.GetAxis(axisName);
		}
		return 0f;
	}
	
	public static bool GetMouseButton(int button)
	{
		if( _allowInput )
		{
			return Input.GetMouseButton(button);
		}
		return false;
	}
	public static bool GetMouseButtonDown(int button)
	{
		if( _allowInput )
		{
			return Input.GetMouseButtonDown(button);
		}
		return false;
	}
	public static bool GetKey(KeyCode key)
	{
		if( _allowInput )
		{
			return Input.GetKey(key);
		}
		return false;
	}
	public static bool GetKeyDown(string key)
	{
		if( _allowInput )
		{
			return Input.GetKeyDown(key);
		}
		return false;
	}
	public static bool GetButton(string buttonName)
	{
		if( _allowInput )
		{
			return Input.GetButton(buttonName);
		}
		return false;
	}
	public static bool GetButtonDown(string buttonName)
	{
		if( _allowInput )
		{
			return Input.GetButtonDown(buttonName);
		}
		return false;
	}

	public void Start()
	{
		ResetFlags();
		
		// All input caught by UICamera will be passed off to this class
		UICamera.fallThrough = gameObject;
	}
	public void LateUpdate()
	{
		// Read straight from Input, so Escape still works while DisableInputs is in effect.
		if( Input.GetKeyDown(KeyCode.Escape) )
		{
			// check for back pressed destinations
			if( backPressedEvent != null )
			{
				// invoke the most recent one
				var backDestinations = backPressedEvent.GetInvocationList();
				// GetInvocationList returns handlers in subscription order, so the last entry is
				// the newest.
				backDestinations[backDestinations.Length-1].DynamicInvoke();
			}
		}
		
		// Clearing here, after the frame's Update calls, limits each event flag's life to one
		// frame.
		ResetFlags();
	}
	////////////////////////////////////////////////
	// private functions ///////////////////////////
	////////////////////////////////////////////////
	private void ResetFlags()
	{
		mSelectedNewObject = false;
		mClicked = false;
		mDoubleClicked = false;
		mPressed = false;
		mDragDelta = Vector2.zero;
		mScrollDelta = 0;
		mDragObject = null;
		mClickedObject = null;
		mKey = 0;
	}
	
	////////////////////////////////////////////////
	// NGUI Callback Methods ///////////////////////
	// Get called ONLY if the InputManager has been
	// registered with UICamera.fallThrough //
	////////////////////////////////////////////////
	
	private void OnHover( bool isOver )
	{
		mHovering = isOver;
	}

	private void OnPress( bool isDown )
	{
		int touchId = UICamera.currentTouchID;
		// A press starts tracking only when nothing is tracked, and a release counts only from the
		// touch id that started it. Example: finger 0 down, finger 1 down, finger 1 up leaves
		// Touching true until finger 0 lifts.
		if( isDown && !mTouching )
		{
			mPressed = true;
			mTouching = true;
			mDownId = touchId;
			mDraggedSinceDown = false;
		}
		else if( touchId == mDownId )
		{
			mTouching = false;
			mDownId = int.MinValue;
		}
	}
	private void OnClick()
	{
		// ignore click if there was a drag associated
		if( !mDraggedSinceDown )
		{
			mClicked = true;
		}
	}
	
	private void OnDoubleClick()
	{
		mDoubleClicked = true;
	}
	
	private void OnSelect( bool selected )
	{
		mSelectedNewObject = true;
	}

	private void OnDrag( Vector2 delta )
	{
		mDragDelta = delta;
		// Stays set until the next tracked press, which suppresses the click NGUI sends at
		// release.
		mDraggedSinceDown = true;
	}
	
	private void OnDrop( GameObject drag )
	{
		mDragObject = drag;
	}

	private void OnScroll( float delta )
	{
		mScrollDelta = delta;
	}
	
	private void OnKey( KeyCode key )
	{
		mKey = key;
	}
	
	////////////////////////////////////////////////
	// Public Accessor Methods /////////////////////
	////////////////////////////////////////////////
	
	public bool Hovering
	{
		get
		{
			return mHovering;
		}
	}
	
	public bool Touching
	{
		get
		{
			return mTouching;
		}
	}

	public bool Pressed
	{
		get
		{
			return mPressed;
		}
	}
	
	public void ConsumePress()
	{
		// Lets a handler claim the press so code reading Pressed later in the same frame sees
		// false.
		mPressed = false;
	}
	
	public bool Clicked
	{
		get
		{
			return mClicked;
		}
	}
	
	public bool DoubleClicked
	{
		get
		{
			return mDoubleClicked;
		}
	}

	public bool SelectedNewObject
	{
		get
		{
			return mSelectedNewObject;
		}
	}

	public Vector2 DragDelta
	{
		get
		{
			return mDragDelta;
		}
	}

	public GameObject DragObject
	{
		get
		{
			return mDragObject;
		}
	}

	public Transform ClickedObject
	{
		get
		{
			return mClickedObject;
		}
	}

	public float ScrollDelta
	{
		get
		{
			return mScrollDelta;
		}
	}
	
	public KeyCode PressedKey
	{
		get
		{
			return mKey;
		}
	}
	
	public class TouchInstance : UICamera.MouseOrTouch
	{
		/// <summary>
		/// Builds a separate object holding the NGUI touch's field values as they are at the time
		/// of the call.
		/// </summary>
		public TouchInstance(UICamera.MouseOrTouch touch)
		{
			clickNotification 	= touch.clickNotification;
			clickTime			= touch.clickTime;
			current				= touch.current;
			delta				= touch.delta;
			dragged				= touch.dragged;
			dragStarted			= touch.dragStarted;
			pos					= touch.pos;
			pressed				= touch.pressed;
			pressedCam			= touch.pressedCam;
			pressStarted		= touch.pressStarted;
			totalDelta			= touch.totalDelta;
			touchBegan			= touch.touchBegan;
		}
	}
	
	public Vector2 TouchPosition
	{
		get
		{
			if( mTouching )
			{
				// Uses the id recorded at press time; with no tracked touch the position is zero.
				return GetTouch( mDownId ).pos;
			}
			return Vector2.zero;
		}
	}
	
	public TouchInstance GetTouch( int id )
	{
		// Returns null when UICamera has no touch for this id; otherwise it wraps that touch in a
		// new TouchInstance.
		UICamera.MouseOrTouch touch = UICamera.GetTouch( id, false );
		
		if( touch == null )
		{
			return null;
		}
		
		return new TouchInstance( touch );
	}
}
