/*
 * Drives a perspective camera along x, either chasing a target object or following drag input with
 * decaying momentum. Meanwhile y always eases toward a base height plus offset, and the field of
 * view eases toward a target value. Each frame the result is clamped to the x limits that
 * SetExtents derives from level bounds and view width. A click raycasts into the scene to notify
 * any Clickable it hits. TargetLock and TargetUnlock switch between chasing and drag control and
 * set the zoom goal, and Start must run first because the other methods use the cached Camera.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
	private Vector3 _velocity = Vector3.zero;
	/// <summary>
	/// While coasting, momentum keeps 95% each frame, so after 14 frames about half remains
	/// (0.95^14 ≈ 0.49); the decay is per frame, not per second.
	/// </summary>
	private const float _drag = 0.95f;
	private const float _zoomOutTime = 0.25f;
	private const float _zoomInTime = 0.25f;
	private const float camSmoothTime = 0.25f;
	private Camera _camera;
	private Vector2 _momentum;
	private float _targetFOV;
	private Vector3 _basePosition;
	private float _baseFOV;
	/// <summary>
	/// Default x limits until SetExtents replaces them; other objects read them through xMin and
	/// xMax.
	/// </summary>
	private float _xMin = -9.0f;
	private float _xMax = 21.0f;
	private GameObject _camTarget;
	private Vector2 _targetOffset;
	private float _zoom_velocity;
    /// <summary>
    /// While set, drag input is ignored and momentum only coasts; TargetLock sets it and
    /// TargetUnlock clears it.
    /// </summary>
    private bool _targetLocked;

	// for casting on the camera keeping the z value the same
	private static Vector3 _rayCastVector = Vector3.zero;

    public float xMin
    {
        get { return _xMin; }
    }

    public float xMax
    {
        get { return _xMax; }
    }

    /// <summary>
    /// Zeroing both velocity components keeps SmoothDamp from carrying motion from the previous
    /// target into the new one.
    /// </summary>
    public void SetTarget( GameObject target, Vector2 offset )
    {
        _camTarget = target;
        _targetOffset = offset;
        _velocity = Vector3.zero;
    }
	
	void Start()
	{
		_camera = GetComponent<Camera>();

		_momentum = Vector2.zero;

		_targetFOV = _camera.fieldOfView;
		_baseFOV = _camera.fieldOfView;
		_basePosition = _camera.transform.position;
		_camTarget = null;
        _targetLocked = false;
	}

	/// <summary>
	/// Casts the screen point through the camera onto the plane facing along z through (0,0,z) and
	/// returns the hit point; only z of the shared static vector is written, so x and y stay zero.
	/// </summary>
	public Vector3 GetWorldPositionOnPlane(Vector3 screenPosition, float z)
	{
		// Set vector.z to required z depth distance we want in this case, 0 for looking forward along z axis
		_rayCastVector.z = z;
		Ray ray = _camera.ScreenPointToRay(screenPosition);
		Plane plane = new Plane( Vector3.forward, _rayCastVector );
		float rayDistance;
		plane.Raycast(ray, out rayDistance );
		return ray.GetPoint(rayDistance);
	}
	
	void Update()
	{
		Vector3 newPosition = _camera.transform.position;

		if ( _camTarget != null )
		{
			// Eases x toward the target plus offset in 0.25 s at up to 200 units per second;
			// momentum is left untouched, so any leftover drag resumes once the target is cleared.
			newPosition.x = Mathf.SmoothDamp(
				_camera.transform.position.x,
				_camTarget.transform.position.x + _targetOffset.x,
				ref _velocity.x, camSmoothTime, 200f);

			if ( ( Mathf.Abs( _camTarget.transform.position.x - _camera.transform.position.x) < 0.1f ) || // if our target is basically at our cam, do nothing here
			     ( ClampCameraTargetPos( newPosition ).x == newPosition.x ) ) // if the cam will not be clamped, do nothing here
			{
				//do nothing here
			}
		}
		else if (InputManager.GetInstance() != null) //Camera will be null at boot, as scene is loaded prior to scene change to game
		{
			if ( InputManager.GetInstance().Touching && _targetLocked == false )
			{
				Vector2 currPos  = InputManager.GetInstance().mousePosition;
				// DragDelta is this frame's screen movement, so subtracting it rebuilds last
				// frame's pointer position.
				Vector2 prevPos = currPos - InputManager.GetInstance().DragDelta;
				
				Vector2 prevWorldPos = GetWorldPositionOnPlane( prevPos, 0.0f );
				Vector2 currWorldPos = GetWorldPositionOnPlane( currPos, 0.0f );
				
				// Momentum is the world-space shift on the z=0 plane, and subtracting it moves the
				// camera against the drag so the scene tracks the finger; a drag worth +0.3 world
				// x moves the camera by -0.3.
				_momentum = currWorldPos - prevWorldPos;
				//Stay level on Y axis
                _momentum.y = 0.0f;

				newPosition -= (Vector3)_momentum;
			}
			else
			{
				// With no touch, or while locked, the last drag step keeps moving the camera and
				// shrinks by the drag factor.
				newPosition -= (Vector3)_momentum;
				_momentum *= _drag;
			}
		}
		else
		{
			newPosition -= (Vector3)_momentum;
			_momentum *= _drag;
		}
		
		//Get Target FOV
		float newFOV = _targetFOV;
		
		//Get smooth FOV
		if (_targetFOV > _camera.fieldOfView)
		{
			// Zooming out and zooming in have separate smoothing times, though both are 0.25 s.
			newFOV = Mathf.SmoothDamp(_camera.fieldOfView, _targetFOV,
			                           ref _zoom_velocity, _zoomOutTime);
		}
		else
		{
			newFOV = Mathf.SmoothDamp(_camera.fieldOfView, _targetFOV,
			                           ref _zoom_velocity, _zoomInTime);
		}

		// y eases toward base height plus target offset in 0.25 s at up to 20 units per second,
		// even during drag, so a y change made by FocusOn drifts back.
		newPosition.y = Mathf.SmoothDamp(_camera.transform.position.y, _basePosition.y + _targetOffset.y, ref _velocity.y, camSmoothTime, 20f);
		
		//Set data
		_camera.fieldOfView = newFOV;

		// Clamping comes after all movement, so neither the target chase nor momentum can leave
		// the x range.
		_camera.transform.position = ClampCameraTargetPos( newPosition );

		// Clicks are hit-tested against all layers except NGUI.
		if (InputManager.GetInstance() != null && InputManager.GetInstance().Clicked)
		{
			// Handle HitDetection
			CheckTouch(~(LayerMask.GetMask("NGUI")));
		}
	}

	public Vector3 ClampCameraTargetPos ( Vector3 pos )
	{
		pos.x = Mathf.Clamp(pos.x, _xMin, _xMax);
        // don't clamp y anymore b/c camera bounds intersect floor

		return pos;
	}

	/// <summary>
	/// Adds z to the camera's absolute local z; local z -10 with z 5 gives 15.
	/// </summary>
	public float GetCameraDistance(float z)
	{
		return Mathf.Abs(GetComponent<Camera>().transform.localPosition.z) + z;
	}
	
	/// <summary>
	/// For any nonzero distance the distance cancels, leaving tan(fov/2) times aspect, the
	/// half-width of the view per unit of depth; 60° at 16:9 gives 0.577 × 1.778 ≈ 1.03.
	/// </summary>
	public float GetTanFov(float distance)
	{
	    float height = distance * Mathf.Tan(_camera.fieldOfView * .5f * Mathf.Deg2Rad);
	    float width = height * _camera.aspect;
	    return width / distance;
	}
	
	/// <summary>
	/// Shrinks the given x range by half the visible width so the view edges stay inside it. A side
	/// flagged as present is inset by the width at distance |z|+zMin, and otherwise by the width at
	/// the camera's own distance. With local z -10, zMin 5, tanFov 1 and a left side, xMin -9
	/// becomes -9+15 = 6. The camera then jumps to its start position, clamped to the new range.
	/// </summary>
	public void SetExtents(float xMin, float xMax, float zMin, 
	                       bool hasLeftSide, bool hasRightSide)
	{
		_xMin = xMin;
		_xMax = xMax;
		
		float tanFov = GetTanFov(zMin);
		
		//near
		float minDistance = GetCameraDistance(0);
		float extraW = minDistance * tanFov;
		
		float maxDistance = GetCameraDistance(zMin);
		float maxExtraW = maxDistance * tanFov;
		
		if (hasLeftSide)
		{
			_xMin += maxExtraW;
		}
		else
		{
			_xMin += extraW;
		}
		
		if (hasRightSide)
		{
			_xMax -= maxExtraW;
		}
		else
		{
			_xMax -= extraW;
		}
		
		
		_camera.transform.position = ClampCameraTargetPos(_basePosition);
	}
	
	/// <summary>
	/// Chases the target with drag disabled and zooms to targetFov, starting the zoom from rest.
	/// </summary>
	public void TargetLock(GameObject target, Vector2 offset, float targetFov)
	{
		SetTarget(target, offset);
        _targetLocked = true;
		_targetFOV = targetFov;
		_zoom_velocity = 0.0f;
	}
	
	/// <summary>
	/// Returns to drag control and eases back to the field of view read in Start.
	/// </summary>
	public void TargetUnlock()
	{
        _targetLocked = false;
		SetTarget(null, Vector2.zero);
		_targetFOV = _baseFOV;
		_zoom_velocity = 0.0f;
	}

	/// <summary>
	/// Sets both the current and target values, so Update has no zoom to animate.
	/// </summary>
	public void SetFOV(float fov)
	{
		_targetFOV = fov;
		_camera.fieldOfView = fov;
	}

	/// <summary>
	/// Snaps y at once; Update then holds it there, since it eases toward the same height.
	/// </summary>
	public void ForceTargetOffset(Vector2 offset)
	{
		_targetOffset = offset;

		Vector3 tempPos = _camera.transform.position;
		tempPos.y = _basePosition.y + _targetOffset.y;
		_camera.transform.position = tempPos;
	}

	/// <summary>
	/// Jumps x to the target and shifts y relative to the current height, unlike ForceTargetOffset;
	/// Update then eases y back toward base plus _targetOffset.y.
	/// </summary>
	public void FocusOn(GameObject target, Vector2 offset)
	{
		Vector3 newPos = _camera.transform.position;
		newPos.x = target.transform.position.x + offset.x;
		newPos.y += offset.y;
		_camera.transform.position = ClampCameraTargetPos(newPos);
	}

	/// <summary>
	/// Reads the raw mouse position and casts up to 100 units, calling ReceiveClick only if the hit
	/// collider's own object has a Clickable.
	/// </summary>
	public void CheckTouch(LayerMask mask)
	{
		RaycastHit hit = new RaycastHit();
		Vector3 pos = Input.mousePosition;
		
		Ray ray = _camera.ScreenPointToRay(pos);
		
		if (Physics.Raycast(ray, out hit, 100, mask))
		{
			Clickable clickable = hit.transform.gameObject.GetComponent<Clickable>();
			if (clickable != null)
			{
				clickable.ReceiveClick();
			}
		}
	}

}
