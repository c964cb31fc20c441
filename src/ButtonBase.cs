/*
 * Base for tappable buttons: pressing swaps the frame sprite and pulses the scale, and clicking
 * sends a named message upward and plays a sound. Press messages set _isPressed and call Refresh,
 * which picks the sprite and the target scale; Update eases the real scale toward that target each
 * frame. Subclasses set _functionName, sprites and _sfx after base.Awake, which copies SFX into
 * _sfx. A locked button ignores both press and click.
 */
using UnityEngine;

public class ButtonBase : MonoBehaviour {

	public SoundManager.Sfx		SFX;

	protected GameObject 		_up;
	protected GameObject 		_down;
	protected GameObject 		_left;
	protected GameObject 		_right;

	protected UISprite 			_frame;
	protected GameObject 		_target;

	protected string 			_functionName;

	protected SoundManager.Sfx 	_sfx;
	protected string 			_spriteName;
	protected string 			_spriteNamePress;
	protected float 			_scaleAtRest = 1.0f;
	protected float 			_scaleAtPeak = 1.05f;


	private bool 				_isPressed;
	protected bool isPressed { get { return _isPressed; } }

	private bool 				_isLocked;
	public bool isLocked { get { return _isLocked;} }

	private float 				_targetScale	= 1.0f;
	
	protected virtual void Awake()
	{
		if( _frame == null )
		{
			_frame = GetComponent<UISprite>();
		}

		_isPressed = false;
		_targetScale = _scaleAtRest;
		_sfx = SFX;
	}

	public virtual void Start()
	{
		if(_target == null)
		{
			// With no target assigned, messages start from the parent, so handlers on the button
			// itself are not reached.
			_target = gameObject.transform.parent.gameObject;
		}
	}

	protected virtual void Update()
	{
		float scale = transform.localScale.x;
		// Scale moves 0.1 per second; while pressed, reaching the target flips it between rest and
		// peak, so going from 1.0 to 1.05 takes 0.5 s each way and the button keeps pulsing until
		// released.
		float change = 0.1f * RealTime.deltaTime;
		bool reachedTarget = false;
		if( !_isPressed )
		{
			_targetScale = _scaleAtRest;
		}
		if( scale < _targetScale )
		{
			scale += change;
			if( scale >= _targetScale )
			{
				scale = _targetScale;
				reachedTarget = true;
			}
		}
		else if( scale > _targetScale )
		{
			scale -= change;
			if( scale <= _targetScale )
			{
				scale = _targetScale;
				reachedTarget = true;
			}
		}

		if( reachedTarget && _isPressed )
		{
			if( _targetScale == _scaleAtPeak )
			{
				_targetScale = _scaleAtRest;
			}
			else
			{
				_targetScale = _scaleAtPeak;
			}
		}

		transform.localScale = Vector3.one * scale;
	}

	void OnPress( bool isPressed )
	{
		if( (enabled) && !_isLocked )
		{
			_isPressed = isPressed;
			Refresh();
		}
	}

	protected virtual void OnClick()
	{
		if( (enabled) && !_isLocked)
		{
			TriggerAction();
		}
	}

	public virtual void Refresh()
	{
		if(_isPressed)
		{
			_targetScale = _scaleAtPeak;
			if(_frame != null)
			{
				_frame.spriteName = _spriteNamePress;
			}
		}
		else
		{
			_targetScale = _scaleAtRest;
			if(_frame != null)
			{
				_frame.spriteName = _spriteName;
			}
		}
	}

	protected void TriggerAction()
	{
		if( string.IsNullOrEmpty(_functionName) == true )
			return;

		// The button's own GameObject is passed as the argument; with an empty message name no
		// sound plays either.
		_target.SendMessageUpwards(_functionName, gameObject, SendMessageOptions.DontRequireReceiver);

		SoundManager.PlaySfxById( _sfx, 1.0f);		
	}

	void OnKey( KeyCode key )
	{
	}

	public void OnSelect( bool isSelected )
	{

	}

	public virtual void SetLocked( bool locked )
	{
		_isLocked = locked;
	}

}
