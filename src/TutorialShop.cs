/*
 * Shows a tutorial panel beside the HUD's store button and hides it whenever the HUD is hidden.
 * When the shop is tapped, it drops its HUD subscriptions, reports completion and asks the UI
 * controller to unload it.
 */
using UnityEngine;

public class TutorialShop : MonoBehaviour {
	public UIWidget oPanel;
	
	public TutorialShop()
	{
	}

	private void Awake()
	{
		ScreenHUD.shopTappedEvent += OnShopTapped;
		ScreenHUD.HUDVisibilityEvent += OnHUDVisibility;
		
		FlurryListener.TutorialShopStart();
	}
	
	private void OnDestroy()
	{
		ScreenHUD.shopTappedEvent -= OnShopTapped;
		ScreenHUD.HUDVisibilityEvent -= OnHUDVisibility;
	}
	
	private void Update()
	{
	}

	private void LateUpdate()
	{
		ScreenHUD screenHud = UIController.GetInstance().GetHUD();
		float groupWidth = screenHud.GetComponent<UIWidget>().width * 0.5f;
		Vector3 pos = screenHud.oStoreButton.transform.localPosition;
		// Clamps the button's x to half the HUD widget's width, then shifts 140 left. For example,
		// a width of 1000 and a button x of 600 give 500, then 360.
		if (pos.x > groupWidth)
			pos.x = groupWidth;
		pos.x -= 140;
		
		this.oPanel.transform.localPosition = pos;

	}

	void OnShopTapped() {
		ScreenHUD.HUDVisibilityEvent -= OnHUDVisibility;
		ScreenHUD.shopTappedEvent -= OnShopTapped;

		FlurryListener.TutorialShop();

		UIController.GetInstance().UnloadTutorial("TutorialShop");
	}

	void OnHUDVisibility(bool isVisible) {
		this.oPanel.gameObject.SetActive (isVisible);
	}
}
