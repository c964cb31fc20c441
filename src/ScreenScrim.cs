/*
 * Tracks the fade state of a full-screen scrim. FadeToBlack and FadeFromBlack each pass their own
 * group index to InitializeFade. EndFade notifies UIController and clears the fading flag, and
 * IsFading reports that flag.
 */
using UnityEngine;

public class ScreenScrim : MonoBehaviour
{
  	/*------------------------------------------------------------------------------------------*/
    /*                                      CONSTANTS                                           */
	/*------------------------------------------------------------------------------------------*/
	const int TweenGroupFadeToBlack = 0;
	/// <summary>
	/// Group indices passed to InitializeFade: 0 selects the fade to black and 1 the fade back from
	/// it.
	/// </summary>
	const int TweenGroupFadeFromBlack = 1;
	
  	/*------------------------------------------------------------------------------------------*/
    /*                                    MEMBER VARIABLES                                      */
	/*------------------------------------------------------------------------------------------*/
	private bool _isFading;
	
    /*------------------------------------------------------------------------------------------*/
    /*                                     INITIALIZATION                                       */
    /*------------------------------------------------------------------------------------------*/
	void Start ()
	{
	}

	void Update ()
	{
	}
	
	public void SetToClear ()
	{
		_isFading = false;
	}

  	/*------------------------------------------------------------------------------------------*/
    /*                                            PUBLIC                                        */
    /*------------------------------------------------------------------------------------------*/
	private void InitializeFade (int group)
	{
	}
	
	public void FadeToBlack ()
	{
		InitializeFade(TweenGroupFadeToBlack);
	}

	public void FadeFromBlack ()
	{
		InitializeFade(TweenGroupFadeFromBlack);
	}
	
	public void EndFade ()
	{
		// UIController is told first, then the local flag is cleared, so IsFading reports false
		// once EndFade returns.
		UIController.GetInstance().EndFade();
		_isFading = false;
	}
	
	public bool IsFading ()
	{
		return _isFading;
	}
	
	public float GetOpacity ()
	{
		return 0f;
	}
}
