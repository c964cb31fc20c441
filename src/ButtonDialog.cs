/*
 * Button whose click sends OnTap and whose sprite stays the same when pressed.
 */
using UnityEngine;

public class ButtonDialog : ButtonBase 
{
	protected override void Awake()
	{
		base.Awake();

		_functionName = "OnTap";
	}

	public void SetSprite( string sprite )
	{
		_spriteName = sprite;
		_spriteNamePress = sprite;
		Refresh();
	}

}
