/*
 * Points the player at the inventory button while hiding the HUD quest icons. The first inventory
 * tap restores the icons, logs the step and unloads the tutorial. The overlay panel shows and
 * hides with the HUD until then.
 */
using UnityEngine;

public class TutorialInventory : MonoBehaviour
{
  	/*------------------------------------------------------------------------------------------*/
    /*                                    MEMBER VARIABLES                                      */
	/*------------------------------------------------------------------------------------------*/
    public UIWidget oPanel;

    /*------------------------------------------------------------------------------------------*/
    /*                                     INITIALIZATION                                       */
    /*------------------------------------------------------------------------------------------*/
	void Awake ()
	{
	    // Both handlers are attached in Awake; the tap handler removes them itself, and OnDestroy
	    // removes any still attached.
	    ScreenHUD.inventoryTappedEvent += OnInventoryTapped;
        ScreenHUD.HUDVisibilityEvent += OnHUDVisibility;
        
        FlurryListener.TutorialInventoryStart();
	}

	void OnDestroy ()
	{
	    ScreenHUD.inventoryTappedEvent -= OnInventoryTapped;
        ScreenHUD.HUDVisibilityEvent -= OnHUDVisibility;
	}
	
	void Start ()
	{
        ScreenHUD hud = UIController.GetInstance().GetHUD();
        // Quest icons stay hidden for as long as the tutorial is waiting for the tap.
        hud.HideQuestIcons();
	}
	
	void Update ()
	{
	}
	
	/*------------------------------------------------------------------------------------------*/
    /*                                        CALLBACKS                                         */
    /*------------------------------------------------------------------------------------------*/
	private void OnInventoryTapped ()
	{
        // The handlers are removed first so that a second tap or HUD toggle during the unload has
        // no effect.
        ScreenHUD.HUDVisibilityEvent -= OnHUDVisibility;
	    ScreenHUD.inventoryTappedEvent -= OnInventoryTapped;

        ScreenHUD hud = UIController.GetInstance().GetHUD();
        // Restores the icons hidden in Start before the tutorial unloads itself.
        hud.ShowQuestIcons();
        
        FlurryListener.TutorialInventory();
        
        UIController.GetInstance().UnloadTutorial("TutorialInventory");
	}
	
    private void OnHUDVisibility(bool isVisible)
    {
        // The panel follows the HUD's visibility until the inventory is tapped.
        oPanel.gameObject.SetActive(isVisible);
    }	
}
