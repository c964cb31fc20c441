/*
 * Tracks quest progress for the game: quest definitions load from an asset bundle, and each
 * quest's progress lives in GameState.questProgress as a status string, a current step index and a
 * per-task count array. Initialization has two phases. BeginInitialization requests the
 * definitions. CompleteInitialization then works out which quests are available, drops saved
 * progress for undefined quests, rebuilds cached state for in-progress quests and subscribes to
 * game events. Event handlers raise counts and call UpdateProgress, which loops AdvanceStep while
 * AreAllTasksComplete holds. AdvanceStep ends in SetStatus, which re-runs FindAllAvailableQuests
 * and can start further quests, so these calls nest. The _state cache of accumulated overrides
 * serves the query methods near the end.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class QuestManager : BaseManager
{
    /// <summary>
    /// Listeners receive the quest ID, the new status string and the quest's currentStep at the
    /// moment the status was set.
    /// </summary>
    public delegate void QuestStatusChangeDelegate(string questID, string newStatus, int curStep);
    /// <summary>
    /// Static hook invoked at the end of SetStatus. It stays null while nobody listens, which
    /// SetStatus checks before invoking it.
    /// </summary>
    public static QuestStatusChangeDelegate questStatusChangeEvent = null;
    
    #region Singleton
    private static QuestManager _instance;
    /// <summary>
    /// Returns null until some QuestManager has run Awake.
    /// </summary>
    public static QuestManager GetInstance()
    {
        return _instance;
    }

    protected QuestManager()
    {
    }

    /// <summary>
    /// A second QuestManager destroys its whole GameObject, so the first instance to wake keeps the
    /// singleton slot.
    /// </summary>
    protected void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            _instance = this;
        }
    }

    void Start()
    {
    }
    #endregion
    
    #region Initialization
    /// <summary>
    /// Definitions keyed by quest ID. This stays null until DefinitionsSuccess runs. Most lookups
    /// index it directly, so an unknown ID throws KeyNotFoundException, while GetQuest and GetIcon
    /// check first.
    /// </summary>
    Dictionary<string, Quest> _quests;
    /// <summary>
    /// IDs of quests whose prerequisites passed or that are in progress. FindAllAvailableQuests
    /// clears and refills this same list, and entries follow the key order of _quests.
    /// </summary>
    List<string> _availableQuests;
    /// <summary>
    /// Per-quest overrides produced by BuildState. SetStatus removes a quest's entry when the quest
    /// completes.
    /// </summary>
    Dictionary<string, QuestState> _state;
    /// <summary>
    /// Holds the net effect of replaying a quest's state-type steps from step 0 through its current
    /// step. The lists start empty and log starts null.
    /// </summary>
    class QuestState
    {
        public List<Quest.QuestActivity> activities;
        public List<Quest.QuestCharacter> characters;
        public string log;
        public List<string> lockedDoors;
        public List<string> HUD;

        public QuestState()
        {
            activities = new List<Quest.QuestActivity>();
            characters = new List<Quest.QuestCharacter>();
            lockedDoors = new List<string>();
            HUD = new List<string>();
        }
    }

	/// <summary>
	/// The collections are created before the asynchronous request, so they exist whether the load
	/// succeeds or fails.
	/// </summary>
	public override void BeginInitialization ()
    {
        _availableQuests = new List<string>();
        _state = new Dictionary<string, QuestState>();

        base.BeginInitialization ();
		BundleManager.GetInstance ().RequestAsync("economy", "Quests", typeof(TextAsset), new BundleManager.RequestSuccess (DefinitionsSuccess), new BundleManager.RequestFailure (DefinitionsFailure));
	}

	/// <summary>
	/// A failed load still reports readiness and leaves _quests null. FindAllAvailableQuests and
	/// PruneMismatchedQuests then do nothing.
	/// </summary>
	private void DefinitionsFailure(int id, string bundle, string file, string error)
	{
		Debug.LogError ("QuestManager: CRITICAL: unable to load definitions with error " + error);
		ReadyToComplete ();
	}

	private void DefinitionsSuccess(int id, string bundle, string file, Object asset)
	{
		// The asset is cast to TextAsset, matching the type requested in BeginInitialization.
		TextAsset textAsset = (TextAsset)asset;
		
		// Replaces _quests wholesale with the dictionary parsed from the asset text.
		_quests = ResourceManager.DeserializeFromBuffer<Dictionary<string, Quest>>(textAsset.text);

		ReadyToComplete ();
	}
	
	public override void CompleteInitialization ()
    {
        ValidateDependency(GameState.GetInstance());
        ValidateDependency(RoomManager.GetInstance());
        ValidateDependency(GameSettings.GetInstance());
        ValidateDependency(ActivityManager.GetInstance());
        ValidateDependency(InventoryManager.GetInstance());

		// Availability runs first and may already begin notStarted quests whose prerequisites
		// pass. Pruning then removes saved progress whose quest IDs no longer have definitions.
		FindAllAvailableQuests();
        PruneMismatchedQuests();

        // load all current quest states
        Dictionary<string, Quest.QuestProgress> progress = GameState.GetInstance().questProgress;
		// Keys are copied with ToArray because UpdateProgress can start quests through SetStatus,
		// which adds entries to questProgress. Adding entries while enumerating the dictionary
		// would throw.
		string[] quests = progress.Keys.ToArray();
		for( int i = 0 ; i < quests.Length ; ++ i )
		{
			if( progress[quests[i]].status == "inProgress" )
			{
                // The cache is rebuilt for the saved step before UpdateProgress can advance the
                // quest, so the activity, door and HUD overrides match the loaded save.
                BuildState(quests[i]);
                UpdateProgress(quests[i]);
			}
		}

        // subscriptions
        ActivityManager.activityCompleteEvent += new ActivityManager.ActivityCompleteDelegate(OnActivityComplete);
        // These handlers are attached only after the saved quests are restored above, and
        // OnDestroy detaches all of them again.
        ActivityManager.actionCompleteEvent += new ActivityManager.ActionCompleteDelegate(OnActionComplete);
        InventoryManager.inventoryChangedEvent += new InventoryManager.InventoryChangedDelegate(OnInventoryChanged);
        RoomManager.roomChangedEvent += new RoomManager.RoomChangedDelegate(OnRoomChanged);
        DialogueBubble.dialogueTappedEvent += new DialogueBubble.DialogueTappedDelegate(OnDialogueTapped);
        PhotoPop.photoAwardedEvent += new PhotoPop.PhotoAwardedDelegate(OnPhotoAwarded);
        Mail.mailReadEvent += new Mail.MailReadDelegate(OnMailRead);
        Kibble.kibbleCollectedEvent += new Kibble.KibbleCollectedDelegate(OnKibbleCollected);
        UIController.tutorialDone += new UIController.TutorialDoneDelegate(OnTutorialDone);

        base.CompleteInitialization ();
	}

    /// <summary>
    /// Removal works with fresh delegate instances because delegate equality compares the target
    /// and the method. This removes the handlers CompleteInitialization added.
    /// </summary>
    void OnDestroy()
    {
        ActivityManager.activityCompleteEvent -= new ActivityManager.ActivityCompleteDelegate(OnActivityComplete);
        ActivityManager.actionCompleteEvent -= new ActivityManager.ActionCompleteDelegate(OnActionComplete);
        InventoryManager.inventoryChangedEvent -= new InventoryManager.InventoryChangedDelegate(OnInventoryChanged);
        RoomManager.roomChangedEvent -= new RoomManager.RoomChangedDelegate(OnRoomChanged);
        DialogueBubble.dialogueTappedEvent -= new DialogueBubble.DialogueTappedDelegate(OnDialogueTapped);
        PhotoPop.photoAwardedEvent -= new PhotoPop.PhotoAwardedDelegate(OnPhotoAwarded);
        Mail.mailReadEvent -= new Mail.MailReadDelegate(OnMailRead);
        Kibble.kibbleCollectedEvent -= new Kibble.KibbleCollectedDelegate(OnKibbleCollected);
        UIController.tutorialDone -= new UIController.TutorialDoneDelegate(OnTutorialDone);
    }

    /// <summary>
    /// Rebuilds the quest's cache by replaying steps 0 through currentStep in order, so later steps
    /// override earlier ones. For example, if step 0 adds activity X for room A and step 2 has an
    /// empty activity for room A, at step 2 room A has no override. A quest with no progress entry,
    /// or a complete one, returns early and leaves _state untouched.
    /// </summary>
    private void BuildState(string questId)
    {
        QuestState newState = new QuestState();

        // The HUD is fetched once. When it is null, hudState steps are skipped, so the HUD list
        // stays empty for this rebuild.
        ScreenHUD hud = UIController.GetInstance().GetHUD();

        // find current step
        int currentStep = 0;
        if (GameState.GetInstance().questProgress.ContainsKey(questId))
        {
            Quest.QuestProgress questProgress = GameState.GetInstance().questProgress[questId];
            if (questProgress.status == "complete") 
            { 
                return;
            }
            currentStep = questProgress.currentStep;
        }
        else
        {
            return;
        }

        Quest questDef = _quests[questId];
        // The inclusive bound applies the current step too. A currentStep of -1 replays nothing.
        for (int i = 0; i < questDef.steps.Length && i <= currentStep; ++i)
        {
            // build the step types that override existing states
            if (questDef.steps[i].type == "activityState")
            {
                if (questDef.steps[i].activities != null)
                {
                    for (int j = 0; j < questDef.steps[i].activities.Length; ++j)
                    {
                        // An empty activity name is a clear command. It removes every earlier
                        // override for that room instead of adding one.
                        if (string.IsNullOrEmpty(questDef.steps[i].activities[j].activity))
                        {
                            newState.activities.RemoveAll(a => a.room == questDef.steps[i].activities[j].room);
                        }
                        else
                        {
                            // Adds without checking for an existing entry for the room.
                            // ActivityOverride later takes only the first match per quest.
                            newState.activities.Add(questDef.steps[i].activities[j]);
                        }
                    }
                }
            }
            else if (questDef.steps[i].type == "characterState")
            {
                if (questDef.steps[i].characters != null)
                {
                    for (int j = 0; j < questDef.steps[i].characters.Length; ++j)
                    {
                        // Character overrides only accumulate. No step type removes them here.
                        newState.characters.Add(questDef.steps[i].characters[j]);
                    }
                }
            }
            else if (questDef.steps[i].type == "logState")
            {
                // The log keeps the last non-empty value among the replayed logState steps.
                if (!string.IsNullOrEmpty(questDef.steps[i].value))
                {
                    newState.log = questDef.steps[i].value;
                }
            }
            else if (questDef.steps[i].type == "lockDoorState")
            {
                if (!string.IsNullOrEmpty(questDef.steps[i].value))
                {
                    // An intMod of 1 locks the door. Any other value unlocks it by removing every
                    // copy of that value.
                    if (questDef.steps[i].intMod == 1)
                    {
                        newState.lockedDoors.Add(questDef.steps[i].value);
                    }
                    else
                    {
                        newState.lockedDoors.RemoveAll(s => questDef.steps[i].value == s);
                    }
                }
            }
            else if (questDef.steps[i].type == "hudState" && hud != null)
            {
                // An intMod of 0 adds the element to the hidden list that CanShowHudElement
                // checks. Any other value removes it again.
                if (questDef.steps[i].intMod == 0)
                {
                    newState.HUD.Add(questDef.steps[i].value);
                }
                else
                {
                    newState.HUD.RemoveAll(s => questDef.steps[i].value == s);                    
                }
            }
        }

        // cache the new state
        if (_state.ContainsKey(questId))
        {
            // The cache is replaced as a whole, never merged with the previous state.
            _state[questId] = newState;
        }
        else
        {
            _state.Add(questId, newState);
        }

        if (hud != null)
        {
            // Refreshes the quest's HUD icon after every rebuild that reaches this point.
            hud.SetQuestIcon(questId);
        }
    }
#endregion

#region Update
    /// <summary>
    /// Rebuilds _availableQuests from scratch. Complete and dev quests are skipped, and
    /// prerequisites are ANDed. In-progress quests count as available whatever their prerequisites
    /// say. The first notStarted quest that qualifies is begun. BeginQuest reaches SetStatus, which
    /// calls this method again, so quests start one per nested call until none qualifies.
    /// </summary>
    public void FindAllAvailableQuests()
    {
        _availableQuests.Clear();

        if (_quests != null)
        {
            string[] quests = _quests.Keys.ToArray();
            
            for( int i = 0 ; i < quests.Length ; ++ i )
            {
                // A quest with no progress entry reports "notStarted".
                string status = GetStatus(quests[i]);
                if( status == "complete" )
                {
                    continue;
                }

                bool isMet = true;
                Quest quest = _quests[quests[i]];

                if (quest.dev)
                {
                    continue;
                }

                if( quest.prereqs != null )
                {
                    for( int j = 0 ; j < quest.prereqs.Length ; ++j )
                    {
                        // Once one prerequisite fails, the && short-circuits and the rest are not
                        // evaluated.
                        isMet = isMet && IsRequirementMet(quest.prereqs[j]);
                    }
                }

                if( status == "inProgress" )
                {
                    isMet = true;
                }

                if( isMet )
                {
                    _availableQuests.Add(quests[i]);
                    
                    // Only the exact status "notStarted" starts a quest. Any other non-complete
                    // saved status is listed without being begun.
                    if( status == "notStarted" )
                    {
                       // BeginQuest goes back through SetStatus into this method, which rebuilds
                       // the whole list, so this scan stops here.
                       BeginQuest(quests[i]);
                       return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Moves the quest to its next step. Running past the last step, or having no steps, completes
    /// the quest. Otherwise the step's counters are reset and its entry action runs. BeginQuest
    /// stores currentStep -1, so its first call lands on step 0.
    /// </summary>
    private void AdvanceStep(string questID)
    {
        Quest quest = _quests[questID];
        Quest.QuestProgress progress = GameState.GetInstance().questProgress[questID];

        // progress is the object held in questProgress, so this increment changes the saved state
        // directly.
        progress.currentStep++;

        if( quest.steps == null || quest.steps.Length <= progress.currentStep )
        {
            SetStatus(questID, "complete");
        }
        else
        {
            Quest.QuestStep step = quest.steps[progress.currentStep];
            // A task step gets one counter per task. A task step with a null or empty tasks array
            // keeps the count array the previous step left.
            if (step.type == "task")
            {
                if (step.tasks != null && step.tasks.Length > 0)
                {
                    progress.count = new int[step.tasks.Length];
                }
            }
            else
            {
                // Every non-task step gets a single counter. TriggerStep raises count[0], and
                // AreAllTasksComplete treats a value above 0 as done.
                progress.count = new int[1];
            }

            switch (step.type)
            {
                // GiveRewards reads the step just entered. This case does not call TriggerStep, so
                // count[0] stays 0 until a handler such as OnPhotoAwarded, OnMailRead or
                // OnDialogueTapped triggers the quest.
                case "reward":
                    GiveRewards(questID);
                    break;
                case "activityState":
                case "characterState":
                case "logState":
                case "lockDoorState":
                case "hudState":
                    // build cache
                    BuildState(questID);
                    TriggerStep(questID);
                	break;
                case "activityTrigger":
                    // autoStop ends the running activity and autoStart starts the activity named
                    // by value. Either way the step completes immediately.
                    if (step.strMod == "autoStop")
                    {
                        ActivityManager.GetInstance().CompleteCurrentActivity(false);
                    }
                    else if (step.strMod == "autoStart")
                    {
                        ActivityManager.GetInstance().StartActivity(step.value);
                    }
                    TriggerStep(questID);
                    break;
                case "breadcrumb":
                    FlurryListener.Breadcrumb(step.value);
                    TriggerStep(questID);
                    break;
                case "animTrigger":
                    // Triggers the animation on every Character whose GameObject name contains
                    // step.character as a substring, so several objects can match.
                    Character[] characters = GameObject.FindObjectsOfType<Character>();
                    for (int i = 0; i < characters.Length; ++ i)
                    {
                        if (characters[i].gameObject.name.Contains(step.character))
                        {
                            characters[i].TriggerAnim(step.value);
                        }
                    }
                    TriggerStep(questID);
                    break;
                case "kibblePickup":
                    // The step completes now only if no kibble is present. Otherwise
                    // OnKibbleCollected advances it once the last kibble is collected.
                    if (!AnyKibbleInScene())
                    {
                        TriggerStep(questID);
                    }
                    break;
                case "tutorial":
                // These types wait for outside events: counters, tutorial completion, mail reads
                // or dialogue taps.
                case "task":
                case "mail":
                case "dialogue":
                    break;
                default:
                    // Unrecognised step types complete immediately.
                    TriggerStep(questID);
                    break;
            }

            // Runs after the entry action. It re-runs availability and fires
            // questStatusChangeEvent with the new currentStep.
            SetStatus(questID, "inProgress" );
        }
    }

    private void SetActivityState(Quest.QuestActivity activity)
    {
    }
#endregion

#region Requirements
    /// <summary>
    /// Deletes saved progress whose quest ID has no definition. Keys are copied first because
    /// removing entries while enumerating a Dictionary throws.
    /// </summary>
    private void PruneMismatchedQuests()
    {
        Dictionary<string, Quest.QuestProgress> progress = GameState.GetInstance().questProgress;
        if (_quests != null && progress != null)
        {
            string[] quests = progress.Keys.ToArray();
            for( int i = 0 ; i < quests.Length ; ++ i )
            {
                if (!_quests.ContainsKey(quests[i]))
                {
                    progress.Remove(quests[i]);
                }
            }
        }
    }

    /// <summary>
    /// Evaluates one requirement against live game state. An unrecognised type counts as met.
    /// </summary>
    private bool IsRequirementMet(Quest.QuestRequirement req)
    {
        bool isMet = true;
        switch(req.type)
        {
        case "questStatus":
            string status = GetStatus(req.value);
                // "inProgress" is satisfied by complete quests too. For example, with req.value at
                // quest Q, strMod "inProgress" and Q complete, the result is true. Any other
                // strMod must equal the status exactly.
                if (req.strMod == "inProgress")
                {
                    isMet = (status == "inProgress" || status == "complete");
                }
                else
                {
                    isMet = (status == req.strMod);
                }
            break;
        case "level":
            // The global level must reach intMod. For example, level 4 against intMod 5 fails.
            isMet = InventoryManager.GetInstance().GetGlobalLevel() >= req.intMod;
            break;
        case "attLevel":
                // check the cached level from the last save in case this quest is being loaded
                // as a part of a save game, we don't want our pritn rando score to change
                int cachedLevel = GameState.GetInstance().getCachedLevelForAttribute(req.value);
                // The value -1 means GameState has no cached level for the attribute, so the level
                // is derived from the current item count via GameSettings.
                if (cachedLevel == -1)
                {
            isMet = GameSettings.GetInstance().GetLevelForAttribute(InventoryManager.GetInstance().GetItemCount(req.value)) >= req.intMod;
                }
                else
                {
                    isMet = cachedLevel >= req.intMod;
                }
            break;  
        case "ownItem":
            // The item count must be at least intMod.
            isMet = InventoryManager.GetInstance().GetItemCount(req.value) >= req.intMod;
            break;
        case "wearItem":
            // Equipped state is read live from ClothingManager.
            isMet = ClothingManager.GetInstance().IsEquipped(req.value);
            break;
        }

        return isMet;
    }
#endregion

#region Task Completion
    /// <summary>
    /// Reports whether task taskIndex of the quest's current step is done. The current step must
    /// have a non-null tasks array, and an index past its end yields false. Counted tasks compare
    /// count[taskIndex] with intMod. For example, an activity task with intMod 3 and count 2 is not
    /// done, and one more matching OnActivityComplete makes it done.
    /// </summary>
    public bool IsTaskComplete(string questID, int taskIndex)
    {
        bool complete = false;

        Quest.QuestStep step = GetCurrentStep(questID);
        if (step.tasks.Length > taskIndex)
        {
            switch(step.tasks[taskIndex].type)
            {
                case "activity":
                case "action":
                case "getItem":
                {
                    if (GameState.GetInstance().questProgress.ContainsKey(questID))
                    {
                        int progress = GameState.GetInstance().questProgress[questID].count[taskIndex];
                        if (progress >= step.tasks[taskIndex].intMod)
                        {
                            complete = true;
                        }
                    }
                }
                    break;
            case "goto":
                {
                    // A goto task is done while the player stands in the target room, or once
                    // OnRoomChanged has counted at least one entry.
                    complete = (RoomManager.GetInstance().CurrentRoom == step.tasks[taskIndex].value);
                    
                    // make sure we didn't just load a saved quest NPE
                    if (GameState.GetInstance().questProgress.ContainsKey(questID))
                    {
                        int progress = GameState.GetInstance().questProgress[questID].count[taskIndex];
                        if (progress >= 1)
                        {
                            complete = true;
                        }
                    }
                }
                    break;
                case "sendGift":
                {
                    // Gift tasks are never complete through this method.
                    complete = false;
                }
                break;
                case "receiveGift":
                {
                    complete = false;
                }
                break;
            default:
                    // Other task types, such as ownItem, wearItem or level, are checked live as
                    // requirements, so they can become incomplete again.
                    complete = IsRequirementMet(step.tasks[taskIndex]);
                    break;
            }       
        }
        
        return complete;
    }

    /// <summary>
    /// For a step with tasks, returns the AND of every task, and zero tasks gives true. For a step
    /// without tasks that has a counter, state-like step types re-run their entry action and
    /// trigger before count[0] is read, so such a step passes on this same call. In both paths, an
    /// empty or missing condition leaves the result true.
    /// </summary>
    public bool AreAllTasksComplete(string questID)
    {
        Quest.QuestStep step = GetCurrentStep(questID);

        bool complete = true;
        
        if (step != null && step.tasks != null )
        {
            for (int i = 0; i < step.tasks.Length; ++i)
            {
                // The && short-circuits, so tasks after the first incomplete one are not checked.
                complete = complete && IsTaskComplete(questID, i);
            }
        }
        else if( GameState.GetInstance().questProgress[questID].count != null && GameState.GetInstance().questProgress[questID].count.Length > 0)
        {
            // This path is reached by steps without tasks. It re-applies steps whose entry action
            // may not have run in this session, such as after loading a save.
            if (step.type == "logState" || step.type == "activityState" || step.type == "characterState" || step.type == "lockDoorState" || step.type == "hudState")
            {
                    // build cache
                    BuildState(questID);
                    TriggerStep(questID);
            }
            else if (step.type == "kibblePickup")
            {
                if (!AnyKibbleInScene())
                {
                    TriggerStep(questID);
                }
            }
            else if (step.type == "tutorial")
            {
                // Each call loads the tutorial again while the step is current. The step advances
                // only through OnTutorialDone.
                UIController.GetInstance().LoadTutorial(step.value);
            }
            else if (step.type == "activityTrigger")
            {
                if (step.strMod == "autoStop")
                {
                    ActivityManager.GetInstance().CompleteCurrentActivity(false);
                }
                else if (step.strMod == "autoStart")
                {
                    ActivityManager.GetInstance().StartActivity(step.value);
                }
                TriggerStep(questID);
            }
            else if (step.type == "breadcrumb")
            {
                FlurryListener.Breadcrumb(step.value);
                TriggerStep(questID);
            }
            int progress = GameState.GetInstance().questProgress[questID].count[0];
            // Any positive trigger count completes a step that has no tasks.
            complete = (progress > 0);
        }

        return complete;
    }
#endregion

#region Dialogue / Animation / News
    /// <summary>
    /// Returns the first available, non-complete quest whose current step is dialogue for this
    /// character in this room, or null. The current step is indexed directly from the saved
    /// currentStep.
    /// </summary>
    public string CharacterTextAvailable(string character, string room)
    {
        string questID = null;
        
        for( int i = 0 ; i < _availableQuests.Count ; ++i )
        {
            if (GameState.GetInstance().questProgress.ContainsKey(_availableQuests[i]))
            {
                Quest.QuestProgress progress = GameState.GetInstance().questProgress[_availableQuests[i]];
                
                string status = progress.status;
                if( status != "complete" )
                {
                    Quest quest = _quests[_availableQuests[i]];
                    if( CharacterHasLine(quest.steps[progress.currentStep], character, room) )
                    {
                        questID = _availableQuests[i];
                        break;
                    }
                }
            }
        }   

        return questID;
    }
    
    /// <summary>
    /// Returns the last matching quest in list order, because the loop does not break on a match,
    /// or null when no quest's current step is mail.
    /// </summary>
    public string MailAvailable()
    {
        string questID = null;

        for( int i = 0 ; i < _availableQuests.Count ; ++i )
        {
            bool bContinue = false;
            if (GameState.GetInstance().questProgress.ContainsKey(_availableQuests[i]))
            {
                string status = GameState.GetInstance().questProgress[_availableQuests[i]].status;
                if (status != "complete")
                {
                    bContinue = true;
                }
            }

            if (bContinue)
            {
                Quest.QuestStep step = GetCurrentStep(_availableQuests[i]);
                if (step.type == "mail")
                {
                    questID = _availableQuests[i];
                }
            }
        }
  
        return questID;
    }

    /// <summary>
    /// Only dialogue steps can have a line, and both character and room must match exactly.
    /// </summary>
    private bool CharacterHasLine(Quest.QuestStep step, string character, string room)
    {
        bool hasDialogue = false;
        
        if (step.type == "dialogue")
        {
            hasDialogue = (step.character == character && step.room == room);
        }
        
        return hasDialogue;

    }
    #endregion

#region Quest Management
	/// <summary>
	/// Overwrites any existing progress with a fresh inProgress record at step -1. AdvanceStep then
	/// lands on step 0 and creates the count array. UpdateProgress follows, chaining through any
	/// steps that complete immediately.
	/// </summary>
	public void BeginQuest(string questID)
	{        
		Quest.QuestProgress progress = new Quest.QuestProgress();
		progress.status = "inProgress";
        progress.currentStep = -1;
        progress.count = null;

        if (GameState.GetInstance().questProgress.ContainsKey(questID))
        {
		    GameState.GetInstance().questProgress[questID] = progress;
        }
        else
        {
            GameState.GetInstance().questProgress.Add(questID, progress);
        }

        FlurryListener.onQuestBegin(questID);
        AdvanceStep(questID);
		UpdateProgress(questID);
	 }
	 
	 /// <summary>
	 /// A null-safe lookup. It returns null for an empty ID, an unknown ID or unloaded definitions.
	 /// </summary>
	 public Quest GetQuest(string questID)
	 {
		 Quest quest = null;
		 if(_quests != null && !string.IsNullOrEmpty(questID) && _quests.ContainsKey(questID) )
		 {
			quest = _quests[questID];
		 }
		 
		 return quest;
	 }

    /// <summary>
    /// Advances each in-progress quest whose current step is the named tutorial, calling
    /// AdvanceStep directly instead of setting a counter.
    /// </summary>
    public void OnTutorialDone(string tutorial)
    {
        string[] quests = GameState.GetInstance().questProgress.Keys.ToArray();

        for (int i = 0; i < quests.Length; ++i)
        {
            Quest.QuestProgress progress = GameState.GetInstance().questProgress[quests[i]];
            if (progress.status == "inProgress")
            {
                Quest.QuestStep questStep = GetCurrentStep(quests[i]);

                if (questStep.type == "tutorial" && questStep.value == tutorial)
                {
                    AdvanceStep(quests[i]);
                    UpdateProgress(quests[i]);
                }
            }
        }
    }

    /// <summary>
    /// Triggers the quest whatever its current step is. On a task step this raises the first task's
    /// counter. The quest must have a progress entry.
    /// </summary>
    public void OnMailRead(string questId)
    {
        TriggerStep(questId);
        UpdateProgress(questId);
    }

    public void OnDialogueTapped(string questId)
    {
        // Dialogue that belongs to no quest passes null and is ignored.
        if (questId != null)
        {
            TriggerStep(questId);
            UpdateProgress(questId);
        }
    }

	public void OnPhotoAwarded(string questId)
	{
        // Same as OnMailRead: count[0] is raised and progress is re-evaluated.
        TriggerStep(questId);
		UpdateProgress(questId);
	}

    /// <summary>
    /// For each in-progress task step, adds 1 to every activity task whose value matches the ID.
    /// UpdateProgress runs after each increment, and keys are copied first because it can start new
    /// quests.
    /// </summary>
    public void OnActivityComplete(string activityID )
    {
        string[] quests = GameState.GetInstance().questProgress.Keys.ToArray();

        for (int i = 0; i < quests.Length; ++i)
        {
            Quest.QuestProgress progress = GameState.GetInstance().questProgress[quests[i]];
            if (progress.status == "inProgress")
            {
                Quest.QuestStep questStep = GetCurrentStep(quests[i]);
                if (questStep.type == "task" && questStep.tasks != null)
                {
                    for (int j = 0; j < questStep.tasks.Length; ++j)
                    {
                        if (questStep.tasks[j].type == "activity" && questStep.tasks[j].value == activityID)
                        {
                            int currentCount = GameState.GetInstance().questProgress[quests[i]].count[j];
                            GameState.GetInstance().questProgress[quests[i]].count[j] = currentCount + 1;
                            UpdateProgress(quests[i]);
                        }
                    }
                }
            }
        }
   } 

   /// <summary>
   /// Mirrors OnActivityComplete for tasks of type action.
   /// </summary>
   private void OnActionComplete(string activityID)
   {
       string[] quests = GameState.GetInstance().questProgress.Keys.ToArray();

       for (int i = 0; i < quests.Length; ++i)
       {
           Quest.QuestProgress progress = GameState.GetInstance().questProgress[quests[i]];
            if( progress.status == "inProgress" )
           {
                Quest.QuestStep questStep = GetCurrentStep(quests[i]);
                if (questStep.type == "task" && questStep.tasks != null)
                {
                    for (int j = 0; j < questStep.tasks.Length; ++j)
                    {
                        if (questStep.tasks[j].type == "action" && questStep.tasks[j].value == activityID)
                        {
                            int currentCount = GameState.GetInstance().questProgress[quests[i]].count[j];
                            GameState.GetInstance().questProgress[quests[i]].count[j] = currentCount + 1;
                            UpdateProgress(quests[i]);
                        }
                    }
                }
            }
        }
	 } 
    
   /// <summary>
   /// Matches tasks on value alone, whatever the task or step type, and adds numAdded to the
   /// counter. For example, a getItem task with intMod 5 and count 3 reaches 5 after numAdded 2 and
   /// completes.
   /// </summary>
   private void OnInventoryChanged(string item, int numAdded, int newValue )
   {
       string[] quests = GameState.GetInstance().questProgress.Keys.ToArray();

       for (int i = 0; i < quests.Length; ++i)
       {
           Quest.QuestProgress progress = GameState.GetInstance().questProgress[quests[i]];
           if (progress.status == "inProgress")
           {
               Quest.QuestStep questStep = GetCurrentStep(quests[i]);
               if (questStep.tasks != null)
               {
                   for (int j = 0; j < questStep.tasks.Length; ++j)
                   {
                       if (questStep.tasks[j].value == item)
                       {
                           int currentCount = GameState.GetInstance().questProgress[quests[i]].count[j];
                           GameState.GetInstance().questProgress[quests[i]].count[j] = currentCount + numAdded;
                           UpdateProgress(quests[i]);
                       }
                   }
               }
           }
       }
	 } 

	 /// <summary>
	 /// On a task step, adds 1 to any task whose value equals the new room. IsTaskComplete reads
	 /// that counter for goto tasks, which need at least 1.
	 /// </summary>
	 private void OnRoomChanged( string newRoom )
	 {
         if (GameState.GetInstance() != null)
         {
             string[] quests = GameState.GetInstance().questProgress.Keys.ToArray();

             for (int i = 0; i < quests.Length; ++i)
             {
                 if (IsQuestActive(quests[i]))
                 {
                     Quest.QuestStep questStep = GetCurrentStep(quests[i]);
                     if (questStep.type == "task")
                     {
                         for (int j = 0; j < questStep.tasks.Length; ++j)
                         {
                             if (questStep.tasks[j].value == newRoom)
                             {
                                 int currentCount = GameState.GetInstance().questProgress[quests[i]].count[j];
                                 GameState.GetInstance().questProgress[quests[i]].count[j] = currentCount + 1;
                                 UpdateProgress(quests[i]);
                             }
                         }
                     }
                 }
             }
         }
	 }

     /// <summary>
     /// Uses Unity's FindObjectsOfType, which by default returns only Kibble components on active
     /// objects.
     /// </summary>
     private bool AnyKibbleInScene()
     {
         bool bResult = false;
         Kibble[] kibble = GameObject.FindObjectsOfType<Kibble>();
         if (kibble.Length > 0)
         {
             bResult = true;
         }
         return bResult;
     }

	 /// <summary>
	 /// Acts only when no kibble remains. It then advances every in-progress quest waiting on a
	 /// kibblePickup step.
	 /// </summary>
	 private void OnKibbleCollected(string kibbleType, int value)
	 {
        if (!AnyKibbleInScene())
        {
            //trigger any pending kibblePickup quests
            string[] quests = GameState.GetInstance().questProgress.Keys.ToArray();

            for (int i = 0; i < quests.Length; ++i)
            {
                Quest.QuestProgress progress = GameState.GetInstance().questProgress[quests[i]];
                if (progress.status == "inProgress")
                {
                    Quest.QuestStep questStep = GetCurrentStep(quests[i]);
                    if (questStep.type == "kibblePickup")
                    {
                        AdvanceStep(quests[i]);
                        UpdateProgress(quests[i]);
                    }
                }
            }
        }
	    
	}

	 /// <summary>
	 /// No counter is kept for wearItem tasks. UpdateProgress re-checks them live, and runs once
	 /// for each wearItem task on the step.
	 /// </summary>
	 public void OnClothingChange()
	 {
		 string[] quests = GameState.GetInstance().questProgress.Keys.ToArray();
		 
		 for( int i = 0 ; i < quests.Length ; ++i )
		 {
			Quest.QuestProgress progress = GameState.GetInstance().questProgress[quests[i]];
			if( progress.status == "inProgress" )
			{
                Quest.QuestStep questStep = GetCurrentStep(quests[i]);
                if (questStep.tasks != null)
                {
                    for (int j = 0; j < questStep.tasks.Length; ++j)
                    {
                        if (questStep.tasks[j].type == "wearItem")
                        {
                            UpdateProgress(quests[i]);
                        }
                    }
                }
            }
		}
	}

	 /// <summary>
	 /// Requires an existing progress entry. Availability is recomputed before the completion
	 /// cleanup and before the event fires. Quests started by that nested FindAllAvailableQuests
	 /// therefore fire their own status events before this quest's event.
	 /// </summary>
	 public void SetStatus(string questID, string newStatus)
	 {
		Quest.QuestProgress progress = GameState.GetInstance().questProgress[questID];
		
		progress.status = newStatus;

        FindAllAvailableQuests();

		if( newStatus == "complete" )
		{
            // Dropping the cache means the quest's activity, character, HUD and door overrides
            // stop applying once it completes.
            if (_state.ContainsKey(questID))
            {
                _state.Remove(questID);
            }
			ScreenHUD hud = UIController.GetInstance().GetHUD();
			if( hud != null )
			{
				hud.SetQuestIcon(questID);
			}
            FlurryListener.onQuestComplete(questID);
		}

        if (questStatusChangeEvent != null)
        {
            questStatusChangeEvent(questID, newStatus, progress.currentStep);
        }
	}
	
	 /// <summary>
	 /// A quest without a progress entry reads as "notStarted".
	 /// </summary>
	 public string GetStatus(string questID)
	 {
        string retVal = "notStarted";
		if( GameState.GetInstance().questProgress.ContainsKey(questID) )
		{
            retVal = GameState.GetInstance().questProgress[questID].status;
		}

		return retVal;
	}
	
	/// <summary>
	/// Advances the quest as long as its current step is satisfied. Each AdvanceStep either
	/// completes the quest, which ends the loop, or enters a step that may already be satisfied.
	/// For example, begin at step 0 with a logState step: count[0] becomes 1, the loop advances to
	/// a task step with two tasks and counts [0,0], and stops there.
	/// </summary>
	public void UpdateProgress(string questID)
	{		
		Quest.QuestProgress progress = GameState.GetInstance().questProgress[questID];
		
		while( progress.status == "inProgress" && AreAllTasksComplete(questID) )
		{
			AdvanceStep(questID);
		}

		ScreenHUD hud = UIController.GetInstance().GetHUD();
		if( hud != null )
		{
			hud.SetQuestIcon(questID);
		}
	}
	
	/// <summary>
	/// Runs right after AdvanceStep enters a reward step and pays out each listed reward. Types
	/// other than photo and maxEnergy are ignored.
	/// </summary>
	public void GiveRewards(string questId)
	{
		Quest.QuestStep questStep = GetCurrentStep(questId);
		
		if( questStep.type == "reward" && questStep.rewards != null && questStep.rewards.Length > 0)
		{
			for( int i = 0 ; i < questStep.rewards.Length ; ++ i )
			{
				switch( questStep.rewards[i].type )
				{
					case("photo"):
					{
						// The photo is saved and queued to pop up with the quest ID attached.
						PhotoManager.GetInstance().SavePhotograph(questStep.rewards[i].value);
                        UIController.GetInstance().SetPhotoToPop(questStep.rewards[i].value, questId);
					}
					break;
                    case("maxEnergy"):
                    {
                            // Spawns a pooled Kibble at the game-world position matching the UI
                            // camera origin, flattened to z 0, and triggers it with the arguments
                            // shown.
                            Vector3 pos = UIController.GetInstance().TransformUICameraPositionToGameCameraPosition(Vector3.zero);
                            pos.z = 0.0f;
                            GameObject newKibble = ObjectPool.GetInstance().GetObjectForType("Kibble", false);
                            newKibble.GetComponent<Kibble>().Trigger(pos, "maxEnergy", 2.0f, 1);
                    }
                    break;
				}
			}
		}
	}

    /// <summary>
    /// These wrappers map HUD areas to the element names hudState steps add and remove.
    /// </summary>
    public bool CanShowActivityBar()
    {
        return CanShowHudElement("activity");
    }

    public bool CanShowAttributes()
    {
        return CanShowHudElement("attribute");
    }

    public bool CanShowPhotos()
    {
        return CanShowHudElement("photo");
    }

    public bool CanShowCurrency()
    {
        return CanShowHudElement("currency");
    }

    public bool CanShowInventory()
    {
        return CanShowHudElement("inventory");
    }

    /// <summary>
    /// Any quest in _state that is not complete and hides the element hides it.
    /// </summary>
    private bool CanShowHudElement(string element)
    {
        bool bCanShow = true;

        // Every cached quest must still have a progress entry, because questProgress is indexed
        // directly. With no cached quests the result is true.
        string[] quests = _state.Keys.ToArray();
        for (int i = 0; i < quests.Length; ++i)
        {
            if (GameState.GetInstance().questProgress[quests[i]].status == "complete")
            {
                continue;
            }

            if (_state.ContainsKey(quests[i]))
            {
                if (_state[quests[i]].HUD.Contains(element))
                {
                    bCanShow = false;
                    break;
                }
            }
        }

        return bCanShow;
    }

    /// <summary>
    /// Room-specific overrides win: from each quest only the first entry for this room is taken. If
    /// no quest has one, the "*" entries gathered from all quests are returned. For example, a
    /// quest with [* X, kitchen Y] gives [Y] for kitchen and [X] for hall. Because of the break,
    /// globals listed after a room match in the same quest are not collected.
    /// </summary>
    public List<Quest.QuestActivity> ActivityOverride(string roomID)
    {
        List<Quest.QuestActivity> activities = new List<Quest.QuestActivity>();
        List<Quest.QuestActivity> globals = new List<Quest.QuestActivity>();
        string[] quests = _state.Keys.ToArray();
        for (int i = 0; i < quests.Length; ++i)
        {
            if (GameState.GetInstance().questProgress[quests[i]].status == "complete")
            {
                continue;
            }

            if (_state.ContainsKey(quests[i]))
            {
                QuestState overrides = _state[quests[i]];

                if (overrides.activities != null)
                {
                    for (int j = 0; j < overrides.activities.Count; ++j)
                    {
                        if (overrides.activities[j].room == "*")
                        {
                            globals.Add(overrides.activities[j]);
                        }
                        else if (overrides.activities[j].room == roomID)
                        {
                            activities.Add(overrides.activities[j]);
                            break;
                        }
                    }
                }
            }
        }

        if (activities.Count == 0)
        {
            activities = globals;
        }

        return activities;
    }

    /// <summary>
    /// Walks questProgress keys, so quests without a cache entry are skipped. Each character name
    /// is used at most once, whichever entry comes first, whether global or room-specific. For
    /// example, a global Bo entry blocks a later kitchen Bo entry. If any room-specific character
    /// is found, all globals are discarded.
    /// </summary>
    public List<Quest.QuestCharacter> CharacterOverride(string roomID)
    {
        List<Quest.QuestCharacter> characters = new List<Quest.QuestCharacter>();
        List<Quest.QuestCharacter> globals = new List<Quest.QuestCharacter>();
        List<string> cache = new List<string>();
        string[] quests = GameState.GetInstance().questProgress.Keys.ToArray();
        for (int i = 0; i < quests.Length; ++i)
        {
            if (GameState.GetInstance().questProgress[quests[i]].status == "complete")
            {
                continue;
            }

            if (_state.ContainsKey(quests[i]))
            {
                QuestState overrides = _state[quests[i]];

                if (overrides.characters != null)
                {
                    for (int j = 0; j < overrides.characters.Count; ++j)
                    {
                        if (overrides.characters[j].room == "*")
                        {
                            if (!cache.Contains(overrides.characters[j].character))
                            {
                                globals.Add(overrides.characters[j]);
                                cache.Add(overrides.characters[j].character);
                            }
                        }
                        else if (overrides.characters[j].room == roomID && !cache.Contains(overrides.characters[j].character))
                        {
                            characters.Add(overrides.characters[j]);
                            cache.Add(overrides.characters[j].character);
                        }
                    }
                }
            }
        }

        if (characters.Count == 0)
        {
            characters = globals;
        }

        return characters;
    }
#endregion


#region Accessors
    public List<string> GetAvailableQuests()
	{
		// Returns the live list. FindAllAvailableQuests clears and refills this same object, so a
		// held reference sees later rebuilds.
		return _availableQuests;
	}
	
	public int GetNumberOfQuestsInProgress()
	{
		// Counts available quests whose status is exactly inProgress.
		int itemsInProgress = 0;
		for( int i = 0 ; i < _availableQuests.Count ; ++i )
		{
			if (IsQuestActive(_availableQuests[i]))
			{
				++itemsInProgress;
			}
		}
		
		return itemsInProgress;
	}
	
	public bool IsQuestActive(string questId)
	{
		return GetStatus(questId) == "inProgress";
	}

    /// <summary>
    /// Mail loads only when the HUD exists and the title screen is past. Otherwise the call does
    /// nothing.
    /// </summary>
    public void TriggerMail(string questID)
    {
        UIController uiController = UIController.GetInstance();
        if (uiController.GetHUD() != null && uiController.PastTitleScreen)
        {
            uiController.LoadMail(questID);
        }
    }

    /// <summary>
    /// Raises count[0] when a counter exists and does nothing otherwise. On a task step that
    /// counter belongs to the first task.
    /// </summary>
    private void TriggerStep(string questID)
    {
        if (GameState.GetInstance().questProgress[questID].count != null && GameState.GetInstance().questProgress[questID].count.Length > 0)
        {
            GameState.GetInstance().questProgress[questID].count[0]++;
        }
    }

    /// <summary>
    /// Collects rooms tied to unfinished work on each available quest's current step. These are
    /// dialogue rooms, goto targets, rooms where an owned or worn clothing item can be found, and
    /// activity or action rooms stored in strMod. Returns an empty list when nothing qualifies. The
    /// HashSet removes duplicate rooms.
    /// </summary>
    public List<string> GetActiveQuestRooms()
    {
        HashSet<string> rooms = new HashSet<string>();

        if (_availableQuests != null)
        {
            for (int i = 0; i < _availableQuests.Count; ++i)
            {
                if (GetStatus(_availableQuests[i]) == "complete")
                {
                    continue;
                }

                Quest.QuestStep step = GetCurrentStep(_availableQuests[i]);
                if (step.type == "dialogue")
                {
                    rooms.Add(step.room);
                }
                else if (step.tasks != null)
                {
                    for( int j = 0 ; j < step.tasks.Length ; ++j )
                    {
                        if (IsTaskComplete(_availableQuests[i], j))
                        {
                            continue;
                        }

                        if (step.tasks[j].type == "goto")
                        {
                            rooms.Add(step.tasks[j].value);
                        }
                        else if (step.tasks[j].type == "ownItem")
                        {
                            string room = RoomManager.GetInstance().LocateClothingItem(step.tasks[j].value);
                            if( !string.IsNullOrEmpty(room) )
                            {
                                rooms.Add(room);
                            }
                        }
                        else if (step.tasks[j].type == "wearItem")
                        {
                            // A wearItem points to a room only while the item is not owned at all.
                            if (InventoryManager.GetInstance().GetItemCount(step.tasks[j].value) == 0)
                            {
                                string room = RoomManager.GetInstance().LocateClothingItem(step.tasks[j].value);
                                if (!string.IsNullOrEmpty(room))
                                {
                                    rooms.Add(room);
                                }
                            }
                        }
                        else if (step.tasks[j].type == "activity" || step.tasks[j].type == "action")
                        {
                            if (!string.IsNullOrEmpty(step.tasks[j].strMod))
                            {
                                rooms.Add(step.tasks[j].strMod);
                            }
                        }
                    }
                }
            }
        }

        return rooms.ToList();
    }

    /// <summary>
    /// Returns the icon of the first available quest with an unfinished ownItem or wearItem task
    /// for this item, or null.
    /// </summary>
    public string GetQuestCharacterForClothingItem(string clothingItem)
    {
        if (_availableQuests != null)
        {
            for (int i = 0; i < _availableQuests.Count; ++i)
            {
                if (GetStatus(_availableQuests[i]) == "complete")
                {
                    continue;
                }

                Quest.QuestStep step = GetCurrentStep(_availableQuests[i]);
                if (step.tasks != null)
                {
                    for (int j = 0; j < step.tasks.Length; ++j)
                    {
                        if (IsTaskComplete(_availableQuests[i], j))
                        {
                            continue;
                        }

                        if (step.tasks[j].type == "ownItem" || step.tasks[j].type == "wearItem")
                        {
                            if (step.tasks[j].value == clothingItem)
                            {
                                return GetIcon(_availableQuests[i]);
                            }
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns null when the quest has no progress entry or its step index is past the end of its
    /// steps. The quest ID must exist in _quests.
    /// </summary>
    public Quest.QuestStep GetCurrentStep(string questId)
    {
        Quest.QuestStep questStep = null;

        Quest quest = _quests[questId];
        if (GameState.GetInstance().questProgress.ContainsKey(questId))
        {
            int step = GameState.GetInstance().questProgress[questId].currentStep;
            if (quest.steps != null && quest.steps.Length > step)
            {
                questStep = quest.steps[step];
            }
        }
        
        return questStep;
    }

    /// <summary>
    /// Returns the last non-empty logState value up to the current step. Returns null when the
    /// quest has no cache or no such step.
    /// </summary>
    public string GetCurrentLog(string questId)
    {
        string response = null;

        if (_state.ContainsKey(questId))
        {
            response = _state[questId].log;
        }

        return response;
    }

    /// <summary>
    /// Returns the icon, or null for an unknown ID.
    /// </summary>
    public string GetIcon(string questId)
    {
        string response = null;

        if (_quests.ContainsKey(questId))
        {
            return _quests[questId].icon;
        }

        return response;
    }

    /// <summary>
    /// Checks the cached locked doors of every quest in _state. Completed quests were already
    /// removed from it by SetStatus.
    /// </summary>
    public bool IsExitLocked(string roomId)
    {
        bool locked = false;

        string[] quests = _state.Keys.ToArray();
        for (int i = 0; i < quests.Length; ++i)
        {
            if (_state[quests[i]].lockedDoors.Contains(roomId))
            {
                locked = true;
                break;
            }
        }

        return locked;
    }

#endregion
}
