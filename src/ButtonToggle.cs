/*
 * Flips toggleState on each click and picks OnSound or OffSound from the new state before passing
 * the click to the base.
 */
using UnityEngine;

public class ButtonToggle : ButtonIcon
{
	public enum ToggleState
	{
		OFF,
		ON
	};

	public SoundManager.Sfx		OnSound;
	public SoundManager.Sfx		OffSound;

	public ToggleState toggleState;

	protected override void OnClick()
	{
		toggleState = (toggleState == ToggleState.OFF) ? ToggleState.ON : ToggleState.OFF;		
		_sfx = ( toggleState == ToggleState.OFF ) ? OffSound : OnSound;
		base.OnClick();
	}
}
