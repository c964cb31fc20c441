using UnityEngine;

/// <summary>
/// Points the player at the photo album button while hiding the HUD quest icons. The first album
/// tap restores the icons, logs the step and unloads the tutorial. The panel follows the HUD's
/// visibility until then.
/// </summary>
public class TutorialPhoto : MonoBehaviour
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
	    // Both handlers are attached in Awake and removed by the tap handler or, failing that, in
	    // OnDestroy.
	    ScreenHUD.photoAlbumTappedEvent += OnPhotoTapped;
        ScreenHUD.HUDVisibilityEvent += OnHUDVisibility;
	}

	void OnDestroy ()
	{
	    ScreenHUD.photoAlbumTappedEvent -= OnPhotoTapped;
        ScreenHUD.HUDVisibilityEvent -= OnHUDVisibility;
	}
	
	void Start ()
	{
        ScreenHUD hud = UIController.GetInstance().GetHUD();
        // Quest icons stay hidden until the album is tapped.
        hud.HideQuestIcons();
	}
	
	void Update ()
	{
	}
	
	/*------------------------------------------------------------------------------------------*/
    /*                                        CALLBACKS                                         */
    /*------------------------------------------------------------------------------------------*/
	private void OnPhotoTapped ()
	{
        // Unsubscribing first keeps a later tap or HUD toggle from reaching this component while
        // it unloads.
        ScreenHUD.HUDVisibilityEvent -= OnHUDVisibility;
	    ScreenHUD.photoAlbumTappedEvent -= OnPhotoTapped;

        ScreenHUD hud = UIController.GetInstance().GetHUD();
        // Undoes the HideQuestIcons call made in Start.
        hud.ShowQuestIcons();
        
        FlurryListener.TutorialPhoto();
        
        UIController.GetInstance().UnloadTutorial("TutorialPhoto");
	}
	
    private void OnHUDVisibility(bool isVisible)
    {
        oPanel.gameObject.SetActive(isVisible);
    }
}
