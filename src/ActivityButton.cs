/*
 * Drives a world-anchored button that starts an activity. SetData stores the anchor and the
 * activity ID, then fills the icon, tint, name and energy cost from ActivityManager. LateUpdate
 * keeps the button over its world point, and a tap asks the manager to start the activity. Show
 * and Hide toggle the frame and replay a scale tween on show.
 */
using UnityEngine;
using BestHTTP;
using Newtonsoft.Json;

public class ActivityButton : MonoBehaviour
{
    public UILabel  oLabel;
    public UISprite oIcon;
    public UISprite oFrame;
    public UISprite oTint;
    public UILabel  oEnergy;

    string _activityID;
    Vector3 _worldPosition;
    bool _isFolded;
    bool _isVisible;
    
    void Awake()
    {
        // Starting as visible makes the following hide register as a change, so the frame really
        // gets deactivated.
        _isVisible = true;
        SetButtonVisibility(false);

        // Relabels on language change; the handler is removed in OnDestroy.
        Localization.onLocalize += SetLabel;
    }
    
    public void SetData(Vector3 position, string activityID )
    {
        _worldPosition = position;

        transform.position = UIController.GetInstance().TransformGameCameraPositionToUICameraPosition(_worldPosition);
        _activityID = activityID;
        SetVisualsForActivity();

        SetLabel();
    }

    void LateUpdate()
    {
        transform.position = UIController.GetInstance().TransformGameCameraPositionToUICameraPosition(_worldPosition);
    }

    public void ActionBeginActivity()
    {
        if (ActivityManager.GetInstance() != null)
        {
            ActivityManager.GetInstance().StartActivity( _activityID );
        }
    }

    void SetLabel()
    {
        // The name is set only when the manager is loaded and an ID has been assigned.
        if (ActivityManager.GetInstance() != null && ActivityManager.GetInstance().IsComplete() && _activityID != null)
        {
            ActivityManager.ActivityDef def = ActivityManager.GetInstance().GetActivityDef(_activityID);
            oLabel.text = Localization.Get( def.displayName );
        }
    }

    public void Hide()
    {
        SetButtonVisibility(false);
    }

    public void Show()
    {
        SetButtonVisibility(true);
    }

    void OnDestroy()
    {
        Localization.onLocalize -= SetLabel;
    }

    void SetButtonVisibility(bool visible)
    {
        // Acts only on a real change, so repeated Show calls don't restart the spawn tween.
        if (_isVisible != visible)
        {
            _isVisible = visible;
            
            if (visible == false)
            {
            }
            else
            {
                // Replays the scale tween from its start each time the button appears.
                TweenScale spawn = oFrame.GetComponent<TweenScale>();
                spawn.ResetToBeginning();
                spawn.PlayForward();
            }
            
            oFrame.gameObject.SetActive(visible);
        }
    }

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
        ActivityManager.GetInstance().GetVisuals(_activityID, out spriteName, out tint);

        oIcon.spriteName = spriteName;
        oTint.color = tint;

        // The energy cost is looked up by the activity's inventoryIcon and shown as, for example,
        // "x5".
        string inventoryIcon = ActivityManager.GetInstance().GetActivityDef(_activityID).inventoryIcon;
        int energyAmount = ActivityManager.GetInstance().GetActivityUnitsForCompletion(inventoryIcon);
        
        oEnergy.text = "x" + energyAmount.ToString();
    }
}
