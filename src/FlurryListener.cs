/*
 * Routes named game events to up to four analytics destinations: Flurry through the Prime31
 * plugin, the game's EventCollector, Adjust and Tenjin. Every event helper builds a name and
 * optional string parameters and passes them to logEvent, and many also send a fixed Adjust token
 * and a Tenjin event name. A persisted opt-out flag stops every event and session call. Beyond
 * that flag, each destination is switched on by a non-empty GameSettings field: event1 for Flurry,
 * event2 for the collector, event3 for Adjust and event4 for Tenjin. Awake reads the flag and
 * opens the Flurry session, while GameSettings starts Adjust and Tenjin once its data is
 * available.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using com.adjust.sdk;

public class FlurryListener : MonoBehaviour
{
    public const int MIN_STARS_FOR_ADS = 21;
    public const string BannerSpace = "BD Banner - Android";
    public const string FullScreenSpace = "BD Interstitial - Android";

    private const string OptOutKey = "TrackingOptOut";
    private const string AdjustAppToken = "YOUR_ADJUST_APP_TOKEN";
    private const string TenjinAPIKey = "YOUR_TENJIN_API_KEY";
    private static string _apiKey = "YOUR_FLURRY_API_KEY";
    /// <summary>
    /// Holds -1 until read from PlayerPrefs, then 0 or 1. The checks below compare with 1 directly,
    /// so events pass until GetOptOut has loaded the flag.
    /// </summary>
    private static int _optOut = -1;

    private void Awake()
    {
        DebugLogging("Awakening FLURRY");
        // Loads the flag before starting the session, so a saved opt-out is respected from the
        // first call.
        GetOptOut();
        onStartSession(false, true, true);
    }

    private static void DebugLogging(string message)
    {
    }

    private void Start()
    {
    }

    private void OnDestroy()
    {
        DebugLogging("Destroying FLURRY");
    }

    private void Update()
    {
    }

    private void OnEnable()
    {
        DebugLogging("FLURRY enable");
    }

    private void OnDisable()
    {
        DebugLogging("FLURRY disable");
    }

    public static void onStartSession(bool initializeAds, bool enableCrashReporting, bool enableTestAdsAndLogging)
    {
        DebugLogging("FlurryListener:onStartSession");
        if(_optOut == 1)
        {
            return;
        }
        Prime31.FlurryAnalytics.startSession(_apiKey, enableCrashReporting);
        Prime31.FlurryAnalytics.setLogEnabled(true);
        // Identifies the user to Flurry by the device's unique identifier.
        Prime31.FlurryAnalytics.setUserID(SystemInfo.deviceUniqueIdentifier);
    }

    public static void onEndSession()
    {
        DebugLogging("FlurryListener:onEndSession");
        if(_optOut == 1)
        {
            return;
        }
        Prime31.FlurryAnalytics.onEndSession();
    }

    public static void addUserCookie(string key, string value)
    {
        if(_optOut == 1)
        {
            return;
        }
        Prime31.FlurryAnalytics.addUserCookie(key, value);
    }

    public static void clearUserCookies()
    {
        if(_optOut == 1)
        {
            return;
        }
        Prime31.FlurryAnalytics.clearUserCookies();
    }

    public static void setContinueSessionMillis(long milliseconds)
    {
        if(_optOut == 1)
        {
            return;
        }
        Prime31.FlurryAnalytics.setContinueSessionMillis(milliseconds);
    }

    /// <summary>
    /// event1 and event2 act as on switches, and an empty or null value skips that destination.
    /// Both are read through GameSettings.GetInstance(), so the settings object must exist before
    /// any event is logged.
    /// </summary>
    public static void logEvent(string eventName)
    {
        if (_optOut == 1)
        {
            return;
        }
        // Log To Flurry If Needed
        if(!string.IsNullOrEmpty(GameSettings.GetInstance().event1))
        {
            Prime31.FlurryAnalytics.logEvent(eventName);
        }

        if(!string.IsNullOrEmpty(GameSettings.GetInstance().event2))
        {
            // The collector receives a null parameter set from this overload.
            EventCollector.GetInstance().LogEvent(eventName, null);
        }
    }

    /// <summary>
    /// Sends to Flurry alone, without consulting event1 or the collector.
    /// </summary>
    public static void logEvent(string eventName, bool isTimed)
    {
        if (_optOut == 1)
        {
            return;
        }
        Prime31.FlurryAnalytics.logEvent(eventName, isTimed);
    }

    public static void logEvent(string eventName, Dictionary<string, string> parameters)
    {
        if (_optOut == 1)
        {
            return;
        }
        // Log To Flurry If Needed
        if(!string.IsNullOrEmpty(GameSettings.GetInstance().event1))
        {
            Prime31.FlurryAnalytics.logEvent(eventName, parameters);
        }

        if(!string.IsNullOrEmpty(GameSettings.GetInstance().event2))
        {
            EventCollector.GetInstance().LogEvent(eventName, parameters);
        }
    }

    public static void setUserID(string userId)
    {
        if(_optOut == 1)
        {
            return;
        }
        Prime31.FlurryAnalytics.setUserID(userId);
    }

    public static void setAge(int age)
    {
        if(_optOut == 1)
        {
            return;
        }
        Prime31.FlurryAnalytics.setAge(age);
    }

    public static void setLogEnabled(bool enable)
    {
        if(_optOut == 1)
        {
            return;
        }
        Prime31.FlurryAnalytics.setLogEnabled(enable);
    }

    public static void onDownloadFailed(string file, string error)
    {
        var eventParameters = new Dictionary<string, string>();
        eventParameters.Add("File", file);
        eventParameters.Add("Error", error);
        logEvent("Download Error", eventParameters);
    }

    public static void onPurchaseComplete(string item, string currencyCode, float price)
    {
        var eventParameters = new Dictionary<string, string>();
        eventParameters.Add("Item", item);
        // Flurry gets only the item name. The price and currency go to Adjust as revenue and to
        // Tenjin as a transaction.
        logEvent("IAP Complete", eventParameters);

        AdjustLogPurchaseEvent("viouvj", price, currencyCode);
        TenjinLogPurchaseEvent(item, price, currencyCode);
    }

    public static void onPurchaseFail(string item, string reason)
    {
        var eventParameters = new Dictionary<string, string>();
        eventParameters.Add("Item", item);
        eventParameters.Add("Reason", reason);
        logEvent("IAP Fail", eventParameters);
        AdjustLogEvent("vf1xvu");
        TenjinLogEvent("IAP Fail");
    }

    public static void onEnergyPurchase(string currency, int price, int amount)
    {
        var eventParameters = new Dictionary<string, string>();
        eventParameters.Add("Currency", currency);
        // Parameters are string pairs, so numbers are converted with ToString before logging.
        eventParameters.Add("Price", price.ToString());
        eventParameters.Add("Amount", amount.ToString());
        logEvent("Energy Purchase", eventParameters);
        AdjustLogEvent("jqxr5s");
        TenjinLogEvent("Energy Purchase");
    }

    public static void onClothingPurchase(string item, string currency, int price)
    {
        var eventParameters = new Dictionary<string, string>();
        eventParameters.Add("Item", item);
        eventParameters.Add("Currency", currency);
        eventParameters.Add("Price", price.ToString());
        logEvent("Clothing Purchase", eventParameters);
    }

    public static void onGiftSent(int num)
    {
        var eventParameters = new Dictionary<string, string>();
        eventParameters.Add("Num", num.ToString());
        logEvent("Gift Sent", eventParameters);
    }

    public static void onGiftReceived(int num)
    {
        var eventParameters = new Dictionary<string, string>();
        eventParameters.Add("Num", num.ToString());
        logEvent("Gift Received", eventParameters);
    }

    public static void onQuestComplete(string questId)
    {
        var eventParameters = new Dictionary<string, string>();
        eventParameters.Add("QuestId", questId);
        logEvent("Quest Complete", eventParameters);
    }

    public static void onQuestBegin(string questId)
    {
        var eventParameters = new Dictionary<string, string>();
        eventParameters.Add("QuestId", questId);
        logEvent("Quest Begin", eventParameters);
    }

    public static void onLevelUp(string attribute, int newLevel)
    {
        var eventParameters = new Dictionary<string, string>();
        eventParameters.Add("Attribute", attribute);
        eventParameters.Add("New Level", newLevel.ToString());
        logEvent("Level Up", eventParameters);
    }

    public static void onEnergyEmpty()
    {
        logEvent("Energy Empty");
        AdjustLogEvent("dl3rkm");
        TenjinLogEvent("Energy Empty");
    }

    public static void onActivityComplete(string activityId)
    {
        var eventParameters = new Dictionary<string, string>();
        eventParameters.Add("Activity", activityId);
        logEvent("Activity Complete", eventParameters);
    }

    public static void onDownloadComplete(int seconds)
    {
        var eventParameters = new Dictionary<string, string>();
        eventParameters.Add("Duration", seconds.ToString());
        logEvent("Download Complete", eventParameters);
    }

    public static void FriendAdded()
    {
        logEvent("Friend Added");
        AdjustLogEvent("y40urn");
        TenjinLogEvent("Friend Added");
    }

    public static void VideoAwardGiven()
    {
        logEvent("Video Award Given");
        AdjustLogEvent("uzboc5");
        TenjinLogEvent("Video Award Given");
    }

    public static void RateAppNow()
    {
        logEvent("Rate App Now");
    }

    public static void RateAppLater()
    {
        logEvent("Rate App Later");
    }

    public static void RateAppNever()
    {
        logEvent("Rate App Never");
    }

    public static void OptOutTracking()
    {
        logEvent("Opt Out Tracking");
        AdjustLogEvent("pijrbw");
        TenjinLogEvent("Opt Out Tracking");
    }

    public static void OptInTracking()
    {
        logEvent("Opt In Tracking");
        AdjustLogEvent("cu66bu");
        TenjinLogEvent("Opt In Tracking");
    }

    // Tutorials
    public static void TutorialPhoto()
    {
        // Each tutorial helper sends the same name to logEvent and Tenjin, paired with a fixed
        // Adjust token.
        logEvent("Tutorial Photo");
        AdjustLogEvent("v083it");
        TenjinLogEvent("Tutorial Photo");
    }

    public static void TutorialPhotoStart()
    {
        logEvent("Tutorial Photo Start");
        AdjustLogEvent("v083it");
        TenjinLogEvent("Tutorial Photo Start");
    }

    public static void TutorialExit()
    {
        logEvent("Tutorial Exit");
        AdjustLogEvent("ifljdx");
        TenjinLogEvent("Tutorial Exit");
    }

    public static void TutorialExitStart()
    {
        logEvent("Tutorial Exit Start");
        AdjustLogEvent("4egxcg");
        TenjinLogEvent("Tutorial Exit Start");
    }

    public static void TutorialShop()
    {
        logEvent("Tutorial Shop");
        AdjustLogEvent("df9u6h");
        TenjinLogEvent("Tutorial Shop");

    }

    public static void TutorialShopStart()
    {
        logEvent("Tutorial Shop Start");
        AdjustLogEvent("y644ys");
        TenjinLogEvent("Tutorial Shop Start");
    }

    public static void TutorialInventory()
    {
        logEvent("Tutorial Inventory");
        AdjustLogEvent("np8jz3");
        TenjinLogEvent("Tutorial Inventory");
    }

    public static void TutorialInventoryStart()
    {
        logEvent("Tutorial Inventory Start");
        AdjustLogEvent("6z90m8");
        TenjinLogEvent("Tutorial Inventory Start");
    }

    public static void TutorialActivity()
    {
        logEvent("Tutorial Activity");
        AdjustLogEvent("eubgc4");
        TenjinLogEvent("Tutorial Activity");
    }

    public static void TutorialActivityStart()
    {
        logEvent("Tutorial Activity Start");
        AdjustLogEvent("1f8c1a");
        TenjinLogEvent("Tutorial Activity Start");
    }

    public static void TutorialSocial()
    {
        logEvent("Tutorial Social");
        AdjustLogEvent("1fv4u0");
        TenjinLogEvent("Tutorial Social");
    }

    public static void TutorialSocialStart()
    {
        logEvent("Tutorial Social Start");
        AdjustLogEvent("wxgvbt");
        TenjinLogEvent("Tutorial Social Start");
    }

    public static void Breadcrumb(string text)
    {
        // Null or empty text is dropped rather than logged as a bare prefix.
        if(string.IsNullOrEmpty(text))
        {
            return;
        }
        // The prefixed name goes to logEvent and Tenjin but not to Adjust.
        string eventId = "Breadcrumb_" + text;

        logEvent(eventId);
        TenjinLogEvent(eventId);
    }

    public static bool GetOptOut()
    {
        // PlayerPrefs is read only on the first call, defaulting to 0 (tracking on). Later calls
        // return the cached value, so SetOptOut is the only path that changes it afterwards.
        if(_optOut == -1)
        {
            _optOut = PlayerPrefs.GetInt(OptOutKey, 0);
        }
        return _optOut == 1;
    }

    public static void SetOptOut(bool optOut)
    {
        if(optOut)
        {
            _optOut = 1;
        }
        else
        {
            _optOut = 0;
        }
        // Persists the choice and switches Adjust to match. Flurry, the collector and Tenjin are
        // instead gated by the flag on each call.
        PlayerPrefs.SetInt(OptOutKey, _optOut);
        com.adjust.sdk.Adjust.setEnabled(_optOut == 0);
    }

    private static void AdjustLogEvent(string eventId)
    {
        if (!IsAdjustAllowed())
        {
            return;
        }
        AdjustEvent adjustEvent = new AdjustEvent(eventId);
        Adjust.trackEvent(adjustEvent);
    }

    private static void AdjustLogPurchaseEvent(string eventId, float amount, string currency)
    {
        if (!IsAdjustAllowed())
        {
            return;
        }
        AdjustEvent adjustEvent = new AdjustEvent(eventId);
        // Revenue is the float price and currency code passed in from onPurchaseComplete.
        adjustEvent.setRevenue(amount, currency);
        Adjust.trackEvent(adjustEvent);
    }

    public static void StartAdjustSDK()
    {
        if (!IsAdjustAllowed())
        {
            return;
        }

        // Always starts Adjust in the production environment.
        AdjustEnvironment environment = AdjustEnvironment.Production;
        AdjustConfig adjustConfig = new AdjustConfig(AdjustAppToken, environment);
        Adjust.start(adjustConfig);
    }

    private static bool IsAdjustAllowed()
    {
        if(_optOut == 1)
        {
            return false;
        }
        // A non-empty event3 turns Adjust on. In the built-in defaults event3 is null, so Adjust
        // stays off unless the loaded settings set it.
        if(string.IsNullOrEmpty(GameSettings.GetInstance().event3))
        {
            return false;
        }

        return true;
    }

    private static void TenjinLogEvent(string eventId)
    {
        if (!IsTenjinAllowed())
        {
            return;
        }
        // The instance is fetched by API key on every call rather than kept in a field here.
        Tenjin instance = Tenjin.getInstance (TenjinAPIKey);
        instance.SendEvent (eventId);
    }

    private static void TenjinLogPurchaseEvent(string productId, float amount, string currency)
    {
        if (!IsTenjinAllowed())
        {
            return;
        }
        Tenjin instance = Tenjin.getInstance (TenjinAPIKey);
        // Arguments are product id, currency, a quantity of 1 and the unit price.
        instance.Transaction (productId, currency, 1, amount);
    }

    public static void StartTenjinSDK()
    {
        if (!IsTenjinAllowed())
        {
            return;
        }
        Tenjin instance = Tenjin.getInstance (TenjinAPIKey);
        instance.Connect ();
    }

    private static bool IsTenjinAllowed()
    {
        if(_optOut == 1)
        {
            return false;
        }
        // Same gate as Adjust, keyed on event4, which also defaults to null.
        if(string.IsNullOrEmpty(GameSettings.GetInstance().event4))
        {
            return false;
        }
        return true;
    }
}
