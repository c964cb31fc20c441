/*
 * Shows a photo-reward popup. Start plays a flash and camera sound, fills every icon with the
 * photo's inventory sprite, and asks PhotoManager for the picture asynchronously. When the picture
 * arrives, ShowPhotograph fades the polaroid in and, for unlocks, pops the icons and spins the
 * rainbow. SetData must run before Start, because Start reads the stored ids and unlock flag. A
 * back press plays the exit tweens and disables input. TransitionOutFinished then unloads the
 * popup and turns input back on.
 */
using UnityEngine;

public class PhotoPop : MonoBehaviour
{
	public delegate void PhotoAwardedDelegate(string questID);
	public static PhotoAwardedDelegate photoAwardedEvent;

	public UISprite oFlash;
	public UISprite oPolaroid;
	public UIWidget oContainer;
	public UISprite[] oIcons;
	public UISprite oRainbow;
	public UIWidget oGodRays1;
	public UIWidget oGodRays2;

	private string _photoId;
	private string _questId;
	private bool _unlock;

	private void Start()
	{
		InputManager.backPressedEvent += ActionBack;
		oFlash.gameObject.SetActive(true);
		SoundManager.PlaySfxById(SoundManager.Sfx.CAMERA);
		TakePhoto();

		// The god rays depend only on the unlock flag, so they are visible from the first frame,
		// unlike the icons and rainbow.
		oGodRays1.gameObject.SetActive(_unlock);
		oGodRays2.gameObject.SetActive(_unlock);
	}

	/// <summary>
	/// Call this before the component's first frame, since Start consumes these values.
	/// </summary>
	public void SetData(string photoId, string questId, bool unlock)
	{
		_photoId = photoId;
		_questId = questId;
		_unlock = unlock;
	}
	
	private void TakePhoto()
	{
		PhotoDefinition photoDef = PhotoManager.GetInstance().GetPhotoDefinition(_photoId);
		string iconSprite = InventoryManager.GetInstance().GetUISprite(photoDef.inventoryIcon);

		for(int i = 0; i < oIcons.Length; ++i)
			oIcons[i].spriteName = iconSprite;

		// The icons and rainbow stay hidden until ShowPhotograph re-enables them, so they cannot
		// appear before the picture arrives.
		DelayAnimation();
		oPolaroid.alpha = 1.0f;
		PhotoManager.GetInstance().RequestNewPhotoAsync(_photoId, new PhotoManager.RequestCallback(ShowPhotograph));

		// Award Photo.
		if(photoAwardedEvent != null && _unlock)
		{
			// This fires right after the request starts, not when the picture arrives, and only
			// for unlocks that have subscribers.
			photoAwardedEvent(_questId);
		}
	}
	
	private void DelayAnimation()
	{
		oRainbow.enabled = false;

		for(int i = 0; i < oIcons.Length; ++i)
			oIcons[i].enabled = false;
	}

	/// <summary>
	/// Resetting each tween before playing replays it from its start values, even if it ran before.
	/// </summary>
	private void ShowPhotograph(string photo, bool success)
	{
		TweenAlpha polaroidFade = oPolaroid.GetComponent<TweenAlpha>();
		polaroidFade.enabled = true;
		polaroidFade.ResetToBeginning();
		polaroidFade.PlayForward();

		if(_unlock)
		{
			for(int i = 0; i < oIcons.Length; ++i)
			{
				TweenScale tws = oIcons[i].GetComponent<TweenScale>();
				oIcons[i].enabled = true;
				tws.enabled = true;
				tws.ResetToBeginning();
				tws.PlayForward();
			}

			TweenRotation twr = oRainbow.GetComponent<TweenRotation>();
			oRainbow.enabled = true;
			twr.enabled = true;
			twr.ResetToBeginning();
			twr.PlayForward();
		}
	}

	private void ActionBack()
	{
		TweenScale tws = oContainer.GetComponent<TweenScale>();
		tws.enabled = true;
		tws.PlayForward();

		TweenRotation twr = oRainbow.GetComponent<TweenRotation>();
		twr.enabled = true;
		twr.PlayReverse();

		// Input stays off until TransitionOutFinished re-enables it after the exit animation.
		InputManager.DisableInputs();
	}
	
	// Animation called this method.
	public void TransitionOutFinished()
	{
		UIController.GetInstance().UnloadPhotoPop(_unlock);
		InputManager.EnableInputs();
	}

	private void OnDestroy()
	{
		// De Register.
		InputManager.backPressedEvent -= ActionBack;
	}
}
