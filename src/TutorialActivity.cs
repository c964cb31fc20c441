/*
 * Displays the activity tutorial overlay until an activity begins, and keeps it in step with the
 * HUD's visibility. Tapping an activity hides the overlay and stops the HUD from showing it again.
 * The tutorial is unloaded by name only when ActivityManager reports an activity starting.
 */
using UnityEngine;

public class TutorialActivity : MonoBehaviour
{
  	/*------------------------------------------------------------------------------------------*/
    /*                                    MEMBER VARIABLES                                      */
	/*------------------------------------------------------------------------------------------*/
    public UIWidget oContainer;

    /*------------------------------------------------------------------------------------------*/
    /*                                     INITIALIZATION                                       */
    /*------------------------------------------------------------------------------------------*/
	void Awake ()
	{
	    // All three subscriptions are made in Awake and removed in OnDestroy; some handlers remove
	    // their own earlier.
	    ScreenHUD.activityTappedEvent += OnActivityTapped;
		ActivityManager.activityBeginEvent += OnActivityBegin;
        ScreenHUD.HUDVisibilityEvent += OnHUDVisibility;
        
        FlurryListener.TutorialActivityStart();
	}

	void OnDestroy ()
	{
	    // Removing a handler that an earlier callback already removed has no effect, so this
	    // cleanup is harmless after either callback.
	    ScreenHUD.activityTappedEvent -= OnActivityTapped;
		ActivityManager.activityBeginEvent -= OnActivityBegin;
        ScreenHUD.HUDVisibilityEvent -= OnHUDVisibility;
	}
	
	void Start ()
	{
	}
	
	void Update ()
	{
	}
	
	/*------------------------------------------------------------------------------------------*/
    /*                                        CALLBACKS                                         */
    /*------------------------------------------------------------------------------------------*/
	private void OnActivityTapped ()
	{
	    // Once tapped, the overlay stays hidden, because HUD visibility changes are no longer
	    // followed.
	    ScreenHUD.activityTappedEvent -= OnActivityTapped;
        ScreenHUD.HUDVisibilityEvent -= OnHUDVisibility;
        
        oContainer.gameObject.SetActive(false);
	}
	
	private void OnActivityBegin (string activityId)
	{
		// The handler removes itself so the activity is counted once before the tutorial unloads
		// itself.
		ActivityManager.activityBeginEvent -= OnActivityBegin;

		FlurryListener.TutorialActivity();
		UIController.GetInstance().UnloadTutorial("TutorialActivity");
	}
	
    private void OnHUDVisibility(bool isVisible)
    {
        // The overlay follows the HUD's visibility until the player taps an activity.
        oContainer.gameObject.SetActive(isVisible);
    }	
}
