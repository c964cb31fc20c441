/*
 * Lets the player add an ally by code. The input accepts only letters, digits and '-'. Submitting
 * checks the code locally, then queries /api/v1/ally_codes through RequestSigner. On a match,
 * every game ID found is stored as an ally and the screen goes back. The submit button stays
 * locked while the request is pending.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BestHTTP;

public class FriendAdd : ScreenBase 
{
	public UILabel 			oCodeLabel;
	public UIInput			oUIInput;
	public ButtonPopup		oButton;

	// Use this for initialization
	void Start()
	{
		oUIInput.onValidate = MyValidate;
	}
	
	// Update is called once per frame
	void Update () 
	{
	}	
	
	/// <summary>
	/// Any character other than ASCII letters, digits and '-' maps to '\0', which rejects it.
	/// </summary>
	static private char MyValidate(string text, int charIndex, char addedChar)
	{
		if( (addedChar >= 'a' && addedChar <= 'z') || (addedChar >= 'A' && addedChar <= 'Z') || (addedChar >= '0' && addedChar <= '9') || '-' == addedChar )
		{
			return addedChar;
		}
		
		return '\0';
	}

	void ActionSubmitCode()
	{
		// Codes that are not exactly 8 characters are ignored with no feedback.
		if( oCodeLabel.text.Length == 8 )
		{
            oButton.SetLocked( true );

            // Comparisons use the lowercased code, so "AbCd1234" is checked as "abcd1234".
            string allyCode = oCodeLabel.text.ToLowerInvariant();
            // The literal "xxxxxxxx" is refused with the same popup as a failed lookup.
            if( string.IsNullOrEmpty( allyCode ) || allyCode.Equals( "xxxxxxxx" ) )
            {
                UIController.GetInstance().LoadPopup( "STR_FRIEND_ADD_FAIL_TITLE", "STR_FRIEND_ADD_FAIL", "STR_OK", null, "kitty", GenPop.Type.RED );
                oButton.SetLocked( false );
            }
            else if( GameState.GetInstance().allyCode == allyCode )
            {
                UIController.GetInstance().LoadPopup( "STR_ADD_FRIEND", "STR_ADD_SELF", "STR_OK", null, null, GenPop.Type.RED );
                oButton.SetLocked( false );
            }
            else if( GameState.GetInstance().IsAlly( allyCode ) )
            {
                UIController.GetInstance().LoadPopup( "STR_ADD_FRIEND", "STR_ALREADY_FRIEND", "STR_OK", null, null, GenPop.Type.RED );
                oButton.SetLocked( false );
            }
            else
            {
                GetGameID( allyCode );
            }
        }
    }

    void GetGameID( string allyCode )
    {
        string payload = "ally_codes=" + allyCode;

        RequestSigner.createHTTPRequest( HTTPMethods.Get, "/api/v1/ally_codes", payload, OnGetGameID ).Send();
    }
    
    void OnGetGameID( HTTPRequest request, HTTPResponse response )
    {
        // Unlocking first re-enables the button on every outcome.
        oButton.SetLocked( false );

        if( response == null )
        {
            Debug.Log( "Server could not be reached for ally code lookup." );
            UIController.GetInstance().LoadPopup( "STR_ADD_FRIEND", "STR_SERVER_ERROR", "STR_OK", null, "kitty", GenPop.Type.RED );
            return;
        }
        else if( response.StatusCode != 204 && response.StatusCode != 200 )
        {
            Debug.Log( "Response code " + response.StatusCode + " when requesting ally code." );
            UIController.GetInstance().LoadPopup( "STR_FRIEND_ADD_FAIL_TITLE", "STR_FRIEND_ADD_FAIL", "STR_OK", null, "kitty", GenPop.Type.RED );
            return;
        }

        string body = response.DataAsText;
        AllyCodeResponse result = JsonConvert.DeserializeObject<AllyCodeResponse>( body );

        // A body with no match, or a match with no games, leaves the screen open with no popup.
        if( result != null && result.ally_codes != null && result.ally_codes.Length > 0 &&
            result.ally_codes[0].games != null && result.ally_codes[0].games.Length > 0 )
        {
            // Only the first match is used; each of its game IDs is stored with that match's ally
            // code.
            for( int k = 0; k < result.ally_codes[0].games.Length; ++k )
            {
                GameState.GetInstance().AddAlly( result.ally_codes[0].games[k], result.ally_codes[0].ally_code );
            }

            MoveBackward();
        }
    }

    /// <summary>
    /// Mirrors the JSON body: an ally_codes array whose items hold ally_code and a games array.
    /// </summary>
    private class AllyCodeResponse
    {
        public AllyCodeMatch[] ally_codes;
    }

    private class AllyCodeMatch
    {
        public string   ally_code;
        public string[] games;
    }
}
