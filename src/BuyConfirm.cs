/*
 * Purchase confirmation popup for a clothing item. SetData fills in the message, price, currency
 * icon and bonus, and dresses a local preview in the active clothing plus the item. Buying or
 * wearing spends the currency, adds the item, can put it on the character and save, then plays an
 * exit tween with input disabled. TransitionOutFinished unloads the popup, reports _success to the
 * callback and re-enables input; backing out skips the tween and reports false.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class BuyConfirm : MonoBehaviour 
{

	public UILabel		oMessage;
	public UILabel 		oPrice;
	public UISprite		oIcon;
	public UIWidget 	oContainer;
	public UIWidget		oBonusContainer;
	public UISprite 	oBonusAttribute;
	public UILabel		oBonusAmount;

	/// <summary>
	/// The callback gets _success: true once the item is bought, false when the player backs out.
	/// </summary>
	public delegate void BuyConfirmCallback(bool success);
	private BuyConfirmCallback Callback;

	private int			_price;
	private string 		_currency;
	private string 		_itemId;
	private bool		_success = true;

	public void SetData( string itemId, int price, string currency, ClothingManager.ClothingData data,  BuyConfirm.BuyConfirmCallback cb )
	{
		_price =  price;
		_currency = currency;
		_itemId = itemId;
		Callback += cb;

		// update the message to this item
		string message = Localization.Get("STR_ARE_YOU_SURE_YOU_WANT_TO_BUY_X");
		string name = Localization.Get(data.display);
		// A result equal to the key is treated as a missing entry, and the generic
		// unknown-clothing label is used instead.
		if(name == data.display)
		{
			name = Localization.Get("STR_CLOTHING_UNKNOWN");
		}

		oMessage.text = string.Format(message, name );
		oPrice.text = _price.ToString();
		oIcon.spriteName = InventoryManager.GetInstance().GetUISprite(_currency);

		int reward = GameSettings.GetInstance().GetStylistReward(_price, _currency);
		oBonusAmount.text = "+" + Utils.FormatLargeInteger(reward);

		// Restore the current clothing set
		Dictionary<string, string> activeItems = GameState.GetInstance().ActiveClothing() ;
		ClothingAssistant clothing = GetComponent<ClothingAssistant>();
		clothing.ClearAllSockets();
		if(activeItems.Count > 0)
		{
			string[] clothingItems = activeItems.Values.ToArray<string>();
			for(int i = 0; i < clothingItems.Length; ++i)
			{
				// Active items that ClothingManager does not know are skipped; the item for sale
				// is equipped last, on top of them.
				if( ClothingManager.GetInstance().ContainsItem( clothingItems[i] ) )
				{
					clothing.Equip(clothingItems[i]);
				}
			}
		}
		clothing.Equip(_itemId);
		clothing.RequestClothingSetAsync(null, false);
	}

	private void MakePurchase( bool wear )
	{
		// With too little currency nothing happens and the popup stays open.
		if( InventoryManager.GetInstance().GetItemCount(_currency) >= _price )
		{
			InventoryManager.GetInstance().ConsumeItem( _currency, _price );
			InventoryManager.GetInstance().AddItem( _itemId, 1 );
			FlurryListener.onClothingPurchase(_itemId, _currency, _price);

			if( wear )
			{
				// This is the character's ClothingAssistant reached through ClothingManager, not
				// the preview on this popup.
				ClothingAssistant clothing = ClothingManager.GetInstance().HelloKitty.gameObject.GetComponent<ClothingAssistant>();
				clothing.Equip(_itemId);
				clothing.SaveToGameState();
				// When the async set request finishes, FinalizePurchase saves again if the set
				// changed.
				clothing.RequestClothingSetAsync(FinalizePurchase, false);
			}

			int reward = GameSettings.GetInstance().GetStylistReward(_price, _currency);
			if( reward > 0 )
			{
				GameObject kibble = ObjectPool.GetInstance().GetObjectForType("Kibble", false);
				// The reward effect starts from the UI camera's origin mapped into game camera
				// space and flattened to z = 0.
				Vector3 buttonPos = UIController.GetInstance().TransformUICameraPositionToGameCameraPosition(Vector3.zero);
				buttonPos.z = 0;
				kibble.GetComponent<Kibble>().Trigger(buttonPos, "Att_Stylist", 2f, reward);
			}

			AnimateOut();
		}
		else
		{
			// not enough currency to buy this!
		}
	}
	
	private void FinalizePurchase( bool success, bool updatedSet )
	{
		if( success )
		{
			if( updatedSet )
			{
				ClothingAssistant clothing = ClothingManager.GetInstance().HelloKitty.gameObject.GetComponent<ClothingAssistant>();
				clothing.SaveToGameState();
			}
		}
	}

	private void GetMore(bool value)
	{
		if(value)
		{
			string nextScene = "moregrind";
			// Unknown currencies keep the default grind scene.
			switch(_currency)
			{
				case "Inv_PremiumCurrency":
					nextScene = "morepremium";
					break;
				case "Inv_GrindCurrency":
					nextScene = "moregrind";
					break;
				case "Inv_SocialCurrency":
					nextScene = "friends";
					break;
			}

			UIController.GetInstance().UnloadBuyConfirm();
			UIController.GetInstance().MoveForward(nextScene);
		}
	}

	private void AnimateOut()
	{
		TweenScale comp = oContainer.GetComponent<TweenScale>();
		comp.enabled = true;
		comp.PlayForward();
		// Input stays off until TransitionOutFinished runs.
		InputManager.DisableInputs();
	}

	private void ActionBuy()
	{
		MakePurchase(false);
	}
	
	private void ActionWear()
	{
		MakePurchase(true);
	}

	private void ActionBack()
	{
		// Backing out skips the exit tween; on the purchase path _success keeps its initial value
		// of true.
		_success = false;
		TransitionOutFinished();
	}

	public void TransitionOutFinished()
	{
		UIController.GetInstance().UnloadBuyConfirm();
		if(Callback != null)
		{
			Callback( _success );
		}
		InputManager.EnableInputs();
	}
}
