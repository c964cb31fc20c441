/*
 * Moves the object smoothly toward a random point and picks a fresh one every three seconds. The
 * point lies inside the main camera's x limits, between the room's floor and ceiling heights, at a
 * fixed z. A sine bob is added on top of the damped path, and each new target turns the object to
 * face it.
 */
using UnityEngine;

public class Butterfly : MonoBehaviour
{
	private const float _changePosDuration = 3.0f;
	private Vector3 _velocity = Vector3.zero;
	private Vector3 _targetPos = Vector3.zero;
	public float floatAmplitude = 0.1f;
	private float _newPosTime = 0.0f;
	private bool _firstUpdate = true;
	private float _bob = 0.0f;

	// Use this for initialization
	void Start()
	{
	
	}
	
	// Update is called once per frame
	void Update()
	{
		// The first ChangeTarget gives a point to snap to and the second gives the real
		// destination; zeroing _bob keeps the snap position free of a stale offset.
		if (_firstUpdate)
		{
			ChangeTarget();
			transform.position = _targetPos;
			ChangeTarget();
			_bob = 0.0f;
			_firstUpdate = false;
		}
		if (Time.time >= _newPosTime)
		{
			ChangeTarget();
		}
		// The last frame's bob is taken off before SmoothDamp, so it does not feed back in.
		Vector3 position = Vector3.SmoothDamp(transform.position - Vector3.up * _bob, _targetPos, ref _velocity, 5f, 1.0f);
		_bob = Mathf.Sin(Time.time * 2.0f) * floatAmplitude;
		position.y += _bob;
		transform.position = position;
	}

	private void ChangeTarget()
	{
		Vector3 vec = new Vector3();
		CameraController controller = Camera.main.GetComponent<CameraController>();
		vec.x = Random.Range(controller.xMin, controller.xMax);
		vec.y = Random.Range(RoomManager.GetInstance().Floor.transform.position.y, RoomManager.GetInstance().Ceiling.transform.position.y);
		vec.z = -1.99f;

		_targetPos = vec;
		_newPosTime = Time.time + _changePosDuration;
		Vector3 eulerAngles = transform.rotation.eulerAngles;
		if (_targetPos.x < transform.position.x)
		{
			eulerAngles.y = 180;
		}
		else
		{
			eulerAngles.y = 0;
		}
		transform.rotation = Quaternion.Euler(eulerAngles);
	}

	void OnEnable()
	{
		_firstUpdate = true;
	}
}
