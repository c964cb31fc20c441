/*
 * Drives the in-game heads-up display: energy with a recharge timer, three currency counters,
 * attribute XP and rank, an activity progress bar that doubles as a start button, quest icons, and
 * badges for photos and gifts. Init allocates the attribute slots, subscribes to static quest,
 * inventory, gift, room and back-button events, and only then sets _isInit; Update and LateUpdate
 * do nothing until that flag is set. Each frame, Update polls energy, animates the activity fill
 * and relays out the attribute bars, and LateUpdate maps the city and store buttons from
 * game-camera to UI-camera space. Whole-screen visibility is keyed by a lock string, and taps are
 * reported through static events.
 */
using System;
using UnityEngine;
using System.Linq;

public class ScreenHUD : ScreenBase
{
    private const int MAX_ACTIVITY_GIFTS = 4;
    /// <summary>
    /// Passed as the step argument to Utils.MoveTowardsTarget on every frame the activity bar
    /// animates.
    /// </summary>
    private const float _fillSpeed = 1.0f;

    public UILabel oEnergy = null;
    public UILabel oEnergyTimer = null;
    public UISprite oEnergyFrame = null;

    public UILabel oGrindCurrency = null;

    public UILabel oPremiumCurrency = null;

    public UILabel oSocialCurrency = null;

    public UIWidget oXpContainer = null;
    public UISprite oXpProgress = null;
    public UISprite oXpAttribute = null;

    public UISprite oNoAttribute = null;

    public UISprite oSpriteInventory = null;

    public UILabel oActivityLabel = null;
    public UIWidget oActivityProgress = null;

    public UISprite oActivityProgressBack = null;
    public UISprite oActivityProgressBar = null;
    public UILabel oActivityProgressLabel = null;
    public UILabel oActivityTimer = null;
    public UISprite oActivityProgressIconBack = null;

    public GameObject oCityButton = null;
    public GameObject oStoreButton = null;

    public UIWidget oAttributeList = null;
    public UILabel oRank = null;
    public Transform oAttributeAnchor = null;
    public UIScrollView oAttributeScrollView = null;

    public QuestIcon[] oQuestIcons = null;

    public UISprite oOptionBar = null;
    public UIWidget oTopBar = null;
    public UIWidget oBottomBar = null;
    public UIWidget oEnergyBox = null;
    public UIWidget oGrindBox = null;
    public UIWidget oPremiumBox = null;
    public UIWidget oSocialBox = null;
    public UIWidget oPhotoAlbum = null; 
    public UIWidget oLevelIndicator = null;
    public UIWidget oPhotoNotify = null;
    public UILabel oPhotoNotifyLabel = null;
    public UILabel oPhotoCountLabel = null;

    public UIWidget oBottomBarNotify = null;
    public UILabel oBottomBarNotifyLabel = null;

    public UIWidget oGiftNotify = null;
    public UILabel oGiftNotifyLabel = null;

    private int _targetScore = 0;
    private int _currentScore = 0;

    /// <summary>
    /// Room points in game-camera space; LateUpdate converts them to UI-camera positions every
    /// frame so the buttons follow them.
    /// </summary>
    private Vector3 _cityButtonPosition = Vector3.zero;
    private Vector3 _storeButtonPosition = Vector3.zero;
    /// <summary>
    /// True from ShowActivityProgress until a non-temporary HideActivityProgress; it gates the
    /// per-frame fill and completion check, and whether HideOptionBar slides the bar back in.
    /// </summary>
    private bool _showingActivityProgress = false;
    private bool _showingAttributes = false;
    /// <summary>
    /// Sized once in Init to the attributes list length; slots hold live bars only while the list
    /// is shown and are null otherwise.
    /// </summary>
    private AttributeBar[] _attributes;

    private DateTime _activityEnd;
    /// <summary>
    /// Progress the bar is heading toward, as a 0-to-1 fraction; _activityProgressAmount is the
    /// animated value currently drawn.
    /// </summary>
    private float _activityProgressTarget;
    private float _activityProgressAmount;

    private bool _showingOptions = false;
    /// <summary>
    /// Toggled by ActionStartActivity; when true the activity buttons are out and the progress icon
    /// uses the close colour.
    /// </summary>
    bool _showActivityButtons = false;

    bool _isInit = false;
    /// <summary>
    /// Key given to the last Hide; Show reactivates only with the same key. Example: after
    /// Hide("x"), Show() does nothing and Show("x") reactivates.
    /// </summary>
    string _visibilityLock = null;

    /// <summary>
    /// Channels are divided by 256, so 72 gives about 0.281.
    /// </summary>
    private static Color StartButtonColor = new Color(72f / 256f, 174f / 256f, 55f / 256f);
    private static Color CloseButtonColor = new Color(224f / 256f, 47f / 256f, 64f / 256f);

    public Vector3 cityButtonPosition
    {
        get { return _cityButtonPosition; }
        set { _cityButtonPosition = value; }
    }

    public Vector3 storeButtonPosition
    {
        get { return _storeButtonPosition; }
        set { _storeButtonPosition = value; }
    }

    public bool ShowActivityButtons { get { return _showActivityButtons; } }

    /// <summary>
    /// Order matters: _attributes must exist before HideAttributesList reads its length, and
    /// _isInit is set before Reset so the first frame after Init already updates. Every
    /// subscription here is removed in OnDestroy.
    /// </summary>
    public void Init()
    {
        string[] attributes = GameSettings.GetInstance().attributesList;
        _attributes = new AttributeBar[attributes.Length];
       
        // Presets the flag to the opposite value so the toggle in ActionStartActivity lands on
        // hidden with the GO label, unless an activity is already running in this room, in which
        // case the toggle is skipped.
        ForceStartActivityButtonTo(false);
        InputManager.backPressedEvent += ActionBack;
        
        QuestManager.questStatusChangeEvent += OnQuestStatusChanged;
        InventoryManager.inventoryChangedEvent += OnInventoryChanged;
        GameState.giftCountUpdatedEvent += OnGiftCountUpdated;
        RoomManager.roomChangedEvent += OnRoomChanged;

        UpdateExperienceAndLevel();

        HideAttributesList();
        _isInit = true;
        Reset();
    }

    public void Reset()
    {
        HideActivityProgress(false);

        SetPhotoInfo();
        oGiftNotify.gameObject.SetActive(false);

        // SetValueImmediate jumps straight to the stored count; the Update*Currency methods use
        // SetValue instead.
        oGrindCurrency.GetComponent<NumberSpinner>().SetValueImmediate(InventoryManager.GetInstance().GetItemCount("Inv_GrindCurrency"));
        oPremiumCurrency.GetComponent<NumberSpinner>().SetValueImmediate(InventoryManager.GetInstance().GetItemCount("Inv_PremiumCurrency"));
        oSocialCurrency.GetComponent<NumberSpinner>().SetValueImmediate(InventoryManager.GetInstance().GetItemCount("Inv_SocialCurrency"));

        GetQuestIcons();
    }

    void Update()
    {
        if (!_isInit)
            return;

        UpdateEnergy();
        UpdateActivityProgress();
        ResizeAttributeList();
    }

    private void LateUpdate()
    {
        if (!_isInit)
            return;
        oCityButton.transform.position = UIController.GetInstance().TransformGameCameraPositionToUICameraPosition(_cityButtonPosition);
        oStoreButton.transform.position = UIController.GetInstance().TransformGameCameraPositionToUICameraPosition(_storeButtonPosition);
    }

    void UpdateEnergy()
    {
        if (EnergyManager.GetInstance() != null)
        {
            int currentEnergy = EnergyManager.GetInstance().currentAmount;
            // Shown as "current/max", for example "3/20".
            oEnergy.text = EnergyManager.GetInstance().currentAmount.ToString() + "/" + EnergyManager.GetInstance().maxEnergy.ToString();

            // At 5 or less the recharge countdown and pink frame appear: 5/20 shows the timer,
            // while 6/20 hides it and restores the normal frame.
            if (currentEnergy <= 5)
            {
                oEnergyTimer.gameObject.SetActive(true);

                double timeRemaining = EnergyManager.GetInstance().timeToRecharge.TotalSeconds;
                oEnergyTimer.text = Utils.FormatTime(timeRemaining, true);

                oEnergyFrame.spriteName = "store_pill_pink";
            }
            else
            {
                oEnergyTimer.gameObject.SetActive(false);
                oEnergyFrame.spriteName = "reward_amount_bg";
            }
        }
    }

    public void UpdateGrindCurrency(int amount)
    {
        oGrindCurrency.GetComponent<NumberSpinner>().SetValue(amount);
    }

    public void UpdatePremiumCurrency(int amount)
    {
        oPremiumCurrency.GetComponent<NumberSpinner>().SetValue(amount);
    }

    public void UpdateSocialCurrency(int amount)
    {
        oSocialCurrency.GetComponent<NumberSpinner>().SetValue(amount);
    }

    /// <summary>
    /// Recomputes the XP fill only when an activity runs in the current room, using the activity's
    /// inventoryIcon item as the attribute; the rank text is refreshed every time.
    /// </summary>
    public void UpdateExperienceAndLevel()
    {
        GameSettings settings = GameSettings.GetInstance();
        InventoryManager inventory = InventoryManager.GetInstance();
        if(IsActivityStartedInCurrentRoom())
        {
            string current = ActivityManager.GetInstance().CurrentActivityID;
            ActivityManager.ActivityDef def = ActivityManager.GetInstance().GetActivityDef(current);
            string attribute = def.inventoryIcon;
            int attribValue = inventory.GetItemCount(attribute);
            int level = inventory.GetAttributeLevel(attribute);
            int expForCurrentLevel = settings.GetXPForAttributeLevel(level);
            int expForNextLevel = settings.GetXPForAttributeLevel(level + 1);
            // Fraction of the way through the current level. Example: count 150, level start 100,
            // next level 200 gives (150-100)/(200-100) = 0.5.
            float attribFill = (float)(attribValue - expForCurrentLevel) / (float)(expForNextLevel - expForCurrentLevel);
            oXpProgress.fillAmount = attribFill;
        }

        // Integer division, so a cumulative level of 7 with an increment of 5 gives 7/5+1 = 2, and
        // "d3" pads it to the key STR_RANK_002.
        int rankLevel = inventory.GetCumulativeAttributeLevel() / settings.rankIncrement + 1;
        oRank.text = Localization.Get("STR_RANK_" + rankLevel.ToString("d3"));
        // A result still containing "STR_" is treated as an untranslated key and replaced with the
        // generic missing-rank text.
        if(oRank.text.Contains("STR_"))
            oRank.text = Localization.Get("STR_RANK_MISSING");
    }

    /// <summary>
    /// The target always updates, but the bar snaps only when completed is 0 or the new value is
    /// not above the animated one; rises are animated frame by frame. Example: 3 of 10 with the bar
    /// at 0.1 sets target 0.3, the label reads 30%, and the fill glides up.
    /// </summary>
    public void SetActivityProgress(string activityName, int completed, int max)
    {
        float progress = (float)completed / (float)max;
        _activityProgressTarget = progress;

        if(completed == 0 || progress <= _activityProgressAmount)
        {
            _activityProgressAmount = progress;
            oActivityProgressBar.fillAmount = progress;        
        }

        oActivityProgressLabel.text = Utils.FormatPercentage(progress * 100.0f, 0);
        oActivityLabel.text = activityName; 

        UpdateActivityProgress();
    }

    void UpdateActivityProgress()
    {
        // Nothing animates, and no activity completes, before the title screen has been passed.
        if(!UIController.GetInstance().PastTitleScreen)
            return;

        if(_showingActivityProgress)
        {
            if (_activityProgressAmount != _activityProgressTarget)
            {
                _activityProgressAmount = Utils.MoveTowardsTarget(_activityProgressAmount, _activityProgressTarget, _fillSpeed);
                oActivityProgressBar.fillAmount = _activityProgressAmount;
            }

            // Completion follows the animated fill, not the raw count, so the activity completes
            // only once the bar visibly reaches full.
            if(_activityProgressAmount >= 1)
                ActivityManager.GetInstance().CompleteCurrentActivity(true);
        }
    }

    public void ShowActivityProgress(string activityID, ActivityManager.ActivityDef def)
    {
        // When the quest state disallows the bar, neither the visuals nor _showingActivityProgress
        // change.
        if(!QuestManager.GetInstance().CanShowActivityBar())
            return;

        // A null definition skips the icon and colour setup, but the bar still slides in and is
        // marked as shown.
        if( def != null )
        {
            string spriteName = string.Empty;
            Color spriteColor = Color.white;
            ActivityManager.GetInstance().GetVisuals(activityID, out spriteName, out spriteColor);
            oActivityProgressIconBack.color = spriteColor;
            oXpAttribute.spriteName = spriteName;
            oXpProgress.color = spriteColor;

            oNoAttribute.gameObject.SetActive(false);
            oXpContainer.gameObject.SetActive(true);
        }

        AnimateActivityProgress(true);
        _showingActivityProgress = true;
    }

    /// <summary>
    /// Positions a gift marker on a half-circle: the step fraction is capped at 1 and mapped to 90
    /// - fraction*180 degrees, so 0 gives 90, half gives 0 and full gives -90. The currency sprite
    /// name is returned through the out parameter, the gift icon starts grey, and the claim
    /// threshold is returned.
    /// </summary>
    private int _setActivityGift(UISprite sprite, UISprite mark, ActivityManager.GiftMarker def, int maxSteps, out string spriteName)
    {
        float angle = (float)def.unitsToClaim / (float)maxSteps;
        if(angle > 1f)
            angle = 1f;

        mark.enabled = true;
        mark.transform.localRotation = Quaternion.Euler(0f, 0f, 90f - angle * 180f);
        spriteName = InventoryManager.GetInstance().GetUISprite(def.currency);
        sprite.spriteName = "hud_progress_gift_icn_grey";
        sprite.enabled = true;

        return def.unitsToClaim;
    }

    void AnimateActivityProgress(bool forward)
    {
        if(forward)
            oActivityProgress.GetComponent<TweenPosition>().PlayForward();
        else
            oActivityProgress.GetComponent<TweenPosition>().PlayReverse();
    }

    /// <summary>
    /// A temporary hide only slides the bar away and keeps its state, so HideOptionBar can bring it
    /// back; a full hide also resets the start button, hides the icon and clears the shown flag.
    /// </summary>
    public void HideActivityProgress(bool temporary)
    {
        if(!temporary)
        {
            ForceStartActivityButtonTo(false);

            oActivityProgressIconBack.gameObject.SetActive(false);

            _showingActivityProgress = false;
        }

        AnimateActivityProgress(false);
    }

    public void ShowExit()
    {
        oCityButton.gameObject.SetActive(true);
    }

    public void HideExit()
    {
        oCityButton.gameObject.SetActive(false);
    }

    public void Show(string visLock = null)
    {
        // Null matches null, so calls without a lock work until some caller hides with a named
        // one.
        if (visLock == _visibilityLock)
        {
            gameObject.SetActive(true);
            UpdateVisibility();
        }
    }

    public void Hide(string visLock = null)
    {
        _visibilityLock = visLock;
        gameObject.SetActive(false);
    }
 
    void ActionOptionBar()
    {
        if(!_showingOptions)
            ShowOptionBar();
        else
            HideOptionBar();
    }

    //PHOTOS
    void ActionPhotoAlbum()
    {
        HideOptionBar();
        if(photoAlbumTappedEvent != null)
            photoAlbumTappedEvent();

        MoveForward("photoalbum");
    }

    void ActionCollection()
    {
        HideOptionBar();
    }

    void ActionOptions()
    {
        HideOptionBar();
        MoveForward("options");
    }

// CITY
    void ActionCity()
    {
        // Before the map loads, the activity UI is torn down, pending kibble is collected and the
        // running activity is paused; the loading screen stays up until CityMapCallback.
        HideActivityProgress(false);
        KibbleManager.CollectAllImmediate();
        ActivityManager.GetInstance().PauseActivity();
        ActivityButtonController.GetInstance().RemoveAllActivityButtons();

        UIController.GetInstance().SetLoadingScreen(true);
        RoomManager.GetInstance().RequestMapAsync(CityMapCallback, "ScreenHUD");
    }

// STORE
    void ActionStore()
    {
        if(shopTappedEvent != null)
            shopTappedEvent();

        UIController.GetInstance().MoveForward("clothingstore");
    }

    /// <summary>
    /// Clears the loading screen whatever the room and success values are.
    /// </summary>
    void CityMapCallback(string room, bool success)
    {
        UIController.GetInstance().SetLoadingScreen(false);
    }

// ENERGY
    void ActionMoreEnergy()
    {
        MoveForward("moreenergy");
    }

    void OnEnergyPopup(bool result)
    {
        // Energy is refilled only on a positive result.
        if (result)
            EnergyManager.GetInstance().RechargeToMax();
    }

// GRIND
    void ActionMoreGrind()
    {
        MoveForward("moregrind");
    }

// PREMIUM
    void ActionMorePremium()
    {
        MoveForward("morepremium");
    }

    void ActionMoreSocial()
    {
        HideAttributesList();
        MoveForward("friends");
    }

    void ActionInventory()
    {
        HideOptionBar();
        HideAttributesList();
        if(inventoryTappedEvent != null)
            inventoryTappedEvent();
        
        MoveForward("inventory");
    }

    void OnDestroy()
    {
        InputManager.backPressedEvent -= ActionBack;        
        QuestManager.questStatusChangeEvent -= OnQuestStatusChanged;
        InventoryManager.inventoryChangedEvent -= OnInventoryChanged;
        GameState.giftCountUpdatedEvent -= OnGiftCountUpdated;
        RoomManager.roomChangedEvent -= OnRoomChanged;
    }

// ATTRIBUTES
    void ActionAttributes()
    {
        // The attributes toggle does nothing while the inventory is open.
        if(UIController.GetInstance().IsInInventory())
            return;

        if(_showingAttributes)
        {
            SoundManager.PlaySfxById(SoundManager.Sfx.ATTRIBUTES_CLOSE, 1.0f);
            HideAttributesList();
        }
        else
        {
            SoundManager.PlaySfxById(SoundManager.Sfx.ATTRIBUTES_OPEN, 1.0f);
            ShowAttributesList();
        }
    }

    void ActionMail()
    {
        HideAttributesList();
        HideOptionBar();
        MoveForward("quests");
    }

    /// <summary>
    /// A quest status change can alter which HUD parts are allowed, the activity icon, and whether
    /// this room's exit is locked.
    /// </summary>
    void OnQuestStatusChanged(string questID, string newStatus, int curStep)
    {
        CheckForActivity();
        UpdateVisibility();

        if(QuestManager.GetInstance().IsExitLocked(RoomManager.GetInstance().CurrentRoom))
            HideExit();
        else
            ShowExit();
    }

    void UpdateVisibility()
    {
        // Energy and all three currency boxes share this single permission.
        bool canshowcurrency = QuestManager.GetInstance().CanShowCurrency();
        oGrindBox.gameObject.SetActive(canshowcurrency);
        oPremiumBox.gameObject.SetActive(canshowcurrency);
        oSocialBox.gameObject.SetActive(canshowcurrency);
        oEnergyBox.gameObject.SetActive(canshowcurrency);

        UpdateAttributeVisibility();
        oPhotoAlbum.gameObject.SetActive(QuestManager.GetInstance().CanShowPhotos());
        oSpriteInventory.gameObject.SetActive(QuestManager.GetInstance().CanShowInventory());
    }

    void UpdateAttributeVisibility()
    {
        // When allowed, exactly one of the XP container and the no-attribute sprite is active;
        // when not allowed, both are off.
        bool allowed = QuestManager.GetInstance().CanShowAttributes();
        bool hasAttribute = IsActivityStartedInCurrentRoom();
        oXpContainer.gameObject.SetActive(allowed && hasAttribute);
        oNoAttribute.gameObject.SetActive(allowed && !hasAttribute);
    }

    /// <summary>
    /// Builds a fresh bar for each attribute on every open. Each SetPosition returns the anchor for
    /// the next bar, so the bars stack from oAttributeAnchor. Relies on the list length matching
    /// the array sized in Init.
    /// </summary>
    void ShowAttributesList()
    {
        _showingAttributes = true;

        Vector3 anchor = oAttributeAnchor.localPosition;
        GameObject attributePrefab = Resources.Load<GameObject>("UI/Prefabs/Parts/AttributeBar");
        string[] attributes = GameSettings.GetInstance().attributesList;
        for(int i=0;i<attributes.Length;i++)
        {
            GameObject instance = NGUITools.AddChild(oAttributeScrollView.gameObject, attributePrefab);
            _attributes[i] = instance.GetComponent<AttributeBar>();
            _attributes[i].SetAttributeData(attributes[i]);
            anchor = _attributes[i].SetPosition(anchor);
        }
        
        oAttributeList.gameObject.SetActive(true);
        oAttributeScrollView.ResetPosition();
        HideOptionBar();
    }

    void HideAttributesList()
    {
        oAttributeList.gameObject.SetActive(false);

        // Null slots are skipped, so calling this while the list is closed only deactivates the
        // container.
        int len = _attributes.Length;
        for(int i=0;i<len;i++)
        {
            if(_attributes[i] != null)
            {
                Destroy(_attributes[i].gameObject);
                _attributes[i] = null;
            }
        }

        _showingAttributes = false;
    }

    /// <summary>
    /// Runs every frame; while the list is open it rechains the bar positions from the anchor.
    /// InvalidateBounds is called whether or not the list is shown.
    /// </summary>
    void ResizeAttributeList()
    {
        if(_showingAttributes)
        {
            Vector3 anchor = oAttributeAnchor.localPosition;
            for(int i=0;i<_attributes.Length;i++)
            {
                anchor = _attributes[i].SetPosition(anchor);
            }
        }

        oAttributeScrollView.InvalidateBounds();
    }
 
    public void GetQuestIcons()
    {
        // Keys are copied to an array first, then each quest whose status is "inProgress" gets an
        // icon.
        string[] questIds = GameState.GetInstance().questProgress.Keys.ToArray();
        for (int i = 0; i < questIds.Length; i++)
        {
            if (GameState.GetInstance().questProgress[questIds[i]].status == "inProgress")
            {
                SetQuestIcon(questIds[i]);
            }
        }
    }

    /// <summary>
    /// An icon already bound to this quest wins, and its break overrides any free slot found
    /// earlier; otherwise the first unused icon is taken, and with none free nothing changes.
    /// Example: icons [in use by A, free, free] and quest B gives index 1.
    /// </summary>
    public void SetQuestIcon(string questId)
    {
        int iconIndex = -1;
        for (int i = 0; i < oQuestIcons.Length; ++i)
        {
            if (oQuestIcons[i].questId == questId)
            {
                iconIndex = i;
                break;
            }

            if (!oQuestIcons[i].IsInUse() && iconIndex == -1)
            {
                iconIndex = i;
            }
        }

        if (iconIndex != -1)
        {
            oQuestIcons[iconIndex].SetData(questId);
        }
    }

// SHOW/HIDE HUD PARTS
    void ShowOptionBar()
    {
        // Opening the options closes the attribute list and slides the activity bar out
        // temporarily, keeping its state for HideOptionBar.
        _showingOptions = true;
        oOptionBar.GetComponent<TweenWidth>().PlayForward();

        SetPhotoInfo();
        HideAttributesList();
        HideActivityProgress(true);
    }

    void HideOptionBar()
    {
        _showingOptions = false;
        oOptionBar.GetComponent<TweenWidth>().PlayReverse();
        SetPhotoInfo();

        // Brings the bar back only if no full hide happened while the options were open.
        if(_showingActivityProgress)
            AnimateActivityProgress(true);
    }

    public void ShowTopBar()
    {
        // These parts are forced on, but UpdateVisibility at the end reapplies the quest
        // permissions, so the final state is still gated.
        oEnergyBox.gameObject.SetActive(true);
        oGrindBox.gameObject.SetActive(true);
        oPremiumBox.gameObject.SetActive(true);
        oSocialBox.gameObject.SetActive(true);
        oPhotoAlbum.gameObject.SetActive(true);

        UpdateAttributeVisibility();
        
        oGrindCurrency.GetComponent<NumberSpinner>().SetValueImmediate(InventoryManager.GetInstance().GetItemCount("Inv_GrindCurrency"));
        oPremiumCurrency.GetComponent<NumberSpinner>().SetValueImmediate(InventoryManager.GetInstance().GetItemCount("Inv_PremiumCurrency"));
        oSocialCurrency.GetComponent<NumberSpinner>().SetValueImmediate(InventoryManager.GetInstance().GetItemCount("Inv_SocialCurrency"));

        if(HUDVisibilityEvent != null)
            HUDVisibilityEvent(true);

        UpdateVisibility();
    }

    /// <summary>
    /// The currency boxes follow the argument, while the photo album, both XP widgets and the
    /// attribute list are always hidden.
    /// </summary>
    public void HideTopBar(bool hideCurrency)
    {
        oEnergyBox.gameObject.SetActive(!hideCurrency);
        oGrindBox.gameObject.SetActive(!hideCurrency);
        oPremiumBox.gameObject.SetActive(!hideCurrency);
        oSocialBox.gameObject.SetActive(!hideCurrency);
        oPhotoAlbum.gameObject.SetActive(false);
        oXpContainer.gameObject.SetActive(false);
        oNoAttribute.gameObject.SetActive(false);

        HideAttributesList();

        if(HUDVisibilityEvent != null)
            HUDVisibilityEvent(false);
    }

    public void ShowBottomBar()
    {
        oBottomBar.gameObject.SetActive(true);
    }

    public void HideBottomBar()
    {
        oBottomBar.gameObject.SetActive(false);
    }

    public void HideQuestIcons()
    {
        for(int i=0;i<oQuestIcons.Length;i++)
        {
            oQuestIcons[i].Hide();
        }
    }

    public void ShowQuestIcons()
    {
        for(int i=0;i<oQuestIcons.Length;i++)
        {
            oQuestIcons[i].Show();
        }
    }

// INVENTORY RELATED CALLBACKS
    void OnInventoryChanged(string item, int numAdded, int newValue)
    {
        // Currency items go to their spinners; any other item refreshes XP and rank, and while the
        // list is open each bar is also told about the change.
        if(item == "Inv_GrindCurrency")
        {
            UpdateGrindCurrency(newValue);
        }
        else if(item == "Inv_PremiumCurrency")
        {
            UpdatePremiumCurrency(newValue);
        }
        else if(item == "Inv_SocialCurrency")
        {
            UpdateSocialCurrency(newValue);
        }
        else if(_showingAttributes)
        {
            UpdateExperienceAndLevel();
            for(int i=0;i<_attributes.Length;i++)
            {
                _attributes[i].InventoryChanged(item, numAdded, newValue);
            }
        }
        else
        {
            UpdateExperienceAndLevel();
        }
    }

// ROOM CHANGES

    void OnRoomChanged(string newRoom)
    {
        SetRoomButtons();
        ShowQuestIcons();

        ForceStartActivityButtonTo(false);

        CheckForActivity();

        if(ActivityManager.GetInstance() != null)
        {
            string curActivity = ActivityManager.GetInstance().CurrentActivityID;
            if (IsActivityStartedInCurrentRoom())
            {
                ActivityManager.ActivityDef def = ActivityManager.GetInstance().GetActivityDef(curActivity);
                int unitsCompleted = ActivityManager.GetInstance().GetUnitsCompleted(curActivity);
                ShowActivityProgress(curActivity, def);
     
                int toComplete = ActivityManager.GetInstance().GetActivityUnitsForCompletion( def.inventoryIcon);
                SetActivityProgress(Localization.Get(def.displayName), unitsCompleted, toComplete);
            }
        }

        if (QuestManager.GetInstance() != null)
        {
            if(QuestManager.GetInstance().IsExitLocked(RoomManager.GetInstance().CurrentRoom))
                HideExit();
        }

        // Map rooms and playing dialogue hide with a null lock; Show() then only succeeds if no
        // named lock is held.
        if(RoomManager.GetInstance().IsMap()) 
        {
            Hide();
        }
        else if(DialogueManager.GetInstance().IsAnyDialoguePlaying())
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    /// <summary>
    /// The activity icon appears only if quests allow the bar, no dialogue bubbles are showing and
    /// the room has an activity.
    /// </summary>
    void CheckForActivity()
    {
        if(!QuestManager.GetInstance().CanShowActivityBar())
        {
            oActivityProgressIconBack.gameObject.SetActive(false);
            return;
        }

        if(DialogueManager.GetInstance().AreAnyBubblesShowing())
        {
            oActivityProgressIconBack.gameObject.SetActive(false);
            return;

        }

        if(RoomManager.GetInstance().HasActivity())
        {
            oActivityProgressIconBack.gameObject.SetActive(true);
        }
        else
        {
            oActivityProgressIconBack.gameObject.SetActive(false);
        }
    }

    void SetRoomButtons()
    {
        cityButtonPosition = RoomManager.GetInstance().GetExitPosition();
        storeButtonPosition = RoomManager.GetInstance().GetStorePosition();

        // The store button appears only in rooms that report a store position.
        if(RoomManager.GetInstance().ShowStorePosition())
            oStoreButton.gameObject.SetActive(true);            
        else
            oStoreButton.gameObject.SetActive(false);
    }

// GIFT RELATED NOTIFICATIONS
    public void OnGiftCountUpdated(int numGifts)
    {
        oGiftNotifyLabel.text = numGifts.ToString();
        // The badge is hidden at zero, and its label is still updated.
        oGiftNotify.gameObject.SetActive(numGifts > 0);
    }

    public void SetPhotoInfo()
    {
        int numUnviewedPhotos = PhotoManager.GetInstance().GetNumberOfUnviewedPhotos();
        oPhotoNotify.gameObject.SetActive(numUnviewedPhotos > 0);
        oPhotoNotifyLabel.text = numUnviewedPhotos.ToString();

        // The bottom-bar badge is suppressed while the option bar is open; oPhotoNotify is not
        // affected by that.
        oBottomBarNotify.gameObject.SetActive(!_showingOptions && numUnviewedPhotos > 0);
        oBottomBarNotifyLabel.text = numUnviewedPhotos.ToString();

        int numPhotosToAward = PhotoManager.GetInstance().GetNumberOfPhotosAwarded();
        // Blank instead of "0" when no photos are to be awarded.
        oPhotoCountLabel.text = (numPhotosToAward > 0) ? numPhotosToAward.ToString() : string.Empty;
    }

// UI ACTIONS
    void ForceStartActivityButtonTo(bool visible)
    {
        // Setting the flag to the inverse means the toggle in ActionStartActivity ends on the
        // requested state.
        _showActivityButtons = !visible;
        ActionStartActivity();
    }

    void ActionStartActivity()
    {
        // can't stop an activity you're in
        if(IsActivityStartedInCurrentRoom())
            return;

        // When idle the bar is drawn full so it reads as a solid start or close button.
        oActivityProgressBar.fillAmount = 1f;

        _showActivityButtons = !_showActivityButtons;
        // Opening shows every activity button, switches the icon to the close colour with no
        // label, and raises activityTappedEvent; closing restores the green GO button.
        if (_showActivityButtons)
        {
            oActivityProgressLabel.text = string.Empty;
            oActivityProgressIconBack.color = CloseButtonColor;
            ActivityButtonController.GetInstance().ShowAllActivityButtons();

            if(activityTappedEvent != null)
                activityTappedEvent ();
        }
        else
        {
            oActivityProgressLabel.text = Localization.Get("STR_GO");
            oActivityProgressIconBack.color = StartButtonColor;
            ActivityButtonController.GetInstance().HideAllActivityButtons();
        }
    }

    public void SetCanShowActivityProgress(bool canShow)
    {
        // Only a disallowed state with the bar up triggers a full hide; allowing it again does not
        // show anything.
        if(!canShow && _showingActivityProgress)
            HideActivityProgress(false);
    }

    bool IsActivityStartedInCurrentRoom()
    {
        string current = ActivityManager.GetInstance().CurrentActivityID;
        // Requires a non-empty current activity ID that the room manager places in this room.
        return (!string.IsNullOrEmpty(current) && RoomManager.GetInstance().IsActivityInCurrentRoom(current));
    }

    public override void ActionBack()
    {
        // Back closes an open attribute list first; otherwise the base screen's back handling
        // runs.
        if(_showingAttributes)
        {
            ActionAttributes();
        }
        else
        {
            base.ActionBack();
        }
    }

// Events
    public delegate void ShopTappedDelegate();
    /// <summary>
    /// These events are static, so subscribers receive taps from any HUD instance without a
    /// reference to it.
    /// </summary>
    public static event ShopTappedDelegate shopTappedEvent;

    public delegate void PhotoAlbumTappedDelegate();
    public static event PhotoAlbumTappedDelegate photoAlbumTappedEvent;

    public delegate void InventoryTappedDelegate();
    public static event InventoryTappedDelegate inventoryTappedEvent;

    public delegate void ActivityTappedDelegate();
    public static event ActivityTappedDelegate activityTappedEvent;

    public delegate void HUDVisibilityDelegate(bool isVisible);
    public static event HUDVisibilityDelegate HUDVisibilityEvent;
}
