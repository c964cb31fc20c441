/*
 * Shows one reward slot with an icon and a "+amount" label, starting with only the locked sprite
 * visible. SetInfo picks one of three looks: unboxed shows icon, label and frame; boxed and not
 * won shows only the lock; boxed and won adds the box pieces.
 */
using UnityEngine;

public class RewardDisplay : MonoBehaviour 
{
	public UISprite oIcon;
	public UILabel oLabel;
	public UISprite oFrame;
	public UISprite oLocked;
	public UISprite oBoxTop;
	public UISprite oBoxLine;
	public UISprite oBoxBottom;

	public void Awake()
	{
		oIcon.enabled = false;
		oLabel.enabled = false;
		oFrame.enabled = false;
		oLocked.enabled = true;
		oBoxTop.enabled = false;
		oBoxLine.enabled = false;
		oBoxBottom.enabled = false;
	}
	
	public void SetInfo(string sprite, int amount, bool boxed, bool won)
	{
		oIcon.spriteName = sprite;
		oLabel.text = "+" + amount.ToString();

		oIcon.enabled = !boxed || won;
		oLabel.enabled = !boxed || won;
		oFrame.enabled = !boxed || won;
		oLocked.enabled = boxed && !won;
		oBoxTop.enabled = boxed && won;
		oBoxLine.enabled = boxed && won;
		oBoxBottom.enabled = boxed && won;

		// In both boxed states the icon's alpha is set to 0, so a won boxed reward shows the box
		// pieces but not its icon.
		if (boxed)
			oIcon.alpha = 0;
	}
}
