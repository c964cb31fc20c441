/*
 * Reveals a list of unlocked rooms one at a time. SetData must give a non-empty list before Start,
 * which records the preview's editor scale and loads the first room. Each room hides the
 * decorations, shrinks the preview to zero and loads its sprite asynchronously; both callbacks
 * then set a sprite and reveal it while Update grows the preview back. The next button advances
 * or, at the end of the list, leaves the screen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UnlockPop : ScreenBase {
	
	//Constants
	//========================================
	private const float _duration = 0.10f; //seconds

	//Editor References
	//========================================
	public UISprite oStar;
	public UIWidget oGodRays1;
	public UIWidget oGodRays2;
	public UILabel oText;
	public SpriteRenderer oPreview;
	public UISprite oNext;
	
	//Member Data
	//========================================
	private float _finalScale;
	private float _targetScale;
	private float _speed = 1;
	private List<string> _rooms;

	//MonoBehavior Functions
	//========================================
	void Start() {
		_finalScale = oPreview.transform.localScale.x;
		// Step passed to Utils.MoveTowardsTarget, e.g. a final scale of 2 gives 2 / 0.10 = 20.
		_speed = _finalScale / _duration;
		RequestLocation(_rooms[0]);
	}
	
	void Update() {
		if(oPreview.transform.localScale.x != _targetScale) {
			float newScale = Utils.MoveTowardsTarget(oPreview.transform.localScale.x, _targetScale, _speed);
			oPreview.transform.localScale = Vector2.one * newScale;
		}
	}

	//Public Functions
	//========================================
	public void SetData(List<string> rooms) {
		_rooms = rooms;
	}
	
	//Action Functions
	//========================================
	//Unhide the star once loaded
	private void ShowLocation() {
		// Setting the target here starts Update growing the preview from zero.
		_targetScale = _finalScale;
		oGodRays1.gameObject.SetActive(true);
		oGodRays2.gameObject.SetActive(true);
		oStar.gameObject.SetActive(true);
		oNext.gameObject.SetActive(true);
		SoundManager.PlaySfxById(SoundManager.Sfx.LEVEL_UP);
	}
	
	private void RequestLocation(string roomId) {
		//Preset State
		_targetScale = 0;
		oPreview.transform.localScale = Vector2.zero;
		oNext.gameObject.SetActive(false);
		oStar.gameObject.SetActive(false);
		oGodRays1.gameObject.SetActive(false);
		oGodRays2.gameObject.SetActive(false);
		oPreview.enabled = false;
		
		//Load From Bundle
		RoomDef roomDef = RoomManager.GetInstance().GetDefinition(roomId);
		if(roomDef != null) {
			oText.text = Localization.Get(roomDef.displayName);
			// A lookup that returns its key unchanged is treated as a missing translation.
			if(oText.text == roomDef.displayName) { //Missing Localization
				oText.text = Localization.Get("STR_UNKNOWN_LOCATION");
			}

			if(roomDef.preview != null) { //Definition Exists
				BundleManager.GetInstance().RequestAsync(roomDef.preview, typeof(Sprite), Success, Failure, false, false);
			} else {
				// A room with no preview, like an unknown room, takes the failure path and shows
				// the placeholder sprite.
				Failure(-1, null, null, null);
			}
		} else {
			Failure(-1, null, null, null);
		}
	}
	
	//Failure Callback
	private void Failure(int id, string bundle, string filename, string error)	{
		oPreview.sprite = Resources.Load<Sprite>("missinglocation");
		oPreview.enabled = true;
		
		//Show Location
		ShowLocation();
	}
	
	//Success Callback
	private void Success(int id, string bundle, string filename, UnityEngine.Object asset)	{
		oPreview.sprite = (Sprite)asset;
		oPreview.enabled = true;
		
		//Show Location
		ShowLocation();
	}

	//Button Handlers
	//========================================
	private void ActionNext() {
		// Removes the first entry, the room just shown.
		_rooms.Remove(_rooms[0]);
		if(_rooms.Count > 0) { //More
			RequestLocation(_rooms[0]);
		} else { //Done
			MoveBackward();
		}
	}
}
