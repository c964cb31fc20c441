/*
 * Shows a pointer to the HUD city button until the player changes room, then logs the step and
 * unloads itself. The pointer is repositioned every frame in LateUpdate and shows or hides with
 * the HUD.
 */
using UnityEngine;

public class TutorialExit : MonoBehaviour
{
  	/*------------------------------------------------------------------------------------------*/
    /*                                    MEMBER VARIABLES                                      */
	/*------------------------------------------------------------------------------------------*/
    public UIWidget oPanel;
    /// <summary>
    /// The room the tutorial started in; the tutorial finishes on the first change to a different
    /// room.
    /// </summary>
    private string  _currentRoom;
    
  	/*------------------------------------------------------------------------------------------*/
    /*                                         INITIALIZE                                       */
	/*------------------------------------------------------------------------------------------*/
	void Awake ()
	{
	    RoomManager.roomChangedEvent += OnRoomChanged;
        ScreenHUD.HUDVisibilityEvent += OnHUDVisibility;

        // May be empty, in which case OnRoomChanged takes the first reported room as the start.
        _currentRoom = RoomManager.GetInstance().CurrentRoom;
        
        FlurryListener.TutorialExitStart();
	}

	void OnDestroy ()
	{
	    RoomManager.roomChangedEvent -= OnRoomChanged;
        ScreenHUD.HUDVisibilityEvent -= OnHUDVisibility;
	}
	
	void Update ()
	{
	}
	
	/// <summary>
	/// Runs after the frame's Update calls so the panel follows the city button's latest position.
	/// </summary>
	void LateUpdate ()
	{
        ScreenHUD hud = UIController.GetInstance().GetHUD();
        // The HUD's left edge: a width of 1000 gives a limit of -500.
        float hudLimitX = -(hud.GetComponent<UIWidget>().width * 0.5f);
        
        Vector3 pos = hud.oCityButton.transform.localPosition;
        if (pos.x < hudLimitX)
        {
            pos.x = hudLimitX;
        }
        // With that limit, a button at x -560 is clamped to -500, so the panel sits at -360.
        pos.x += 140f;
        
		oPanel.transform.localPosition = pos;
	}
	
  	/*------------------------------------------------------------------------------------------*/
    /*                                        CALLBACKS                                         */
    /*------------------------------------------------------------------------------------------*/
	private void OnRoomChanged (string newRoom)
	{
		// An empty start room is filled from the first change instead of counting that change as
		// leaving.
		if (string.IsNullOrEmpty(_currentRoom))
		{
			_currentRoom = newRoom;
		}
		else if (newRoom != _currentRoom)
		{
	        // The handlers are removed before the unload so the analytics event and the unload
	        // happen once.
	        RoomManager.roomChangedEvent -= OnRoomChanged;
	        ScreenHUD.HUDVisibilityEvent -= OnHUDVisibility;
	        
		    FlurryListener.TutorialExit();
		    
			UIController.GetInstance().UnloadTutorial("TutorialExit");
		}
	}
	
    private void OnHUDVisibility(bool isVisible)
    {
        oPanel.gameObject.SetActive(isVisible);
    }
}
