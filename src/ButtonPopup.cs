/*
 * Green or red popup button that sends the inspector's FunctionName; setting the peak scale equal
 * to the rest scale stops the press pulse, since Update never moves the scale off 1.0.
 */
using UnityEngine;

public class ButtonPopup : ButtonBase {
	
	public enum ButtonType 
	{
		GREEN,
		RED
	}
	
	public string	FunctionName;
	public ButtonType Type;
	
	protected override void Awake()
	{
		base.Awake();
		
		_functionName = FunctionName;
		_scaleAtPeak = 1.0f;
		
		SetType(Type);
	}
	
	public void SetType(ButtonType type)
	{
		Type = type;
		// Any type other than GREEN gets the red sprites.
		if(Type == ButtonType.GREEN)
		{
			_spriteName = "gen_btn_green";
			_spriteNamePress = "gen_btn_green_press";
		}
		else
		{
			_spriteName = "gen_btn_red";
			_spriteNamePress = "gen_btn_red_press";
		}
	}
	
	public void SetLabel( string text )
	{
		UILabel label = transform.GetComponentInChildren<UILabel>();
		if( label != null )
		{
			label.text = text;
		}
	}
}
