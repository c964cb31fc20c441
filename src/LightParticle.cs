/*
 * Drifts a sprite outward from its local origin in a random direction while fading it out, then
 * restarts with a new direction and speed.
 */
using UnityEngine;

[RequireComponent(typeof(UISprite))]
public class LightParticle : MonoBehaviour 
{
	public float DistanceInPixels = 1.0f;
	public float MinSpeedInPixelsPerSecond = 1.0f;
	public float MaxSpeedInPixelsPerSecond = 3.0f;

	private Vector3 _direction;
	private float _current;
	private float _speed = 1.0f;
	private UISprite _sprite;

	void Start () 
	{
		_sprite = GetComponent<UISprite>();
		Reset();
	}

	private void Reset()
	{
		_speed = MinSpeedInPixelsPerSecond + (Random.value * (MaxSpeedInPixelsPerSecond - MinSpeedInPixelsPerSecond));
		_direction = Random.insideUnitCircle;
		_direction.Normalize();
		_current = 0;
		Debug.Log("Reset");
	}

	// Update is called once per frame
	void Update () 
	{
		Debug.Log("Update " + _current.ToString());
		_current += (_speed * RealTime.deltaTime );
		transform.localPosition = _direction * _current;
		// Alpha falls linearly from 1 to 0 over DistanceInPixels; with a distance of 1 and a speed
		// of 2, one cycle lasts half a second.
		_sprite.alpha = 1 - (_current / DistanceInPixels );
		if( _current > DistanceInPixels )
		{
			Reset();
		}
	}
}
