/*
 * Walks the player through a five-panel social tutorial, showing one step panel at a time. Start
 * subscribes to friends-screen and HUD events and sets _step to 1. Each step handler increments
 * _step, so the back button replays the handler for the current step and advances the tutorial
 * instead of leaving it. ActionDone restores the friends frame, reports completion and asks the UI
 * controller to unload the tutorial, while OnDestroy removes every subscription.
 */
using UnityEngine;

public class TutorialSocial : MonoBehaviour {
	public UIWidget oStep1;
	public UIWidget oStep2;
	public UIWidget oStep3;
	public UIWidget oStep4;
	public UIWidget oStep5;
	public UIWidget oError;


	/// <summary>
	/// Counts the step handlers run so far: 1 after Start and 5 after OnGiftSent when the steps are
	/// taken in order. OnBackPressed uses it to pick the next action.
	/// </summary>
	private int _step;
	

	private void Start()
	{
		ScreenFriends.screenFriendsLoadedEvent += OnSocialTapped;
		ScreenFriends.screenFriendsGiftSent += OnGiftSent;
		ScreenFriends.screenFriendsTutorialBackPressed += OnBackPressed;
		ScreenHUD.HUDVisibilityEvent += OnHUDVisibility;
		_step++;

		this.oStep1.gameObject.SetActive (true);
		this.oStep2.gameObject.SetActive (false);
		this.oStep3.gameObject.SetActive (false);
		this.oStep4.gameObject.SetActive (false);
		this.oStep5.gameObject.SetActive (false);
		this.oError.gameObject.SetActive (false);

		FlurryListener.TutorialSocialStart();
	}
	
	private void Update()
	{
	}

	public void OnDestroy() {
		ScreenFriends.screenFriendsLoadedEvent -= OnSocialTapped;
		ScreenFriends.screenFriendsGiftSent -= OnGiftSent;
		ScreenFriends.screenFriendsTutorialBackPressed -= OnBackPressed;
		ScreenHUD.HUDVisibilityEvent -= OnHUDVisibility;
	}

	void OnSocialTapped() {
		_step++;
		// Unsubscribing keeps later loads of the friends screen from re-running this step. HUD
		// visibility only ever toggles oStep1, which stays hidden from here on, so that
		// subscription is dropped too.
		ScreenFriends.screenFriendsLoadedEvent -= OnSocialTapped;
		ScreenHUD.HUDVisibilityEvent -= OnHUDVisibility;

		this.oStep1.gameObject.SetActive (false);
		this.oStep2.gameObject.SetActive (true);

		ScreenFriends screenFriends = FindObjectOfType<ScreenFriends>();
		if (screenFriends != null) {
			screenFriends.HideFrame();
		}
	}

	public void ActionStep3() {
		_step++;
		this.oStep1.gameObject.SetActive (false);
		this.oStep2.gameObject.SetActive (false);
		this.oStep3.gameObject.SetActive (true);
		this.oStep4.gameObject.SetActive (false);
		this.oStep5.gameObject.SetActive (false);
	}

	public void ActionStep4() {
		_step++;
		ScreenFriends screenFriends = FindObjectOfType<ScreenFriends>();
		if (screenFriends != null) {
			screenFriends.OverrideRechargeForTutorial();
		}
		this.oStep1.gameObject.SetActive (false);
		this.oStep2.gameObject.SetActive (false);
		this.oStep3.gameObject.SetActive (false);
		this.oStep4.gameObject.SetActive (true);
		this.oStep5.gameObject.SetActive (false);
	}

	public void OnGiftSent() {
		_step++;
		// Dropping this handler stops further gifts from reopening step 5 or raising _step.
		ScreenFriends.screenFriendsGiftSent -= OnGiftSent;
		this.oStep1.gameObject.SetActive (false);
		this.oStep2.gameObject.SetActive (false);
		this.oStep3.gameObject.SetActive (false);
		this.oStep4.gameObject.SetActive (false);
		this.oStep5.gameObject.SetActive (true);
	}

	public void ActionDone() {
		ScreenFriends screenFriends = FindObjectOfType<ScreenFriends>();
		if (screenFriends != null) {
			screenFriends.ShowFrame();
		}

		FlurryListener.TutorialSocial();

		UIController.GetInstance().UnloadTutorial("TutorialSocial");
	}

	public void OnBackPressed() {
		// Each case runs the handler for the next step. For example, at _step 2 with the step 2
		// panel showing, back calls ActionStep3, which sets _step to 3 and shows step 3. At 5 or
		// above, the default case finishes the tutorial.
		switch( _step ) {

		case 1:
			OnSocialTapped();
			break;
		case 2:
			ActionStep3();
			break;
		case 3:
			ActionStep4();
			break;
		case 4:
			OnGiftSent();
			break;
		default:
			ActionDone();
			break;
		};
	}

	void OnHUDVisibility(bool isVisible) {
		// Only the step 1 panel follows the HUD, and this handler is removed once step 2 begins.
		this.oStep1.gameObject.SetActive (isVisible);
	}
}
