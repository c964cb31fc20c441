/*
 * Inventory slot button: it shows a clothing preview of one item, shows a checkmark when GameState
 * reports that item as equipped, and sends ActionSelect with no sound on click.
 */
using UnityEngine;

public class ButtonInventory : ButtonBase 
{
	public UISprite		oCheckmark;
	
	private string		_item;
	private bool		_hidePreview;
	
	protected override void Awake()
	{
		base.Awake();
		
		_spriteName = "hud_inventory_item_bg";
		_spriteNamePress = "hud_inventory_item_bg";

		_sfx = SoundManager.Sfx.NONE;

		_functionName = "ActionSelect";
	}

	public void SetItem( string item )
	{
		// The slot's ClothingAssistant is cleared and given only this item, so the preview shows
		// it alone; preview visibility follows the last HidePreview or ShowPreview call.
		ClothingAssistant clothing = GetComponent<ClothingAssistant>();
		clothing.ClearAllSockets();
		clothing.SetItemKey(item);
		clothing.Equip(item);
		clothing.RequestClothingSetAsync(null, true);
		clothing.Preview.gameObject.SetActive( !_hidePreview );

		_item = item;
		RefreshEquippedState();
	}

	public void RefreshEquippedState()
	{
		// Call this again after equipping changes, because the checkmark is not updated on its
		// own.
		if( GameState.GetInstance().IsEquipped(_item) )
		{
			oCheckmark.enabled = true;
		}
		else
		{
			oCheckmark.enabled = false;
		}
	}
	
	public void HidePreview()
	{
		Debug.Log("Calling HidePreview");
		_hidePreview = true;
		ClothingAssistant clothing = GetComponent<ClothingAssistant>();
		clothing.Preview.gameObject.SetActive( !_hidePreview );
	}
	
	public void ShowPreview()
	{
		Debug.Log("Calling ShowPreview");
		_hidePreview = false;
		ClothingAssistant clothing = GetComponent<ClothingAssistant>();
		clothing.Preview.gameObject.SetActive( !_hidePreview );
	}
}
