/*
 * Shows a scrolling label that starts with a header of app information, version numbers and the
 * player's ally code, followed by text loaded asynchronously from the "credits" bundle. If that
 * load fails, only the header is shown. The label scrolls upward by itself until the player
 * presses it, and a drag then moves it by hand; automatic scrolling resumes one second after the
 * last drag. AdjustY clamps every move between the starting Y and the label height. A checkbox
 * toggles a tracking opt-out and asks for confirmation before opting out.
 */
using UnityEngine;

/// <summary>
/// ScreenCredits:  This screen is for End-User License Agreement (EULA), Legal and FAQ
/// </summary>
public class ScreenCredits  : ScreenBase
{
    /// <summary>
    /// Seconds after the most recent drag before automatic scrolling starts again.
    /// </summary>
    const float _scrolldelay = 1.0f;
    /// <summary>
    /// Automatic scroll speed in local units per second; at 60 frames per second this is about 0.67
    /// units per frame.
    /// </summary>
    const float _scrollspeed = 40f;

    public UILabel oText;
    public ButtonIcon oOptOut;

    bool        _isPressed;
    /// <summary>
    /// Lower clamp and reset point for the label's local Y, captured once in Start.
    /// </summary>
    float       _startY;
    /// <summary>
    /// Upper clamp, set to the label height once text is assigned, and 0 before that.
    /// </summary>
    float       _finishY;
    /// <summary>
    /// Time.time at or after which Update scrolls; it starts at 0, so scrolling is active from the
    /// first frame.
    /// </summary>
    float       _autoScrollStart;

    // MonoBehaviours
    private void Awake() {}

    private void Start()
    {
        // Read before anything moves the label, so it records the resting position.
        _startY = oText.transform.localPosition.y;
        _isPressed = false;
        LoadCredits();
        RefreshOptOut();
    }

    private void Update()
    {   
        // Holding a press stops automatic scrolling even when there is no drag.
        if(_isPressed == false)
        {
            if (Time.time >= _autoScrollStart)
            {
                AdjustY(_scrollspeed * Time.deltaTime);
            }
        }
    }

    public void LoadCredits()
    {
        BundleManager bManager = BundleManager.GetInstance();
        // The result arrives later through CreditsSuccess or CreditsFailure.
        bManager.RequestAsync( "credits", "English", typeof(TextAsset), CreditsSuccess, CreditsFailure, false, false );
    }

    private void CreditsSuccess(int id, string bundle, string file, Object asset)
    {
        TextAsset credits = asset as TextAsset;
        RollCredits(credits.text);
    }

    private void CreditsFailure(int id, string bundle, string file, string error)
    {
        Debug.LogError("ScreenCredits: CRITICAL: unable to load with error " + error);
        // An empty body still shows the version header.
        RollCredits(string.Empty);
    }

    private void RollCredits(string text)
    {
        string secString = Localization.Get( "STR_APP_INFO" );
        secString += "\n" + Localization.Get( "STR_CREDITS_CLIENT" ) + ": " + ConfigParser.MasterVersion + " (" + ConfigParser.SubVersion + ")";
        secString += "\n" + Localization.Get( "STR_CREDITS_TEXT" ) + ": " + Localization.Get( "LOC_VERSION" );
        secString += "\n" + Localization.Get( "STR_CREDITS_ASSETS" ) + ": " + ConfigParser.GetInstance().Version;
        secString += "\n" + Localization.Get( "STR_CREDITS_FRIEND_CODE" ) + ": " + GameState.GetInstance().allyCode;
        secString += "\n\n" + text;

        oText.text = secString;
        // Label 800 units tall: the local Y can rise to 800 before clamping.
        _finishY = oText.height;

        // New text starts scrolling at once, with no delay.
        _autoScrollStart = Time.time;

        // AdjustY adds to the current position, so the difference moves the label back to _startY.
        AdjustY(_startY - oText.transform.localPosition.y);
    }

    // Event Actions
    public override void ActionBack()
    {
        FinishedCredits();
    }

    void ActionLegal()
    {
        Application.OpenURL("http://www.studio.example/legal");
    }

    void ActionFAQ()
    {
        Application.OpenURL("http://www.studio.example/faq");
    }

    public void FinishedCredits()
    {
        // Releases assets that are no longer referenced before leaving the screen.
        Resources.UnloadUnusedAssets();        
        MoveBackward();
    }

    void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            _isPressed = true;
        }
        else
        {
            _isPressed = false;
        }
    }

    void OnDrag(Vector2 delta)
    {
        if (_isPressed)
        {
            AdjustY(delta.y);

            // Each drag pushes the restart time forward, so automatic scrolling resumes
            // _scrolldelay seconds after the last drag.
            _autoScrollStart = Time.time + _scrolldelay;
        }
    }

    void AdjustY(float delta)
    {
        Vector3 pos = oText.transform.localPosition;

        pos.y += delta;

        // With _startY 0 and _finishY 800, a position of 790 plus a delta of 40 becomes 830 and is
        // clamped to 800.
        if (pos.y < _startY)
        {
            pos.y = _startY;
        }
        else if (pos.y > _finishY)
        {
            pos.y = _finishY;
        }

        oText.transform.localPosition = pos;
    }

    void OnOptOut()
    {
        if( FlurryListener.GetOptOut() )
        {
            FlurryListener.SetOptOut( false );
            FlurryListener.OptInTracking();
            RefreshOptOut();
        }else{
            // Tracking stops at once while the confirmation popup is open; DoOptOut then either
            // stores the opt-out flag or turns tracking back on.
            FlurryListener.OptOutTracking();
            UIController.GetInstance().LoadPopup("STR_OPT_OUT_TITLE", "STR_OPT_OUT_MESSAGE", "STR_YES","STR_NO",null,GenPop.Type.GREEN, DoOptOut);
        }
    }

    void DoOptOut(bool value)
    {
        if( value )
        {
            FlurryListener.SetOptOut( true );
            RefreshOptOut();
        }else{
            // Declining turns tracking back on; the stored flag was never changed, so the checkbox
            // keeps its state.
            FlurryListener.OptInTracking();
        }
    }

    void RefreshOptOut()
    {
        // The checkbox is unchecked when the player has opted out, so a check mark means tracking
        // is on.
        if( FlurryListener.GetOptOut() )
        {
            oOptOut.OverrideIcon("options_checkmark_not_checked_icn", "options_checkmark_not_checked_icn");
        }
        else
        {
            oOptOut.OverrideIcon("options_checkmark_icn", "options_checkmark_icn");
        }
    }
}
