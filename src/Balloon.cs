using UnityEngine;

public class Balloon : MonoBehaviour {
	public float targetY;		// target y position
	private float delay;		// time before the balloon appears and starts moving
	private float speed;		// speed of balloon movement
	private float distancePerScond;

	// Use this for initialization
	void Start () {
		UIWidget widget = GetComponent<UIWidget>();
		widget.alpha = 0;
		// Random delay and speed stagger several balloons so they don't rise in lockstep.
		delay = Random.Range(0.95f, 1.05f);			// set random start delay
		speed = Random.Range(30f, 34f);				// set random speed of movement per second
	}
	
	// Update is called once per frame
	void Update () {
		if (delay > 0) {			// still waiting to start, decrement delay
			// An unscaled delta keeps the delay and the rise running while Time.timeScale is 0.
			delay -= RealTime.deltaTime;
			if (delay <= 0) {		// show balloon
				UIWidget widget = GetComponent<UIWidget>();
				widget.alpha = 1;
			}
		} else if (transform.localPosition.y < targetY) {						// still have to get to target position
			Vector3 pos = transform.localPosition;
			pos.y += speed*RealTime.deltaTime;												// move balloon up
			// Clamp so the balloon stops exactly at targetY instead of overshooting.
			if (pos.y > targetY) {
				pos.y = targetY;
			}
			transform.localPosition = pos;
		}
	}
}
