/*
 * Fills one ally slot on a friends screen, which shows either an ally's code and outfit, an "add
 * friend" slot, or a blank tinted slot. For an ally, a gift-count icon and a best-attribute icon
 * share one spot. The GiftCount and BestAttribute setters show one only while the other is
 * inactive, and Update swaps them every few seconds when both apply. Startup seeds the swap timer
 * from GameState.EpochNow. Deleting hides the parent screen behind a confirmation popup, then
 * sends DeleteAlly upward with the game ID if the player confirms.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class FriendInfo : MonoBehaviour
{
  /// <summary>
  /// The swap needs strictly more than this many seconds to pass, so with a timer of 100 the first
  /// swap comes at 103.
  /// </summary>
  private const long _DELAY_SECONDS = 2;

  public UISprite oFrame;
  public UILabel oLabelID;
  public UIWidget oFriendPanel;
  public UIWidget oNoFriendPanel;
  public ButtonIcon oAddButton;
  public UILabel oAddFriendLabel;

  public UILabel oGiftCount;
  public UISprite oGiftSprite;
  public UILabel oGiftMessage;

  public UISprite oAttributeSprite;
  public UILabel oAttributeMessage;

  /// <summary>
  /// The frame tint for slots that are neither an ally nor the next available slot.
  /// </summary>
  private static Color empty = new Color(240f / 255f, 199f / 255f, 210f / 255f);
  
  private string _gameID;
  private ScreenFriends _parent;
  private int _giftCount;
  private string _bestAttribute;
  private long _lastEpochTime;

  public string GameID
  {
    get
    {
      return _gameID;
    }
  }

  public string BestAttribute
  {
    get
    {
      return _bestAttribute;
    }
    set
    {
      _bestAttribute = value;
      // Setting an attribute reveals its icon only if the gift icon isn't showing. Clearing it
      // hides the icon and brings back the gift icon when gifts are pending.
      if (!string.IsNullOrEmpty(_bestAttribute))
      {
        oAttributeSprite.spriteName = InventoryManager.GetInstance().GetUISprite(_bestAttribute);
        oAttributeMessage.text = Localization.Get(InventoryManager.GetInstance().GetDisplayString(_bestAttribute, -1));
        if(!oGiftSprite.gameObject.activeSelf)
        {
          oAttributeSprite.gameObject.SetActive(true);
        }
      }
      else
      {
        oAttributeSprite.gameObject.SetActive(false);
        oGiftSprite.gameObject.SetActive(_giftCount > 0);
      }
    }
  }

  public int GiftCount
  {
    get
    {
      return _giftCount;
    }
    set
    {
      //Display Gift Icon
      _giftCount = value;
      // Mirrors BestAttribute, so that whichever value is set first keeps the shared spot until
      // Update swaps them.
      if (_giftCount > 0)
      {
        oGiftCount.text = _giftCount.ToString();
        if(!oAttributeSprite.gameObject.activeSelf)
        {
          oGiftSprite.gameObject.SetActive(true);
        }
      }
      else
      {
        oGiftSprite.gameObject.SetActive(false);
        oAttributeSprite.gameObject.SetActive(!string.IsNullOrEmpty(_bestAttribute));
      }
    }
  }

  public void Startup()
  {
    _lastEpochTime = GameState.GetInstance().EpochNow;
  }

  public void Update()
  {
    long epochTime = GameState.GetInstance().EpochNow;
    if (epochTime > _lastEpochTime + _DELAY_SECONDS)
    {
      _lastEpochTime = epochTime;

      //display gift or attribute
      if (_giftCount > 0 && !string.IsNullOrEmpty(_bestAttribute))
      {
        if(oAttributeSprite.gameObject.activeSelf)
        {
          oAttributeSprite.gameObject.SetActive(false);
          oGiftSprite.gameObject.SetActive(true);
        }
        else
        {
          oAttributeSprite.gameObject.SetActive(true);
          oGiftSprite.gameObject.SetActive(false);
        }
      }
    }
  }

  public bool IsDisplayingAlly
  {
    get
    {
      return oFriendPanel.gameObject.activeSelf;
    }
  }

  /// <summary>
  /// The fields are reset directly rather than through the setters, so the ally branch hides both
  /// icons explicitly. With no ally code, nextAvailable picks between the add-friend slot and the
  /// tinted empty slot.
  /// </summary>
  public void Set(string allyCode, string gameID, ScreenFriends parentScreen, bool nextAvailable = false)
  {
    _bestAttribute = null;
    _giftCount = 0;

    if (!string.IsNullOrEmpty(allyCode))
    {
      oFriendPanel.gameObject.SetActive(true);

      oFrame.color = Color.white;

      oNoFriendPanel.gameObject.SetActive(false);

      oLabelID.text = allyCode;

      oGiftSprite.gameObject.SetActive(false);
      oAttributeSprite.gameObject.SetActive(false);
      _gameID = gameID;
      _parent = parentScreen;

      SetDefaultClothes();

      return;
    }

    if (nextAvailable)
    {
      oFriendPanel.gameObject.SetActive(false);

      oFrame.color = Color.white;

      oNoFriendPanel.gameObject.SetActive(true);
      oAddButton.gameObject.SetActive(true);
      oAddFriendLabel.gameObject.SetActive(true);
    }
    else
    {
      oFriendPanel.gameObject.SetActive(false);

      oFrame.color = empty;

      oNoFriendPanel.gameObject.SetActive(false);
      oAddButton.gameObject.SetActive(false);
      oAddFriendLabel.gameObject.SetActive(false);
    }
  }

  public void SetDefaultClothes()
  {
    ClothingAssistant clothing = GetComponent<ClothingAssistant>();
    clothing.gameObject.SetActive(true);
    clothing.ClearAllSockets();
    clothing.Equip(GameSettings.GetInstance().startupOutfit);

    clothing.RequestClothingSetAsync(null, false);
  }

  /// <summary>
  /// Only the dictionary's values are equipped, and its keys are ignored. Item IDs that
  /// ClothingManager does not know are skipped, so an empty or unknown set leaves every socket
  /// cleared.
  /// </summary>
  public void SetClothes(Dictionary<string, string> clothing)
  {
    ClothingAssistant clothingAssistant = GetComponent<ClothingAssistant>();
    clothingAssistant.gameObject.SetActive(true);
    clothingAssistant.ClearAllSockets();

    if (clothing.Count > 0)
    {
      string[] clothes = clothing.Values.ToArray<string>();
      for (int i = 0; i < clothes.Length; ++i)
      {
        if (ClothingManager.GetInstance().ContainsItem(clothes[i]))
        {
          clothingAssistant.Equip(clothes[i]);
        }
      }
    }

    clothingAssistant.RequestClothingSetAsync(null, false);
  }

  public void ActionDelete()
  {
    _parent.gameObject.SetActive(false);
    UIController.GetInstance().LoadPopup("STR_REMOVE_FRIEND", "STR_REMOVE_FRIEND_CONFIRM", "STR_YES", "STR_NO", null, GenPop.Type.GREEN, OnActionDelete);
  }

  /// <summary>
  /// Restores the parent screen whatever the answer, and only a yes removes the ally.
  /// </summary>
  public void OnActionDelete(bool response)
  {
    _parent.gameObject.SetActive(true);

    if(response)
    {
      SendMessageUpwards("DeleteAlly", _gameID);
    }
  }

  public void ActionAdd()
  {
    //quickest hack ever, better visibility this way for sub menus.
    SendMessageUpwards("ActionAddFriend");
  }
}
