/*
 * Wandering decoration that drifts toward a random x inside the main camera's CameraController
 * bounds. It picks a new target every three seconds and turns to face it, while a sine on z adds a
 * small bob.
 */
using UnityEngine;

public class Ladybug : MonoBehaviour
{
	private const float _changePosDuration = 3f;

	private Vector3 _targetPos;
	private float _newPosTime;
	private Vector3 _velocity = Vector3.zero;
	
	public float floatAmplitude = 0.0005f;
	
	private bool _firstUpdate = true;

	void Start()
	{
	}
	
	void Update()
	{	
		if( _firstUpdate )
		{
			// The first target serves as the spawn point and a second becomes the first
			// destination; OnEnable makes this run again on reactivation.
			ChangeTarget();			
			transform.position = _targetPos;
			ChangeTarget();
			_firstUpdate = false;
		}
		

		if( Time.time >= _newPosTime )
		{
			ChangeTarget();
		}
		
		// The smoothing time is three seconds and the speed is capped at 0.25 units per second.
		Vector3 pos = Vector3.SmoothDamp( transform.position, _targetPos, ref _velocity, _changePosDuration, 0.25f );
		pos.z += Mathf.Sin( Time.time * 1.75f ) * floatAmplitude;
					
		transform.position = pos;
	}
	
	void ChangeTarget()
	{
		Vector3 newPos = new Vector3();

		CameraController camCon = Camera.main.GetComponent<CameraController>();
		newPos.x = Random.Range( camCon.xMin, camCon.xMax);

		_targetPos = newPos;
		_newPosTime = Time.time + _changePosDuration;

		Vector3 newRot = transform.rotation.eulerAngles;

		if( _targetPos.x < transform.position.x )
		{
			newRot.y = 180f;
		}
		else
		{
			newRot.y = 0f;
		}
		
		transform.rotation = Quaternion.Euler( newRot );
	}

	void OnEnable()
	{
		_firstUpdate = true;
	}
}
