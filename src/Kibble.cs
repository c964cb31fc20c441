/*
 * Pooled collectible that Trigger launches from a world point with a random upward velocity and a
 * sprite from its KibbleManager definition. It is collected by a click, after ten seconds of
 * lifetime, or at once on a room change. A normal collect plays a pop effect and sound, then flies
 * the kibble toward the matching HUD element while shrinking it. OnCollected credits the value to
 * the inventory, energy or activity progress according to the type, returns the object to the pool
 * and raises kibbleCollectedEvent.
 */
using UnityEngine;

public class Kibble : MonoBehaviour
{
	/// <summary>
	/// Scale multipliers passed to Trigger; during the flight to the HUD the kibble shrinks from
	/// this scale toward 1.
	/// </summary>
	public const float SMALL = 1f;
	public const float MEDIUM = 1.5f;
	public const float LARGE = 2f;
	
	private const float _lifetime = 10;
	private const float _minScale = 1f;
	/// <summary>
	/// World z at which Trigger places every kibble.
	/// </summary>
	private const float _zPos = -2f;
	
	public GameObject TouchCollider;

	private float _xVelMax = 2.5f;
	private float _yVelMin = 2f;
	private float _yVelMax = 2.5f;

	private Vector3 _velocity = Vector3.zero;
	
	private float _spawnTime;
	private int _value;
	
	public delegate void KibbleCollectedDelegate( string kibbleType, int value );
	public static KibbleCollectedDelegate kibbleCollectedEvent = null;
	
	private KibbleManager.KibbleDef _def;
	
	private Vector3 _hudTarget = Vector3.zero;
	private bool _isFlyingToHUD;
	
	private Vector3 _collectPosition = Vector3.zero;
	private float _initialScale;
	
	public static float zPos
	{
		get { return _zPos; }
	}
	
	/// <summary>
	/// -1 means no order has been given yet. The static counter gives each instance a distinct,
	/// increasing sorting order, and the -1 guard means an object keeps its first order for life.
	/// </summary>
	private int _sortOrder = -1;
	
	private static int _nextSortOrder = 0;

	void Awake()
	{
		AssignSortOrder();
	}
	
	void OnEnable()
	{
		RoomManager.roomChangedEvent += OnRoomChanged;
	}
	
	void OnDisable()
	{
		RoomManager.roomChangedEvent -= OnRoomChanged;
	}
	
	void AssignSortOrder()
	{
		if (_sortOrder == -1) // Dynamically assign the sorting order
		{
			_sortOrder = _nextSortOrder++;
			GetComponentInChildren<SpriteRenderer>().sortingOrder = _sortOrder;
		}
	}
	
	private void Update()
	{
		if( _isFlyingToHUD )
		{
			UpdateFlyToHUD();
		}
		else if (Time.time > _spawnTime + _lifetime)
		{
			Collect(false);
		}
	}
	
	void OnClick()
	{
		if( _isFlyingToHUD )
		{
			return;	// already collected and flying to the HUD
		}
		EnergyManager.GetInstance().DecreaseWaitTime(5f);
		Collect(false);
		// Clears the press so code reading InputManager.Pressed later this frame does not also act
		// on this tap.
		InputManager.GetInstance().ConsumePress();
	}
	
	public void Trigger( Vector3 startPosition, string type, float scale, int value )
	{	
		_value = value;
		// Scale is reset first, so a kibble of unknown type keeps scale 1 and its old position; it
		// still gets a spawn time and is only pooled when collected.
		transform.localScale = new Vector3(1f, 1f);
		_def = KibbleManager.GetInstance().GetDef( type );
		
		if( _def != null )
		{
			_isFlyingToHUD = false;

			// Keeps the same screen point but moves it to depth _zPos. Screen z is the distance
			// from the camera, so with the camera at z -10 it becomes 8, which lands at z -2 when
			// the camera faces +z.
			Vector3 screenPos = Camera.main.WorldToScreenPoint(startPosition);
			screenPos.z = _zPos - Camera.main.transform.position.z;
			startPosition = Camera.main.ScreenToWorldPoint(screenPos);
			
			this.transform.position = startPosition;
			this.transform.localScale = Vector3.one * scale;
			
			// X velocity lies between -2.5 and 2.5 and y between 2 and 2.5, so each kibble pops
			// upward and to a random side.
			float randomX = UnityEngine.Random.Range(-_xVelMax, _xVelMax);
			float randomY = UnityEngine.Random.Range(_yVelMin, _yVelMax);
			
			Vector2 vel = new Vector2(randomX, randomY);
			
			GetComponent<Rigidbody2D>().velocity = vel;
			GetComponent<Rigidbody2D>().isKinematic = false;
			
			GetComponentInChildren<SpriteRenderer>().sprite = _def.kibbleSprite;
		}
		
		this._spawnTime = Time.time;
	}
	
	public void Collect( bool immediate )
	{
		if( immediate )
		{
			// Immediate collection credits at once, with no effect, sound or flight.
			OnCollected();
		}
		else
		{
			GameObject popFx = ObjectPool.GetInstance().GetObjectForType( "KibblePickup" );
			popFx.transform.position = transform.position;
			VFXUtils.PlayFVX( popFx );
			
			SoundManager.PlaySfxById(SoundManager.Sfx.ACTION_COMPLETE, 0.4f);

			FlyToHUD();
		}
	}
	
	void OnCollected()
	{
		if( _def == null )
		{
			ObjectPool.GetInstance().PoolObject( this.gameObject );
			return;
		}
		
		int currentAmount = InventoryManager.GetInstance().GetItemCount(_def.type );
		
		switch( _def.type )
		{
			case "Inv_Energy":
				InventoryManager.GetInstance().AddItem( _def.type, _value );
				break;
			
			case "maxEnergy":
				if( EnergyManager.GetInstance().currentAmount < EnergyManager.GetInstance().maxEnergy )
				{
					// fill max energy
					EnergyManager.GetInstance().RechargeToMax();
				}
				else
				{
					// add to energy instead, for overfill
					InventoryManager.GetInstance().AddItem( "Inv_Energy", 1);
				}
				break;
				
			case "progress":
				ActivityManager.GetInstance().AddProgressUnits(_value);
				break;
			
			default:
				InventoryManager.GetInstance().AddItem( _def.type, _value );
				break;
		}
		
		// The event is raised after pooling; _def and _value are still set, so listeners get the
		// type and value.
		ObjectPool.GetInstance().PoolObject( this.gameObject );
		
		if( kibbleCollectedEvent != null )
		{
			kibbleCollectedEvent.Invoke(_def.type, _value);
		}
	}
	
	
	private void FlyToHUD()
	{
		_isFlyingToHUD = true;
		// Kinematic stops the physics body from moving it, so only the flight code positions it
		// from here on.
		GetComponent<Rigidbody2D>().isKinematic = true;

		// The start point and scale are stored so the scale can be interpolated by the remaining
		// distance.
		_collectPosition = transform.position;
		
		// grab the scale
		_initialScale = transform.localScale.x;
		
		SetHudTarget();
	}
	
	/// <summary>
	/// Called every frame in flight so the target follows the HUD element. With no HUD, or no
	/// active target, the kibble is credited at once; one of an unknown type is only pooled.
	/// </summary>
	private void SetHudTarget()
	{
		UIController uiCtrl = UIController.GetInstance();
		ScreenHUD hud = uiCtrl.GetHUD();

		Transform targetT = null;
		Transform altT = null;

		if( hud == null || _def == null )
		{
			OnCollected();
			return;
		}
		
		switch( _def.type )
		{
			case "Inv_Energy":
			case "maxEnergy":
				targetT = hud.oEnergy.transform;
				break;
			
			case "Inv_GrindCurrency":
				targetT = hud.oGrindCurrency.transform;
				break;
	
			case "Inv_PremiumCurrency":
				targetT = hud.oPremiumCurrency.transform;
				break;
				
			case "Inv_SocialCurrency":
				targetT = hud.oSocialCurrency.transform;
				break;
			
			case "progress":
				targetT = hud.oActivityProgressLabel.transform;
				break;
			
			default:
				targetT = hud.oXpProgress.transform;
				// Attribute and other default types aim at the XP bar and fall back to
				// oNoAttribute when that bar is inactive.
				altT = hud.oNoAttribute.transform;
				break;
		}

		if( targetT != null && targetT.gameObject.activeInHierarchy )
		{
			_hudTarget = uiCtrl.TransformNGUIWorldToGameWorld( targetT.position );
		}
		else if( altT != null && altT.gameObject.activeInHierarchy )
		{
			_hudTarget = uiCtrl.TransformNGUIWorldToGameWorld( altT.position );
		}
		else
		{
			OnCollected();
		}
	}
	
	private void UpdateFlyToHUD()
	{
		SetHudTarget();
		if( !gameObject.activeSelf )
		{
			return;	// SetHudTarget found no target and credited it
		}
		
		Vector3 position = transform.position;

		// Within 0.1 units the kibble counts as arrived and is credited.
		if( Vector3.Distance( position, _hudTarget ) < 0.1f )
		{
			OnCollected();
		}
		else
		{
			// _velocity is carried between frames because SmoothDamp updates it by reference; 0.25
			// is the smoothing time in seconds.
			position = Vector3.SmoothDamp( position, _hudTarget, ref _velocity, 0.25f);
			transform.position = position;
			
			// calc distance
			float fullDist = Vector3.Distance(_hudTarget, _collectPosition);
			
			// calc new distance
			float curDist = Vector3.Distance(_hudTarget, position);
			// The ratio is 1 at the collect point and 0 at the target, so scale runs from the
			// initial scale down to _minScale. Example: an initial scale of 2 at the halfway point
			// gives 1.5.
			float distRatio = curDist / fullDist;
			
			// lerp the scale to reach minimum as we reach the target
			float scale = Mathf.Lerp(_minScale, _initialScale, distRatio);

			transform.localScale = new Vector3(scale, scale);
		}
	}
	
	private void OnCollisionEnter2D(Collision2D coll)
	{
		GetComponent<AudioPool>().PlayRandomClip(1.0f);
	}

	void OnRoomChanged(string newRoom)
	{
		// A room change credits every live kibble at once instead of leaving it in the old room.
		Collect(true);
	}
}
