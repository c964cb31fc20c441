/*
 * Drives the title screen. It shows the config version, starts the game on a click, and asks for
 * confirmation before quitting on back. The back-press handler is attached in Start and removed in
 * OnDestroy.
 */
using UnityEngine;

public class ScreenTitle : ScreenBase
{
  	/*------------------------------------------------------------------------------------------*/
    /*                                    MEMBER VARIABLES                                      */
	/*------------------------------------------------------------------------------------------*/
    public UILabel oVersion;

    /*------------------------------------------------------------------------------------------*/
    /*                                     INITIALIZATION                                       */
    /*------------------------------------------------------------------------------------------*/
    void Start ()
    {
        // ActionBack is attached to the back press here and removed in OnDestroy.
        InputManager.backPressedEvent += ActionBack;
        
        oVersion.text = ConfigParser.MasterVersion;
    }

  	/*------------------------------------------------------------------------------------------*/
    /*                                        CALLBACKS                                         */
    /*------------------------------------------------------------------------------------------*/
    private void OnClick ()
    {
        SoundManager.PlaySfxById(SoundManager.Sfx.START_GAME);
        
        // A first-time player is sent to the "intro" screen; later launches use MoveForward's
        // default.
        if (GameState.GetInstance().introShown)
        {
			MoveForward();
		}
		else
		{
			MoveForward("intro");
		}
    }

    void OnDestroy ()
    {
        // Clean up
        InputManager.backPressedEvent -= ActionBack;
    }

    public override void ActionBack ()
    {
        UIController.GetInstance().LoadPopup("STR_QUIT_TITLE", "STR_QUIT", "STR_YES", "STR_NO", null, GenPop.Type.RED,
            delegate (bool r) 
		    {
			    // Application.Quit runs only when the player answers yes.
			    if (r)
			    {
				    Application.Quit();
			    }
		    }
        );
    }
}
