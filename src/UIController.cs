/*
 * Runs the game's screen flow as one state machine. A boot chain downloads config, versions and
 * assets, waits on game state and a fixed list of managers, loads the room and the character's
 * clothing, then reaches the title screen and the menus. Apart from the initial InBoot set in
 * Start, MoveForward and MoveBackward pick every next state, using the current state and a string
 * key. The per-state handlers load and unload screen prefabs under the root panels and hide or
 * restore the HUD bars. A one-slot branch remembers where to return after the store, friends or a
 * content sync, and resuming from the background sets flags that make the title or main menu rerun
 * the download chain.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The state handlers below are private and are never called directly in this class. Each is named
/// after a State value with a _Start, _Update or _End suffix. A single live instance is kept
/// through Awake and GetInstance.
/// </summary>
public class UIController : FiniteStateMachine<UIController.State>
{
	/// <summary>
	/// The values from InBoot to InSetupRoom form the boot chain, which MoveForward walks with an
	/// empty key. InCriticalError has no outgoing move. Invalid marks an empty branch slot in
	/// _lastBranch.
	/// </summary>
	public enum State
	{
		InBoot,

		/// <summary>
		/// Besides the boot path, this state is re-entered from InTitle or InMainMenu with the key
		/// "sync" to check for new content.
		/// </summary>
		InDownloadConfig,
		InDownloadVersions,
		InDownloadAssets,
		InGetState,
		InStartManagers,
		InProcessManagers,
		InFinalizeManagers,
		InSetupRoom,

		InCriticalError,

		InTitle,
		InMainMenu,
		InStore,
		InInventory,
		InClothingStore,
		InFriends,
		InAddFriend,
		InOptions,
		InLanguage,
		InCredits,
		InHelp,
		/// <summary>
		/// Entering this state loads the scene named "Reboot". MoveForward from here goes back to
		/// InBoot.
		/// </summary>
		InReboot,

		InCollection,

		InPhotoAlbum,
		InQuests,
		InNewsOfTheDay,
		InIntro,
		InUnlocks,

		Invalid
	}

	/// <summary>
	/// Screens from LoadScreen and most overlays are parented under RootPanelHUD. Generic popups
	/// and unlock popups go under RootPanelPopup, and the intro goes under RootPanelIntro.
	/// </summary>
	public UIPanel RootPanelHUD;
	public UIPanel RootPanelLoading;
	public UIPanel RootPanelCity;
	public UIPanel RootPanelWorld;
	public UIPanel RootPanelPopup;
	public UIPanel RootPanelIntro;

	public GameObject HUDScreen;
	/// <summary>
	/// Found by name in Start and hidden there. SetLoadingScreen shows it only when a tip string is
	/// available.
	/// </summary>
	private UILabel Tips;
	private GameObject BootScreen;
	private GameObject CityMapScreen;
	private GameObject WorldMapScreen;
	/// <summary>
	/// CurrentPrefab and CurrentScreen hold one screen at a time. Each state that loads a screen in
	/// its _Start unloads it in its _End, so a second LoadScreen before UnloadScreen would replace
	/// the reference.
	/// </summary>
	private GameObject CurrentPrefab;
	private GameObject CurrentScreen;
	/// <summary>
	/// LevelUpPrefab also works as an "open" flag: LoadLevelUp queues onto the existing popup while
	/// it is non-null, and UnloadLevelUp clears it.
	/// </summary>
	private GameObject LevelUpPrefab;
	private GameObject LevelUpScreen;
	private GameObject ActivityCompletePrefab;
	private GameObject ActivityCompleteScreen;
	private GameObject PopupPrefab;
	private GameObject PopupScreen;
	private GameObject EnergyOutPrefab;
	private GameObject EnergyOutScreen;
	/// <summary>
	/// TutorialPrefab is non-null only while a tutorial is shown. LoadTutorial ignores new requests
	/// until UnloadTutorial clears it.
	/// </summary>
	private GameObject TutorialPrefab;
	private GameObject TutorialScreen;
	private GameObject BuyConfirmPrefab;
	private GameObject BuyConfirmScreen;
	private GameObject PhotoPopPrefab;
	private GameObject PhotoPopScreen;
	private GameObject MTXPrefab;
	private GameObject MTXScreen;
	private GameObject MailPrefab;
	private GameObject MailScreen;
	private GameObject IntroPrefab;
	private GameObject IntroScreen;
	private GameObject UnlockPopPrefab;
	private GameObject UnlockPopScreen;

	public static Sprite stuff;

	/// <summary>
	/// Set in InTitle_End, so it becomes true the first time the title screen is left, and nothing
	/// here resets it.
	/// </summary>
	private bool _pastTitleScreen = false;

	/// <summary>
	/// Starts true so that the first InMainMenu_Update starts the news download. OnApplicationPause
	/// sets it again on resume, and InMainMenu_Update clears it after one download request.
	/// </summary>
	private bool checkForNewsOfTheDay = true;

	/// <summary>
	/// While true, returning from the background does not raise the content and news refresh flags.
	/// </summary>
	private bool _showingVideoAd = false;
	
	/// <summary>
	/// Single-slot return stack written by PushBranch and cleared by PopBranch. Invalid means
	/// empty.
	/// </summary>
	private State _lastBranch = State.Invalid;
	/// <summary>
	/// Read by InStore_Start: "grind" and "energy" pick those tabs, and any other value, including
	/// null, shows the premium tab.
	/// </summary>
	private string _storeTab;

	private bool stopAllInputs;

	private static UIController _instance = null;
	
	/// <summary>
	/// Protected so that the class can't be constructed with new from outside its hierarchy.
	/// </summary>
	protected UIController() { }

	public bool PastTitleScreen
	{
		get { return _pastTitleScreen; }
	}
	
	public bool ShowingVideoAd
	{
		get { return _showingVideoAd; }
		set { _showingVideoAd = value; } 
	}
	
	public static UIController GetInstance()
	{
		return _instance;
	}
	
	protected void Awake()
	{
		// A second instance destroys its whole GameObject and returns before touching _instance,
		// so the first instance stays registered.
		if(_instance != null && _instance != this)
		{
            GameObject.Destroy(this.gameObject);
            return;
		}
		_instance = this;
	}
	
	public delegate void FadeCallback();
	private FadeCallback fadeCallback;
	
	/// <summary>
	/// Installed as UICamera.onCustomInput in Start. When stopAllInputs is set, exactly one call
	/// returns false and clears the flag; later calls follow InputManager.InputEnabled.
	/// </summary>
	public bool myCustomInput()
	{
		bool result = !stopAllInputs && InputManager.InputEnabled();
		if (stopAllInputs)
			stopAllInputs = false;
		return result;
	}
	
	/// <summary>
	/// Returns null when HUDScreen is unassigned or has no ScreenHUD component.
	/// </summary>
	public ScreenHUD GetHUD()
	{
		ScreenHUD hud = null;
		if(HUDScreen != null)
		{
			hud = HUDScreen.GetComponent<ScreenHUD>();
		}
		return hud;
	}
	
	/// <summary>
	/// base.Start runs first, then the input hook and scene lookups. The InBoot state is set last,
	/// after Tips and both cameras are assigned.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		UICamera.onCustomInput = myCustomInput;

		GameObject found = GameObject.Find("Tips");
		Tips = found.GetComponent<UILabel>();
		Tips.gameObject.SetActive(false);
		
		found = GameObject.Find("Main Camera");
		_gameCamera = found.GetComponent<Camera>();
		if(_gameCamera == null)
		{
			Debug.LogError("Cannot find the game camera!");
		}
		
		found = GameObject.Find("UI Camera");
		_UICamera = found.GetComponent<UICamera>();
		if(_UICamera == null)
		{
			Debug.LogError("Cannot find the UI camera!");
		}
		// Restricts the UI camera to single-touch input.
		_UICamera.allowMultiTouch = false;

		Localization.Get("STR_YES");
		
		currentState = State.InBoot;
	}
	
	/// <summary>
	/// Looks up the "CDN" object on every call. When the object or component is missing, it logs an
	/// error and returns null, and the download handlers treat null as "skip".
	/// </summary>
	private ConfigParser GetConfigParser()
	{
		ConfigParser configParser = null;
		GameObject controller = GameObject.Find("CDN");
		if(controller == null)
		{
			Debug.LogError("Unable to find CDN GameObject in scene! You must have an object called CDN in the main scene.");
		}
		else
		{
			configParser = controller.GetComponent<ConfigParser>();
			if(configParser == null)
			{
				Debug.LogError("Unable to find ConfigParser on CDN GameObject! You must attach GameParser to the object called CDN in the main scene.");
			}
		}
		return configParser;
	}
	
	/// <summary>
	/// Same lookup pattern as GetConfigParser, for the VersionParser on "CDN".
	/// </summary>
	private VersionParser GetVersionParser()
	{
		VersionParser versionParser = null;
		GameObject controller = GameObject.Find("CDN");
		if(controller == null)
		{
			Debug.LogError("Unable to find CDN GameObject in scene! You must have an object called CDN in the main scene.");
		}
		else
		{
			versionParser = controller.GetComponent<VersionParser>();
			if(versionParser == null)
			{
				Debug.LogError("Unable to find VersionParser on CDN GameObject! You must attach VersionParser to the object called CDN in the main scene.");
			}
		}
		return versionParser;
	}
	
	/// <summary>
	/// Same lookup pattern as GetConfigParser, for the DownloadManager on "CDN".
	/// </summary>
	private DownloadManager GetDownloadManager()
	{
		DownloadManager downloadManager = null;
		GameObject controller = GameObject.Find("CDN");
		if(controller == null)
		{
			Debug.LogError("Unable to find CDN GameObject in scene! You must have an object called CDN in the main scene.");
		}
		else
		{
			downloadManager = controller.GetComponent<DownloadManager>();
			if(downloadManager == null)
			{
				Debug.LogError("Unable to find DownloadManager on CDN GameObject! You must attach DownloadManager to the object called CDN in the main scene.");
			}
		}
		return downloadManager;
	}
	
	/// <summary>
	/// Stores the callback and nothing else. EndFade later runs it.
	/// </summary>
	public void FadeToBlack(FadeCallback callback)
	{
		fadeCallback = callback;
	}

	/// <summary>
	/// Stores the callback and nothing else, replacing any pending one. EndFade later runs it.
	/// </summary>
	public void FadeFromBlack(FadeCallback callback)
	{
		fadeCallback = callback;
	}
	
	public void EndFade()
	{
		// The callback is cleared before it is invoked. This way a callback that starts another
		// fade keeps its new callback instead of having it wiped afterwards.
		FadeCallback temp = fadeCallback;
		fadeCallback = null;
		temp();
	}
	
	public bool IsInInventory()
	{
		return (currentState == State.InInventory);
	}

	/// <summary>
	/// Creates the boot screen, turns off the loading and intro panels, and advances straight to
	/// InDownloadConfig.
	/// </summary>
	private IEnumerator InBoot_Start()
	{
		LoadBootScreen();
		RootPanelLoading.enabled = false;
		RootPanelIntro.enabled = false;
		MoveForward(string.Empty);
		yield break;
	}
	
	/// <summary>
	/// Inputs stay disabled through the whole download chain until InTitle_Start or a popup
	/// re-enables them. On success this handler doesn't advance itself; the state holds until
	/// MoveForward is called.
	/// </summary>
	private IEnumerator InDownloadConfig_Start()
	{
		InputManager.DisableInputs();
		ConfigParser parser = GetConfigParser();
		if(parser != null)
		{
			parser.StartDownloadAndParseAsync();
		}
		else
		{
			Debug.LogWarning("No ConfigParser found on boot: skipping directly to game!");
			// The InDownloadConfig case in MoveForward doesn't read the key, so "skip" still
			// passes through the blacklist check.
			MoveForward("skip");
		}
		yield break;
	}
	
	private IEnumerator InDownloadVersions_Start()
	{
		VersionParser parser = GetVersionParser();
		if(parser != null)
		{
			parser.StartDownloadAndParseAsync();
		}
		else
		{
			Debug.LogWarning("No VersionParser found on boot: skipping directly to game!");
			// In the InDownloadVersions case any key other than "retry" leads to InDownloadAssets,
			// so "skip" continues the chain.
			MoveForward("skip");
		}
		yield break;
	}
	
	/// <summary>
	/// Set by OnApplicationPause on resume. When set, InTitle and InMainMenu re-enter the download
	/// chain. InDownloadAssets_Start then only compares pending with cached downloads instead of
	/// downloading.
	/// </summary>
	bool checkForNewContent = false;
	private IEnumerator InDownloadAssets_Start()
	{
		DownloadManager script = GetDownloadManager();
		if(script != null)
		{
			// Example: after resuming in the main menu, InMainMenu_Update sends "sync", which
			// pushes InMainMenu and runs config, versions and then this state. If no download is
			// required, the loading screen is hidden and "resume" pops back to InMainMenu;
			// otherwise "reboot" restarts the game.
			if(checkForNewContent)
			{
				// Cleared first so that the menu reached through "resume" doesn't trigger another
				// sync on its next update.
				checkForNewContent = false;
				if(script.IsDownloadRequired(GetVersionParser().PendingDownloads, GetVersionParser().CachedDownloads))
				{
					MoveForward("reboot");
				}
				else
				{
					SetLoadingScreen(false);
					MoveForward("resume");
				}
			}
			else
			{
				script.StartAllDownloadsAsync(GetVersionParser().PendingDownloads, GetVersionParser().CachedDownloads);
			}
		}
		else
		{
			Debug.LogWarning("No DownloadManager found on boot: skipping directly to game!");
			// In the InDownloadAssets case "skip" falls into the last branch and continues to
			// InGetState.
			MoveForward("skip");
		}
		yield break;
	}
	
	/// <summary>
	/// Polled each update. When the state reports pending-complete, it is finalized here before
	/// advancing. When it is already complete, the chain advances directly. Otherwise it keeps
	/// waiting.
	/// </summary>
	private void InGetState_Update()
	{
		if(GameState.GetInstance().IsPendingComplete())
		{
			GameState.GetInstance().CompleteInitialization();
			MoveForward(string.Empty);
		}
		else if(GameState.GetInstance().IsComplete())
		{
			MoveForward(string.Empty);
		}
	}
	
	/// <summary>
	/// Exists only from InStartManagers_Start until InFinalizeManagers_Start sets it back to null.
	/// </summary>
	private List<BaseManager> _managers;
	
	private IEnumerator InStartManagers_Start()
	{
		// The insertion order is the order used for both BeginInitialization and
		// CompleteInitialization. There are ten entries, which matches the initial capacity.
		_managers = new List<BaseManager>(10);
		_managers.Add(GameSettings.GetInstance());
		_managers.Add(ClothingManager.GetInstance());
		_managers.Add(InventoryManager.GetInstance());
		_managers.Add(EnergyManager.GetInstance());
		_managers.Add(RoomManager.GetInstance());
		_managers.Add(ActivityManager.GetInstance());
		_managers.Add(PhotoManager.GetInstance());
		_managers.Add(QuestManager.GetInstance());
		_managers.Add(MTXManager.GetInstance());
		_managers.Add(UnityAdsHelper.GetInstance());
		
		for(int i = 0; i < _managers.Count; ++i)
		{
			_managers[i].BeginInitialization();
		}
		
		MoveForward(string.Empty);
		yield break;
	}
	
	/// <summary>
	/// Counts the managers still processing on each update and advances only when the count reaches
	/// zero.
	/// </summary>
	private void InProcessManagers_Update()
	{
		int numWaiting = 0;
		for(int i = 0; i < _managers.Count; ++i)
		{
			if(_managers[i].IsProcessing())
			{
				numWaiting++;
			}
		}
		if(numWaiting == 0)
		{
			MoveForward(string.Empty);
		}
	}
	
	/// <summary>
	/// Finalizes the managers in list order and drops the list. The move to InSetupRoom is left to
	/// InFinalizeManagers_Update.
	/// </summary>
	private IEnumerator InFinalizeManagers_Start()
	{
		for(int i = 0; i < _managers.Count; ++i)
		{
			_managers[i].CompleteInitialization();
		}
		_managers = null;
		yield break;
	}

	private void InFinalizeManagers_Update()
	{
		MoveForward(string.Empty);
	}

	/// <summary>
	/// Number of outstanding async requests in InSetupRoom. Each request adds one before it starts,
	/// and its callback subtracts one.
	/// </summary>
	private int waitForAsync;
	
	/// <summary>
	/// The room name and success flag are ignored. Only the pending count changes.
	/// </summary>
	void RoomLoadedCallback(string room, bool success)
	{
		waitForAsync--;
	}

	/// <summary>
	/// Example: if both clothing and a new room are requested, the count goes to 2 and
	/// InSetupRoom_Update advances after both callbacks. If neither is requested, it stays 0 and
	/// the state advances right away.
	/// </summary>
	private IEnumerator InSetupRoom_Start()
	{
		waitForAsync = 0;
		ScreenHUD hud = GetHUD();
		if(hud != null)
		{
			GetHUD().Init();
		}
		Dictionary<string, string> clothing = GameState.GetInstance().ActiveClothing();
		if(clothing != null)
		{
			// The dictionary values are copied to an array so that duplicates can be nulled out in
			// place.
			string[] items = new string[clothing.Values.Count];
			clothing.Values.CopyTo(items, 0);
			ClothingAssistant script = ClothingManager.GetInstance().HelloKitty.gameObject.GetComponent<ClothingAssistant>();
			script.ClearAllSockets();
			for(int i = 0; i < items.Length; ++i)
			{
				if(items[i] != null)
				{
					script.Equip(items[i]);
					// Later copies of the same item are nulled so each distinct item is equipped
					// once. For example, values {"a", "a", "b"} equip "a" and then "b".
					for(int j = i+1; j < items.Length; ++j)
					{
						if(items[j] == items[i])
						{
							items[j] = null;
						}
					}
				}
			}
			waitForAsync++;
			script.RequestClothingSetAsync(ClothingLoadedCallback, false);
		}

		string roomLoaded = RoomManager.GetInstance().CurrentRoom;
		string roomToLoad = GameState.GetInstance().currentRoom;
		// A saved state with no room falls back to "london_home". The room is requested only when
		// it differs from the one already loaded.
		if(roomToLoad == null)
			roomToLoad = "london_home";
		if(roomLoaded != roomToLoad)
		{
			waitForAsync++;
			RoomManager.GetInstance().RequestNewRoomAsync(roomToLoad, RoomLoadedCallback, "UIController");
		}
		yield break;
	}
	
	/// <summary>
	/// The success and updatedSet flags are ignored. Only the pending count changes.
	/// </summary>
	private void ClothingLoadedCallback(bool success, bool updatedSet)
	{
		waitForAsync--;
	}
	
	/// <summary>
	/// Uses &lt;= 0 rather than == 0, so the state still advances if the count drops below zero.
	/// </summary>
	private void InSetupRoom_Update()
	{
		if(waitForAsync <= 0)
		{
			MoveForward(string.Empty);
		}
	}

	/// <summary>
	/// Shows a red popup with no callback. MoveForward and MoveBackward have no case for this
	/// state, so the flow stops here.
	/// </summary>
	private IEnumerator InCriticalError_Start()
	{
		LoadPopup(
			"STR_CRITICAL_ERROR",
			"STR_CRITICAL_ERROR_PLEASE_REINSTALL",
			"STR_OK",
			null,
			null,
			GenPop.Type.RED,
			null
		);
		yield break;
	}
	
	/// <summary>
	/// Plays title music, shows the title screen over the hidden boot screen, and turns input back
	/// on after the boot chain.
	/// </summary>
	private IEnumerator InTitle_Start()
	{
		SoundManager.PlayMusic(SoundManager.Music.TITLE);
		LoadScreen("Title");
		BootScreen.GetComponent<ScreenBoot>().HideBoot(true);
		RootPanelLoading.enabled = false;
		InputManager.EnableInputs();
		yield break;
	}
	
	/// <summary>
	/// A resume from the background while on the title screen triggers a content sync through the
	/// loading screen.
	/// </summary>
	private void InTitle_Update()
	{
		if(checkForNewContent)
		{
			Debug.Log("Check for new content");
			SetLoadingScreen(true);
			MoveForward("sync");
		}
	}
	
	/// <summary>
	/// Leaving the title switches to the current room's music and marks the title as passed.
	/// </summary>
	private IEnumerator InTitle_End()
	{
		UnloadScreen();
		RoomManager.GetInstance().PlayRoomMusic();
		_pastTitleScreen = true;
		yield break;
	}
	
	private IEnumerator InMainMenu_Start()
	{
		InputManager.EnableInputs();
		yield break;
	}
	
	/// <summary>
	/// Runs every update. A pending content sync takes precedence over the unlock popup, and
	/// unlocked rooms open InUnlocks as long as GetRoomsUnlocked returns any.
	/// </summary>
	private void InMainMenu_Update()
	{
		if(checkForNewsOfTheDay)
		{
			checkForNewsOfTheDay = false;
			NewsOfTheDayManager.GetInstance().startDownload();
		}

		if(checkForNewContent)
		{
			Debug.Log("Check for new content");
			SetLoadingScreen(true);
			MoveForward("sync");
		}
		else
		{
			List<string> unlocks = GameState.GetInstance().GetRoomsUnlocked();
			if(unlocks.Count > 0)
			{
				MoveForward("unlocks");
			} 
		}
	}
	
	private IEnumerator InMainMenu_End()
	{
		yield break;
	}
	
	/// <summary>
	/// The HUD bars are hidden before the tab is chosen from _storeTab. _storeTab keeps its last
	/// value until a transition sets it again.
	/// </summary>
	private IEnumerator InStore_Start()
	{
		LoadScreen("Store");
		GetHUD().HideTopBar(false);
		GetHUD().HideBottomBar();
		GetHUD().HideQuestIcons();
		ScreenStore script = CurrentScreen.GetComponent<ScreenStore>();
		if(_storeTab == "grind")
		{
			script.ShowTabGrind();
		}
		else if(_storeTab == "energy")
		{
			script.ShowTabEnergy();
		}
		else
		{
			script.ShowTabPremium();
		}
		InputManager.EnableInputs();
		yield break;
	}
	
	/// <summary>
	/// Restores the HUD bars hidden in InStore_Start.
	/// </summary>
	private IEnumerator InStore_End()
	{
		UnloadScreen();
		GetHUD().ShowBottomBar();
		GetHUD().ShowTopBar();
		GetHUD().ShowQuestIcons();
		yield break;
	}
	
	/// <summary>
	/// Unlike InClothingStore_Start, this leaves the top bar visible.
	/// </summary>
	private IEnumerator InInventory_Start()
	{
		GetHUD().HideBottomBar();
		GetHUD().HideQuestIcons();
		LoadScreen("Inventory");
		InputManager.EnableInputs();
		yield break;
	}
	
	private IEnumerator InInventory_End()
	{
		GetHUD().ShowBottomBar();
		GetHUD().ShowTopBar();
		GetHUD().ShowQuestIcons();
		UnloadScreen();
		yield break;
	}

	/// <summary>
	/// Loads the same "Inventory" prefab as InInventory. The only difference on entry is the extra
	/// HideTopBar call.
	/// </summary>
	private IEnumerator InClothingStore_Start()
	{
		GetHUD().HideTopBar(false);
		GetHUD().HideBottomBar();
		GetHUD().HideQuestIcons();
		LoadScreen("Inventory");
		InputManager.EnableInputs();
		yield break;
	}

	private IEnumerator InClothingStore_End()
	{
		GetHUD().ShowBottomBar();
		GetHUD().ShowTopBar();
		GetHUD().ShowQuestIcons();
		UnloadScreen();
		yield break;
	}
	
	/// <summary>
	/// Hides the HUD bars on entry; InFriends_End restores them.
	/// </summary>
	private IEnumerator InFriends_Start()
	{
		GetHUD().HideTopBar(false);
		GetHUD().HideBottomBar();
		GetHUD().HideQuestIcons();
		LoadScreen("Friends");
		InputManager.EnableInputs();
		yield break;
	}
	
	private IEnumerator InFriends_End()
	{
		UnloadScreen();
		GetHUD().ShowBottomBar();
		GetHUD().ShowTopBar();
		GetHUD().ShowQuestIcons();
		yield break;
	}
	
	/// <summary>
	/// Hides the HUD bars on entry; InAddFriend_End restores them.
	/// </summary>
	private IEnumerator InAddFriend_Start()
	{
		GetHUD().HideTopBar(false);
		GetHUD().HideBottomBar();
		GetHUD().HideQuestIcons();
		LoadScreen("FriendAdd");
		InputManager.EnableInputs();
		yield break;
	}
	
	private IEnumerator InAddFriend_End()
	{
		UnloadScreen();
		GetHUD().ShowBottomBar();
		GetHUD().ShowTopBar();
		GetHUD().ShowQuestIcons();
		yield break;
	}
	
	/// <summary>
	/// The HUD bars for options are hidden in MoveForward before entering, and they are restored in
	/// MoveBackward on leaving to InMainMenu.
	/// </summary>
	private void InOptions_Start()
	{
		LoadScreen("Options");
		InputManager.EnableInputs();
	}
	
	private void InOptions_Update()
	{}
	
	private void InOptions_End()
	{
		UnloadScreen();
	}
	
	private void InLanguage_Start()
	{
		LoadScreen("Language");
		InputManager.EnableInputs();
	}
	
	private void InLanguage_Update()
	{}
	
	private void InLanguage_End()
	{
		UnloadScreen();
	}
	
	private void InCredits_Start()
	{
		LoadScreen("Credits");
		InputManager.EnableInputs();
	}
	
	private void InCredits_Update()
	{}
	
	private void InCredits_End()
	{
		UnloadScreen();
	}
	
	private void InHelp_Start()
	{
		LoadScreen("Help");
		InputManager.EnableInputs();
	}
	
	private void InHelp_Update()
	{}
	
	private void InHelp_End()
	{
		UnloadScreen();
	}

	/// <summary>
	/// Loads a separate scene named "Reboot".
	/// </summary>
	private void InReboot_Start()
	{
		Application.LoadLevel("Reboot");
	}
	
	private void InReboot_Update()
	{}
	
	private void InReboot_End()
	{}
	
	private void InCollection_Start()
	{
		LoadScreen("Collection");
		InputManager.EnableInputs();
	}
	
	private void InCollection_End()
	{
		UnloadScreen();
	}
	
	/// <summary>
	/// Hides the HUD bars for the album; InPhotoAlbum_End restores them.
	/// </summary>
	private void InPhotoAlbum_Start()
	{
		GetHUD().HideTopBar(true);
		GetHUD().HideBottomBar();
		GetHUD().HideQuestIcons();
		LoadScreen("PhotoAlbum");
		InputManager.EnableInputs();
	}
	
	private void InPhotoAlbum_End()
	{
		GetHUD().ShowTopBar();
		GetHUD().ShowBottomBar();
		GetHUD().ShowQuestIcons();
		UnloadScreen();
	}

	private void InNewsOfTheDay_Start()
	{
		LoadScreen("NewsOfTheDay");
		InputManager.EnableInputs();
	}
	
	private void InNewsOfTheDay_End()
	{
		UnloadScreen();
	}

	private IEnumerator InQuests_Start()
	{
		LoadScreen("Quests");
		InputManager.EnableInputs();
		yield break;
	}
	
	private IEnumerator InQuests_End()
	{
		UnloadScreen();
		yield break;
	}

	/// <summary>
	/// There is no InIntro_End; the intro is unloaded in the InIntro case of MoveForward.
	/// </summary>
	private IEnumerator InIntro_Start()
	{
		BootScreen.GetComponent<ScreenBoot>().HideBoot(false);
		RootPanelLoading.enabled = false;
		LoadIntro();
		InputManager.EnableInputs();
		yield break;
	}

	/// <summary>
	/// Reads the unlocked rooms again on entry instead of reusing the list checked in
	/// InMainMenu_Update.
	/// </summary>
	private IEnumerator InUnlocks_Start()
	{
		List<string> unlocks = GameState.GetInstance().GetRoomsUnlocked();
		LoadUnlockPop(unlocks);
		InputManager.EnableInputs();
		yield break;
	}
	
	private IEnumerator InUnlocks_End()
	{
		UnloadUnlockPop();
		yield break;
	}

	/// <summary>
	/// Only prefabs with a UIWidget on their root object get anchored; others keep their prefab
	/// layout.
	/// </summary>
	private void AnchorScreenToRoot(GameObject screen, UIPanel root)
	{
		UIWidget widget = screen.GetComponent<UIWidget>();
		if(widget != null)
		{
			widget.SetAnchor(root.transform);
		}
	}
	
	/// <summary>
	/// BootScreen is kept for the session so that later states can hide it through
	/// ScreenBoot.HideBoot.
	/// </summary>
	private void LoadBootScreen()
	{
		GameObject prefab = Resources.Load("UI/Prefabs/Boot", typeof(GameObject)) as GameObject;
		BootScreen = NGUITools.AddChild(RootPanelHUD.gameObject, prefab);
		AnchorScreenToRoot(BootScreen, RootPanelHUD);
	}
	
	/// <summary>
	/// The name is a prefab path relative to UI/Prefabs inside Resources.
	/// </summary>
	private void LoadScreen(string prefab)
	{
		CurrentPrefab = Resources.Load("UI/Prefabs/" + prefab, typeof(GameObject)) as GameObject;
		CurrentScreen = NGUITools.AddChild(RootPanelHUD.gameObject, CurrentPrefab);
		AnchorScreenToRoot(CurrentScreen, RootPanelHUD);
	}
	
	/// <summary>
	/// Clearing CurrentPrefab removes this class's reference to the prefab before the unused-asset
	/// sweep runs.
	/// </summary>
	private void UnloadScreen()
	{
		GameObject.Destroy(CurrentScreen);
		CurrentPrefab = null;
		Resources.UnloadUnusedAssets();
	}
	
	private void LoadCityMap()
	{
		GameObject prefab = Resources.Load("UI/Prefabs/CityMap", typeof(GameObject)) as GameObject;
		CityMapScreen = NGUITools.AddChild(RootPanelCity.gameObject, prefab);
		AnchorScreenToRoot(CityMapScreen, RootPanelCity);
	}
	
	private void UnloadCityMap()
	{
		GameObject.Destroy(CityMapScreen);
		Resources.UnloadUnusedAssets();
	}
	
	private void LoadWorldMap()
	{
		GameObject prefab = Resources.Load("UI/Prefabs/WorldMap", typeof(GameObject)) as GameObject;
		WorldMapScreen = NGUITools.AddChild(RootPanelWorld.gameObject, prefab);
		AnchorScreenToRoot(WorldMapScreen, RootPanelWorld);
	}
	
	private void UnloadWorldMap()
	{
		GameObject.Destroy(WorldMapScreen);
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// The GenPop component gets the text keys, button labels, sprite and colour type, then the
	/// callback, which may be null.
	/// </summary>
	public void LoadPopup(string title, string message, string yes, string no, string sprite, GenPop.Type type, GenPop.GenPopCallback callback = null)
	{
		PopupPrefab = Resources.Load("UI/Prefabs/GenPop", typeof(GameObject)) as GameObject;
		PopupScreen = NGUITools.AddChild(RootPanelPopup.gameObject, PopupPrefab);
		AnchorScreenToRoot(PopupScreen, RootPanelPopup);
		GenPop script = PopupScreen.GetComponent<GenPop>();
		script.SetPopup(title, message, yes, no, sprite, type);
		script.SetCallback(callback);
	}
	
	/// <summary>
	/// Destroys the screen held in PopupScreen and releases its prefab reference.
	/// </summary>
	public void UnloadPopup()
	{
		GameObject.Destroy(PopupScreen);
		PopupPrefab = null;
		Resources.UnloadUnusedAssets();
	}

	public void LoadEnergyOut(EnergyOutPop.EnergyOutCallback callback)
	{
		EnergyOutPrefab = Resources.Load("UI/Prefabs/EnergyOut", typeof(GameObject)) as GameObject;
		EnergyOutScreen = NGUITools.AddChild(RootPanelPopup.gameObject, EnergyOutPrefab);
		AnchorScreenToRoot(EnergyOutScreen, RootPanelHUD);
		EnergyOutScreen.GetComponent<EnergyOutPop>().SetCallback(callback);
	}
	
	public void UnloadEnergyOut()
	{
		GameObject.Destroy(EnergyOutScreen);
		EnergyOutPrefab = null;
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// The intro panel is enabled before the intro is added, because InBoot_Start and InIntro_Start
	/// disable it.
	/// </summary>
	public void LoadIntro()
	{
		RootPanelIntro.enabled = true;
		IntroPrefab = Resources.Load("UI/Prefabs/Intro", typeof(GameObject)) as GameObject;
		IntroScreen = NGUITools.AddChild(RootPanelIntro.gameObject, IntroPrefab);
		AnchorScreenToRoot(IntroScreen, RootPanelIntro);
	}
	
	public void UnloadIntro()
	{
		GameObject.Destroy(IntroScreen);
		IntroPrefab = null;
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Forwards the item, price, currency and clothing data to the BuyConfirm component along with
	/// its callback.
	/// </summary>
	public void LoadBuyConfirm(string itemID, int price, string currency, ClothingManager.ClothingData data, BuyConfirm.BuyConfirmCallback cb)
	{
		BuyConfirmPrefab = Resources.Load("UI/Prefabs/BuyConfirm", typeof(GameObject)) as GameObject;
		BuyConfirmScreen = NGUITools.AddChild(RootPanelPopup.gameObject, BuyConfirmPrefab);
		AnchorScreenToRoot(BuyConfirmScreen, RootPanelHUD);
		BuyConfirm script = BuyConfirmScreen.GetComponent<BuyConfirm>();
		script.SetData(itemID, price, currency, data, cb);
	}
	
	public void UnloadBuyConfirm()
	{
		GameObject.Destroy(BuyConfirmScreen);
		BuyConfirmPrefab = null;
		Resources.UnloadUnusedAssets();
	}
	
	public void LoadMail(string message)
	{
		MailPrefab = Resources.Load("UI/Prefabs/Mail", typeof(GameObject)) as GameObject;
		MailScreen = NGUITools.AddChild(RootPanelHUD.gameObject, MailPrefab);
		AnchorScreenToRoot(MailScreen, RootPanelHUD);
		Mail script = MailScreen.GetComponent<Mail>();
		script.SetData(message);
	}
	
	public void UnloadMail()
	{
		GameObject.Destroy(MailScreen);
		MailPrefab = null;
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Stores the photo and quest ids in ScreenPhotoAlbum's static fields.
	/// MoveForward("photoalbum") opens the album directly from InMainMenu; from InInventory it goes
	/// through ForceExit first.
	/// </summary>
	public void SetPhotoToPop(string photoId, string questId)
	{
		ScreenPhotoAlbum.PhotoToPop = photoId;
		ScreenPhotoAlbum.PhotoQuestId = questId;
		MoveForward("photoalbum");
	}
	
	/// <summary>
	/// Adds the PhotoPop overlay under the HUD panel and passes it the photo, quest and unlock
	/// flag.
	/// </summary>
	public void LoadPhotoPop(string photoId, string questId, bool unlock)
	{
		PhotoPopPrefab = Resources.Load("UI/Prefabs/PhotoPop", typeof(GameObject)) as GameObject;
		PhotoPopScreen = NGUITools.AddChild(RootPanelHUD.gameObject, PhotoPopPrefab);
		AnchorScreenToRoot(PhotoPopScreen, RootPanelHUD);
		PhotoPop script = PhotoPopScreen.GetComponent<PhotoPop>();
		script.SetData(photoId, questId, unlock);
	}
	
	/// <summary>
	/// Requires CurrentScreen to be the photo album, since it calls RevealPhotoPop on that screen
	/// after the popup is gone.
	/// </summary>
	public void UnloadPhotoPop(bool unlock)
	{
		GameObject.Destroy(PhotoPopScreen);
		PhotoPopPrefab = null;
		Resources.UnloadUnusedAssets();
		ScreenPhotoAlbum script = CurrentScreen.GetComponent<ScreenPhotoAlbum>();
		script.RevealPhotoPop(unlock);
	}

	/// <summary>
	/// Hides the HUD bars while the popup is open; UnloadActivityComplete restores them.
	/// </summary>
	public void LoadActivityComplete(Dictionary<string, int> rewards, Dictionary<string, int> gifts, int unitsEarned, string activityID, ActivityComplete.ActivityCompleteCallback callback)
	{
		ActivityCompletePrefab = Resources.Load("UI/Prefabs/ActivityComplete", typeof(GameObject)) as GameObject;
		ActivityCompleteScreen = NGUITools.AddChild(RootPanelHUD.gameObject, ActivityCompletePrefab);
		AnchorScreenToRoot(ActivityCompleteScreen, RootPanelHUD);
		ActivityComplete script = ActivityCompleteScreen.GetComponent<ActivityComplete>();
		script.SetPopup(rewards, gifts, unitsEarned, activityID);
		script.SetCallback(callback);
		GetHUD().HideBottomBar();
		GetHUD().HideTopBar(false);
		GetHUD().HideQuestIcons();
	}
	
	public void UnloadActivityComplete()
	{
		GetHUD().ShowBottomBar();
		GetHUD().ShowTopBar();
		GetHUD().ShowQuestIcons();
		GameObject.Destroy(ActivityCompleteScreen);
		ActivityCompletePrefab = null;
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Example: with a 3 to 4 popup open, a call for 4 to 5 only queues level 5 with its attribute
	/// on the open popup, and previousLevel is used only when a new popup is created.
	/// </summary>
	public void LoadLevelUp(int previousLevel, int newLevel, string attribute, PopLevelUp.PopLevelUpCallback callback)
	{
		if(LevelUpPrefab == null)
		{
			LevelUpPrefab = Resources.Load("UI/Prefabs/LevelUp", typeof(GameObject)) as GameObject;
			LevelUpScreen = NGUITools.AddChild(RootPanelHUD.gameObject, LevelUpPrefab);
			AnchorScreenToRoot(LevelUpScreen, RootPanelHUD);
			PopLevelUp script = LevelUpScreen.GetComponent<PopLevelUp>();
			script.SetPopup(previousLevel, newLevel, attribute);
			script.SetCallback(callback);
			GetHUD().HideBottomBar();
			GetHUD().HideTopBar(false);
			GetHUD().HideQuestIcons();
		}
		else
		{
			PopLevelUp script = LevelUpScreen.GetComponent<PopLevelUp>();
			script.QueueAdditionalLevelUp(newLevel, attribute);
		}
	}
	
	/// <summary>
	/// Clearing LevelUpPrefab lets the next LoadLevelUp create a fresh popup.
	/// </summary>
	public void UnloadLevelUp()
	{
		GetHUD().ShowBottomBar();
		GetHUD().ShowTopBar();
		GetHUD().ShowQuestIcons();
		GameObject.Destroy(LevelUpScreen);
		LevelUpPrefab = null;
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// The DebugLog calls here have no effect because DebugLog has an empty body.
	/// </summary>
	public void LoadMTX()
	{
		DebugLog("Load MTX scrim");
		MTXPrefab = Resources.Load("UI/Prefabs/MTX", typeof(GameObject)) as GameObject;
		MTXScreen = NGUITools.AddChild(RootPanelHUD.gameObject, MTXPrefab);
		AnchorScreenToRoot(MTXScreen, RootPanelHUD);
	}
	
	public void UnloadMTX()
	{
		DebugLog("Unload MTX scrim");
		GameObject.Destroy(MTXScreen);
		MTXPrefab = null;
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// The tutorial string is the prefab name. A missing prefab fires tutorialDone at once, so
	/// listeners are not left waiting for a tutorial that can't show.
	/// </summary>
	public void LoadTutorial(string tutorial)
	{
		if(TutorialPrefab == null)
		{
			TutorialPrefab = Resources.Load("UI/Prefabs/" + tutorial, typeof(GameObject)) as GameObject;
			if(TutorialPrefab != null)
			{
				TutorialScreen = NGUITools.AddChild(RootPanelHUD.gameObject, TutorialPrefab);
				AnchorScreenToRoot(TutorialScreen, RootPanelHUD);
			}
			else if(tutorialDone != null)
			{
				tutorialDone(tutorial);
			}
		}
	}
	
	/// <summary>
	/// The tutorial name is only passed on to tutorialDone, which fires after the screen is
	/// destroyed.
	/// </summary>
	public void UnloadTutorial(string tutorial)
	{
		GameObject.Destroy(TutorialScreen);
		TutorialPrefab = null;
		Resources.UnloadUnusedAssets();
		if(tutorialDone != null)
		{
			tutorialDone(tutorial);
		}
	}

	/// <summary>
	/// The popup receives the list of unlocked rooms and the HUD bars are hidden; UnloadUnlockPop
	/// restores them.
	/// </summary>
	public void LoadUnlockPop(List<string> unlocks)
	{
		UnlockPopPrefab = Resources.Load("UI/Prefabs/UnlockPop", typeof(GameObject)) as GameObject;
		UnlockPopScreen = NGUITools.AddChild(RootPanelPopup.gameObject, UnlockPopPrefab);
		AnchorScreenToRoot(UnlockPopScreen, RootPanelPopup);
		UnlockPop script = UnlockPopScreen.GetComponent<UnlockPop>();
		script.SetData(unlocks);
		GetHUD().HideBottomBar();
		GetHUD().HideTopBar(false);
		GetHUD().HideQuestIcons();
	}
	
	public void UnloadUnlockPop()
	{
		GetHUD().ShowBottomBar();
		GetHUD().ShowTopBar();
		GetHUD().ShowQuestIcons();
		GameObject.Destroy(UnlockPopScreen);
		UnlockPopPrefab = null;
		Resources.UnloadUnusedAssets();
	}
	
	#region State Transition Methods
	
	/// <summary>
	/// Only one branch can be held. A second push logs an error but still overwrites the slot, so
	/// the earlier return point is lost.
	/// </summary>
	private void PushBranch()
	{
		if(_lastBranch != State.Invalid)
		{
			Debug.LogError("Cannot push more than one branch! The game will not know where to return when coming back.");
		}
		_lastBranch = currentState;
	}
	
	/// <summary>
	/// Always empties the slot. When nothing was pushed, it logs an error and returns Invalid.
	/// </summary>
	private State PopBranch()
	{
		State branch = _lastBranch;
		if(branch == State.Invalid)
		{
			Debug.LogError("No branch to pop!");
		}
		_lastBranch = State.Invalid;
		return branch;
	}
	
	/// <summary>
	/// Inputs are disabled first. Branches that stay in the current state re-enable them themselves
	/// (the blacklist popup, friends to friends, and store tab switches); otherwise the entered
	/// state's handler turns them back on.
	/// </summary>
	public void MoveForward(string whereTo)
	{
		InputManager.DisableInputs();
		DebugLog("Move forward from " + currentState);
		switch(currentState)
		{
		case State.InBoot:
				currentState = State.InDownloadConfig;
				break;
				
		case State.InDownloadConfig:
				// A blacklisted client gets a popup whose button runs CheckForUpdate, and the
				// state stays InDownloadConfig.
				if(ConfigParser.GetInstance().Blacklist)
				{
					GetInstance().LoadPopup(
						"STR_BLACKLIST_TITLE",
						"STR_BLACKLIST_MESSAGE",
						"STR_OK",
						null,
						null,
						GenPop.Type.RED,
						CheckForUpdate
					);
					InputManager.EnableInputs();
				}
				else
				{
					currentState = State.InDownloadVersions;
				}
				break;
		case State.InDownloadVersions:
				// "retry" restarts through InReboot. Any other key continues to asset downloads.
				if(whereTo == "retry")
				{
					currentState = State.InReboot;
				}
				else
				{
					currentState = State.InDownloadAssets;
				}
				break;
				
		case State.InDownloadAssets:
				if(whereTo == "reboot")
				{
					currentState = State.InReboot;
				}
				else if(whereTo == "resume")
				{
					// "resume" ends a sync started from InTitle or InMainMenu by returning to the
					// state that PushBranch saved.
					currentState = PopBranch();
				}
				else if(whereTo == "retry")
				{
					currentState = State.InReboot;
				}
				else
				{
					currentState = State.InGetState;
				}
				break;
				
		case State.InGetState:
				currentState = State.InStartManagers;
				break;
				
		case State.InStartManagers:
				currentState = State.InProcessManagers;
				break;
				
		case State.InProcessManagers:
				currentState = State.InFinalizeManagers;
				break;
				
		case State.InFinalizeManagers:
				currentState = State.InSetupRoom;
				break;
				
		case State.InSetupRoom:
				currentState = State.InTitle;
				break;
				
		case State.InTitle:
				if(whereTo == "sync")
				{
					// Saves InTitle so that the sync's "resume" returns here.
					PushBranch();
					currentState = State.InDownloadConfig;
				}
				else if(whereTo == "intro")
				{
					currentState = State.InIntro;
				}
				else
				{
					currentState = State.InMainMenu;
				}
				break;

		case State.InIntro:
				UnloadIntro();
				currentState = State.InMainMenu;
				break;

		// Only the store, friends and sync keys push a branch, because those states return through
		// PopBranch. The other screens go back to InMainMenu through fixed MoveBackward cases.
		case State.InMainMenu:
				if(whereTo == "moreenergy")
				{
					PushBranch();
					_storeTab = "energy";
					currentState = State.InStore;
				}
				else if(whereTo == "moregrind")
				{
					PushBranch();
					_storeTab = "grind";
					currentState = State.InStore;
				}
				else if(whereTo == "morepremium")
				{
					PushBranch();
					_storeTab = "premium";
					currentState = State.InStore;
				}
				else if(whereTo == "friends")
				{
					PushBranch();
					currentState = State.InFriends;
				}
				else if(whereTo == "quests")
				{
					currentState = State.InQuests;
				}
				else if(whereTo == "inventory")
				{
					currentState = State.InInventory;
				}
				else if(whereTo == "options")
				{
					// The bars are hidden here because InOptions_Start doesn't do it; the
					// InOptions case in MoveBackward shows them again.
					GetHUD().HideTopBar(true);
					GetHUD().HideBottomBar();
					GetHUD().HideQuestIcons();
					currentState = State.InOptions;
				}
				else if(whereTo == "sync")
				{
					PushBranch();
					currentState = State.InDownloadConfig;
				}
				else if(whereTo == "photoalbum")
				{
					currentState = State.InPhotoAlbum;
				}
				else if(whereTo == "newsoftheday")
				{
					currentState = State.InNewsOfTheDay;
				}
				else if(whereTo == "clothingstore")
				{
					currentState = State.InClothingStore;
				}
				else if(whereTo == "unlocks")
				{
					currentState = State.InUnlocks;
				}
				break; 

			// Two-step exit: a plain key asks the inventory screen to ForceExit with the suffixed
			// key, and the suffixed key performs the transition.
			case State.InInventory:
				if(whereTo == "moreenergy")
				{
					ScreenInventory script = CurrentScreen.GetComponent<ScreenInventory>();
					script.ForceExit("moreenergy2");
				}
				else if(whereTo == "moregrind")
				{
					ScreenInventory script = CurrentScreen.GetComponent<ScreenInventory>();
					script.ForceExit("moregrind2");
				}
				else if(whereTo == "morepremium")
				{
					ScreenInventory script = CurrentScreen.GetComponent<ScreenInventory>();
					script.ForceExit("morepremium2");
				}
				else if(whereTo == "friends")
				{
					ScreenInventory script = CurrentScreen.GetComponent<ScreenInventory>();
					script.ForceExit("friends2");
				}
				else if(whereTo == "photoalbum")
				{
					ScreenInventory script = CurrentScreen.GetComponent<ScreenInventory>();
					script.ForceExit("photoalbum2");
				}
				else if(whereTo == "moreenergy2")
				{
					PushBranch();
					_storeTab = "energy";
					currentState = State.InStore;
				}
				else if(whereTo == "moregrind2")
				{
					PushBranch();
					_storeTab = "grind";
					currentState = State.InStore;
				}
				else if(whereTo == "morepremium2")
				{
					PushBranch();
					_storeTab = "premium";
					currentState = State.InStore;
				}
				else if(whereTo == "friends2")
				{
					PushBranch();
					currentState = State.InFriends;
				}
				else if(whereTo == "photoalbum2")
				{
					currentState = State.InPhotoAlbum;
				}
				break;
				
			// Same two-step pattern as InInventory, without the photo album keys.
			case State.InClothingStore:
				if(whereTo == "moreenergy")
				{
					ScreenInventory script = CurrentScreen.GetComponent<ScreenInventory>();
					script.ForceExit("moreenergy2");
				}
				else if(whereTo == "moregrind")
				{
					ScreenInventory script = CurrentScreen.GetComponent<ScreenInventory>();
					script.ForceExit("moregrind2");
				}
				else if(whereTo == "morepremium")
				{
					ScreenInventory script = CurrentScreen.GetComponent<ScreenInventory>();
					script.ForceExit("morepremium2");
				}
				else if(whereTo == "friends")
				{
					ScreenInventory script = CurrentScreen.GetComponent<ScreenInventory>();
					script.ForceExit("friends2");
				}
				else if(whereTo == "moreenergy2")
				{
					PushBranch();
					_storeTab = "energy";
					currentState = State.InStore;
				}
				else if(whereTo == "moregrind2")
				{
					PushBranch();
					_storeTab = "grind";
					currentState = State.InStore;
				}
				else if(whereTo == "morepremium2")
				{
					PushBranch();
					_storeTab = "premium";
					currentState = State.InStore;
				}
				else if(whereTo == "friends2")
				{
					PushBranch();
					currentState = State.InFriends;
				}
				break;
				
		// Moving to the store here doesn't push, because the slot already holds the state saved
		// when friends was entered. For example, main menu to friends to store: backing out of the
		// store pops InMainMenu directly.
		case State.InFriends:
				if(whereTo == "addfriend")
				{
					currentState = State.InAddFriend;
				}
				else if(whereTo == "friends")
				{
					InputManager.EnableInputs();
				}
				else if(whereTo == "moreenergy")
				{
					_storeTab = "energy";
					currentState = State.InStore;
				}
				else if(whereTo == "moregrind")
				{
					_storeTab = "grind";
					currentState = State.InStore;
				}
				else if(whereTo == "morepremium")
				{
					_storeTab = "premium";
					currentState = State.InStore;
				}
				break;
				
		// Tab keys switch tabs in place without leaving the store, so inputs are re-enabled at
		// once.
		case State.InStore:
				if(whereTo == "friends")
				{
					currentState = State.InFriends;
				}
				else if(whereTo == "moreenergy")
				{
					ScreenStore script = CurrentScreen.GetComponent<ScreenStore>();
					script.ShowTabEnergy();
					InputManager.EnableInputs();
				}
				else if(whereTo == "moregrind")
				{
					ScreenStore script = CurrentScreen.GetComponent<ScreenStore>();
					script.ShowTabGrind();
					InputManager.EnableInputs();
				}
				else if(whereTo == "morepremium")
				{
					ScreenStore script = CurrentScreen.GetComponent<ScreenStore>();
					script.ShowTabPremium();
					InputManager.EnableInputs();
				}
				break;
				
		// "download" and "reboot" both restart through InReboot. "reset" shows the loading screen
		// and replays room setup, which then continues to InTitle.
		case State.InOptions:
				if(whereTo == "language")
				{
					currentState = State.InLanguage;
				}
				else if(whereTo == "credits")
				{
					currentState = State.InCredits;
				}
				else if(whereTo == "help")
				{
					currentState = State.InHelp;
				}
				else if(whereTo == "download")
				{
					currentState = State.InReboot;
				}
				else if(whereTo == "reboot")
				{
					currentState = State.InReboot;
				}
				else if(whereTo == "reset")
				{
					SetLoadingScreen(true);
					currentState = State.InSetupRoom;
				}
				break;
				
		case State.InReboot:
				currentState = State.InBoot;
				break;
				
		default:
				Debug.LogError("Invalid move forward from " + currentState);
				break;
		}
	}
	
	/// <summary>
	/// Most states go back to a fixed parent. InStore and InFriends return to whatever PopBranch
	/// yields.
	/// </summary>
	public void MoveBackward()
	{
		InputManager.DisableInputs();
		switch(currentState)
		{
		case State.InMainMenu:
				currentState = State.InTitle;
				break;
				
		case State.InOptions:
				// Restores the bars that MoveForward hid when options was entered.
				GetHUD().ShowTopBar();
				GetHUD().ShowBottomBar();
				GetHUD().ShowQuestIcons();
				currentState = State.InMainMenu;
				break;
				
		case State.InLanguage:
				currentState = State.InOptions;
				break;
				
		case State.InCredits:
				currentState = State.InOptions;
				break;
				
		case State.InHelp:
				currentState = State.InOptions;
				break;
				
		case State.InStore:
				currentState = PopBranch();
				break;

		case State.InInventory:
				currentState = State.InMainMenu;
				break;
			
		case State.InClothingStore:
				currentState = State.InMainMenu;
				break;
			
		case State.InFriends:
				currentState = PopBranch();
				break;
				
		case State.InAddFriend:
				currentState = State.InFriends;
				break;
				
		case State.InCollection:
				currentState = State.InMainMenu;
				break;

		case State.InPhotoAlbum:
				currentState = State.InMainMenu;
			break;

		case State.InNewsOfTheDay:
				currentState = State.InMainMenu;
			break;
			
		case State.InQuests:
				currentState = State.InMainMenu;
			break;
				
		case State.InUnlocks:
				currentState = State.InMainMenu;
			break;
				
		default:
				Debug.LogError("Invalid move backward from " + currentState);
				break;
		}
	}
	
	public void DismissTutorial()
	{
		
	}

	/// <summary>
	/// Static, so listeners can subscribe without an instance. It fires from UnloadTutorial, and
	/// from LoadTutorial when the prefab is missing.
	/// </summary>
	public delegate void TutorialDoneDelegate(string tutorial);
	public static TutorialDoneDelegate tutorialDone;
	
	#endregion

    public Vector3 TransformGameCameraPositionToUICameraPosition(Vector3 worldPos)
    {
        //First we project our world position into the screen space using the game camera
        //Which gives us the x,y coordinates of worldpos relative to our screen
        //This is the traditional method of how a projection matrix transforms a world space position into screen space.
        if (_gameCamera != null && _UICamera != null)
        {
            // The z of screenPos is the distance from the game camera, and ScreenToWorldPoint
            // reuses it as depth for the UI camera.
            Vector3 screenPos = _gameCamera.WorldToScreenPoint(worldPos);

            //Now we send our screen position along with our UI camera into this method, which will take our screen space
            //position and transform it into the world position
            //Thus bypassing the need for a collider.
            return _UICamera.GetComponent<Camera>().ScreenToWorldPoint(screenPos);
        }
            
       
        // Returned when either camera is missing.
        return Vector3.zero;
    }
   
	// This is just the reverse order of above
    public Vector3 TransformUICameraPositionToGameCameraPosition(Vector3 uiPos)
    {
        if (_gameCamera != null && _UICamera != null)
        {
            // The parameter is a UI-camera world position; it is converted to screen space first.
            Vector3 screenPos = (_UICamera.GetComponent<Camera>()).WorldToScreenPoint(uiPos);
            return (_gameCamera.ScreenToWorldPoint(screenPos));
        }

        // Returned when either camera is missing.
        return Vector3.zero;
    }
    
	// Takes a position in NGUI world space on the dynamic panel and tranforms it so that it is in game camera space
	// Useful to place an object over an NGUI element
    public Vector3 TransformNGUIWorldToGameWorld(Vector3 position)
    {
		// Neither camera is checked for null here. The screen point is handed to the
		// CameraController with 0 as the plane argument.
		Vector3 screenPos = _UICamera.GetComponent<Camera>().WorldToScreenPoint(position);
        return _gameCamera.GetComponent<CameraController>().GetWorldPositionOnPlane(screenPos, 0f);
    }
	
	/// <summary>
	/// Called with true on backgrounding and false on return. Only the return path changes state.
	/// </summary>
	private void OnApplicationPause(bool pause)
	{
		if(pause)
		{
			DebugLog("we are in background");
		}
		else
		{
			if(!ShowingVideoAd)
			{
				checkForNewContent = true;
				checkForNewsOfTheDay = true;
			}

			// During the boot chain or a critical error the content flag is cleared again, since
			// the chain is already loading; the news flag stays set.
			switch(currentState)
			{
			case State.InBoot:
			case State.InDownloadConfig:
			case State.InDownloadVersions:
			case State.InDownloadAssets:
			case State.InGetState:
			case State.InStartManagers:
			case State.InProcessManagers:
			case State.InFinalizeManagers:
			case State.InSetupRoom:
			case State.InCriticalError:
				checkForNewContent = false;
				break;
			}
			DebugLog("we are in foreground again.");
		}
	}
	
	/// <summary>
	/// The body is empty, so every DebugLog message is discarded.
	/// </summary>
	private void DebugLog(string message)
	{
	}
	
	/// <summary>
	/// Both are assigned in Start from the "Main Camera" and "UI Camera" objects.
	/// </summary>
	private Camera _gameCamera;
	private UICamera _UICamera;

	public Camera GetGameCamera()
	{
		return _gameCamera;
	}
	
	/// <summary>
	/// Looks up the CameraController on every call.
	/// </summary>
	public CameraController GetGameCameraController()
	{
		return _gameCamera.GetComponent<CameraController>();
	}
	
	/// <summary>
	/// Toggles both the panel's GameObject and the panel component. Showing it disables inputs and
	/// picks a localized tip; hiding it re-enables inputs.
	/// </summary>
	public void SetLoadingScreen(bool enabled)
	{
		bool tipsEnabled = false;
		
		RootPanelLoading.gameObject.SetActive (enabled); //This is a very blunt request but for now having any active scripts holds
		RootPanelLoading.enabled = enabled;		// up sending the done date after the game has booted up and this allows us to clear that visual problem

		if (enabled) 
		{
			if (GameSettings.GetInstance() != null)
			{
				string loadingTip = GameSettings.GetInstance().getRandomTip();
				// A tip is shown only when GameSettings returns a non-null, non-empty key;
				// otherwise the Tips label stays hidden.
				if((loadingTip != "")&&(loadingTip != null))
				{
					tipsEnabled = true;
					Tips.text = Localization.Get(loadingTip);
				}
			}
			
			InputManager.DisableInputs();
		}
		else
		{
			InputManager.EnableInputs();
		}
		Tips.gameObject.SetActive (tipsEnabled);
	}

	/// <summary>
	/// Runs as the blacklist popup's callback. It ignores its argument and opens the app's store
	/// page.
	/// </summary>
	private void CheckForUpdate(bool value)
	{
	    Application.OpenURL("https://play.google.com/store/apps/details?id=com.melnovio.hellokittyworldfriends");		// Google link
	}
	
	/// <summary>
	/// Returns the screen created by the most recent LoadScreen, or a destroyed one after
	/// UnloadScreen.
	/// </summary>
	public GameObject GetCurrentScreen()
	{
		return CurrentScreen;
	}
}
