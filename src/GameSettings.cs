/*
 * Holds the game's tunable economy and timing values and derives levels, rewards and prices from
 * them. Awake fills a private SettingsData with the defaults in its field initializers, so the
 * read-only properties work at once. BeginInitialization then asks BundleManager for the Settings
 * text asset in the economy bundle, and on success replaces the whole data object with the
 * deserialized one. On failure the current data stays and ReadyToComplete is still called.
 * CompleteInitialization hands event2 to EventCollector, starts Adjust and Tenjin, and chooses the
 * UI language. EnergyManager subscribes to the static update event to refresh the values it
 * caches.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

[System.Serializable()]
public class GameSettings : BaseManager
{
	public delegate void GameSettingsUpdateDelegate();
	
	/// <summary>
	/// Because the event is static it outlives any subscriber, so subscribers detach themselves, as
	/// EnergyManager does in OnDestroy.
	/// </summary>
	public static event GameSettingsUpdateDelegate gameSettingsUpdatedEvent;
	
	[System.Serializable()]
	class SettingsData
	{
		// Energy
		public float energyUnitRechargeTime = 300.0f;
		public string energyItemName = "Inv_Energy";
		public int baseEnergyMax = 20;
		
		// Gift
		public string giftItemName = "Inv_SocialCurrency";
		public float giftRechargeTime = 86400f; // one day
		public float adRechargeTime = 3600f; // one hour
		public int maxAds = 3;
		
		// Save Games
		public float saveInterval = 10f;
		public float cloudSaveInterval = 183f;
		
		// Relationship
		public float giftInterval = 907f;
		public float urlInterval = 61f;
		public int maxAllies = 20;
		public int newsDelay = 3600;
		public int newsAppStartMin = 4;
		
		public int maxRetries = 3;
		
		/// <summary>
		/// XP thresholds in ascending order, read by GetLevelForAttribute and
		/// GetXPForAttributeLevel. There is no initializer, so the field is null until loaded data
		/// sets it.
		/// </summary>
		public int[] attributeLevels;
		
		// Activity Results
		public int activityCompleteEnergy = 1;
		public int[] activityEndCurrency;
		public int[] activityCompleteCurrency;
		public int[] activityEndAttribute;
		public int[] activityCompleteAttribute;
		public int[] activityUnitsToComplete;
		public int[] actionCurrency;
		
		public float attributeK = 2.0f;
		public float attributeE = 2.0f;
		public int attributeC = 8;
		
		//Attribute Rewards
		
		public float attrGrindK = 50f;
		/// <summary>
		/// attrGrindC and attrPremiumK have no initializer and start at 0.
		/// </summary>
		public int attrGrindC;
		public float attrPremiumK;
		public int attrPremiumC = 1;
		
		public string startupOutfit = "OverallsRedAndLightPinkShirt";
		
		public int rankIncrement = 5;

        public int storeLookAhead = 1;

        public float stylistGrindCoeff = 0.1f;
        public float stylistPremiumCoeff = 1f;
        public float stylistSocialCoeff = .1f;

        public string[] dradavanFriends = { "-dradavan-" };
        public float dradavanFriendsGiftRechargeTime = 86400f; // one day


        // Price Calculation New
		public float grindCoeff = 90.624f;
		public float grindBase = 2.718f;
		public float grindExp = 0.1364f;
		public float grindAdd = 50f;
		public float grindLinear = 0f;
		public float grindPercent = 0f;
		public float grindItemsPer = 1f;
		public float premiumCoeff = 1f;
		public float socialCoeff = 10f;
        public int[] globalLevels;

		//Energy Costs
		public int energy_xsmall_cost = 6;
		public int energy_small_cost = 10;
		public int energy_medium_cost = 18;
		public int energy_large_cost = 36;
		
		// Energy Rewards
		public int energy_xsmall = 5;
		public int energy_small = 10;
		public int energy_medium = 20;
		public int energy_large = 40;
		
		// Grind Rewards
		public int grind_xsmall = 500;
		public int grind_small = 2560;
		public int grind_medium = 5600;
		public int grind_large = 11850;
		public int grind_xlarge = 31500;
		
		// Premium Rewards
		public int premium_xsmall = 8;
		public int premium_small = 42;
		public int premium_medium = 88;
		public int premium_large = 187;
		public int premium_xlarge = 495;
		
		public bool adEnabled = true;
		
		public int videoGrind = 100;
		public int videoPremium = 2;

        /// <summary>
        /// Each of event1 to event4 switches one analytics route on when non-empty: Flurry,
        /// EventCollector, Adjust and Tenjin in that order. event2 also serves as the collector's
        /// server URL. All four start as null.
        /// </summary>
        public string event1;
        public string event2;
        public string event3;
        public string event4;

        public string[] attributes;

		public string[] tips = 
		{
			"STR_TIPS_01",
			"STR_TIPS_02",
			"STR_TIPS_03"
		};
		
		public string giftItemShortName = "h";
		public bool showComingSoon = true;
		
		public Dictionary<string, string> loc = new Dictionary<string, string>();
	}
	
	public static string RandomSeed = "dtzirgiB";
	
	/// <summary>
	/// Seconds per energy unit; EnergyManager passes it to TimeSpan.FromSeconds.
	/// </summary>
	public float energyUnitRechargeTime
	{
		get
		{
			return _data.energyUnitRechargeTime;
		}
	}
	
	public int baseEnergyMax
	{
		get
		{
			return _data.baseEnergyMax;
		}
	}
	
	public string energyItemName
	{
		get
		{
			return _data.energyItemName;
		}
	}
	
	public string giftItemName
	{
		get
		{
			return _data.giftItemName;
		}
	}
	
	public string giftItemShortName
	{
		get
		{
			return _data.giftItemShortName;
		}
	}
	
	public float giftRechargeTime
	{
		get
		{
			return _data.giftRechargeTime;
		}
	}

    public float dradavanFriendsGiftRechargeTime
    {
        get
        {
            return _data.dradavanFriendsGiftRechargeTime;
        }
    }
	
	public float adRechargeTime
	{
		get
		{
			return _data.adRechargeTime;
		}
	}
	
	public int maxAds
	{
		get
		{
			return _data.maxAds;
		}
	}
	
	public float saveInterval
	{
		get
		{
			return _data.saveInterval;
		}
	}
	
	public float cloudSaveInterval
	{
		get
		{
			return _data.cloudSaveInterval;
		}
	}
	
	public float giftInterval
	{
		get
		{
			return _data.giftInterval;
		}
	}
	
	public float urlInterval
	{
		get
		{
			return _data.urlInterval;
		}
	}
	
	public int maxAllies
	{
		get
		{
			return _data.maxAllies;
		}
	}
	
	public int newsDelay
	{
		get
		{
			return _data.newsDelay;
		}
	}
	
	public int newsAppStartMin
	{
		get
		{
			return _data.newsAppStartMin;
		}
	}
	
	public int maxRetries
	{
		get
		{
			return _data.maxRetries;
		}
	}
	
	/// <summary>
	/// Returns the stored array itself, so changes made by a caller alter the settings.
	/// </summary>
	public string[] attributesList
	{
		get
		{
			return _data.attributes;
		}
	}

    public string[] dradavanFriends
    {
        get
        {
            return _data.dradavanFriends;
        }
    }
	
	public int[] globalLevels
	{
		get
		{
			return _data.globalLevels;
		}
	}
	
	public string startupOutfit
	{
		get 
		{
			return _data.startupOutfit;
		}
	}
	
	public int rankIncrement
	{
		get 
		{
			return _data.rankIncrement;
		}
	}

    public int storeLookAhead
    {
        get
        {
            return _data.storeLookAhead;
        }
    }
	
	public Dictionary<string, string> loc
	{
		get
		{
			return _data.loc;
		}
	}
	
	public int energyXSmallCost
	{
		get
		{
			return _data.energy_xsmall_cost;
		}
	}
	
	public int energySmallCost
	{
		get
		{
			return _data.energy_small_cost;
		}
	}
	
	public int energyMediumCost
	{
		get
		{
			return _data.energy_medium_cost;
		}
	}
	
	public int energyLargeCost
	{
		get
		{
			return _data.energy_large_cost;
		}
	}
	
	public int energyXSmall
	{
		get
		{
			return _data.energy_xsmall;
		}
	}
	
	public int energySmall
	{
		get
		{
			return _data.energy_small;
		}
	}
	
	public int energyMedium
	{
		get
		{
			return _data.energy_medium;
		}
	}
	
	public int energyLarge
	{
		get
		{
			return _data.energy_large;
		}
	}
	
	public int grindXSmall
	{
		get
		{
			return _data.grind_xsmall;
		}
	}
	
	public int grindSmall
	{
		get
		{
			return _data.grind_small;
		}
	}
	
	public int grindMedium
	{
		get
		{
			return _data.grind_medium;
		}
	}
	
	public int grindLarge
	{
		get
		{
			return _data.grind_large;
		}
	}
	
	public int grindXLarge
	{
		get
		{
			return _data.grind_xlarge;
		}
	}
	
	public int premiumXSmall
	{
		get
		{
			return _data.premium_xsmall;
		}
	}
	
	public int premiumSmall
	{
		get
		{
			return _data.premium_small;
		}
	}
	
	public int premiumMedium
	{
		get
		{
			return _data.premium_medium;
		}
	}
	
	public int premiumLarge
	{
		get
		{
			return _data.premium_large;
		}
	}
	
	public int premiumXLarge
	{
		get
		{
			return _data.premium_xlarge;
		}
	}
	
	public bool adEnabled
	{
		get
		{
			return _data.adEnabled;
		}
	}
	
	public int videoGrind
	{
		get
		{
			return _data.videoGrind;
		}
	}
	
	public int videoPremium
	{
		get
		{
			return _data.videoPremium;
		}
	}

    public string event1
    {
        get
        {
            return _data.event1;
        }
    }
    public string event2
    {
        get
        {
            return _data.event2;
        }
    }
    public string event3
    {
        get
        {
            return _data.event3;
        }
    }
    public string event4
    {
        get
        {
            return _data.event4;
        }
    }
	
	public int[] activityEndCurrency
	{
		get
		{
			return _data.activityEndCurrency;
		}
	}
	
	public int[] activityCompleteCurrency
	{
		get
		{
			return _data.activityCompleteCurrency;
		}
	}
	
	public int[] activityEndAttribute
	{
		get
		{
			return _data.activityEndAttribute;
		}
	}
	
	public int[] activityCompleteAttribute
	{
		get
		{
			return _data.activityCompleteAttribute;
		}
	}
	
	public int activityCompleteEnergy
	{
		get
		{
			return _data.activityCompleteEnergy;
		}
	}
	
	public int[] activityUnitsToComplete
	{
		get
		{
			return _data.activityUnitsToComplete;
		}
	}
	
	public int[] actionCurrency
	{
		get
		{
			return _data.actionCurrency;
		}
	}

    public bool showComingSoon
    {
        get
        {
            return _data.showComingSoon;
        }
    }
	
	SettingsData _data;
	
	private static GameSettings _instance = null;
	
	protected GameSettings()
	{
	}

	public static GameSettings GetInstance()
	{
		return _instance;
	}

	protected void Awake()
	{
		// A second instance destroys its own GameObject and leaves the first in place.
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
		
		// Defaults exist before any load, so getters have data while the asset is still on its
		// way.
		_data = new SettingsData();	
	}
	
	public override void BeginInitialization()
	{
		base.BeginInitialization();
		
		ValidateDependency(BundleManager.GetInstance());
		
		// The outcome of the request arrives in DefinitionSuccess or DefinitionFailure.
		BundleManager.GetInstance().RequestAsync("economy", "Settings", typeof(TextAsset), 
				this.DefinitionSuccess, this.DefinitionFailure, false, false);
	}
	
	public override void CompleteInitialization()
	{
        // Uses event2 from whichever data is current, whether loaded or default.
        EventCollector.GetInstance().serverUrl = _data.event2;
        // Adjust and Tenjin read event3 and event4, so they start once these are loaded.
        FlurryListener.StartAdjustSDK();
        FlurryListener.StartTenjinSDK();

        // A saved Language preference takes precedence over the device language, and either one
        // passes through ValidateLanguage.
        if(!PlayerPrefs.HasKey("Language"))
        {
        	Localization.language = ScreenLanguage.ValidateLanguage(Application.systemLanguage.ToString());
        }
        else
        {
        	string currentLanguage = PlayerPrefs.GetString("Language");
        	Localization.language = ScreenLanguage.ValidateLanguage(currentLanguage);
        }
		
		base.CompleteInitialization();
	}
	
	void DefinitionSuccess(int id, string bundle, string file, UnityEngine.Object asset)
	{
		TextAsset textAsset = (TextAsset)asset;
		
		// Replaces the Awake defaults wholesale with the deserialized object.
		_data = ResourceManager.DeserializeFromBuffer<SettingsData>(textAsset.text);
		
		ReadyToComplete();
	}
	
	// this is critical for us to stop the loading screen and live with
	// any data we currently have
	void DefinitionFailure(int id, string bundle, string file, string error)
	{
		Debug.LogError("GameSettings: CRITICAL: unable to load definitions with error " + error);
		ReadyToComplete();
	}
	
	public int GetLevelForAttribute(int xp)
	{
		// Counts thresholds at or below xp and adds 1. With {100, 250, 500}, 50 XP stops at index
		// 0 for level 1. 100 XP passes 100 and stops at 250 for level 2. 600 XP runs off the end
		// for level 4. A null table gives level 1.
		int level = 0;

		if (_data.attributeLevels != null)
		{
			for (level = 0; level < _data.attributeLevels.Length; ++level)
			{
				if (_data.attributeLevels[level] > xp)
				{
					break;
				}
			}
		}
		
		return level + 1;
	}

	/// <summary>
	/// Inverse of GetLevelForAttribute: level 1 or below needs 0 XP, level n needs
	/// attributeLevels[n-2], levels past the table return the last threshold. With {100, 250, 500},
	/// level 3 gives 250 and level 9 gives 500; a null table gives 0.
	/// </summary>
	public int GetXPForAttributeLevel(int level)
	{
        if (level <= 1 || _data.attributeLevels == null)
            return 0;
        if (level > _data.attributeLevels.Length)
			return _data.attributeLevels[_data.attributeLevels.Length - 1];
		return _data.attributeLevels[level - 2];
	}
	
	public int GetPremiumRewardForAttributeLevel(int level, string attribute)
	{
		// Linear in the levels above 1. With the defaults (attrPremiumK 0, attrPremiumC 1), every
		// level yields 1.
		return (int)((level - 1) * _data.attrPremiumK) + _data.attrPremiumC;
	}

    public int GetGrindRewardForAttributeLevel(int level, string attribute)
    {
        // With attrGrindK 50 and attrGrindC 0, level 3 gives 2 × 50 = 100 and level 1 gives 0.
        return (int)((level - 1) * _data.attrGrindK) + _data.attrGrindC;
    }
	
	//Adding Tip Mechanic
	public string getRandomTip()
	{
		// Integer Range excludes its upper bound, so the index stays inside the array.
		int random = UnityEngine.Random.Range (0, _data.tips.Length);
		return _data.tips[random];
	}

    public int GetStylistReward(int price, string currency)
    {
        float coeff = 0;
        // An unlisted currency keeps coeff 0 and earns nothing. With the defaults, a grind price
        // of 250 earns 250 × 0.1 = 25 after truncation.
        switch (currency)
        {
            case "Inv_GrindCurrency":
                coeff = _data.stylistGrindCoeff;
                break;
            case "Inv_SocialCurrency":
                coeff = _data.stylistSocialCoeff;
                break;
            case "Inv_PremiumCurrency":
                coeff = _data.stylistPremiumCoeff;
                break;
        }

        return (int)(price * coeff);
    }
	
	public int CalculatePrice(int global, float multiplier, int delta, string currency)
	{
		float g = global;

		int price = 0;
		
		switch(currency)
		{
		case "Inv_GrindCurrency":
            // A global level of 0 or less skips the curve, so the price comes only from delta and
            // the floor of 1.
            if(global > 0)
            {
				float coeff = _data.grindCoeff;
				float polBase = _data.grindBase;
				float exp = _data.grindExp;
				float lin = _data.grindLinear;
				float add = _data.grindAdd;
				
				//Original Formula with completion curve
				float rawPriceX = coeff * Mathf.Pow(polBase, exp * g) + g * lin + add;
				float completionCurveY = 100 - _data.grindPercent;
				float roundedPriceX = ((completionCurveY / 100) * rawPriceX);
				float itemPriceX = roundedPriceX / _data.grindItemsPer;
				
				//Price With Multipler
				price = (int) (itemPriceX * multiplier);

                //round item price to nearest 10
                price -= price % 10;		       
            }
			break;
			
		case "Inv_SocialCurrency":
			// Linear in the global level: socialCoeff 10 × global 5 × multiplier 1.5 gives 75.
			price = (int) (_data.socialCoeff * g * multiplier);
			break;
			
		case "Inv_PremiumCurrency":
			price = (int) (_data.premiumCoeff * g * multiplier);
			break;
		
		default:
		    // An unknown or null currency is logged and leaves the price at 0 before delta is
		    // added.
		    if(currency != null)
			  Debug.LogError("Calculating a price for unknown currency " + currency);
            else
              Debug.LogError("Calculating a price for a NULL currency!");
			break;
		}
		
		//Adding Delta Here
		price += delta;
		// Floor of 1: a price of 30 with a delta of -50 becomes -20, then 1.
		price = Mathf.Max(price, 1);
		
		return price;
	}
}
