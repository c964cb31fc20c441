/*
 * Button that shows a press by tinting its frame rather than swapping sprites, reusing the frame's
 * current sprite name for both states.
 */
using UnityEngine;

public class ButtonTint : ButtonBase 
{
	public string 		FunctionName;
	public Color		Tint = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	public Color		TintPressed = new Color(0.75f, 0.75f, 0.75f, 1.0f);
	
	protected override void Awake()
	{
		base.Awake();
		
		_functionName = FunctionName;
		
		if(_frame != null)
		{
			_spriteName = _frame.spriteName;
			_spriteNamePress = _spriteName;
		}
		
		Refresh();
	}
	
	public override void Refresh()
	{
		base.Refresh();
		if(isPressed)
		{
			if(_frame != null)
			{
				_frame.color = TintPressed;
			}
		}
		else
		{
			if(_frame != null)
			{
				_frame.color = Tint;
			}
		}
	}
	
	public void SetTint( Color color )
	{
		Tint = new Color( color.r, color.g, color.b, 1.0f );
		// The pressed tint is 75% of each channel with alpha forced to 1, so (1, 0.4, 0.2) becomes
		// (0.75, 0.3, 0.15).
		TintPressed = new Color( color.r * 0.75f, color.g * 0.75f, color.b * 0.75f, 1.0f );
		Refresh();
	}
}
