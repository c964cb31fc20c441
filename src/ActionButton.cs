/*
 * Drives a world-anchored button that grows from a small circle into a wide bar so the player can
 * spend energy on one action of the current activity. It also shows how close that action is to
 * completion. SetActionData places the button, applies the activity's icon and tint, and loads the
 * remaining count. Update animates the frame width, reveals the energy widget and the action
 * button at set widths, eases the progress fill toward its target and fades the energy flash. When
 * a completing action's fill settles, the button folds, hides and returns to
 * ActionButtonController's pool. LateUpdate re-projects the anchor into UI space every frame and
 * places an edge indicator.
 */
using System;
using UnityEngine;
using BestHTTP;
using Newtonsoft.Json;
using UnityEngine.Advertisements;

public class ActionButton : MonoBehaviour
{
    public UILabel  oLabel;
    public UILabel  oEnergyLabel;
    public UISprite oIcon;
    public UISprite oFrame;
    public ButtonTint oTint;
    public UIWidget oActionButton;
    public UIWidget oEnergyNeeded;
    public UISprite oEnergyFlash;
    public UISprite oIndicator;
    public UISprite oProgress;
    /// <summary>
    /// Added to the indicator position in UpdateIndicator.
    /// </summary>
    public Vector3   _offset = Vector3.zero;
    /// <summary>
    /// Bob height and speed for the edge indicator's sine motion.
    /// </summary>
    float   _amplitude = 20f;
    float   _frequency = 4f;

    /// <summary>
    /// Seconds needed to travel the full folded-to-opened range (36 to 420).
    /// </summary>
    const float _widthTiming = 0.25f;
    const float _widthFolded = 36f;
    const float _widthOpened = 420f;
    /// <summary>
    /// Width at which the energy widget is shown while opening, or hidden while closing.
    /// </summary>
    const float _widthForEnergy = 130f;
    /// <summary>
    /// Width at which the action button is shown while opening, or hidden while closing.
    /// </summary>
    const float _widthForButton = 190f;

    const float _flashTiming = 0.25f;

    /// <summary>
    /// Fill units per second, so a full bar from 0 to 1 takes about 0.57 s.
    /// </summary>
    const float _fillSpeed = 1.75f;

	const string _zoneID = "rewardedVideoZone";

    int _actionID;
    Vector3 _worldPosition;
    /// <summary>
    /// Local count of actions left, decremented per tap; with _unitsForCompletion it sets the fill
    /// target as 1 - remaining/units.
    /// </summary>
    int _remaining;
    int _unitsForCompletion;
    float _targetWidth = _widthFolded;
    
    bool _isFolded;
    /// <summary>
    /// Set when DoAction reports completion; it blocks further input and makes Update fold, hide
    /// and pool the button.
    /// </summary>
    bool _isDone;
    float _currentWidth;
    /// <summary>
    /// Set to 1 on each action and decayed to 0 by Update.
    /// </summary>
    float _flashAlpha;
    
    float _fillAmount;
    float _fillTarget;

    void Awake()
    {
        // Hiding folds immediately and deactivates the object, so a fresh instance starts
        // collapsed.
        SetButtonVisibility(false);

        // Refreshes the texts when the language changes; the handler is removed in OnDestroy.
        Localization.onLocalize += SetLabel;
    }

    // Update is called once per frame
    void Update()
    {
        // The rate is 384 width units per 0.25 s, i.e. 1536 per second; at 60 fps the width moves
        // about 25.6 units per frame.
        float normalizedDelta = (_widthOpened - _widthFolded) * RealTime.deltaTime / _widthTiming;

        if (_currentWidth < _targetWidth)
        {
            _currentWidth += normalizedDelta;
            if (_currentWidth >= _widthForEnergy && oEnergyNeeded.gameObject.activeSelf == false)
            {
                oEnergyNeeded.gameObject.SetActive(true);
            }
            if (_currentWidth >= _widthForButton && oActionButton.gameObject.activeSelf == false)
            {
                oActionButton.gameObject.SetActive(true);
            }
            
            // The width can overshoot in one step, so it snaps to the target; the label is shown
            // only once fully open.
            if (_currentWidth >= _targetWidth)
            {
                oLabel.enabled = true;
                
                _currentWidth = _targetWidth;
                _isFolded = false;
            }
        }
        else if (_currentWidth > _targetWidth)
        {
            _currentWidth -= normalizedDelta;
            if (_currentWidth <= _widthForEnergy && oEnergyNeeded.gameObject.activeSelf == true)
            {
                oEnergyNeeded.gameObject.SetActive(false);
            }
            if (_currentWidth <= _widthForButton && oActionButton.gameObject.activeSelf == true)
            {
                oActionButton.gameObject.SetActive(false);
            }
            
            if (_currentWidth <= _targetWidth)
            {
                _currentWidth = _targetWidth;
                _isFolded = true;

                // Only a finished action is pooled, once the fold has fully closed.
                if (_isDone)
                {
                    SetButtonVisibility(false);
                    
                    ActionButtonController.GetInstance().PoolActionButton(_actionID);
                }
            }
        }

        // Clamping to [0, target] stops the fill exactly at the target and keeps it from passing.
        // The button stays locked while the fill moves, so taps can't stack during the animation.
        // This step uses Time.deltaTime, so it halts while timeScale is 0.
        if (_fillAmount != _fillTarget)
        {
            _fillAmount += _fillSpeed * Time.deltaTime;
            _fillAmount = Mathf.Clamp(_fillAmount, 0f, _fillTarget);
            oProgress.fillAmount = _fillAmount;

            oActionButton.GetComponent<ButtonPopup>().SetLocked(true);
        }
        else if (_isDone)
        {
            Fold(false);
        }
        else
        {
            oActionButton.GetComponent<ButtonPopup>().SetLocked(false);
        }

        // Over 0.25 s the alpha falls from 1 to 0 while the scale grows from 1 to 4 (1 + 3 * (1 -
        // alpha)).
        if (_flashAlpha > 0f)
        {
            float normalizedAlpha = RealTime.deltaTime / _flashTiming;

            _flashAlpha -= normalizedAlpha;
            if (_flashAlpha < 0f)
            {
                _flashAlpha = 0f;
            }

            oEnergyFlash.alpha = _flashAlpha;
            oEnergyFlash.transform.localScale = Vector3.one * (1f + 3f * (1f - _flashAlpha));
        }

        // The frame width is truncated to int: 419.9 becomes 419 until the snap.
        oFrame.width = (int)_currentWidth;
    }

    /// <summary>
    /// A non-immediate fold only sets the target and lets Update animate it. An immediate fold
    /// snaps the width, clears the flash and hides the sub-widgets at once.
    /// </summary>
    public void Fold(bool immediate)
    {
        oActionButton.GetComponent<ButtonPopup>().SetLocked(true);
        _targetWidth = _widthFolded;
        
        oLabel.enabled = false;
        
        if (immediate)
        {
            ResetFlash();
            _currentWidth = _targetWidth;
            oFrame.width = (int)_currentWidth;
            
            oEnergyNeeded.gameObject.SetActive(false);
            oActionButton.gameObject.SetActive(false);
            _isFolded = true;
        }
    }

    /// <summary>
    /// Mirrors Fold; the label is switched on by Update when the opening animation arrives.
    /// </summary>
    void Unfold(bool immediate)
    {
        oActionButton.GetComponent<ButtonPopup>().SetLocked(false);
        _targetWidth = _widthOpened;

        if (immediate)
        {
            ResetFlash();
            _currentWidth = _targetWidth;
            oFrame.width = (int)_currentWidth;
            
            oEnergyNeeded.gameObject.SetActive(true);
            oActionButton.gameObject.SetActive(true);
            _isFolded = false;
        }
    }

    /// <summary>
    /// Tracks the anchor after camera movement, then places the indicator from the new position.
    /// </summary>
    void LateUpdate()
    {
        transform.position = UIController.GetInstance().TransformGameCameraPositionToUICameraPosition(_worldPosition);
        UpdateIndicator();
    }
    
    public void SetActionData( Vector3 position, int action )
    {
        // The fill restarts from empty before SetLabel computes the new target.
        _fillTarget = 0f;
        _fillAmount = 0f;
        oProgress.fillAmount = _fillAmount;

        _worldPosition = position;

        transform.position = UIController.GetInstance().TransformGameCameraPositionToUICameraPosition(_worldPosition);
        
        _actionID = action;
        
        SetButtonVisibility(true);
        SetVisualsForActivity();

        // Remaining and unit counts are read only when the manager is loaded and has a current
        // activity; otherwise the previous values stay.
        if (ActivityManager.GetInstance() != null && ActivityManager.GetInstance().IsComplete() && ActivityManager.GetInstance().CurrentActivityID != null)
        {
            ActivityManager.ActionDef def = ActivityManager.GetInstance().GetActionDef(_actionID);
            _remaining = ActivityManager.GetInstance().GetActionRemaining(_actionID);
            _unitsForCompletion = def.unitsForCompletion;
        }
        
        SetLabel();
    }

    public void ActionOpenClose()
    {
        // A finished button ignores toggling while it folds away.
        if (_isDone)
        {
            return;
        }

        if (_isFolded)
        {
            Unfold(false);
        }
        else
        {
            Fold(false);
        }
    }

    public void ActionDoAction()
    {
        if (_isDone)
        {
            return;
        }
    
        // Actions count only while the button is open.
        if (_isFolded == false)
        {            
            if (EnergyManager.GetInstance().currentAmount > 0)
            {
                // The local count drops once per accepted tap; with 5 units, going from 3 to 2
                // remaining moves the fill target from 0.4 to 0.6.
                bool complete = ActivityManager.GetInstance().DoAction(_actionID);

                _remaining--;
                SetLabel();
                
                _flashAlpha = 1f;
                
                if (complete)
                {
                    _isDone = true;
                }
            }
            else
            {
                // With no energy, a popup asks the player; OnEnergyGenPop handles the answer.
                UIController.GetInstance().LoadPopup("STR_OUT_OF_ENERGY_TITLE", "STR_OUT_OF_ENERGY", "STR_OK", "STR_NO", "energy", GenPop.Type.RED, OnEnergyGenPop );
            }
        }
    }
        
    /// <summary>
    /// A yes answer moves to the "moreenergy" screen.
    /// </summary>
    void OnEnergyGenPop(bool result)
    {
        if (result)
        {
            UIController.GetInstance().MoveForward("moreenergy");
        }
    }

    void OnEnergyPopup(EnergyOutPop.Result result)
    {
        if (result == EnergyOutPop.Result.YES)
        {
            UIController.GetInstance().MoveForward("moreenergy");
        }
        else if (result == EnergyOutPop.Result.VIDEO)
        {
            ActionShowAd();
        }
    }

    void SetLabel()
    {
        // Takes the displayed name from the action definition and sets the fill target from the
        // stored counts.
        if (ActivityManager.GetInstance() != null && ActivityManager.GetInstance().IsComplete() && ActivityManager.GetInstance().CurrentActivityID != null)
        {
            ActivityManager.ActionDef def = ActivityManager.GetInstance().GetActionDef(_actionID);
            oLabel.text = Localization.Get( def.displayName );
            oEnergyLabel.text = _remaining.ToString();

            _fillTarget = (1f - (float)_remaining / _unitsForCompletion);
        }
    }

    public void Hide()
    {
        SetButtonVisibility(false);
    }

    void OnDestroy()
    {
        Localization.onLocalize -= SetLabel;
    }

    /// <summary>
    /// Hiding clears the done flag and folds immediately before deactivating; showing only
    /// reactivates.
    /// </summary>
    void SetButtonVisibility(bool visible)
    {
        if (visible == false)
        {
            oLabel.enabled = false;
            _isDone = false;
            
            Fold(true);
        }
        
        gameObject.SetActive(visible);
    }

    /// <summary>
    /// Does nothing until the manager exists and reports complete; then it applies the current
    /// activity's sprite and tint.
    /// </summary>
    void SetVisualsForActivity()
    {
        if (ActivityManager.GetInstance() == null)
        {
            return;
        }

        if (ActivityManager.GetInstance().IsComplete() == false)
        {
            return;
        }

        string spriteName;
        Color tint;
        ActivityManager.GetInstance().GetVisuals(ActivityManager.GetInstance().CurrentActivityID, out spriteName, out tint);

        oIcon.spriteName = spriteName;
        oTint.SetTint(tint);
    }

    void ResetFlash()
    {
        _flashAlpha = 0f;
        
        oEnergyFlash.alpha = _flashAlpha;
        oEnergyFlash.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// The button is judged off-screen by its tint circle's x against half the HUD width. If it is
    /// past the left edge, the arrow sits 150 units inside that edge and points left (180 degrees).
    /// If it is past the right edge, the arrow sits 150 units inside that edge and points right.
    /// The right test runs second and wins if both hold. The arrow shows only while folded.
    /// </summary>
    void UpdateIndicator()
    {
        bool needIndicator = false;
        Vector3 uiPosition = UIController.GetInstance().TransformGameCameraPositionToUICameraPosition(_worldPosition);
        oIndicator.transform.position = uiPosition + _offset;
        Vector3 rotation = Vector3.zero;
        Vector3 direction = Vector3.zero;

        UIWidget hud = UIController.GetInstance().GetHUD().GetComponent<UIWidget>();
        float halfWidth = hud.width * 0.5f;

        float innerCircleWorldX = transform.localPosition.x + oTint.transform.localPosition.x;
        float outerCircleWorldX = transform.localPosition.x + oTint.transform.localPosition.x * 2f;
        
        if (innerCircleWorldX < -halfWidth)
        {
            Vector3 localPosition = oIndicator.transform.localPosition;
            localPosition.x = -halfWidth - transform.localPosition.x + 150f;
            oIndicator.transform.localPosition = localPosition + _offset;
            rotation = new Vector3(0f, 0f, 180f);
            direction = Vector3.left;
            needIndicator = _isFolded;
        }
        if (outerCircleWorldX > halfWidth)
        {
            Vector3 localPosition = oIndicator.transform.localPosition;
            localPosition.x = halfWidth - transform.localPosition.x - 150f;
            oIndicator.transform.localPosition = localPosition + _offset;
            rotation = new Vector3(0f, 0f, 0f);
            direction = Vector3.right;
            needIndicator = _isFolded;
        }

        oIndicator.enabled = needIndicator;

        // The position is shifted by the tint circle's local offset so the arrow lines up with the
        // icon.
        Vector3 origin = oTint.transform.localPosition;
        oIndicator.transform.localPosition = oIndicator.transform.localPosition + origin;
        oIndicator.transform.rotation = Quaternion.Euler(rotation);

        // With amplitude 20 the bob runs from -30 to +10 along the arrow's direction; an on-screen
        // button has zero direction, so it doesn't bob.
        float bob = Mathf.Sin(Time.time * _frequency) * _amplitude - _amplitude * 0.5f;
        Vector3 bobOffset = direction.normalized * bob;
        oIndicator.transform.localPosition = oIndicator.transform.localPosition + bobOffset;
    }

    /// <summary>
    /// Inputs stay disabled until HandleShowResult runs; each ad shown also adds one Inv_Ad item.
    /// </summary>
    public void ActionShowAd()
    {
        InputManager.DisableInputs();
		InventoryManager.GetInstance().AddItem("Inv_Ad", 1);
        ShowOptions options = new ShowOptions { resultCallback = HandleShowResult };
                
        UIController.GetInstance().ShowingVideoAd = true;
		Advertisement.Show(_zoneID, options);
    }

    /// <summary>
    /// Clears the video flag, then re-enables input for every result; a finished ad does so through
    /// the reward method.
    /// </summary>
    private void HandleShowResult(ShowResult result)
    {
        UIController.GetInstance().ShowingVideoAd = false;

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

    // Rewards the user with energy for watching a video to the end
    void RewardUserAndUpdateCooldownTime()
    {
        string key = "Inv_Energy";
        int value = 1;

        string stringToPrint = InventoryManager.GetInstance().GetDisplayString(key, value);
        InventoryManager.GetInstance().AddItem(key, value);

        string message = string.Format(Localization.Get("STR_VIDEO_REWARD"), value, Localization.Get(stringToPrint));

		FlurryListener.VideoAwardGiven();

        InputManager.EnableInputs();
        UIController.GetInstance().LoadPopup("STR_THANK_YOU", message, "STR_OK", null, "kitty", GenPop.Type.GREEN);
    }

    private void AdSkipped()
    {
        InputManager.EnableInputs();
    }

    private void AdFailed()
    {
        InputManager.EnableInputs();
    }
}
