/*
 * Wraps an in-app purchase plugin for consumable currency packs and reports results through static
 * events. Awake hooks the billing-support events, initialises the plugin and calls GetPrices.
 * Prices are only requested once billing is reported supported, and the products received are
 * cached in _itemList, keyed by store product ID. Purchase stores the pending item in
 * _currentPurchase, and the plugin's result leads either to purchaseSuccessful, which reads the
 * cached price, grants currency through InventoryManager and raises purchaseSucceedsEvent, or to
 * purchaseFailed. Store IDs are the ProductIDs entries lowercased, so game IDs pass through
 * FormatItemForPlatform before any cache lookup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StoreKitListener : MonoBehaviour
{
    #region "Consumables"
    /// <summary>
    /// Listeners attach to the static events below, and each event is raised only when it has a
    /// handler.
    /// </summary>
    public delegate void PurchaseSucceedsDelegate ();
    public delegate void PurchaseFailsDelegate (bool cancelled, string error);
    public delegate void PriceListSucceedsDelegate (Dictionary <string, IAPItem> itemList);
    public delegate void PriceListFailsDelegate ();
    public delegate void InventoryRestoreDelegate ();
    
    public static event PurchaseSucceedsDelegate purchaseSucceedsEvent;
    public static event PurchaseFailsDelegate purchaseFailsEvent;
    public static event PriceListSucceedsDelegate priceListSucceedsEvent;
    public static event PriceListFailsDelegate priceListFailsEvent;
    public static event InventoryRestoreDelegate inventoryRestoreEvent;
    #endregion
    
    /// <summary>
    /// A product ID is a prefix plus a size name. The prefix picks which currency is granted, and
    /// the size picks the quantity from GameSettings.
    /// </summary>
    private const string GrindCurrencyPrefix = "Grind_";
    private const string EnergyCurrencyPrefix = "Energy_";
    private const string PremiumCurrencyPrefix = "Premium_";
    
    private const string GoogleLicenseKey = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
    
    /// <summary>
    /// Order matters: restore matches a store ID by index and grants the ProductIDs entry at that
    /// same index.
    /// </summary>
    public static string[] ProductIDs = 
    {
        PremiumCurrencyPrefix + "XSmall",
        PremiumCurrencyPrefix + "Small",
        PremiumCurrencyPrefix + "Medium",
        PremiumCurrencyPrefix + "Large",
        PremiumCurrencyPrefix + "XLarge", 
        GrindCurrencyPrefix + "XSmall",
        GrindCurrencyPrefix + "Small",
        GrindCurrencyPrefix + "Medium",
        GrindCurrencyPrefix + "Large",
        GrindCurrencyPrefix + "XLarge"
    };
    
    /// <summary>
    /// Prefixes whose products are bought as consumables; any other ID is bought as nonconsumable.
    /// </summary>
    private static string[] ConsumableList = 
    {
        PremiumCurrencyPrefix,
        GrindCurrencyPrefix
    };
    
    // things to receive from unity IAP plugin
    // -------
    private static bool _billingSupported = false;
    /// <summary>
    /// Only one purchase can be pending. A second Purchase before the result arrives overwrites
    /// this value, and the success and failure paths reset it to null.
    /// </summary>
    private static string _currentPurchase = null;
    
    /// <summary>
    /// Price cache keyed by the productId the store returns. It is empty until a product list
    /// arrives and is cleared and refilled on each new list.
    /// </summary>
    private static Dictionary <string, IAPItem> _itemList;
    
    public class IAPItem {
        public string productId;
        public string currencyCode;
        public string formattedPrice;
        public string price;
    }
    // -------

    private static void DebugLogging(string message)
    {
    }

    void Awake() {
        GoogleIABManager.billingNotSupportedEvent += BillingNotSupportedEvent;
        GoogleIABManager.billingSupportedEvent += BillingSupportedEvent;
        DebugLogging("Initializing StoreKit.");
        IAP.init(GoogleLicenseKey);
        _itemList = new Dictionary<string, IAPItem>();
        // _itemList must exist before GetPrices reads its Count. Billing is not yet reported
        // supported at this point, so this call raises priceListFailsEvent, and prices are fetched
        // later from BillingSupportedEvent.
        GetPrices();
    }
    
    // Use this for initialization
    void Start () {
    }
    
    // Update is called once per frame
    void Update () {
    }

    public static bool IsImplemented() {
        return true;
    }
    
    /// <summary>
    /// Serves the cache when it has entries. Otherwise it requests the list from the store if
    /// billing is supported, or reports failure.
    /// </summary>
    public static void GetPrices() {
        DebugLogging("Get Prices");
        if (_itemList.Count != 0) {
            DebugLogging("Got catalog");
            if (priceListSucceedsEvent != null) {
                // Handlers receive the live cache, which a later product list clears and refills.
                priceListSucceedsEvent(_itemList);
            }
        } else {
            if (CanMakePayments()) {
                DebugLogging("Requesting product data");
                
                // Both platform lists are sent: the Google list holds the lowercased IDs, and the
                // Apple list is ProductIDs itself.
                string[] androidItems = FormatItemsForGooglePlay(ProductIDs);
                
                for (int i = 0; i < androidItems.Length; i++) {
                    DebugLogging("androidItems[" + i + "]: " + androidItems[i]);
                }
                
                string[] appleItems = FormatItemsForApple(ProductIDs);
                // The answer arrives later in productListReceivedEvent.
                IAP.requestProductData(appleItems, androidItems, productListReceivedEvent);
            } else {
                DebugLogging("Cannot make payments");
                if (priceListFailsEvent != null) {
                    priceListFailsEvent();
                }
            }
        }
    }
    
    /// <summary>
    /// The identifier is a game ID such as Premium_Small, not the lowercased store ID.
    /// </summary>
    public static void Purchase(string identifier)
    {
        DebugLogging("Purchase " + identifier);
        
        if (CanMakePayments())
        {
            _currentPurchase = identifier;
            CompletePurchase(_currentPurchase);
        }
        else
        {
            purchaseFailed("In-app purchases not supported");
        }
    }
    
    /// <summary>
    /// A null list counts as failure. Otherwise the cache is rebuilt from scratch.
    /// </summary>
    private static void productListReceivedEvent(List<IAPProduct> productList)
    {
        DebugLogging("start of productListReceivedEvent");
        if (productList != null)
        {
            DebugLogging("productListReceivedEvent. total products received: " + productList.Count);
            
            // print the product list received
            for (int i = 0; i < productList.Count; i++)
            {
                DebugLogging(productList[i].ToString() + "\n");
            }
            
            // update _itemList
            _itemList.Clear();
            for (int i = 0; i < productList.Count; i++)
            {
                IAPItem item = new IAPItem();
                
                item.formattedPrice = productList[i].formattedPrice;
                item.currencyCode = productList[i].currencyCode;
                item.productId = productList[i].productId;
                item.price = productList[i].price;
                
                // A productId that appears twice in the list makes Add throw.
                _itemList.Add(productList[i].productId, item);
            }
            
            if (priceListSucceedsEvent != null) {
                priceListSucceedsEvent(_itemList);
            }
        }
        else
        {
            if (priceListFailsEvent != null) {
                priceListFailsEvent();
            }
        }
    }

    /// <summary>
    /// Consumability is checked on the original ID because the prefixes are mixed case and would
    /// not match the lowercased store ID.
    /// </summary>
    private static void CompletePurchase(string item) {
        string storeItem = FormatItemForPlatform(item);
        DebugLogging("Item formatted for platform: " + item + " => " + storeItem);
        if (IsConsumable(item)) {
            DebugLogging(string.Format("Purchasing {0} as consumable.", storeItem));
            IAP.purchaseConsumableProduct(storeItem, purchaseResult);
        } else {
            DebugLogging(string.Format("Purchasing {0} as nonconsumable.", storeItem));
            IAP.purchaseNonconsumableProduct(storeItem, purchaseResult);
        }
    }

    /// <summary>
    /// Requests product data again and, when it arrives, grants every owned Android product that
    /// matches a known ID.
    /// </summary>
    public static void RestoreAndroidPurchases() {
        DebugLogging("Restore Android Purchases");
        string[] androidItems = FormatItemsForGooglePlay(ProductIDs);
        string[] appleItems = FormatItemsForApple(ProductIDs);
        
        _currentPurchase = null;
        
        IAP.requestProductData(appleItems, androidItems, restoreListReceivedEvent);
    }
    
    private static void restoreListReceivedEvent(List<IAPProduct> productList) {
        string[] androidItems = FormatItemsForGooglePlay(ProductIDs);
        // For each owned item the inner loop stops at its first match. For example, an owned
        // premium_small matches index 1 and grants Premium_Small.
        for (int i = 0; i < IAP.androidPurchasedItems.Count; i++) {
            for (int j = 0; j < androidItems.Length; j++) {
                if (IAP.androidPurchasedItems[i].productId == androidItems[j]) {
                    DebugLogging("Restoring purchase of " + ProductIDs[j]);
                    GrantPurchase(ProductIDs[j]);
                    break;
                }
            }
        }
        
        // Raised after all matches are granted, even when none matched.
        if (inventoryRestoreEvent != null) {
            inventoryRestoreEvent();
        }
    }

    /// <summary>
    /// Reports a failed list request to both purchase and price listeners. The error may be null
    /// and is passed on unchanged.
    /// </summary>
    private void productListRequestFailed(string error)
    {
        if (error != null)
        {
            DebugLogging("productListRequestFailed: " + error);
        }
        else
        {
            DebugLogging("productListRequestFailed: NULL");
        }
        
        if (purchaseFailsEvent != null) {
            purchaseFailsEvent(false, error);
        }
        
        if (priceListFailsEvent != null) {
            priceListFailsEvent();
        }
        
        _currentPurchase = null;
    }
    
    private static void purchaseFailed(string error) {
        DebugLogging("purchase failed with error: " + error);
        if (purchaseFailsEvent != null)
        {
            purchaseFailsEvent(false, error);
        }
        
        // Analytics gets the pending ID before it is cleared below.
        FlurryListener.onPurchaseFail(_currentPurchase, error);
        
        _currentPurchase = null;
    }
    
    /// <summary>
    /// One result callback serves both purchase kinds, and only the flag decides the path.
    /// </summary>
    private static void purchaseResult(bool succeeded, string error) {
        if (succeeded) {
            purchaseSuccessful();
        } else {
            purchaseFailed(error);
        }
    }
    
    private static void purchaseSuccessful()
    {
        // The cache is keyed by store ID, so the game ID is lowercased before lookup. The product
        // must be cached, or the indexer throws.
        string storeItem = FormatItemForPlatform(_currentPurchase);
        DebugLogging("purchased product: " + _currentPurchase);
        
        float realPrice = 0;
        // Currency style accepts a symbol and group separators in the current culture. If parsing
        // fails, realPrice stays 0 and is still reported.
        bool success = float.TryParse(_itemList[storeItem].price,
                                      System.Globalization.NumberStyles.Currency, // round-trip the currency string
                                      System.Globalization.CultureInfo.CurrentCulture, out realPrice);
        if (success) {
            DebugLogging(string.Format("Purchase info: {0} - {1} {2}", storeItem, realPrice, _itemList[storeItem].currencyCode));
        } else {
            DebugLogging(string.Format("Failed to parse *{0}*", _itemList[storeItem].price));
        }
        
        FlurryListener.onPurchaseComplete(_currentPurchase, _itemList[storeItem].currencyCode, realPrice);
        
        // Currency is granted after analytics and before purchaseSucceedsEvent is raised.
        GrantPurchase(_currentPurchase);
        if (purchaseSucceedsEvent != null) {
            purchaseSucceedsEvent();
        }
        
        _currentPurchase = null;
    }

    // -------
    // Currency utilities
    // -------
    public static int GetQuantity(string purchase) {
        // The checks use Contains in the order grind, premium, energy, and an ID that matches none
        // of them yields 0.
        if (purchase.Contains(GrindCurrencyPrefix)) {
            return GetGrindQuantity(purchase);
        } else if (purchase.Contains(PremiumCurrencyPrefix)) {
            return GetPremiumQuantity(purchase);
        } else if (purchase.Contains(EnergyCurrencyPrefix)) {
            return GetEnergyQuantity(purchase);
        } else {
            return 0;
        }
    }
    
    private static int GetEnergyQuantity(string purchase) {
        // Everything after the prefix is the size, so Energy_Large gives Large. There is no XLarge
        // branch here, so that size yields 0.
        string size = purchase.Substring(EnergyCurrencyPrefix.Length);
        int quantity = 0;
        
        if (size == "XSmall") {
            quantity = GameSettings.GetInstance().energyXSmall;
        } else if (size == "Small") {
            quantity = GameSettings.GetInstance().energySmall;
        } else if (size == "Medium") {
            quantity = GameSettings.GetInstance().energyMedium;
        } else if (size == "Large") {
            quantity = GameSettings.GetInstance().energyLarge;
        }

        return quantity;
    }
    
    /// <summary>
    /// Parses the size the same way but returns the configured cost of an energy pack.
    /// </summary>
    public static int GetEnergyPrice(string purchase) {
        string size = purchase.Substring(EnergyCurrencyPrefix.Length);
        int quantity = 0;
        
        if (size == "XSmall") {
            quantity = GameSettings.GetInstance().energyXSmallCost;
        } else if (size == "Small") {
            quantity = GameSettings.GetInstance().energySmallCost;
        } else if (size == "Medium") {
            quantity = GameSettings.GetInstance().energyMediumCost;
        } else if (size == "Large") {
            quantity = GameSettings.GetInstance().energyLargeCost;
        }
        
        return quantity;
    }
    
    private static int GetGrindQuantity(string purchase) {
        // For example, Grind_Medium gives Medium and then grindMedium. An unknown size yields 0.
        string size = purchase.Substring(GrindCurrencyPrefix.Length);
        int quantity = 0;

        if (size == "XSmall") {
            quantity = GameSettings.GetInstance().grindXSmall;
        } else if (size == "Small") {
            quantity = GameSettings.GetInstance().grindSmall;
        } else if (size == "Medium") {
            quantity = GameSettings.GetInstance().grindMedium;
        } else if (size == "Large") {
            quantity = GameSettings.GetInstance().grindLarge;
        } else if (size == "XLarge") {
            quantity = GameSettings.GetInstance().grindXLarge;
        }
        
        return quantity;
    }
    
    private static int GetPremiumQuantity(string purchase) {
        // Five sizes map to premium amounts, and an unknown size yields 0.
        string size = purchase.Substring(PremiumCurrencyPrefix.Length);
        int quantity = 0;
        
        if (size == "XSmall") {
            quantity = GameSettings.GetInstance().premiumXSmall;
        } else if (size == "Small") {
            quantity = GameSettings.GetInstance().premiumSmall;
        } else if (size == "Medium") {
            quantity = GameSettings.GetInstance().premiumMedium;
        } else if (size == "Large") {
            quantity = GameSettings.GetInstance().premiumLarge;
        } else if (size == "XLarge") {
            quantity = GameSettings.GetInstance().premiumXLarge;
        }

        return quantity;
    }

    // -------
    // Callback events
    // -------
    public static void GrantPurchase(string purchase) {
        DebugLogging("Grant purchase: " + purchase);
        // Only premium and grind IDs grant anything; an Energy_ ID matches neither branch and has
        // no effect here.
        if (purchase.StartsWith(PremiumCurrencyPrefix)) {
            _grantPremiumCurrency(purchase);
        } else if (purchase.StartsWith(GrindCurrencyPrefix)) {
            _grantGrindCurrency(purchase);
        }
    }
    
    // -------
    // Currency delivery
    // -------
    private static void _grantPremiumCurrency(string purchase) {
        // A zero quantity from an unknown size is still passed to AddItem.
        int quantity = GetPremiumQuantity(purchase);
        
        InventoryManager.GetInstance().AddItem("Inv_PremiumCurrency", quantity);
    }
    
    private static void _grantGrindCurrency(string purchase) {
        int quantity = GetGrindQuantity(purchase);
        
        InventoryManager.GetInstance().AddItem("Inv_GrindCurrency", quantity);
    }
    
    // -------
    // Generic platform utilities
    // -------
    private static void BillingSupportedEvent() {
        // Support reported after Awake triggers the real price request.
        DebugLogging("Billing is supported");
        _billingSupported = true;
        GetPrices();
    }
    
    /// <summary>
    /// Purchases and price requests then report failure until support is reported.
    /// </summary>
    private void BillingNotSupportedEvent(string error) {
        DebugLogging("Billing not supported");
        _billingSupported = false;
    }
    
    private static bool CanMakePayments() {
        return _billingSupported;
    }

    private static string[] FormatItemsForGooglePlay(string[] items) {
        string[] googlePlayItems = new string[items.Length];
        for (int i = 0; i < items.Length; i++) {
            // Invariant lowercasing keeps IDs independent of culture, e.g. Premium_XSmall becomes
            // premium_xsmall.
            googlePlayItems[i] = items[i].ToLowerInvariant();
        }

        return googlePlayItems;
    }
    
    private static string[] FormatItemsForApple(string[] items)
    {
        // Returns the same array instance, unchanged.
        return items;
    }
    
    private static string[] FormatItemsForAmazon(string[] items)
    {
        return items;
    }
    
    public static string FormatItemForPlatform(string item) {
        // Always gives the Google Play form by lowercasing a one-element array and returning its
        // item.
        return FormatItemsForGooglePlay(new string[] { item })[0];
    }
    
    public static bool IsConsumable(string item) {
        // The prefix match is case-sensitive, so a lowercased store ID counts as nonconsumable.
        for (int i = 0; i < ConsumableList.Length; i++) {
            if (item.StartsWith(ConsumableList[i])) {
                return true;
            }
        }
        return false;
    }
    
    public static void Reset() {
    }
}
