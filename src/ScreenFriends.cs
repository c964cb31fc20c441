/*
 * Lists the player's allies four per page, fetches each visible ally's worn clothing and gift
 * statistics from the server, and sends one gift to every ally at once under a cooldown. Start
 * loads the ally list, pagination and the time of the last send from GameState. Update refreshes
 * the received-gift display every quarter second and locks or unlocks the send button from the
 * cooldown and _giftSendingState. Server replies arrive in callbacks that may run after the screen
 * is destroyed, so the static _instanceExists flag gates their UI work. Static events let tutorial
 * code react to loading, gift sending and the back button.
 */
using BestHTTP;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScreenFriends : ScreenBase
{
    /// <summary>
    /// Seconds between refreshes of the received-gift display in Update.
    /// </summary>
    private const float _GIFT_HEART_UPDATE_DELAY = 0.25f;

    /// <summary>
    /// One entry of the games array in the ally-state response; field names match the JSON keys for
    /// deserialization.
    /// </summary>
    private class AllyState
    {
        public string game_id;
        public Dictionary<string,string> activeClothing;
        public AllyPlayerStats playerStatistics;
    }

    public class AllyPlayerStats
    {
        public int totalGiftsSent;
        public string maxAttribute;
    }

    /// <summary>
    /// Root object of the ally-state response JSON.
    /// </summary>
    private class AllyStateContainer
    {
        public AllyState[] games;
    }

    private const int _ALLIES_PER_PAGE   = 4;

    private List<GameState.AllyInfoPair>    _allyList;
    /// <summary>
    /// Static, so the chosen page survives closing the screen and is shown again on reopening.
    /// </summary>
    static int                              _page       = 0;

    public UISprite                         oFrameOnline;
    public UISprite                         oFrameOffline;

    public FriendInfo[]                     oFriendInfos;
    public ButtonMenu                       oSendButton;
    public UILabel                          oSendLabel;
    public ButtonMenu                       oReceiveButton;
    public UISprite                         oGifts;
    public UILabel                          oGiftCount;
    public UILabel                          oPlayerCode;

    public UISprite                         oPrevious;
    public UISprite                         oNext;
    public UILabel                          oPageNumber;

    public delegate void ScreenFriendsGiftSentDelegate();
    /// <summary>
    /// Raised after the gift popup is dismissed, on success and on error alike.
    /// </summary>
    public static event ScreenFriendsGiftSentDelegate screenFriendsGiftSent;

    public delegate void ScreenFriendsLoadedDelegate();
    /// <summary>
    /// Raised after ally states are applied, even when the request failed, as long as the screen
    /// still exists.
    /// </summary>
    public static event ScreenFriendsLoadedDelegate screenFriendsLoadedEvent;

    public delegate void ScreenFriendsTutorialBackPressedDelegate();
    /// <summary>
    /// While any handler is subscribed, ActionBack calls it instead of leaving the screen.
    /// </summary>
    public static event ScreenFriendsTutorialBackPressedDelegate screenFriendsTutorialBackPressed;

    // Lock the Send Button until we've received a message from the server indicating we can send
    enum GiftSendingState { Ready = 0, InProcess, Error };

    /// <summary>
    /// Only in the Ready state does ActionGift send and Update unlock the send button.
    /// </summary>
    GiftSendingState            _giftSendingState;
    /// <summary>
    /// Time of the last successful send in GameState.Now time; TimeToRecharge measures the cooldown
    /// from it.
    /// </summary>
    DateTime                    _lastSend;
    float                       _giftRechargeTime;
    /// <summary>
    /// Replaced in Start with the index of the last page.
    /// </summary>
    int                         _lastPage               = _ALLIES_PER_PAGE;
    float                       _receiveButtonUpdateTime;
    /// <summary>
    /// Static so that server callbacks still running after OnDestroy can tell that the screen is
    /// gone.
    /// </summary>
    static bool                 _instanceExists         = false;

    void OnDestroy()
    {
        // Gives the back button back to the screen beneath.
        _instanceExists = false;

        InputManager.backPressedEvent -= ActionBack;
    }
    // MonoBehaviours
    void Start()
    {
        _instanceExists = true;

        // Swaps the base handler for this override, so a subscribed tutorial handler can intercept
        // the back button.
        InputManager.backPressedEvent -= base.ActionBack;
        InputManager.backPressedEvent += ActionBack;

        _giftRechargeTime = GameSettings.GetInstance().giftRechargeTime;

        // Rounded up; with maxAllies 10 and 4 per page this gives 2, so pages 0 to 2 hold all ten.
        _lastPage       = (GameSettings.GetInstance().maxAllies + _ALLIES_PER_PAGE - 1) / _ALLIES_PER_PAGE - 1;
        // Keeps one page when maxAllies is 0.
        _lastPage       = Mathf.Max( 0, _lastPage );
        
        // Stays locked until Update decides from the cooldown.
        oSendButton.SetLocked(true);
        _receiveButtonUpdateTime    = Time.time;

        oPlayerCode.text = Localization.Get ("STR_YOUR_ID") + " " + GameState.GetInstance().allyCode;

        // See if the GameState has an overridden time
        string giftDate = GameState.GetInstance().lastGiftSend;
        // The third argument is a time one full recharge period in the past; if that becomes
        // _lastSend, the cooldown is already over.
        bool giftDateValid = Utils.ParseDateTime( giftDate, out _lastSend, GameState.GetInstance().Now.AddSeconds( -GameSettings.GetInstance().giftRechargeTime ) );

        // Save the gift date for the tutorial override
        if ( !giftDateValid )
        {
            // Stores the value that was used, so later opens of the screen read the same time.
            GameState.GetInstance().lastGiftSend = _lastSend.ToString();
        }

        GetAllyList();
        ShowGifts( GameState.GetInstance().GetGiftCount() );
    }

    // Update()
    void Update()
    {
        // Default label, which is overwritten below with a countdown while the cooldown runs.
        oSendLabel.text =  Localization.Get( "STR_GIFT_ALL" );
        float now = Time.time;

        // Refresh the heart display periodically
        if( now - _receiveButtonUpdateTime >= _GIFT_HEART_UPDATE_DELAY )
        {
            _receiveButtonUpdateTime = now;
            ShowGifts( GameState.GetInstance().GetGiftCount() );
        }

        if (_allyList.Count > 0)
        {
            TimeSpan time = TimeToRecharge();

            // cooldown in progress
            if (time.TotalSeconds >= 0)
            {
                oSendLabel.text = Utils.FormatTime(time.TotalSeconds, true);
                oSendButton.SetLocked(true);
            }
            else if (_giftSendingState == GiftSendingState.Ready)
            {
                oSendButton.SetLocked(false);
            }
        }
        else
        {
            // With no allies there is nobody to send to.
            oSendButton.SetLocked(true);
        }
    }

    /// <summary>
    /// Hides the static frame
    /// </summary>
    public void HideFrame()
    {
        for (int i = 1; i < oFriendInfos.Length; i++)
        {
            oFriendInfos[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the static frame
    /// </summary>
    public void ShowFrame()
    {
        for (int i = 0; i < oFriendInfos.Length; i++)
        {
            oFriendInfos[i].gameObject.SetActive(true);
        }
    }

    public void UpdatePaginationControls()
    {
        int pageNumber = _page + 1;
        int totalPages = _lastPage + 1;

        // Localization came out of special tag gear and was modified by code
        string pageLocal = Localization.Get( "STR_PAGE_X_OF_Y_2LINES");
        // On _page 1 with _lastPage 2, the format receives "2" and "3".
        oPageNumber.text = string.Format(pageLocal, pageNumber.ToString(), totalPages.ToString());

        // Always show the page number
        oPageNumber.gameObject.SetActive(true);

        // Calculate the powers of the arrows
        if (_page == 0)
        {
            // Left should be hidden
            oPrevious.gameObject.SetActive(false);
            // Hidden too when this is the only page.
            oNext.gameObject.SetActive(_lastPage > 0);

        }
        else if (_page == _lastPage)
        {
            // Right should be hidden
            oPrevious.gameObject.SetActive(true);
            oNext.gameObject.SetActive(false);

        }
        else
        {
            // Show Both
            oPrevious.gameObject.SetActive(true);
            oNext.gameObject.SetActive(true);
        }
    }

    public void GetAllyList()
    {
        _allyList = GameState.GetInstance().GetAllies();
        // Both ShowAllyList and UpdatePaginationControls read _page and the freshly loaded list.
        ShowAllyList();
        UpdatePaginationControls();
    }

    private void ShowAllyList()
    {
        // With 6 allies on _page 1, slots 0 and 1 show allies 4 and 5, slot 2 (index 6, equal to
        // Count) gets the extra true flag, and slot 3 is hidden.
        int beginIndex = _page * _ALLIES_PER_PAGE;
        for( int i=0; i<_ALLIES_PER_PAGE; i++ )
        {
            if( beginIndex < _allyList.Count )
            {
                oFriendInfos[i].Set( _allyList[beginIndex].ally_code, _allyList[beginIndex].game_id, this );
            }else if(beginIndex == _allyList.Count){
                // Only the single slot right after the last ally receives this extra flag.
                oFriendInfos[i].Set(null,null,this,true);
            }
            else
            {
                oFriendInfos[i].Set(null, null, this);    // Hides the slot
            }

            beginIndex++;
        }

        // Clothing and statistics are filled in later by OnGetAllyStates.
        GetAllyStates();
    }

    /// <summary>
    /// Queues a request for ally states
    /// </summary>
    void GetAllyStates()
    {
        // Count up to a max of _ALLIES_PER_PAGE
        // Build request key
        int start = _page * _ALLIES_PER_PAGE;
        // Exclusive end; the loop also stops early at the end of the list.
        int end = start + _ALLIES_PER_PAGE;
        string key = string.Empty;

        for (int i = start; i < end; i++ )
        {
            if( i < _allyList.Count )
            {
                // Allies "a" and "b" on this page produce
                // "games=a&games=b&sections=activeClothing&sections=playerStatistics".
                key += "games=" + _allyList[i].game_id + "&";
            }
            else
            {
                break;
            }
        }

        // A page with no allies sends no request, so the loaded event is not raised.
        if( !string.IsNullOrEmpty(key) )
        {
            key += "sections=activeClothing&sections=playerStatistics";
            HTTPRequest request = RequestSigner.createHTTPRequest( HTTPMethods.Get, "/api/v2/games", key, OnGetAllyStates );
            request.Send();
        }
    }

    void OnGetAllyStates( HTTPRequest request, HTTPResponse response )
    {
        AllyStateContainer container = null;

        if (response == null)
        {
            Debug.Log("Server could not be reached for ally states.");
        }
        else if( response.StatusCode == 204 || response.StatusCode == 200 )
        {
            string data = response.DataAsText;
            container = JsonConvert.DeserializeObject<AllyStateContainer>(data);
        }
        else
        {
            Debug.Log("Response code " + response.StatusCode + " when requesting ally states.");
        }

        // Set each card
        if (_instanceExists)
        {
            // Also runs when the request failed, so every displayed ally falls back to default
            // clothes.
            for( int i=0; i<_ALLIES_PER_PAGE; i++ )
            {
                bool adjusted = false;

                if (container != null && container.games != null)
                {
                    for (int j = 0; j < container.games.Length; j++)
                    {
                        // Matched by game id rather than by position, against the id each slot
                        // received in ShowAllyList.
                        if (container.games[j].game_id == oFriendInfos[i].GameID)
                        {
                            oFriendInfos[i].SetClothes(container.games[j].activeClothing);

                            adjusted = true;

                            // There may be some null records here
                            if (container.games[j].playerStatistics != null)
                            {
                                oFriendInfos[i].GiftCount = container.games[j].playerStatistics.totalGiftsSent;
                                oFriendInfos[i].BestAttribute = container.games[j].playerStatistics.maxAttribute;
                            }

                            break;
                        }
                    }
                }

                // Slots that still show an ally but had no match get default clothes and a zero
                // gift count; empty slots are left alone.
                if (!adjusted && oFriendInfos[i].IsDisplayingAlly)
                {
                    Debug.Log("Unable to get activeClothing for ally game_id: " + oFriendInfos[i].GameID);
                    oFriendInfos[i].SetDefaultClothes();
                    oFriendInfos[i].GiftCount = 0;
                }
            }

            if (screenFriendsLoadedEvent != null)
            {
                screenFriendsLoadedEvent();
            }
        }
    }

    public void DeleteAlly( string allygameID )
    {
        GameState.GetInstance().RemoveAlly( allygameID );
        // Reloads the list from GameState and redraws the current page and the arrows.
        GetAllyList();
    }

    // Event Actions
    public override void ActionBack()
    {
        if (screenFriendsTutorialBackPressed != null)
        {
            screenFriendsTutorialBackPressed();
        }
        else
        {
            base.ActionBack();
        }
    }

    public void ActionPrevious()
    {
        // Clamped: on page 0 this leaves _page at 0, and ActionNext stops at _lastPage in the same
        // way.
        _page -= (_page > 0) ? 1 : 0;
        UpdatePaginationControls();
        ShowAllyList();
    }

    public void ActionNext()
    {
        _page += (_page < _lastPage) ? 1 : 0;
        UpdatePaginationControls();
        ShowAllyList();
    }

    public void ActionAddFriend()
    {
        MoveForward( "addfriend" );
    }

    public void ActionGift()
    {
        // Ignores repeated taps while a send is in process or after a failed send.
        if (_giftSendingState != GiftSendingState.Ready)
            return;

        _giftSendingState = GiftSendingState.InProcess;
        oSendButton.SetLocked(true);
        SendGifts();
    }

    public void ActionReceive()
    {
        // Locks at once against repeated claims; ShowGifts in Update re-evaluates the lock from
        // the gift count within a quarter second.
        oReceiveButton.SetLocked(true);
        GameState.GetInstance().ClaimGifts();
    }

    /// <summary>
    /// Property that returns the amount of time left to send the gift hearts
    /// </summary>
    private TimeSpan TimeToRecharge()
    {
        // Recharge time minus the time elapsed since _lastSend; a 3600 s recharge with 3700 s
        // elapsed gives -100 s, which means ready.
        return TimeSpan.FromSeconds(_giftRechargeTime) - (GameState.GetInstance().Now - _lastSend);
    }

    private void SendGifts()
    {
        // generating a list of the game ids for all the allies we have
        var gifts = new Dictionary<string, string>();
        // The body asks for one of the configured gift item per ally and is serialized as a
        // one-entry JSON object.
        gifts.Add( GameSettings.GetInstance().giftItemShortName, "1" );

        string query = string.Empty;
        // Includes every ally, not only those on the current page.
        for (int i = 0; i < _allyList.Count; i++)
        {
            query += "games=" + _allyList[i].game_id + "&";
        }

        //remove last "&"
        query = query.TrimEnd( '&' );

        //sending the request to the server.
        HTTPRequest request = RequestSigner.createHTTPRequest(HTTPMethods.Post, "/api/v2/gifts", query, JsonConvert.SerializeObject( gifts ), OnSendGifts);
        request.Send();
    }

    void OnSendGifts(HTTPRequest request, HTTPResponse response)
    {
        // Only a 204 reply counts as success.
        if (response == null || response.StatusCode != 204)
        {
            if (response == null)
            {
                Debug.Log("Server could not be reached for gift send.");
            }
            else
            {
                Debug.Log("Response code " + response.StatusCode + " when requesting gift send.");
            }

            // Additional protection against dead screens
            if( _instanceExists )
            {
                // The screen is hidden while the popup is up; OnSendError shows it again.
                this.gameObject.SetActive(false);
                UIController.GetInstance().LoadPopup("STR_SEND_GIFTS_TITLE", "STR_SERVER_ERROR", "STR_OK", null, "kitty", GenPop.Type.RED, OnSendError );
            }
        }
        else
        {
            // store the time at which the gift send request happened to start a timer
            _lastSend = GameState.GetInstance().Now;
            // Persisted so that Start restores the cooldown when the screen is opened again.
            GameState.GetInstance().lastGiftSend = _lastSend.ToString();
            // Local counters and analytics are credited only once the server took the gifts.
            GameState.GetInstance().creditGiftsSent(_allyList.Count);
            FlurryListener.onGiftSent(_allyList.Count);

            // Additional protection against dead screens
            if( _instanceExists )
            {
                // The screen is hidden while the popup is up; OnSendConfirm shows it again.
                this.gameObject.SetActive(false);
                UIController.GetInstance().LoadPopup("STR_THANK_YOU","STR_GIFT_SENT","STR_OK",null,"kittyDaniel",GenPop.Type.GREEN, OnSendConfirm );
            }
        }
    }

    void OnSendError( bool result )
    {
        if (screenFriendsGiftSent != null)
        {
            screenFriendsGiftSent();
        }

        if( _instanceExists )
        {
            this.gameObject.SetActive(true);
            // The Error state keeps ActionGift inert, and Update no longer unlocks the send
            // button.
            _giftSendingState       = GiftSendingState.Error;
        }
    }

    void OnSendConfirm( bool result )
    {
        if (screenFriendsGiftSent != null)
        {
            screenFriendsGiftSent();
        }

        if( _instanceExists )
        {
            this.gameObject.SetActive(true);
            // Back to Ready, but the cooldown restarted with this send, so the button stays locked
            // for the full recharge time.
            _giftSendingState       = GiftSendingState.Ready;
        }
    }

    /// <summary>
    /// copies Player's ally code
    /// </summary>
    public void ActionCopy()
    {
        UniPasteBoard.SetClipBoardString(GameState.GetInstance().allyCode);
    }

    /// <summary>
    /// this method displays the number of hearts and enables/disables the hearts and the gift count label
    /// </summary>
    void ShowGifts( int number )
    {
        // Hearts and count are hidden when there is nothing to claim.
        oGifts.enabled = number > 0;
        oGiftCount.enabled = number > 0;
        oReceiveButton.SetLocked(number == 0);
        oGiftCount.text = number.ToString();
    }

    public void OverrideRechargeForTutorial()
    {
        // One full recharge period in the past makes TimeToRecharge zero, so the send button
        // unlocks on a following frame if the state is Ready.
        _lastSend = GameState.GetInstance().Now.AddSeconds( -GameSettings.GetInstance().giftRechargeTime );
    }
}
