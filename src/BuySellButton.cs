/*
 * Drives one shop tile for a clothing item, showing its price and currency, a sold marker, a lock
 * reason, a sale promotion, the stylist bonus and a live clothing preview. SetData works out the
 * sold, locked and sale state, then SetContainers switches the matching containers on. MarkAsSold
 * and MarkAsLocked set their flag and call SetContainers again. Awake subscribes to
 * InventoryManager.inventoryChangedEvent and OnDestroy unsubscribes, and the tile marks itself
 * sold once the item's count turns positive. Preview visibility is always _finalizedPreview &&
 * !_hidePreview, recomputed by SetData, FinalizeRequest, HidePreview and ShowPreview.
 */
using UnityEngine;

public class BuySellButton : MonoBehaviour
{
  public UISprite oFrame;
  public UISprite oQuestMarker;
  public UISprite oQuestCharacter;

  public UIWidget oPurchaseContainer;
  public UILabel oPrice;
  public UISprite oCurrency;

  public UIWidget oSoldContainer;

  public UIWidget oBonusContainer;
  public UILabel oBonusAmount;
  public UISprite oBonusIcon;

  public UIWidget oUnlockContainer;
  public UISprite oUnlockAttribute;
  public UILabel oUnlockLevel;
  public UILabel oUnlockLabel;

  public UILabel oName;

  public UIWidget oPromoContainer;
  public UILabel oPromotion;

  public string FunctionName;

  private ScreenInventory _parent;
  private ClothingManager.ClothingData _data;
  private string _itemID;
  private int _price;
  private string _currency;
  private bool _isSold = false;
  private bool _isLocked = false;
  private bool _onSale = false;

  /// <summary>
  /// Used in SetData when an unowned item arrives with a null or empty currency.
  /// </summary>
  private string _defaultCurrency = "Inv_GrindCurrency";

  /// <summary>
  /// Starts true and becomes false in Awake, then true again in OnDestroy. FinalizeRequest checks
  /// it, so a preview callback arriving after destruction returns early.
  /// </summary>
  private bool isDestroyed = true;
  
  /// <summary>
  /// Awake captures the frame's starting colour as the locked look, while unlocked tiles are set to
  /// white.
  /// </summary>
  private Color _lockedColor = Color.white;

  private bool _hidePreview;
  private bool _finalizedPreview;

  private void Awake()
  {
    _lockedColor = oFrame.color;

    isDestroyed = false;
    InventoryManager.inventoryChangedEvent += OnInventoryChanged;
  }

  private void OnDestroy()
  {
    isDestroyed = true;
    InventoryManager.inventoryChangedEvent -= OnInventoryChanged;
  }

  private void OnInventoryChanged(string item, int numAdded, int newValue)
  {
    if(item == _itemID && newValue > 0)
    {
      MarkAsSold();
    }
  }

  /// <summary>
  /// An item the player already owns is marked sold straight away, so lock checks and the default
  /// currency apply only to unowned items.
  /// </summary>
  public void SetData(string itemID, int price, string currency, int global, ClothingManager.ClothingData data, ScreenInventory parent)
  {
    _parent = parent;
    _itemID = itemID;
    _data = data;
    _price = price;
    _currency = currency;

    oName.text = Localization.Get(data.display);
    if(InventoryManager.GetInstance().GetItemCount(itemID) > 0)
    {
      MarkAsSold();
    }
    else
    {
      if(string.IsNullOrEmpty(_currency))
      {
        _currency = _defaultCurrency;
      }

      // A quest lock applies only while the quest's status is "notStarted". A global lock applies
      // when the required global level exceeds the player's.
      bool questLocked = string.IsNullOrEmpty(_data.questLock) ? (false) : (QuestManager.GetInstance().GetStatus(_data.questLock) == "notStarted");
      bool globalLocked = global > InventoryManager.GetInstance().GetGlobalLevel();

      bool isLocked = data.minAttrLevel > InventoryManager.GetInstance().GetAttributeLevel(data.attribute);
      isLocked = isLocked || questLocked || globalLocked;
      if(isLocked)
      {
        MarkAsLocked(data.minAttrLevel, data.attribute, globalLocked, questLocked);
      }
      else
      {
        oFrame.color = Color.white;
        oPrice.text = _price.ToString();
        oCurrency.spriteName = InventoryManager.GetInstance().GetUISprite(_currency);
      }
    }

    // A sale applies only when it has non-empty sale text. A positive salePrice replaces the price
    // outright. Otherwise percentOff from 1 to 100 scales it, and any other value only logs a
    // warning.
    MTXManager.SaleDef saleDef = MTXManager.GetInstance().GetCurrentSaleInfo(itemID);
    if(saleDef != null)
    {
      string saleText = MTXManager.GetInstance().GetSaleText(itemID, true);
      if(!string.IsNullOrEmpty(saleText))
      {
        if(saleDef.salePrice > 0)
        {
          _price = saleDef.salePrice;
          _onSale = true;
        }
        else if(saleDef.percentOff > 0 && saleDef.percentOff <= 100)
        {
          float percentage = 1.0f - (saleDef.percentOff / 100.0f);
          // The result is truncated and floored at 1. For example, 250 at 30 off gives 175, while
          // 100 off gives 0, which becomes 1.
          _price = (int)(_price * percentage);
          if(_price < 1)
          {
            _price = 1;
          }

          _onSale = true;
        }
        else
        {
          Debug.LogWarning("Unable to apply the sale for " + itemID + " because percentage is out of range 0-100: " + saleDef.percentOff.ToString());
        }

        if(_onSale)
        {
          // Apply the sale
          oPromotion.text = saleText;
          oPrice.text = _price.ToString();
        }
      }
      else
      {
        Debug.LogWarning("Unable to apply the sale for " + itemID + " because sale text is empty");
      }
    }

    // The stylist bonus is worked out from the price paid, after any sale.
    int stylistReward = GameSettings.GetInstance().GetStylistReward(_price, _currency);
    oBonusAmount.text = "+" + Utils.FormatLargeInteger(stylistReward);

    ClothingAssistant clothing = GetComponent<ClothingAssistant>();
    clothing.ClearAllSockets();
    clothing.Equip(_itemID);
    // Reset before each request because the preview must stay hidden until FinalizeRequest reports
    // back. The same tile can be given a new item.
    _finalizedPreview = false;
    clothing.RequestClothingSetAsync(FinalizeRequest, true);
    clothing.Preview.gameObject.SetActive(_finalizedPreview && !_hidePreview);

    // The quest marker shows only when the item maps to a quest character.
    string character = QuestManager.GetInstance().GetQuestCharacterForClothingItem(_itemID);
    if(character != null)
    {
      oQuestMarker.gameObject.SetActive(true);
      oQuestCharacter.spriteName = character;
    }
    else
    {
      oQuestMarker.gameObject.SetActive(false);
    }

    SetContainers();
  }

  //HACK: This is due to the awkward way in which the clothing assistant delays updates during style switch transitions
  private void FinalizeRequest(bool success, bool updatedSet)
  {
    if(isDestroyed)
    {
      Debug.LogWarning("Trying to call FinalizeRequest on a BuySellButton which has been destroyed");
      return;
    }

    ClothingAssistant clothing = GetComponent<ClothingAssistant>();

    if(clothing == null)
    {
      Debug.LogWarning("Trying to call FinalizeRequest on a BuySellButton without a ClothingAssistant");
      return;
    }

    // Set before the Preview null check, so later Hide or Show calls still use it.
    _finalizedPreview = true;

    if(clothing.Preview == null)
    {
      Debug.LogWarning("Trying to call FinalizeRequest on a BuySellButton with a null Preview");
      return;
    }
     
    clothing.Preview.gameObject.SetActive(_finalizedPreview && !_hidePreview);
  }

  /// <summary>
  /// Buying is blocked once sold. The locked flag is passed along for the parent to act on.
  /// </summary>
  public void ActionBuyItem()
  {
    if(!_isSold)
    {
      _parent.BuyItem(_itemID, _price, _currency, _data, _isLocked);
    }
  }

  public void PurchaseComplete(bool success)
  {
    if(success)
    {
      MarkAsSold();
    }
  }

  public void MarkAsSold()
  {
    _isSold = true;
    SetContainers();
  }

  /// <summary>
  /// Quest and global locks show the after-quest label with no level or icon. An attribute lock
  /// formats STR_ATTRIBUTE_LEVEL_X with the attribute's display name and level, and falls back to
  /// STR_UNLOCKS_LATER when the attribute has no display string.
  /// </summary>
  public void MarkAsLocked(int unlockLevel, string attribute, bool globalLocked, bool questLocked)
  {
    _isLocked = true;

    if(questLocked)
    {
      oUnlockLabel.text = Localization.Get("STR_UNLOCKS_AFTER_QUEST");
      oUnlockLevel.text = string.Empty;
      oUnlockAttribute.enabled = false;
    }
    else if(globalLocked)
    {
      oUnlockLabel.text = Localization.Get("STR_UNLOCKS_AFTER_QUEST");
      oUnlockLevel.text = string.Empty;
      oUnlockAttribute.enabled = false;
    }
    else
    {
      string format = Localization.Get("STR_ATTRIBUTE_LEVEL_X");
      string attrDisplay = InventoryManager.GetInstance().GetDisplayString(attribute, -1);
      if(attrDisplay != null)
      {
        oUnlockLabel.text = Localization.Get("STR_UNLOCKS_AT");
        oUnlockLevel.text = string.Format(format, Localization.Get(attrDisplay), unlockLevel.ToString());
        oUnlockAttribute.spriteName = InventoryManager.GetInstance().GetUISprite(attribute);
        oUnlockAttribute.enabled = true;
      }
      else
      {
        oUnlockLabel.text = Localization.Get("STR_UNLOCKS_LATER");
        oUnlockLevel.text = string.Empty;
        oUnlockAttribute.enabled = false;
      }
    }

    oFrame.color = _lockedColor;

    SetContainers();
  }

  /// <summary>
  /// The name is hidden while locked. Purchase and bonus need the tile to be neither sold nor
  /// locked, and the promotion also needs an active sale.
  /// </summary>
  private void SetContainers()
  {
    oName.gameObject.SetActive(!_isLocked);

    oSoldContainer.gameObject.SetActive(_isSold);
    oPurchaseContainer.gameObject.SetActive(!_isSold && !_isLocked);
    oBonusContainer.gameObject.SetActive(!_isSold && !_isLocked);
    oPromoContainer.gameObject.SetActive(!_isSold && !_isLocked && _onSale);
    oUnlockContainer.gameObject.SetActive(_isLocked);
  }

  /// <summary>
  /// Sends FunctionName up the hierarchy with this tile's GameObject as the argument. An empty name
  /// does nothing, and a missing receiver raises no error.
  /// </summary>
  private void OnClick()
  {
    if(!string.IsNullOrEmpty(FunctionName))
    {
      SendMessageUpwards(FunctionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
  }

  public void HidePreview()
  {
    Debug.Log("Calling HidePreview");

    _hidePreview = true;
    ClothingAssistant clothing = GetComponent<ClothingAssistant>();
    clothing.Preview.gameObject.SetActive(_finalizedPreview && !_hidePreview);
  }

  public void ShowPreview()
  {
    Debug.Log("Calling ShowPreview");

    _hidePreview = false;
    ClothingAssistant clothing = GetComponent<ClothingAssistant>();
    clothing.Preview.gameObject.SetActive(_finalizedPreview && !_hidePreview);
  }
}
