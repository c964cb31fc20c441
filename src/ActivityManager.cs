/*
 * Runs one in-game activity at a time as a singleton manager. Activity definitions come from a
 * bundled text asset and are deserialized into a dictionary keyed by activity ID. Per-activity
 * progress is a dictionary read from GameState and written back after each tap. Startup follows
 * the BaseManager sequence: BeginInitialization requests the asset, the load callback calls
 * ReadyToComplete, and CompleteInitialization checks dependencies and drops saved progress for
 * unknown activities. StartActivity creates or resumes progress and fills action slots through
 * SelectActions, DoAction counts taps down and refills slots, and CompleteCurrentActivity prices
 * level-based rewards for a popup whose callback, OnActivityComplete, spawns them.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class ActivityManager : BaseManager
{
    public delegate void ActivityCompleteDelegate(string activityID);
    /// <summary>
    /// Invoked only in OnActivityComplete, which CompleteCurrentActivity passes as the popup
    /// callback, so completing with showPopup false does not raise it from there.
    /// </summary>
    public static ActivityCompleteDelegate activityCompleteEvent;

    public delegate void ActionCompleteDelegate(string activityID);
    /// <summary>
    /// Invoked from DoAction each time an action's remaining count reaches zero; it carries the
    /// current activity ID, not the action index.
    /// </summary>
    public static ActionCompleteDelegate actionCompleteEvent;

    public delegate void ActivityBeginDelegate(string activityID);
    /// <summary>
    /// Invoked at the end of every successful StartActivity, for new and resumed activities alike.
    /// </summary>
    public static ActivityBeginDelegate activityBeginEvent;
    
    /// <summary>
    /// One tappable spot in an activity, read from the definitions asset. unitsForCompletion is the
    /// number of taps the action needs, activityUnitReward is the number of progress Kibbles it
    /// spawns when finished, and prop is a key passed to Prop.FindPropByKey to play an animation.
    /// </summary>
    public class ActionDef
    {
        public string displayName;
        public Vector3 location = Vector3.zero;
        public int unitsForCompletion;
        public int activityUnitReward;
        public string prop;
    }
    
    public class GiftMarker
    {
        public string currency;
        public int count;
        public int unitsToClaim;
    }

    /// <summary>
    /// One entry of the definitions dictionary. inventoryIcon is both the item whose count sets the
    /// player's level for this activity and a reward item. maxActionsToDisplay caps how many action
    /// slots are filled at once. Entries with dev set are hidden by GetActivityDef.
    /// </summary>
    public class ActivityDef
    {
        public string displayName = string.Empty;
        public string inventoryIcon;
        public string minQuest;
        public string questLock;
        public string popupTexture;
        public ActionDef[] actions;
        public int maxActionsToDisplay;
        public Dictionary<string, int> rewards;
        public GiftMarker[] gifts;
        public bool dev;
    }
    
    /// <summary>
    /// Saved state for one activity. currentActions has one slot per action, holding the taps left,
    /// where 0 means the slot is not shown. actionDisplayIndex is the round-robin cursor that
    /// SelectActions resumes from, and unitsEarned feeds the HUD bar and the gift check.
    /// </summary>
    public class ActivityProgress
    {
        public ActivityProgress(string room, int maxActions)
        {
            roomId = room;
            unitsEarned = 0;
            actionDisplayIndex = 0;
            currentActions = new int[maxActions];
            for (int i = 0; i < currentActions.Length; i++)
            {
                currentActions[i] = 0;
            }
        }
        
        public string roomId;
        public int unitsEarned;
        public int actionDisplayIndex;
        public int[] currentActions;
    }

    /// <summary>
    /// Null until DefinitionsSuccess runs, and IsReady tests it.
    /// </summary>
    private Dictionary<string, ActivityDef> _activities;
    /// <summary>
    /// Taken from GameState by LoadCurrentActivity.
    /// </summary>
    private Dictionary<string, ActivityProgress> _currentActivities;
    /// <summary>
    /// Null or empty when no activity is running; PauseActivity and CompleteCurrentActivity set it
    /// to null.
    /// </summary>
    private string _currentActivityID;

    /// <summary>
    /// Index of the action that last finished. SelectActions will not refill it while it is set, so
    /// a finished spot is not offered again at once; -1 excludes no slot.
    /// </summary>
    private int _lastActionIndex = 0;

    public string CurrentActivityID
    {
        get { return _currentActivityID; }
    }
    
    private static ActivityManager _instance;
    
    /// <summary>
    /// Returns null until the first Awake runs.
    /// </summary>
    public static ActivityManager GetInstance()
    {
        return _instance;
    }
    
    protected ActivityManager() {}

    protected void Awake()
    {
        // A duplicate instance destroys its own GameObject and stops there, so _instance keeps
        // the live manager and only it subscribes to the game-state event.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
    
        _instance = this;
        GameState.gameStateUpdatedEvent += OnGameStateUpdated;
    }

    /// <summary>
    /// The load is asynchronous. DefinitionsSuccess or DefinitionsFailure later calls
    /// ReadyToComplete, and CompleteInitialization expects one of them to have run first.
    /// </summary>
    public override void BeginInitialization()
    {
        base.BeginInitialization();
        BundleManager.GetInstance().RequestAsync("economy", "Activities", typeof(TextAsset), DefinitionsSuccess, DefinitionsFailure, false, false);
    }

    /// <summary>
    /// Each listed manager must already be COMPLETE; otherwise an error is logged and the editor
    /// pauses.
    /// </summary>
    public override void CompleteInitialization()
    {
        ValidateDependency(GameState.GetInstance());
        ValidateDependency(RoomManager.GetInstance());
        ValidateDependency(GameSettings.GetInstance());
        ValidateDependency(EnergyManager.GetInstance());
        ValidateDependency(InventoryManager.GetInstance());

        // Runs here because the definitions have loaded by now, so saved progress can be checked
        // against them.
        PruneMismatchedActivities();

        base.CompleteInitialization();
    }
    
    /// <summary>
    /// Stays false after a failed load, because _activities is then never set.
    /// </summary>
    public static bool IsReady()
    {
        return _instance != null && _instance._activities != null;
    }

	private void Start () 
    {
        _activities = null;
	}

    private void OnDestroy()
    {
        GameState.gameStateUpdatedEvent -= OnGameStateUpdated;
    }

    // Avoid corner cases if iteminfo changes.
    // Do not want to lose user activity-based inventory, but if definition is changed at least it won't crash on the user.
    private void PruneMismatchedActivities()
    {
        Dictionary<string, ActivityProgress> activityProgress = GameState.GetInstance().activityProgress;
        if (_activities != null && activityProgress != null)
        {
            // Keys are copied to an array first because removing from a dictionary while
            // enumerating its Keys would throw. For example, saved keys A and B with only A
            // defined leaves only A.
            string[] keys = activityProgress.Keys.ToArray();
            
            for (int i = 0; i < keys.Length; i++)
            {
                if (!_activities.ContainsKey(keys[i]))
                {
                    activityProgress.Remove(keys[i]);
                }
            }
        }
    }

    private void DefinitionsFailure(int id, string bundle, string file, string error)
    {
        Debug.LogError("ActivityManager: CRITICAL: unable to load definitions with error " + error);
        // Still advances to PENDING_COMPLETE so startup is not held up; _activities stays null, so
        // StartActivity returns false.
        ReadyToComplete();
    }

    private void DefinitionsSuccess(int id, string bundle, string file, Object asset)
    {
        TextAsset definitions = (TextAsset)asset;
        _activities = ResourceManager.DeserializeFromBuffer<Dictionary<string, ActivityDef>>(definitions.text);

        // Saved progress and the current ID are read before readiness is signaled.
        LoadCurrentActivity();
        ReadyToComplete();
    }

    private void LoadCurrentActivity()
    {
        _currentActivities = GameState.GetInstance().activityProgress;
        _currentActivityID = GameState.GetInstance().currentActivity;
    }

    public void OnGameStateUpdated()
    {
        // Game-state reloads before initialization completes are ignored. LoadCurrentActivity
        // already ran in DefinitionsSuccess.
        if (IsComplete())
        {
            LoadCurrentActivity();
        }
    }

    /// <summary>
    /// Makes activityID the current activity and returns true. It returns false when definitions
    /// are not loaded or the ID is unknown. A new activity gets fresh progress in the current room,
    /// with one slot per action; a resumed one keeps its slots, which ShowCurrentActions redraws.
    /// In both cases SelectActions then fills free slots, the HUD bar is set, activity music plays
    /// and activityBeginEvent fires.
    /// </summary>
    public bool StartActivity(string activityID)
    {
        if (_activities != null)
        {
            if (!_activities.ContainsKey(activityID)) 
            {
                Debug.LogWarning("Trying to start an activity that does not exist: " + activityID);
                return false;
            }

            if (!_currentActivities.ContainsKey(activityID))
            {
                string room = RoomManager.GetInstance().CurrentRoom;
                _currentActivities.Add(activityID, new ActivityProgress(room, _activities[activityID].actions.Length));
            }
            else
            {
                _currentActivityID = activityID;

                if (ActivityButtonController.GetInstance() != null)
                {
                    ActivityButtonController.GetInstance().RemoveAllActivityButtons();
                }

                ShowCurrentActions();
            }

            _currentActivityID = activityID;
            GameState.GetInstance().currentActivity = _currentActivityID;

            if (ActivityButtonController.GetInstance() != null)
            {
                ActivityButtonController.GetInstance().RemoveAllActivityButtons();
            }

            // Clears the exclusion so any slot can be filled on start.
            _lastActionIndex = -1;

            // Passing the display maximum asks SelectActions to fill every free slot up to the
            // cap.
            SelectActions(_activities[_currentActivityID].maxActionsToDisplay);

            ScreenHUD screenHUD = UIController.GetInstance().GetHUD();
            if (screenHUD != null)
            {
                ActivityDef activityDef = _activities[_currentActivityID];
                // The target depends on the player's level in the activity's item, not on the
                // definition.
                int activityUnits = GetActivityUnitsForCompletion(activityDef.inventoryIcon);
                screenHUD.ShowActivityProgress(_currentActivityID, activityDef);
                screenHUD.SetActivityProgress(Localization.Get(activityDef.displayName), _currentActivities[_currentActivityID].unitsEarned, activityUnits);
            }
            
            SoundManager.PlayMusic(SoundManager.Music.ACTIVITY);
            
            if (activityBeginEvent != null)
            {
                activityBeginEvent.Invoke(_currentActivityID);
            }
            
            return true;
        }

        return false;
    }

    /// <summary>
    /// Also true for paused activities, since pausing keeps their progress; false before progress
    /// is loaded.
    /// </summary>
    public bool IsActivityStarted(string activityID)
    {
        bool started = false;

        if (_currentActivities != null)
        {
            started = _currentActivities.ContainsKey(activityID);
        }

        return started;
    }

    // Create new actions until all possible slots are full.
    private void SelectActions(int amountToAdd)
    {
        if (string.IsNullOrEmpty(_currentActivityID))
            return;

        if (_activities == null)
            return;

        ActivityProgress progress = _currentActivities[_currentActivityID];
        ActivityDef activity = _activities[_currentActivityID];
        int availableActivityNumber = activity.actions.Length;
        // Counts the shown slots, adds amountToAdd capped at maxActionsToDisplay, then walks the
        // round-robin cursor for at most actions.Length steps, filling empty slots other than
        // _lastActionIndex.
        int currentActionsDisplayed = 0;
        int currentActionsDisplayMax = 0;

        for (int i = 0; i < progress.currentActions.Length; i++)
        {
            if (progress.currentActions[i] > 0)
            {
                currentActionsDisplayed += 1;
            }
        }

        currentActionsDisplayMax = currentActionsDisplayed + amountToAdd;

        if (currentActionsDisplayMax > activity.maxActionsToDisplay)
            currentActionsDisplayMax = activity.maxActionsToDisplay;

        // Example: 4 actions, a cap of 2, slots [0,3,0,0], cursor 1, amountToAdd 1. The target is
        // 2. Index 1 is taken and skipped, index 2 gets its unitsForCompletion and a button, and
        // the cursor is left at 3. The step bound ends the loop after one full pass even if no
        // slot can be filled.
        while ((currentActionsDisplayed < currentActionsDisplayMax) && (availableActivityNumber > 0))
        {
            int listIndex = progress.actionDisplayIndex;

            if ((progress.currentActions[listIndex] == 0) && (listIndex != _lastActionIndex))
            {
                currentActionsDisplayed += 1;
                progress.currentActions[listIndex] = activity.actions[listIndex].unitsForCompletion;
                ActionButtonController.GetInstance().DisplayActionButton(activity.actions[listIndex].location, listIndex);
            }

            // The cursor moves on even when nothing was filled, so the next call continues past
            // this index.
            progress.actionDisplayIndex++;
            
            // Back to the beginning of the list
            if (progress.actionDisplayIndex >= activity.actions.Length)
            {
                progress.actionDisplayIndex = 0;
            }

            availableActivityNumber--;
        }
    }

    /// <summary>
    /// Redraws buttons for slots with taps left and does not change progress.
    /// </summary>
    public void ShowCurrentActions()
    {
        if (!string.IsNullOrEmpty(_currentActivityID))
        {
            ActivityProgress progress = _currentActivities[_currentActivityID];
            ActivityDef activity = _activities[_currentActivityID];

            for (int i = 0; i < progress.currentActions.Length; i++)
            {
                // Handle if actions change
                if (i < activity.actions.Length)
                {
                    if (progress.currentActions[i] > 0)
                    {
                        ActionButtonController.GetInstance().DisplayActionButton(activity.actions[i].location, i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles one tap on the current activity's action at actionIndex and returns true when that
    /// tap finishes it. Each tap costs one energy and spawns one Kibble of the activity item plus a
    /// random reward for the player's level. The slot count then drops by one. At zero the action
    /// spawns its progress Kibbles, animates its prop, fires actionCompleteEvent and refills one
    /// slot. A current activity must be set.
    /// </summary>
    public bool DoAction(int actionIndex)
    {
        bool complete = false;

        EnergyManager.GetInstance().ConsumeEnergy(1);

        ActivityProgress progress = _currentActivities[_currentActivityID];
        ActivityDef activity = _activities[_currentActivityID];

        Vector3 actionPosition = _activities[_currentActivityID].actions[actionIndex].location;
        SpawnKibble(actionPosition, activity.inventoryIcon, 1.5f, 1);

        int attributePoints = InventoryManager.GetInstance().GetItemCount(activity.inventoryIcon);
        int level = GameSettings.GetInstance().GetLevelForAttribute(attributePoints);

        // Extra section for tapping on an action.
        // Fetch the grinding resource amount and give a few instances to the player.
        Actions.TapReward reward = Actions.GetActionReward(level);
        if (reward != null && !string.IsNullOrEmpty(reward.rewardID))
        {
            // The integer Random.Range excludes its upper bound, so +1 lets rewardMax be rolled;
            // min 1 and max 3 yields 1, 2 or 3.
            int actualReward = Random.Range(reward.rewardMin, reward.rewardMax + 1);
            if (actualReward > 0)
            {
                SpawnKibble(actionPosition, reward.rewardID, 1.5f, actualReward);
            }
        }

        progress.currentActions[actionIndex] = progress.currentActions[actionIndex] - 1;

        if (progress.currentActions[actionIndex] == 0)
        {
            // Set before SelectActions(1) below so that the refill picks a different slot from the
            // one just finished.
            _lastActionIndex = actionIndex;
            complete = true;

            for(int i = 0; i < _activities[_currentActivityID].actions[actionIndex].activityUnitReward; i++)
            {
                // One progress Kibble per unit of activityUnitReward; unitsEarned is not changed
                // in this method.
                SpawnKibble(actionPosition, "progress", 1.5f, 1);
            }

            string prop = _activities[_currentActivityID].actions[actionIndex].prop;
            if (!string.IsNullOrEmpty(prop))
            {
                Prop sceneProp = Prop.FindPropByKey(prop);
                if (sceneProp != null)
                {
                    sceneProp.TriggerAnimation();
                }
            }

            if (actionCompleteEvent != null)
            {
                actionCompleteEvent.Invoke(_currentActivityID);
            }

            SelectActions(1);
        }

        // The progress dictionary is stored on GameState after every tap, finished or not.
        GameState.GetInstance().activityProgress = _currentActivities;

        return complete;
    }

    public ActivityDef GetActivityDef(string activityID)
    {
        // The ?. turns the dev test into a nullable bool, so comparing with true also makes
        // unloaded definitions return null.
        return _activities?[activityID].dev == true ? null : _activities?[activityID];
    }

    public int GetUnitsCompleted(string activityID)
    {
        // 0 for unstarted activities or when progress is not loaded.
        int unitsEarned = 0;

        if (_currentActivities != null && _currentActivities.ContainsKey(activityID) && _currentActivities[activityID] != null)
        {
            unitsEarned = _currentActivities[activityID].unitsEarned;
        }

        return unitsEarned;
    }

    /// <summary>
    /// Every failure case logs and returns null: no definitions, no current ID, no matching entry,
    /// or an index outside the action list.
    /// </summary>
    public ActionDef GetActionDef(int index)
    {
        ActionDef def = null;

        if (_activities != null)
        {
            if (_currentActivityID != null)
            {
                ActivityDef activityDef;
                bool success = _activities.TryGetValue(_currentActivityID, out activityDef);
                if (success)
                {
                    if (index < 0 || index >= activityDef.actions.Length)
                    {
                        Debug.LogError("ActivityManager::GetActionDef: Trying to access out of bound index " + index + " in activity (will return index 0)");
                        return null;
                    }
                    def = activityDef.actions[index];
                }
                else
                {
                    Debug.LogError("ActivityManager::GetActionDef: Unable to retrieve activity");
                    return null;
                }
            }
            else
            {
                Debug.LogError("ActivityManager::GetActionDef: current activity is null");
                return null;
            }
        }
        else
        {
            Debug.LogError("ActivityManager::GetActionDef: activities are null");
            return null;
        }

        return def;
    }

    /// <summary>
    /// Returns 0 for an index outside the slots; a current activity must be set.
    /// </summary>
    public int GetActionRemaining(int actionIndex)
    {
        int remaining = 0;

        ActivityProgress progress = _currentActivities[_currentActivityID];
        if (actionIndex >= 0 && actionIndex < progress.currentActions.Length)
        {
            remaining = progress.currentActions[actionIndex];
        }

        return remaining;
    }

    /// <summary>
    /// Ends the current activity. When it has progress, rewards and gifts are priced from
    /// GameSettings tables by the player's level, the popup may be opened, and the progress entry
    /// is removed so a later StartActivity begins fresh. In every case the current ID is cleared on
    /// GameState, action buttons are removed and the HUD bar is hidden.
    /// </summary>
    public void CompleteCurrentActivity(bool showPopup)
    {
        if (_currentActivityID != null && _currentActivities.ContainsKey(_currentActivityID))
        {
            ActivityDef activity = _activities[_currentActivityID];
            ActivityProgress progress = _currentActivities[_currentActivityID];

            // OnActivityComplete always spawns the rewards, but spawns the gifts only when
            // unitsEarned reached the completion target.
            Dictionary<string, int> rewards = new Dictionary<string, int>();
            Dictionary<string, int> gifts = new Dictionary<string, int>();

            int attributePoints = InventoryManager.GetInstance().GetItemCount(activity.inventoryIcon);
            int level = GameSettings.GetInstance().GetLevelForAttribute(attributePoints);

            int[] currencies = GameSettings.GetInstance().activityEndCurrency;
            // Level is clamped to 1..Length and then indexed at level-1, so a level past the
            // table takes its last entry. The same pattern repeats for every table below.
            int clampedLevel = Mathf.Clamp(level, 1, currencies.Length);
            // Example: with a 5-entry table, level 7 clamps to 5 and reads index 4, and level 0
            // clamps to 1 and reads index 0.
            int amount = currencies[clampedLevel - 1];
            rewards.Add("Inv_GrindCurrency", amount);

            int[] attributes = GameSettings.GetInstance().activityEndAttribute;
            clampedLevel = Mathf.Clamp(level, 1, attributes.Length);
            amount = attributes[clampedLevel - 1];
            rewards.Add(activity.inventoryIcon, amount);

            // What we pass back as user rewards  
            int[] completeCurrencies = GameSettings.GetInstance().activityCompleteCurrency;
            clampedLevel = Mathf.Clamp(level, 1, completeCurrencies.Length);
            amount = completeCurrencies[clampedLevel - 1];
            gifts.Add("Inv_GrindCurrency", amount);

            int[] completeAttributes = GameSettings.GetInstance().activityCompleteAttribute;
            clampedLevel = Mathf.Clamp(level, 1, completeAttributes.Length);
            amount = completeAttributes[clampedLevel - 1];
            gifts.Add(activity.inventoryIcon, amount);

            // Activity completed 
            amount = GameSettings.GetInstance().activityCompleteEnergy;
            gifts.Add("Inv_Energy", amount);
  
            // ---------------- Flurry 
            FlurryListener.onActivityComplete(_currentActivityID);

            // Without the popup nothing is spawned and activityCompleteEvent is not raised from
            // here, but the progress below is still removed.
            if (showPopup)
            {
                UIController.GetInstance().LoadActivityComplete(
                    rewards,
                    gifts,
                    progress.unitsEarned,
                    _currentActivityID,
                    OnActivityComplete
                );
            }

            // unitsEarned went to the popup as an int value, so the callback does not need this
            // entry.
            _currentActivities.Remove(_currentActivityID);
        }
        
        _currentActivityID = null; 
        GameState.GetInstance().currentActivity = _currentActivityID;

        ActionButtonController.GetInstance().RemoveAllActionButtons();

        ScreenHUD screenHUD = UIController.GetInstance().GetHUD();
        if (screenHUD != null)
        {
            screenHUD.HideActivityProgress(false);
        }
    }

    /// <summary>
    /// Spawns each reward, and each gift if earned, as a Kibble at the game-camera point mapped
    /// from the UI camera's origin. It then raises activityCompleteEvent and switches back to room
    /// music. activityID must be a defined activity.
    /// </summary>
    public void OnActivityComplete(Dictionary<string, int> rewards, Dictionary<string, int> gifts, int unitsEarned, string activityID)
    {
        Vector3 topPosition = UIController.GetInstance().TransformUICameraPositionToGameCameraPosition(Vector3.zero);
        topPosition.z = 0;

        // Spawn the rewards directly to the inventory. No other player click involved. 
        if (rewards != null && rewards.Count > 0)
        {
            string[] rewardKeys = rewards.Keys.ToArray();
            
            for (int i = 0; i < rewardKeys.Length; i++)
            {
                SpawnKibble(topPosition, rewardKeys[i], 2f, rewards[rewardKeys[i]]);
            }
        }

        //spawn the gifts to the user itself.
        if (gifts != null)
        {
            ActivityDef activity = _activities[activityID];
            
            // Example: with a target of 10 and 8 units earned, only the rewards are spawned.
            if (unitsEarned >= GetActivityUnitsForCompletion(activity.inventoryIcon))
            {
                string[] providedGifts = gifts.Keys.ToArray();
            
                for (int i = 0; i < providedGifts.Length; i++)
                {
                    SpawnKibble(topPosition, providedGifts[i], 2f, gifts[providedGifts[i]]);
                }
            }
        }

        if (activityCompleteEvent != null)
        {
            activityCompleteEvent.Invoke(activityID);
        }

        RoomManager.GetInstance().PlayRoomMusic();
    }

    /// <summary>
    /// Does nothing when no activity is running. The HUD is refreshed only while the total is
    /// within the target, so an overshoot such as 12 of 10 leaves the bar at its last value.
    /// Completion is not triggered here.
    /// </summary>
    public void AddProgressUnits(int unitsToAdd)
    {
        if (_currentActivityID != null)
        {
            ActivityProgress progress = _currentActivities[_currentActivityID];
            ActivityDef activity = _activities[_currentActivityID];

            progress.unitsEarned += unitsToAdd;

            int activityUnits = GetActivityUnitsForCompletion(activity.inventoryIcon);
            if (progress.unitsEarned <= activityUnits)
            {
                ScreenHUD screenHUD = UIController.GetInstance().GetHUD();
                if (screenHUD != null)
                {
                    screenHUD.SetActivityProgress(Localization.Get(activity.displayName), progress.unitsEarned, activityUnits);
                }
            }
        }
    }

    /// <summary>
    /// Acts only when activityID is the current one. Progress stays in the dictionary and
    /// GameState.currentActivity is left as it was, so StartActivity can resume it later.
    /// </summary>
    private void PauseActivity(string activityID)
    {
        if (activityID == _currentActivityID)
        {
            if (ActionButtonController.GetInstance() != null)
            {
                ActionButtonController.GetInstance().RemoveAllActionButtons();
            }
            _currentActivityID = null;
        }
    }

    public void PauseActivity()
    {
        PauseActivity(_currentActivityID);
    }

    /// <summary>
    /// Leaves an empty icon and white when the activity is unloaded, marked dev, or has no
    /// inventoryIcon.
    /// </summary>
    public void GetVisuals(string activity, out string icon, out Color color)
    {
        icon = string.Empty;
        color = Color.white;

        ActivityDef activityDef = GetActivityDef(activity);
        if (activityDef == null)
        {
            return;
        }

        if (activityDef.inventoryIcon == null)
        {
            return;
        }

        icon = InventoryManager.GetInstance().GetUISprite(activityDef.inventoryIcon);
        color = InventoryManager.GetInstance().GetColor(activityDef.inventoryIcon);
    }

    /// <summary>
    /// Every item this class spawns goes through a pooled Kibble triggered with the item ID and
    /// count.
    /// </summary>
    private void SpawnKibble(Vector3 position, string id, float scale, int amount)
    {
        GameObject kibbleObject = ObjectPool.GetInstance().GetObjectForType("Kibble", false);
        Kibble kibble = kibbleObject.GetComponent<Kibble>();
        kibble.Trigger(position, id, scale, amount);
    }

    /// <summary>
    /// Maps the player's count of the item to a level, then reads activityUnitsToComplete with the
    /// same clamp as the reward tables; level 3 with a 5-entry table reads index 2.
    /// </summary>
    public int GetActivityUnitsForCompletion(string attribute)
    {
        int points = InventoryManager.GetInstance().GetItemCount(attribute);
        int level = GameSettings.GetInstance().GetLevelForAttribute(points);

        int[] units = GameSettings.GetInstance().activityUnitsToComplete;
        level = Mathf.Clamp(level, 1, units.Length);

        return units[level - 1];
    }
}
