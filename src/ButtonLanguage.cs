/*
 * Language choice button that sends ActionSelect with the select sound and starts unchecked.
 */
using UnityEngine;

public class ButtonLanguage : ButtonBase 
{
	public UILabel 		Label;
	public UISprite 	Checkmark;

	private string 		_language;
	private int 		_labelMinSize;

	private int 		_maxCheckSize;
	private int 		_minCheckSize = 2;

	protected override void Awake()
	{
		base.Awake();

		_functionName = "ActionSelect";
		if(_spriteName == null )
		{
			_spriteName = "menu_btn_pink";
		}
		_spriteNamePress = "menu_btn_pink_press";
		_sfx = SoundManager.Sfx.SELECT;

		Initialize();
		Refresh();
	}

	public void SetLanguage( string text, string language )
	{
		Label.text = text;
		_language = language;
	}

	public string GetLanguage()
	{
		return _language;
	}

	private void Initialize()
	{
		// The widths as authored become the full checkmark width and the label's base width.
		_maxCheckSize = Checkmark.width;
		_labelMinSize = Label.width;

		Uncheck();
	}

	public void Check()
	{
		Checkmark.width = _maxCheckSize;
		// Checkmark and label widths always add up to base + full + 2; for example 40 and 200 give
		// 40 + 202 when checked and 2 + 240 when unchecked.
		Label.width = _labelMinSize + _minCheckSize;
		Checkmark.alpha = 1.0f;
		Refresh();
	}

	public void Uncheck()
	{
		Checkmark.width = _minCheckSize;
		Label.width = _labelMinSize + _maxCheckSize;
		Checkmark.alpha = 0.0f;
		Refresh();
	}
}
