/*
 * Menu button whose message name and lock state come from the inspector; locking shows a grey
 * sprite in both states, and unlocking restores pink with a pressed variant.
 */
using UnityEngine;

public class ButtonMenu : ButtonBase
{
	public string 	FunctionName;

	public bool		Locked;

	protected override void Awake()
	{
		base.Awake();
		
		_functionName = FunctionName;

		SetLocked( Locked );
	}

	public void SetLabel( string text )
	{
		UILabel label = transform.GetComponentInChildren<UILabel>();
		if( label != null )
		{
			label.text = text;
		}
	}

	public override void SetLocked( bool locked )
	{
		base.SetLocked(locked);
		if(locked)
		{
			_spriteName = "menu_btn_grey";
			_spriteNamePress = "menu_btn_grey";
		}
		else
		{
			_spriteName = "menu_btn_pink";
			_spriteNamePress = "menu_btn_pink_press";
		}
		Refresh();
	}
}
