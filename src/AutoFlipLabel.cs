/*
 * Cross-fades two labels every three seconds. Label1's alpha moves toward a target that flips
 * between 0 and 1, and label2 always shows the complement, so the two alphas sum to 1.
 */
using UnityEngine;

public class AutoFlipLabel : MonoBehaviour {
	public UILabel oLabel1;
	public UILabel oLabel2;
	
	private float _labelTargetAlpha;
	private float _nextUpdateTime;
	private bool _showFirst;
	
	const float _textFadeInSeconds = 0.5f;
	const float _textDurationInSeconds = 3f;

	void Start () {
		// Start snaps straight to label2 fully shown, and the first timed flip fades to label1.
		_showFirst = false;
		FlipLabel(true);
		_nextUpdateTime = Time.time + _textDurationInSeconds;
	}

	void Update () {
		oLabel1.alpha = Utils.MoveTowardsTarget(oLabel1.alpha, _labelTargetAlpha, 2f);
		oLabel2.alpha = 1 - oLabel1.alpha;
		if (Time.time > _nextUpdateTime) {
			_nextUpdateTime = Time.time + _textDurationInSeconds;
			FlipLabel(false);
		}
	}

	private void FlipLabel(bool immediate) {
		if (_showFirst) {
			_labelTargetAlpha = 1;
		} else {
			_labelTargetAlpha = 0;
		}
		if (immediate) {
			oLabel1.alpha = _labelTargetAlpha;
			oLabel2.alpha = 1 - _labelTargetAlpha;
		}
		_showFirst = !_showFirst;
	}
}
