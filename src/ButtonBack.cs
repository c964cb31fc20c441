/*
 * Back button that calls ActionBack with close sprites and the cancel sound.
 */
using UnityEngine;

public class ButtonBack : ButtonBase {
	protected override void Awake() {
		base.Awake();
		
		_functionName = "ActionBack";
		_spriteName = "close_btn";
		_spriteNamePress = "close_btn_press";
		_sfx = SoundManager.Sfx.CANCEL;
	}
}
