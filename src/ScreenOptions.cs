using UnityEngine;

public class ScreenOptions : ScreenBase
{
    public ButtonMenu oAudio;       // the button that toggles the audio
    public ButtonMenu oMusic;       // the button that toggles the music
    public ButtonMenu oLanguage;    // the button that loads the language selection menu
    public ButtonMenu oHelp;        // the button that toggles the help
    public ButtonMenu oMigrate;     // the button that takes a user to the migration screen
    public ButtonMenu oCredits;     // the button that takes the user to the credits screen
    public ButtonMenu oDownload;    // the button that takes the user to the download prompt screen
    public ButtonMenu oReset;       // the button used to reset the game

    public UISprite oFrame;         // the USprite for the frame of the options screen
    public UISprite oAudioCheck;    // the UISprite to signify audio is on/off
    public UISprite oMusicCheck;    // the UISprite to signify the music is on/off

    /////////////////////////////////////////////////////////////
    // Bootstrap
    /////////////////////////////////////////////////////////////

    void Start()
    {
        RefreshAudio();
        RefreshMusic();

        // Help and migration are hidden because this is false.
        const bool isfunctionalityOn = false;

        oHelp.gameObject.SetActive(isfunctionalityOn);
        oMigrate.gameObject.SetActive(isfunctionalityOn);
    }

    /////////////////////////////////////////////////////////////
    // Button callbacks
    /////////////////////////////////////////////////////////////

    private void ActionCredits()
    {
        MoveForward("credits");
    }

    private void ActionResetGame()
    {
        UIController.GetInstance().LoadPopup("STR_RESET_GAME", "STR_ARE_YOU_SURE_RESET_GAME", "STR_YES", "STR_NO", null, GenPop.Type.RED, DoResetGame);
    }

    private void ActionAudio()
    {
        float value = SoundManager.GetSfxVolume();
        // Toggles between 0 and 1 only when the volume is already 0 or 1; a value in between is
        // mirrored instead.
        value = 1.0f - value;
        SoundManager.SetSfxVolume(value);
        RefreshAudio();
    }

    private void ActionMusic()
    {
        float value = SoundManager.GetMusicVolume();
        value = value > 0.0f ? 0.0f : 1.0f;
        SoundManager.SetMusicVolume(value);
        RefreshMusic();
    }

    private void ActionLanguage()
    {
        MoveForward("language");
    }

    private void ActionMigrate()
    {
        Debug.LogWarning("Migration feature not implemented!");
    }

    private void ActionDownload()
    {
        // Ask for confirmation
        UIController.GetInstance().LoadPopup("STR_REDOWNLOAD_ALL", "STR_ARE_YOU_SURE_REDOWNLOAD_ALL", "STR_YES", "STR_NO", null, GenPop.Type.RED, DoDownloadAll);
    }

    private void ActionHelp() {
        Debug.LogWarning("Help feature not implemented!");
    }

    private void DoResetGame(bool value)
    {
        if (value)
        {
            // Sound settings are stored before PlayerPrefs.DeleteAll and set again afterwards, so
            // a reset keeps the player's sound choices.
            float sfxVolume = SoundManager.GetSfxVolume();
            float musicVolume = SoundManager.GetMusicVolume();

            PlayerPrefs.DeleteAll();
            GameState.GetInstance().ResetState();

            SoundManager.SetSfxVolume(sfxVolume);
            SoundManager.SetMusicVolume(musicVolume);

            MoveForward("reboot");
        }
    }

    private void DoDownloadAll(bool value)
    {
        if (value)
        {
            // Delete local manifest first, so the client has to go redownload everything again
            DownloadManager.DeleteLocalManifest();

            MoveForward("download");
        }
    }

    private void RefreshAudio()
    {
        if (SoundManager.GetSfxVolume() > 0)
        {
            oAudioCheck.spriteName = "options_checkmark_icn";
        }
        else
        {
            oAudioCheck.spriteName = "options_checkmark_not_checked_icn";
        }        
    }

    private void RefreshMusic()
    {
        if (SoundManager.GetMusicVolume() > 0)
        {
            oMusicCheck.spriteName = "options_checkmark_icn";
        }
        else
        {
            oMusicCheck.spriteName = "options_checkmark_not_checked_icn";
        }
    }
}
