/*
 * Pulses a sprite's alpha between 0 and 1 at a random speed from a random starting alpha, so
 * several such sprites drift out of step.
 */
using UnityEngine;

[RequireComponent(typeof(UISprite))]
public class SlowPulse : MonoBehaviour 
{
	private const float 	MinSpeed = 0.75f;
	private const float 	MaxSpeed = 1.25f;

	private UISprite 		sprite;
	private float 			targetAlpha = 1.0f;
	private float 			speed = 0.75f;

	void Start () 
	{
		speed = Random.Range(MinSpeed, MaxSpeed);
		sprite = GetComponent<UISprite>();
		sprite.alpha = Random.Range(0.1f, 0.9f);
	}

	void Update () 
	{
		sprite.alpha = Utils.MoveTowardsTarget( sprite.alpha, targetAlpha, speed );
		if( sprite.alpha == targetAlpha )
		{
			targetAlpha = 1.0f - targetAlpha;
		}
	}
}
