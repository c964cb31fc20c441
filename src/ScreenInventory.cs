using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Slides an inventory or shop panel in from the right with a tab bar, listing either owned outfit
/// pieces or the current room's unowned stock, with paging, equip and buy steps.
/// </summary>
public class ScreenInventory : ScreenBase {
	private enum TransitionState {
		Uninitialized,
		TransitioningIn,
		FullyTransitionedIn,
		TransitioningOut,
		FullyTransitionedOut
	}
	
    /// <summary>
    /// The inventory grid is ItemsPerLine by LinesPerPage, so ItemsPerPage must stay equal to their
    /// product (3 x 3 = 9); the store shows one column of LinesPerPage buttons.
    /// </summary>
    private const int ItemsPerLine = 3;            // number of items per line
    private const int LinesPerPage = 3;            // number of lines per page
    private const int ItemsPerPage = 9;            // items per page
    private const int MaxColumns = 3;            // number of colummns
    private const float ButtonPadding = 10.0f;        // padding between buttons
    private const float ButtonHeight = 160.0f;        // height of the button
    private const float ButtonWidth = 160.0f;        // width of the button
    private const float InventoryBarWidth = 544.0f;    // width of the inventory
    private const float TabWidth = 64.0f;            // width of the tab bar
    /// <summary>
    /// Used as a divisor of the bar width to get a speed, so a smaller value means a faster slide:
    /// 544 / 0.45 is about 1209 units per step.
    /// </summary>
    private const float AnimationDampIn = 0.45f;     // duration of the slide-in
    private const float AnimationDampOut = 0.25f;    // duration of the slide-out

    private static Vector2 CameraOffset = new Vector2(2.7f, -0.5f);

    public UIWidget oInventoryBar;                 // the background gameObject
    public UIWidget oTabBar;                       // the background gameObject

    public UISprite oTabClothing;                  // the UISprite for the clothing tab
    public UISprite oTabAccessories;               // the UISprite for the accessories tab
    public UISprite oTabHats;                      // the UISprite for the hats tab
    public UISprite oTabBows;                      // the UISprite for the bows tab
    public UISprite oTabProps;                     // the UISprite for the props tab
    public UISprite oTabCostume;                   // the UISprite for the costume tab
    public UISprite oTabGlasses;                   // the UISprite for the glasses tab
    public UISprite oTabHair;                      // the UISprite for the hair tab
    public UISprite oTabHighlight;                 // the UISprite for the tab highlight

    public UIWidget oContainer;                    // the container that will house all of the items.
    public UILabel oPageNumber;                    // the label that shows the current inventory page.
    public UIWidget oPrevious;                     // the previous button
    public UIWidget oNext;                         // the next button
    
	private int _page;							// the current page we are on
    private int _numPages;                         // the maximum nume of pages
    private string _currency;                      // the currency needed for an in-game purchase

    private TransitionState _state;

    private float targetX;
    private float targetTabX;

    private List<ButtonInventory> _inventory;
    private List<BuySellButton> _stock;

    private string _filter;

    private bool primed;

    private string _whereTo;
	
	/////////////////////////////////////////////////////////////
	// Init
	/////////////////////////////////////////////////////////////
	
	private void Start() {
        // Unsubscribed in OnDestroy; without that the static event would keep calling into a
        // destroyed screen.
        InputManager.backPressedEvent += ActionBack;

		// Create the lists
		_inventory = new List<ButtonInventory>(ItemsPerPage);
		_stock = new List<BuySellButton>(LinesPerPage);
		
		// Set the page
		_page = 0;

        // Inputs stay off until FinishAnimatingIn, so nothing can be tapped while the panel slides
        // in.
        InputManager.DisableInputs();
        _state = TransitionState.Uninitialized;
        // Forced so the starting filter is applied as is rather than toggled off.
        SetFilterAndRefresh(_filter, true);
		
		// Set the camera
		Camera.main.GetComponent<CameraController>().TargetLock(RoomManager.GetInstance().HelloKitty, CameraOffset, 45);

        // Setup the initial position of the tab bar
        // Store the original xPos then move the tab bar offscreen
        Vector3 pos = oTabBar.transform.localPosition;
        targetTabX = pos.x;
        // The tab bar starts one tab width to the right of its laid-out place and slides back to
        // targetTabX during the transition in.
        pos.x += ScreenInventory.TabWidth;
        oTabBar.transform.localPosition = pos;
    }

    private void OnDestroy()
    {
        InputManager.backPressedEvent -= ActionBack;

        ClearInventory();
        ClearStock();

        _inventory = null;
        _stock = null;
    }

    private void ClearStock()
    {
        int length = _stock.Count;

        for (int i = 0; i < length; ++i)
        {
            Destroy(_stock[i].gameObject);
            _stock[i] = null;
        }

        _stock.Clear();
    }

    private void ClearInventory()
    {
        int length = _inventory.Count;

        for (int i = 0; i < length; ++i)
        {
            Destroy(_inventory[i].gameObject);
            _inventory[i] = null;
        }

        _inventory.Clear();
    }

    /// <summary>
    /// Lays out one page of owned, non-default items matching the filter (null means every
    /// category) in a 3-wide grid, then recounts the pages.
    /// </summary>
    private void PopulateInventory(string filter, int page)
    {
        int col = 0;
        int numItems = 0;
        int numSkipped = 0;
        // Page 2 skips the first 2 x 9 = 18 matching items.
        int skip = page * ItemsPerPage;
        Vector3 pos = Vector3.zero;

        pos.x += ScreenInventory.ButtonWidth / 2;
        pos.y -= ScreenInventory.ButtonHeight / 2;

        GameObject prefab = Resources.Load<GameObject>("UI/Prefabs/Parts/InventoryButton");

        ClearInventory();

        // Items are counted in the manager's enumeration order, so page contents depend on that
        // order staying stable between calls.
        foreach (KeyValuePair<string, int> item in InventoryManager.GetInstance())
        {
            // Skip all of the backend items
            if (item.Key.StartsWith("Inv_")) continue;

            // Skip all of the attributes
            if (item.Key.StartsWith("Att_")) continue;

            // Get the count
            if (item.Value < 1) continue;

            // Get the clothing data
            ClothingManager.ClothingData data = ClothingManager.GetInstance().GetClothingDataForItem(item.Key);
			
			if (data != null && data.filter == "default") {
				// Skip default items, theyre not really items.
				continue;
			}
            
            // Ignore items that are not meant to be displayed in the inventory
            if (data != null)
            {
                // Every matching item is counted, including those past this page, so the page
                // total covers the whole filtered list.
                if (data.filter == filter || filter == null)
                {
                    numItems++;

                    if (numSkipped < skip)
                    {
                        numSkipped++;
                        continue;
                    }

                    // Only the first nine items after the skipped ones are spawned; later ones are
                    // only counted.
                    if (numItems <= (numSkipped + ScreenInventory.ItemsPerPage))
                    {
                        SpawnInventoryButton(prefab, pos, item.Key, data);

                        col++;

                        if (col >= ScreenInventory.MaxColumns)
                        {
                            // After the third column, x steps back two button widths plus padding
                            // to the first column and y drops one row.
                            pos.x -= (ScreenInventory.ButtonWidth + ScreenInventory.ButtonPadding) * (ScreenInventory.MaxColumns - 1);
                            pos.y -= ScreenInventory.ButtonHeight + ScreenInventory.ButtonPadding;
                            col = 0;
                        }
                        else
                        {
                            pos.x += ScreenInventory.ButtonWidth + ScreenInventory.ButtonPadding;
                        }
                    }
                }
            }
        }

        SetTabHighlight(filter);

        // This should calculate the necessary number of pages for the inventory
        _numPages = numItems / ItemsPerPage;
        if (numItems % ItemsPerPage != 0) {
            _numPages += 1;
        }

        RefreshPageButtons();
    }

    private void SpawnInventoryButton(GameObject prefab, Vector3 position, string item, ClothingManager.ClothingData clothing)
    {
        GameObject newGo = NGUITools.AddChild(oContainer.gameObject, prefab);
        ButtonInventory clothingButton = newGo.GetComponent<ButtonInventory>();
        newGo.transform.localPosition = position;
        clothingButton.SetItem(item);
        _inventory.Add(clothingButton);
    }

    /// <summary>
    /// Lists the room's stock that is unowned, matches the filter, is unlocked and available now,
    /// three buttons per page in a single column.
    /// </summary>
    private void PopulateStore(string filter, int page)
    {
        int numItems = 0;
        int numSkipped = 0;
        // Store pages hold LinesPerPage items, so page 1 skips the first 3.
        int skip = page * ScreenInventory.LinesPerPage;
        Vector3 pos = Vector3.zero;

        pos.y -= ScreenInventory.ButtonHeight / 2;

        GameObject prefab = Resources.Load<GameObject>("UI/Prefabs/Parts/BuySellButton");

        ClearStock();

        RoomDef data = RoomManager.GetInstance().GetDefinition(RoomManager.GetInstance().CurrentRoom);

		// A room with no stock leaves the list empty and returns before the page count and buttons
		// are refreshed.
		if (data.stock == null)
		{
			return;
		}
		
        int length = data.stock.Length;
        for (int i = 0; i < length; ++i)
        {
            string itemId = data.stock[i].item;
            ClothingManager.ClothingData clothingData;

            if (ClothingManager.GetInstance().ContainsItem(itemId))
            {
                // Check if we already own this item
                if (InventoryManager.GetInstance().GetItemCount(itemId) > 0) continue;

                // Get the clothing data
                clothingData = ClothingManager.GetInstance().GetClothingDataForItem(itemId);

                if (clothingData == null) continue;

                // If there is a filter present, make sure it matches
                if (clothingData.filter != filter && filter != null) continue;
                
                // Check if this item is associated with a quest
                bool hasQuestLock = !string.IsNullOrEmpty(clothingData.questLock);

                // Check the status of a quest that is locking this item
                bool questLocked = (hasQuestLock ? QuestManager.GetInstance().GetStatus(clothingData.questLock) == "notStarted" : false);

                // Skip item if it is not yet unlocked
                if (questLocked) continue;

                // Items tied to a quest bypass the global level and attribute checks once that
                // quest has left "notStarted".
                if (!hasQuestLock)
                {
                    // Read data from the XML and ensure we are allowed to show this item
                    if (data.stock[i].global > InventoryManager.GetInstance().GetGlobalLevel()) continue;

                    // Item has attribute lock: Ensure the attribute is unlocked
                    if (clothingData.minAttrLevel > 0 && InventoryManager.GetInstance().GetItemCount(clothingData.attribute) == 0) continue;

                    // Check attribute lock
                    if (clothingData.minAttrLevel > InventoryManager.GetInstance().GetAttributeLevel(clothingData.attribute) + GameSettings.GetInstance().storeLookAhead) continue;
                }

                if (!MTXManager.GetInstance().IsAvailableNow(itemId)) continue;

                // Increment the number that are shown
                numItems++;

                // We must be on a page of items now, so we need to respect the skip
                if (numSkipped < skip)
                {
                    numSkipped++;
                    continue;
                }

                if (numItems <= (numSkipped + ScreenInventory.LinesPerPage))
                {
                    // We need to get the custom price given the global level we are in
                    int calculatedPrice = GameSettings.GetInstance().CalculatePrice(data.stock[i].global, data.stock[i].mult, data.stock[i].delta, data.stock[i].currency);

                    SpawnStoreButton(prefab, pos, itemId, calculatedPrice, data.stock[i].currency, data.stock[i].global, clothingData);

                    pos.y -= ScreenInventory.ButtonHeight + ScreenInventory.ButtonPadding;
                }
            }
        }

        SetTabHighlight(filter);

        // This should calculate the necessary number of pages for the store
        _numPages = numItems / ScreenInventory.LinesPerPage;
        if (numItems % ScreenInventory.LinesPerPage != 0) {
            _numPages += 1;
        }

        RefreshPageButtons();

        // After a purchase the last page can empty out; this moves back to the new last page and
        // rebuilds once, and the check stops the recursion.
        if (_page >= _numPages && _numPages > 0)
        {
            _page = _numPages - 1;
            PopulateStore(_filter, _page);
        }
    }

    private void SpawnStoreButton(GameObject prefab, Vector3 position, string item, int price, string currency, int global, ClothingManager.ClothingData clothing)
    {
        GameObject newGo = NGUITools.AddChild(oContainer.gameObject, prefab);
        BuySellButton clothingButton = newGo.GetComponent<BuySellButton>();
        newGo.transform.localPosition = position;
        clothingButton.SetData(item, price, currency, global, clothing, this);
        _stock.Add(clothingButton);
    }
	
	/////////////////////////////////////////////////////////////
	// Update
	/////////////////////////////////////////////////////////////
	
	private void LateUpdate() {
		// Prime the update function, allowing the canvas to be laid out before we move it to its offscreen position
		if (primed == false) {
			primed = true;
			
			// Transition in - called in LateUpdate, after canvas has been laid out
			TransitionIn();
		}
	}
	
	private void Update() {
		// Nothing animates until TransitionIn has run in the first LateUpdate.
		if (primed == false) {
			return;
		}
		
		if (_state == TransitionState.TransitioningIn) {
			if (oInventoryBar.transform.localPosition.x > targetX) {
				Vector3 pos = oInventoryBar.transform.localPosition;
                // The slide moves left, so it only steps while x is still above the target.
                pos.x = Utils.MoveTowardsTarget(pos.x, targetX, ScreenInventory.InventoryBarWidth / ScreenInventory.AnimationDampIn);
                oInventoryBar.transform.localPosition = pos;

                Vector3 posTab = oTabBar.transform.localPosition;
                posTab.x = Utils.MoveTowardsTarget(posTab.x, targetTabX, ScreenInventory.TabWidth / ScreenInventory.AnimationDampIn);
                oTabBar.transform.localPosition = posTab;
            }
			
			// Within 2 units it snaps both bars exactly to their targets and enables input, so
			// small float error cannot leave the panel stuck short of the end.
			if (Mathf.Abs(oInventoryBar.transform.localPosition.x - targetX) < 2) {
				Vector3 pos = oInventoryBar.transform.localPosition;
                pos.x = targetX;
                oInventoryBar.transform.localPosition = pos;

                Vector3 posTab = oTabBar.transform.localPosition;
                posTab.x = targetTabX;
                oTabBar.transform.localPosition = posTab;

                // Finish the transition
                FinishAnimatingIn();
				_state = TransitionState.FullyTransitionedIn;
			}
		} else if (_state == TransitionState.TransitioningOut) {
			if (oInventoryBar.transform.localPosition.x < targetX) {
				Vector3 pos = oInventoryBar.transform.localPosition;
                pos.x = Utils.MoveTowardsTarget(pos.x, targetX, ScreenInventory.InventoryBarWidth / ScreenInventory.AnimationDampOut);
                oInventoryBar.transform.localPosition = pos;

                Vector3 posTab = oTabBar.transform.localPosition;
                posTab.x = Utils.MoveTowardsTarget(posTab.x, targetTabX, ScreenInventory.TabWidth / ScreenInventory.AnimationDampOut);
                oTabBar.transform.localPosition = posTab;
            }
			
			// On the way out the bars are not snapped; the screen moves on as soon as the bar is
			// within 2 units.
			if (Mathf.Abs(oInventoryBar.transform.localPosition.x - targetX) < 2) {

                // Finish the transition
                FinishAnimatingOut();
				_state = TransitionState.FullyTransitionedOut;
			}
		}
	}
	
	/////////////////////////////////////////////////////////////
	// Action
	/////////////////////////////////////////////////////////////
	
    // This is called when an item is selected from the inventory tab.  The item
    // should be checked against our inventory and equipped.  
    private void ActionSelect(GameObject button)
    {
        // Find which item this button is locked into.
        ClothingAssistant assistant = button.GetComponent<ClothingAssistant>();
		// The button's assistant gives the item key; the character's assistant does the equipping
		// and saving.
		ClothingAssistant kittyAssistant = ClothingManager.GetInstance().HelloKitty.gameObject.GetComponent<ClothingAssistant>();

        // If it is, remove it from the list of items
        if (ClothingManager.GetInstance().IsEquipped(assistant.GetItemKey()))
        {
            SoundManager.PlaySfxById(SoundManager.Sfx.INVENTORY_REMOVE);
			kittyAssistant.Unequip(assistant.GetItemKey());
        }
        else
        {
            // Else, lock it into the list
            SoundManager.PlaySfxById(SoundManager.Sfx.INVENTORY_SELECT);
			kittyAssistant.Equip(assistant.GetItemKey());
        }

		// Save to GameState
		kittyAssistant.SaveToGameState();
        // Wear the new clothing set
        kittyAssistant.RequestClothingSetAsync(FinalizeSelection);

        // Refresh the button states
        int length = _inventory.Count;
        // Each button redraws its equipped mark, since equipping one item can unequip others.
        for (int i = 0; i < length; ++i)
        {
            _inventory[i].RefreshEquippedState();
        }

        // Tell the QuestManager to update its status
        QuestManager.GetInstance().FindAllAvailableQuests();
        QuestManager.GetInstance().OnClothingChange();
    }

    private void FinalizeSelection(bool success, bool updatedSet)
    {
        if (success && updatedSet)
        {
            ClothingAssistant kittyAssistant = ClothingManager.GetInstance().HelloKitty.gameObject.GetComponent<ClothingAssistant>();
            kittyAssistant.SaveToGameState();
        }
    }

    public void BuyItem(string itemId, int price, string currency, ClothingManager.ClothingData data, bool locked)
    {
        // The locked message and the buy or not-enough prompts hide the panel while shown; each
        // popup callback shows it again.
        if (locked)
        {
            string unlock = Localization.Get(InventoryManager.GetInstance().GetDisplayString(data.attribute));
            string level = data.minAttrLevel.ToString();

            string message = string.Format(Localization.Get("STR_COME_BACK_WHEN_ATTRIBUTE"), unlock, level);

            UIController.GetInstance().LoadPopup("STR_NEED_HIGHER_LEVEL", message, "STR_OK", null, null, GenPop.Type.RED, PopupCallback);
            oInventoryBar.gameObject.SetActive(false);
        }
        else if (InventoryManager.GetInstance().GetItemCount(currency) < price)
        {
            _currency = currency;
            string prettyCurrency = Localization.Get(InventoryManager.GetInstance().GetDisplayString(_currency));
            string message = string.Format(Localization.Get("STR_NOT_ENOUGH"), price.ToString(), prettyCurrency);

            UIController.GetInstance().LoadPopup("STR_NOT_ENOUGH_TITLE", message, "STR_OK", "STR_NO", null, GenPop.Type.RED, GetMore);
            oInventoryBar.gameObject.SetActive(false);
        }
        else
        {
            UIController.GetInstance().LoadBuyConfirm(itemId, price, currency, data, PurchaseComplete);
            oInventoryBar.gameObject.SetActive(false);
        }
    }

    private void GetMore(bool value)
    {
        oInventoryBar.gameObject.SetActive(true);

        if (value)
        {
            // Currencies not listed fall back to the "moregrind" destination.
            string destination = "moregrind";

            switch (_currency)
            {
                case "Inv_PremiumCurrency":
                    {
                        destination = "morepremium";
                    }
                    break;

                case "Inv_GrindCurrency":
                    {
                        destination = "moregrind";
                    }
                    break;

                case "Inv_SocialCurrency":
                    {
                        destination = "friends";
                    }
                    break;

                default:
                    break;
            }
            
            // Goes straight to the earn-more screen rather than sliding the panel out first.
            MoveForward(destination);
        }
    }

    private void PopupCallback(bool value)
    {
        oInventoryBar.gameObject.SetActive(true);
    }

    private void PurchaseComplete(bool success)
    {
        // Forcing keeps the same filter and page; PopulateStore clamps the page if the bought item
        // emptied it.
        SetFilterAndRefresh(_filter, true, _page);
        oInventoryBar.gameObject.SetActive(true);
    }

    private void ActionShowClothing()
    {
        SetFilterAndRefresh("clothing", false);
    }

    private void ActionShowBow()
    {
        SetFilterAndRefresh("bow", false);
    }

    private void ActionShowAccessories()
    {
        SetFilterAndRefresh("accessory", false);
    }

    private void ActionShowHats()
    {
        SetFilterAndRefresh("hat", false);
    }

    private void ActionShowProps()
    {
        SetFilterAndRefresh("prop", false);
    }

    private void ActionShowCostumes()
    {
        SetFilterAndRefresh("costume", false);
    }

    private void ActionShowGlasses()
    {
        SetFilterAndRefresh("glasses", false);
    }

    private void ActionShowHair()
    {
        SetFilterAndRefresh("hair", false);
    }
	
	private void SetFilterAndRefresh(string newFilter, bool force)
	{
        SetFilterAndRefresh(newFilter, force, 0);
    }

    /// <summary>
    /// Without force, choosing the current filter again clears it so every category shows; the page
    /// always resets to the given one.
    /// </summary>
    private void SetFilterAndRefresh(string newFilter, bool force, int page)
    {
		if (force) {
			_filter = newFilter;
		} else if (_filter == newFilter) {
			// Setting us again so we will unfilter
			_filter = null;
		} else {
			_filter = newFilter;
		}
		
		_page = page;

        ClearInventory();
        ClearStock();

        Repopulate();
    }
	
	/////////////////////////////////////////////////////////////
	// InputManager callbacks
	/////////////////////////////////////////////////////////////
	
    /**
     * Starts the animation to slide-in the menu
     */
    public override void StartAnimatingIn()
    {
        Vector3 pos = oInventoryBar.transform.localPosition;
        // The bar slides one full bar width left from where it was laid out.
        targetX = pos.x - ScreenInventory.InventoryBarWidth;

        _state = TransitionState.TransitioningIn;
    }

    /**
     * Finish animating in
     */
    public override void FinishAnimatingIn()
    {
        InputManager.EnableInputs();
    }

    /**
     * Starts the animation to slide-out the menu
     */
    public override void StartAnimatingOut()
    {
        Vector3 pos = oInventoryBar.transform.localPosition;
        // Leaving also frees the camera, which Start locked onto the character.
        targetX = pos.x + ScreenInventory.InventoryBarWidth;

        // Animate the tab bar off the screen
        pos = oTabBar.transform.localPosition;
        targetTabX = pos.x + ScreenInventory.TabWidth;

        if (Camera.main != null) {
            Camera.main.GetComponent<CameraController>().TargetUnlock();
        }
		
        _state = TransitionState.TransitioningOut;
    }

    public override void FinishAnimatingOut()
    {
        // ForceExit sets a destination; Back clears it and returns to the previous screen.
        if (_whereTo != null) {
            MoveForward(_whereTo);
        } else {
            MoveBackward();
        }
    }

    private void SetTabHighlight(string filter)
    {
        UISprite currentTab = oTabClothing;

        if (filter == "accessory") currentTab = oTabAccessories;
        else if (filter == "bow") currentTab = oTabBows;
        else if (filter == "hat") currentTab = oTabHats;
        else if (filter == "prop") currentTab = oTabProps;
        else if (filter == "costume") currentTab = oTabCostume;
        else if (filter == "glasses") currentTab = oTabGlasses;
        else if (filter == "hair") currentTab = oTabHair;

        oTabHighlight.transform.localPosition = currentTab.transform.localPosition;
        // With no filter the highlight is hidden; its position falls back to the clothing tab.
        oTabHighlight.enabled = (filter != null);
    }
	
    /**
     * Exit the inventory without performing any work
     */ 
    public override void ActionBack()
    {
        // Back is ignored while sliding, so a second press cannot start another transition out.
        if (_state == TransitionState.FullyTransitionedIn)
        {
            SoundManager.PlaySfxById(SoundManager.Sfx.INVENTORY_CLOSE);

            _whereTo = null;

            TransitionOut();
        }
    }

    private void ActionPrevious()
    {
        if (_page > 0)
        {
            _page--;
            Repopulate();
        }
    }

    private void ActionNext()
    {
        // With 0 pages the check fails, so Next does nothing.
        if (_page < _numPages - 1)
        {
            _page++;
            Repopulate();
        }
    }

    private void RefreshPageButtons()
    {
        // Paging controls and the page label are hidden when everything fits on one page.
        if (_numPages > 1)
        {
            // Update the previous/next buttons
            if (_page == 0) {
                oPrevious.gameObject.SetActive(false);
            } else {
                oPrevious.gameObject.SetActive(true);
            }

            if (_page == _numPages - 1) {
                oNext.gameObject.SetActive(false);
            } else {
                oNext.gameObject.SetActive(true);
            }

            // Update the page number
            string format = Localization.Get("STR_PAGE_X_OF_Y");
            oPageNumber.text = string.Format(format, (_page + 1).ToString(), _numPages.ToString());
        }
        else
        {
            oPrevious.gameObject.SetActive(false);
            oNext.gameObject.SetActive(false);
            oPageNumber.text = string.Empty;
        }
    }

    public void Repopulate()
    {
        if (UIController.GetInstance().IsInInventory())
        {
            PopulateInventory(_filter, _page);
        }
        else
        {
            PopulateStore(_filter, _page);
        }
    }

    public void ForceExit(string whereTo)
    {
        _whereTo = whereTo;

        TransitionOut();
    }

    private void HideHelloKitty()
    {
        Debug.Log("Calling HideHelloKitty (root)");

        int length = _stock.Count;

        for (int i = 0; i < length; ++i)
        {
            _stock[i].HidePreview();
        }

        length = _inventory.Count;

        for (int i = 0; i < length; ++i)
        {
            _inventory[i].HidePreview();
        }
    }

    private void ShowHelloKitty()
    {
        Debug.Log("Calling ShowHelloKitty (root)");

        int length = _stock.Count;

        for (int i = 0; i < length; ++i)
        {
            _stock[i].ShowPreview();
        }

        length = _inventory.Count;

        for (int i = 0; i < length; ++i)
        {
            _inventory[i].ShowPreview();
        }
    }

    void OnClick()
    {
        ActionBack();
    }
}
