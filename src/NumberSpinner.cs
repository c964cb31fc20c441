/*
 * Animates a label's number toward a target with SmoothDamp, settling in about spinTime seconds;
 * SetValueImmediate skips the animation.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class NumberSpinner : MonoBehaviour 
{
	public float 	spinTime = 0.5f;
	public int		maxValue = 9999999;

	private float _currentValue;
	private int _targetValue;
	private float _velocity = 0.0f;

	private UILabel _label;

	void Awake()
	{
		_label = gameObject.GetComponent<UILabel>();
	}

	void Update()
	{
		if( _currentValue != _targetValue )
		{
			// Within 1 of the target the value snaps to it, so 99.2 heading for 100 shows 100
			// rather than staying at 99.
			if( Mathf.Abs(_targetValue - _currentValue) < 1 )
			{
				_currentValue = _targetValue;
				_velocity = 0;
			}
			else
			{
				_currentValue = Mathf.SmoothDamp(_currentValue, _targetValue, ref _velocity, spinTime, 100000f); 
			}
			FormatNumber();
		}
	}

	public void SetValue( int value )
	{
		_targetValue = value;
	}

	public void SetValueImmediate( int value)
	{
		_targetValue = value;
		_currentValue = _targetValue;
		FormatNumber();
	}

	private void FormatNumber()
	{
		// The cast truncates, and values above maxValue are displayed as maxValue, though the
		// stored value itself is not capped.
		int displayValue = (int)_currentValue;

		if( displayValue > maxValue )
		{
			_label.text = maxValue.ToString();
		}
		else
		{
			_label.text = displayValue.ToString();
		}
	}
}
