/*
 * Drives a store screen with three tabs: grind currency, premium currency and energy. Each tab
 * fills the same five StoreItem slots. Start requests StoreKit prices through events, which detach
 * themselves on the reply. Real-money products go through a StoreKit purchase whose handlers
 * unsubscribe on success or failure. Energy is bought with premium currency after a confirmation
 * popup. Update checks rewarded video ads every frame while ads are enabled. The "Inv_Ad"
 * inventory item counts watched ads, and it drops back over time using the lastAd timestamp saved
 * in GameState.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Advertisements;

public class ScreenStore : ScreenBase
{
  	/*------------------------------------------------------------------------------------------*/
    /*                                      CONSTANTS                                           */
	/*------------------------------------------------------------------------------------------*/
	private const string _zoneID = "rewardedVideoZone";
	/// <summary>
	/// Premium currency is what energy costs and what a video pays by default.
	/// </summary>
	private const string _rewardItemPremium = "Inv_PremiumCurrency";
	/// <summary>
	/// Grind currency is paid for a video instead of premium currency only when the grind tab is
	/// open.
	/// </summary>
	private const string _rewardItemGrind = "Inv_GrindCurrency";
	
	/*------------------------------------------------------------------------------------------*/
    /*                                    MEMBER VARIABLES                                      */
	/*------------------------------------------------------------------------------------------*/
	enum Tab
	{
	    GRIND   = 0,
	    PREMIUM = 1,
	    ENERGY  = 2
	}

	/// <summary>
	/// Decides the video icon, the energy purchase path in ActionSelect, and which currency a
	/// finished video pays.
	/// </summary>
	private Tab _currentTab = Tab.PREMIUM;
	
    public UISprite     oScrim;
    public UILabel      oTitle;
    public StoreItem    oXS;
    public StoreItem    oS;
    public StoreItem    oM;
    public StoreItem    oL;
    public StoreItem    oXL;
    public UIWidget		oContainerXL;
    public UIWidget		oVideoContainer;
	public ButtonPopup	oVideo;
	public UILabel		oNoVideo;
	public UISprite		oVideoIcon;

	/// <summary>
	/// Start of the current recharge interval; it moves forward by whole intervals so any partial
	/// progress carries over.
	/// </summary>
	private DateTime _lastAdRechargeTime;
	/// <summary>
	/// Length of one recharge interval in seconds, taken from GameSettings.
	/// </summary>
	private float    _adRechargeTime;
	/// <summary>
	/// Ceiling on "Inv_Ad": videos are offered only while the count is below it.
	/// </summary>
	private int      _maxAds;
	
    /*------------------------------------------------------------------------------------------*/
    /*                                     INITIALIZATION                                       */
    /*------------------------------------------------------------------------------------------*/
    void Start ()
    {
    	// Fetch energy prices fram the Appstore
		GetEnergyPrices();
	        
        // Initialize marketplace contents
		SetMtxIdentifiers();
        // Both handlers are attached before GetPrices, so they are in place when the price reply
        // arrives.
        StoreKitListener.priceListSucceedsEvent += PricesReceivedEvent;
        StoreKitListener.priceListFailsEvent += PricesRequestFailed;
        StoreKitListener.GetPrices();

		// Prepare to watch for ad refills
		if (!Utils.ParseDateTime(GameState.GetInstance().lastAd, out _lastAdRechargeTime, GameState.GetInstance().Now))
		{
			GameState.GetInstance().lastAd = _lastAdRechargeTime.ToString();
		}

		_maxAds         = GameSettings.GetInstance().maxAds;
		_adRechargeTime = GameSettings.GetInstance().adRechargeTime;
    }

	void Update()
	{
		// Checked every frame so the video offer appears or disappears as ads become ready and as
		// recharges happen.
		if (GameSettings.GetInstance().adEnabled)
		{
			CheckForAd();
		}
	}
	
	private void CheckForAd()
	{
		// Recharges are applied first so that adCount below already reflects any ads that have
		// come back.
		UpdateAdRecharge();
		
		int adCount = InventoryManager.GetInstance().GetItemCount("Inv_Ad");
		
		if (Advertisement.IsReady(_zoneID))
		{
			// An ad can be shown only when one is ready and the watched count is below _maxAds;
			// otherwise the grey icon and the no-video label are shown.
			bool enableVideo = (adCount < _maxAds);
			if (enableVideo)
			{
				// On the energy tab an enabled video leaves the icon set by SetupForTab untouched.
				if (_currentTab == Tab.PREMIUM)
				{
			    	oVideoIcon.spriteName = "mtx_video_diamond";
				}
				else if (_currentTab == Tab.GRIND)
				{
			    	oVideoIcon.spriteName = "mtx_video_coin";
				}
			}
			else
			{
			    oVideoIcon.spriteName = "mtx_video_gray";
			}
			
			oNoVideo.enabled = !enableVideo;
			oVideo.gameObject.SetActive(enableVideo);
		}
		else
		{
			// No ads available right now
		    oVideoIcon.spriteName = "mtx_video_gray";
			oNoVideo.enabled = true;
			oVideo.gameObject.SetActive(false);
		}
	}
	
	// Recalculate and notify ad recharges.
	public void UpdateAdRecharge()
	{
		TimeSpan elapsed = GameState.GetInstance().Now - _lastAdRechargeTime;
		int adCount = InventoryManager.GetInstance().GetItemCount("Inv_Ad");
		
		int numRecharges = 0;
		// Counts whole intervals strictly exceeded, up to _maxAds: with 600 s intervals and 1500 s
		// elapsed, it counts 2 and leaves 300 s over; exactly 600 s counts none.
		for (; elapsed.TotalSeconds > _adRechargeTime && numRecharges < _maxAds; numRecharges++, elapsed -= TimeSpan.FromSeconds(_adRechargeTime));
		
		if (numRecharges > 0)
		{
			// Just in case someone plays with the local memory (Potential exploit #15)
			int removeCount = numRecharges;
			// Never removes more than the player holds, so the count cannot go negative.
			if (removeCount > adCount)
			{
				removeCount = adCount;
			}
			
			InventoryManager.GetInstance().AddItem("Inv_Ad", -removeCount);
			// Moves the start back by the leftover: in the example above the new start is Now
			// minus 300 s, so the next recharge comes after 300 more seconds.
			_lastAdRechargeTime = GameState.GetInstance().Now - elapsed;
			GameState.GetInstance().lastAd = _lastAdRechargeTime.ToString();
		}
	}
	
  	/*------------------------------------------------------------------------------------------*/
    /*                                        TABS                                              */
    /*------------------------------------------------------------------------------------------*/
	public void ShowTabGrind ()
	{
		SetupForTab(Tab.GRIND, "STR_GRIND_CURRENCY", "Grind", "mtx_coins_", 5);
	}
	
	public void ShowTabPremium ()
	{
		SetupForTab(Tab.PREMIUM, "STR_PREMIUM_CURRENCY", "Premium", "mtx_diamonds_", 5);
	}
	
	public void ShowTabEnergy ()
	{
		SetupForTab(Tab.ENERGY, "STR_ENERGY_SINGLE", "Energy", "mtx_energy_", 4);
	}
	
	private void SetupForTab(Tab tab, string title, string mtxPrefix, string previewPrefix, int numOptions)
	{
		const string TextureFolder = "UI/Textures/";
		// Builds a folder per device resolution, so the premium tab loads "UI/Textures/" +
		// RESOLUTION + "/mtx_diamonds_01" and the following numbers.
		string folder = TextureFolder + Device.Resolution.ToUpper() + "/";

		// Find images
		Texture2D preview01 = Resources.Load<Texture2D>(folder + previewPrefix + "01");
		Texture2D preview02 = Resources.Load<Texture2D>(folder + previewPrefix + "02");
		Texture2D preview03 = Resources.Load<Texture2D>(folder + previewPrefix + "03");
		Texture2D preview04 = Resources.Load<Texture2D>(folder + previewPrefix + "04");
		string sale = null;
		
		MTXManager manager = MTXManager.GetInstance();
		
		// Product ids are the prefix plus a size suffix, for example "Premium_XSmall"; the price
		// text starts as "..." until StoreKit prices arrive.
		sale = manager.GetSaleText(mtxPrefix + "_XSmall", false);
		oXS.UpdateInfo(mtxPrefix + "_XSmall", "...", preview01, sale);
		
		sale = manager.GetSaleText(mtxPrefix + "_Small", false);
		oS.UpdateInfo(mtxPrefix + "_Small", "...", preview02, sale);
		
		sale = manager.GetSaleText(mtxPrefix + "_Medium", false);
		oM.UpdateInfo(mtxPrefix + "_Medium", "...", preview03, sale);
		
		sale = manager.GetSaleText(mtxPrefix + "_Large", false);
		oL.UpdateInfo(mtxPrefix + "_Large", "...", preview04, sale);
		
		// Only the grind and premium tabs have a fifth size; the energy tab passes 4, which hides
		// the XL slot.
		if (numOptions > 4)
		{
			Texture2D preview05 = Resources.Load<Texture2D>(folder + previewPrefix + "05");
			
			sale = manager.GetSaleText(mtxPrefix + "_XLarge", false);
			oXL.UpdateInfo(mtxPrefix + "_XLarge", "...",  preview05, sale);
			
			oContainerXL.gameObject.SetActive(true);
		}
		else
		{
			oContainerXL.gameObject.SetActive(false);
		}
		
		// Grind and premium both offer the video when ads are enabled and differ only in the
		// currency flag; energy hides the video and sets the energy flag instead.
		switch(tab)
		{
			case Tab.GRIND:
				oVideoContainer.gameObject.SetActive(GameSettings.GetInstance().adEnabled);
				oVideoIcon.spriteName = "mtx_video_coin";
				oXS.ShowCurrency(false, false);
				oS.ShowCurrency(false, false);
				oM.ShowCurrency(false, false);
				oL.ShowCurrency(false, false);
				oXL.ShowCurrency(false, false);
				break;
			case Tab.PREMIUM:
				oVideoContainer.gameObject.SetActive(GameSettings.GetInstance().adEnabled);
				oVideoIcon.spriteName = "mtx_video_diamond";
				oXS.ShowCurrency(true, false);
				oS.ShowCurrency(true, false);
				oM.ShowCurrency(true, false);
				oL.ShowCurrency(true, false);
				oXL.ShowCurrency(true, false);
				break;
			default:
				oVideoContainer.gameObject.SetActive(false);
				oVideoIcon.spriteName = "mtx_video";
				oXS.ShowCurrency(false, true);
				oS.ShowCurrency(false, true);
				oM.ShowCurrency(false, true);
				oL.ShowCurrency(false, true);
				oXL.ShowCurrency(false, true);
				break;
		}
		
		// The tab is recorded before CheckForAd so the icon chosen there matches the new tab.
		_currentTab = tab;
		
		// Check if ad is available now for this tab
		CheckForAd();
		
		// Setup tab's look and feel
		oTitle.text = Localization.Get(title);
	}
	
	private void SetMtxIdentifiers()
	{
		// Each slot is given both its grind and its premium product id, one pair per size.
		oXS.SetMtxIdentifiers("Grind_XSmall", "Premium_XSmall");
		oS.SetMtxIdentifiers("Grind_Small", "Premium_Small");
		oM.SetMtxIdentifiers("Grind_Medium", "Premium_Medium");
		oL.SetMtxIdentifiers("Grind_Large", "Premium_Large");
		oXL.SetMtxIdentifiers("Grind_XLarge", "Premium_XLarge");
	}
	
	private void GetEnergyPrices()
	{
		// Energy prices come from StoreKitListener rather than the StoreKit price reply, and only
		// four sizes have one.
		int price = StoreKitListener.GetEnergyPrice("Energy_XSmall");
		oXS.SetEnergyPrice(price.ToString());
		price = StoreKitListener.GetEnergyPrice("Energy_Small");
		oS.SetEnergyPrice(price.ToString());
		price = StoreKitListener.GetEnergyPrice("Energy_Medium");
		oM.SetEnergyPrice(price.ToString());
		price = StoreKitListener.GetEnergyPrice("Energy_Large");
		oL.SetEnergyPrice(price.ToString());
	}

  	/*------------------------------------------------------------------------------------------*/
    /*                                        CALLBACKS                                         */
    /*------------------------------------------------------------------------------------------*/
    public void ActionSelect (GameObject source)
    {
    	// The tapped object is a child of the store slot, so the StoreItem is taken from its
    	// parent.
    	StoreItem item = source.transform.parent.GetComponent<StoreItem>();
    	string mtx = item.GetMTX();
	    
	    if (_currentTab == Tab.ENERGY)
	    {
		    int price = StoreKitListener.GetEnergyPrice(mtx);
		    int quantity = StoreKitListener.GetQuantity(mtx);
		    int premiumCount = InventoryManager.GetInstance().GetItemCount(_rewardItemPremium);
		    
		    // With a price of 10 and a balance of 8, the not-enough popup appears and answering
		    // yes switches to the premium tab.
		    if (premiumCount < price)
		    {
			    string message = string.Format(Localization.Get("STR_NOT_ENOUGH_PREMIUM"), price);
			    UIController.GetInstance().LoadPopup("STR_NOT_ENOUGH_TITLE", message, "STR_YES", "STR_NO",
				                                      null, GenPop.Type.GREEN,
				                                      delegate (bool result)
				                                      {
				                                      	if (result)
				                                      	{
						                                      ShowTabPremium();
				                                      	}
				                                      });
		    }
		    else
		    {
				string message = Localization.Get("STR_CONFIRM_ENERGY");
				message = string.Format(message, price, quantity);
			    UIController.GetInstance().LoadPopup("STR_CONFIRM_PURCHASE", message, "STR_YES", "STR_NO",
			                                          null, GenPop.Type.GREEN,
			                                          delegate (bool result)
			                                          {
				                                          if (result)
				                                          {
					                                          // On confirmation the price is consumed and the
					                                          // energy added, then the success popup is shown and
					                                          // the purchase is logged.
					                                          InventoryManager.GetInstance().ConsumeItem(_rewardItemPremium, price);
					                                          InventoryManager.GetInstance().AddItem("Inv_Energy", quantity);
					                                          UIController.GetInstance().LoadPopup("STR_TRANSACTION", "STR_PURCHASE_SUCCESSFUL",
					                                                                                "STR_OK", null, "badtzMaru", GenPop.Type.GREEN);
															  FlurryListener.onEnergyPurchase(_rewardItemPremium, price, quantity);
				                                          }
			                                          });
		    }
	    }
	    else if (mtx != null)
	    {
		    // Grind and premium products, and any tab where GetMTX returns a non-null id, go
		    // through the StoreKit purchase.
		    SetupForMTX(mtx);
	    }
    }

    /*------------------------------------------------------------------------------------------*/
    /*                                          DEBUG                                           */
    /*------------------------------------------------------------------------------------------*/
	private void DebugLog (string message)
	{
	}
	
	/*------------------------------------------------------------------------------------------*/
	/*                                         STOREKIT                                         */
	/*------------------------------------------------------------------------------------------*/

    private void PricesReceivedEvent (Dictionary<string, StoreKitListener.IAPItem> list)
    {
        DebugLog("PricesReceivedEvent");

        // Both handlers are removed on either reply, so each price request is handled once.
        StoreKitListener.priceListSucceedsEvent -= PricesReceivedEvent;
        StoreKitListener.priceListFailsEvent -= PricesRequestFailed;

        UIController.GetInstance().UnloadMTX();
        
        DebugLog(" Number of items found " + list.Count);
        
        foreach (string id in list.Keys)
        {
	        DebugLog(id + " : " + list[id].formattedPrice);
	        // Every id and its formatted price are passed to all five slots.
	        oXS.UpdatePrice(id, list[id].formattedPrice);
	        oS.UpdatePrice(id, list[id].formattedPrice);
	        oM.UpdatePrice(id, list[id].formattedPrice);
	        oL.UpdatePrice(id, list[id].formattedPrice);
	        oXL.UpdatePrice(id, list[id].formattedPrice);
        }
    }

    private void PricesRequestFailed ()
    {
        DebugLog("PricesReceivedEvent: failed ");

        // On failure the handlers are removed and UnloadMTX is called, and the slots keep whatever
        // price text they already had.
        StoreKitListener.priceListSucceedsEvent -= PricesReceivedEvent;
        StoreKitListener.priceListFailsEvent -= PricesRequestFailed;
        UIController.GetInstance().UnloadMTX();
    }
    
    /*------------------------------------------------------------------------------------------*/
    /*                                        PURCHASE                                          */
    /*------------------------------------------------------------------------------------------*/
    
    private void SetupForMTX (string item)
    {
    	// LoadMTX is undone by UnloadMTX in both the success and the failure handler.
    	UIController.GetInstance().LoadMTX();
    	
	    // Handlers are attached before Purchase so that the result is caught.
	    StoreKitListener.purchaseFailsEvent += PurchaseFailsDelegate;
	    StoreKitListener.purchaseSucceedsEvent += PurchaseSucceedsDelegate;
	    StoreKitListener.Purchase(item);
    }
    
    void PurchaseSucceedsDelegate ()
    {
    	DebugLog("Purchase was complete!");
	    // Unsubscribing both handlers means the next purchase attaches a fresh pair without
	    // stacking them.
	    StoreKitListener.purchaseFailsEvent -= PurchaseFailsDelegate;
	    StoreKitListener.purchaseSucceedsEvent -= PurchaseSucceedsDelegate;
    	UIController.GetInstance().UnloadMTX();
    	UIController.GetInstance().LoadPopup("STR_TRANSACTION", "STR_PURCHASE_SUCCESSFUL",
    	                                      "STR_OK", null, "badtzMaru", GenPop.Type.GREEN, PurchaseComplete);
    }
    
	void PurchaseFailsDelegate (bool cancelled, string error)
    {
    	DebugLog("Purchase failed!");
	    StoreKitListener.purchaseFailsEvent -= PurchaseFailsDelegate;
	    StoreKitListener.purchaseSucceedsEvent -= PurchaseSucceedsDelegate;
    	UIController.GetInstance().UnloadMTX();

		// An error text containing "cancel" in any letter case is treated as a cancellation even
		// if the flag says otherwise.
		if (error != null && error.ToLowerInvariant().Contains("cancel"))
		{
			cancelled = true;
		}

		if (cancelled)
    	{
	    	UIController.GetInstance().LoadPopup("STR_TRANSACTION", "STR_PURCHASE_CANCELLED",
    	                                          "STR_OK", null, null, GenPop.Type.RED, PurchaseComplete);
	    }
	    else
	    {
			string message = Localization.Get("STR_PURCHASE_ERROR");
			if (error != null)
			{
				// The raw error text is added on a new line after the localized message.
				message = message + "\n" + error;
			}
	    	UIController.GetInstance().LoadPopup("STR_TRANSACTION", message,
    	                                          "STR_OK", null, null, GenPop.Type.RED, PurchaseComplete);
	    }
    }
    
    /// <summary>
    /// Given as the popup callback so the result popups have a handler; the choice is ignored.
    /// </summary>
    private void PurchaseComplete (bool value)
    {
	    // Nothing to do
    }
    
    /*------------------------------------------------------------------------------------------*/
    /*                                           ADS                                            */
    /*------------------------------------------------------------------------------------------*/
	public void ActionShowAd()
	{
		// Input stays off until HandleShowResult re-enables it, whatever the outcome.
		InputManager.DisableInputs();
		
		// We add an ad at the start to make sure the max value is correct,
		// Otherwise if the player quits mid-ad, they will be able to watch the
		// maximum number of ads again since the recharge timer hasn't started.
		InventoryManager.GetInstance().AddItem("Inv_Ad", 1);

		ShowOptions options = new ShowOptions();
		options.resultCallback = HandleShowResult;
		// HandleShowResult receives the result; an ad that is skipped or fails still counts toward
		// _maxAds.
		Advertisement.Show(_zoneID, options);
	}
	
	private void HandleShowResult(ShowResult result)
	{
		switch (result)
		{
		case ShowResult.Finished:
			RewardUserAndUpdateCooldownTime();
			break;
		case ShowResult.Skipped:
			AdSkipped();
			break;
		case ShowResult.Failed:
			InputManager.EnableInputs();
			break;
		}
	}
	
	private void RewardUserAndUpdateCooldownTime()
	{
		DebugLog("Granting the user a reward...");
		
		// Give directly because the player will not see their balance get updated.
		string item       = _rewardItemPremium;
		// Premium is the default, so the energy tab also pays premium; only the grind tab switches
		// to videoGrind.
		int   quantity    = GameSettings.GetInstance().videoPremium;
		
		if (_currentTab == Tab.GRIND)
		{
			item = _rewardItemGrind;
			quantity = GameSettings.GetInstance().videoGrind;
		}
		
		// The display string is taken from the same item and quantity that are granted next.
		string inventoryText = InventoryManager.GetInstance().GetDisplayString(item, quantity);
		InventoryManager.GetInstance().AddItem(item, quantity);

		string message = string.Format(Localization.Get("STR_VIDEO_REWARD"), quantity, Localization.Get(inventoryText));

		FlurryListener.VideoAwardGiven();
		InputManager.EnableInputs();
		// Input is re-enabled before the thank-you popup so the player can close it.
		UIController.GetInstance().LoadPopup("STR_THANK_YOU", message, "STR_OK", null, "kitty", GenPop.Type.GREEN);
	}
	
	private void AdSkipped()
	{
		InputManager.EnableInputs();
	}
	
	private void AdFailed()
	{
		// Continue the game right away
		InputManager.EnableInputs();
	}
}
