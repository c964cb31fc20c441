/*
 * Map location sprite. SetLocationDefinition stores the room id and locks the location when its
 * questLock quest is not complete or it is marked coming soon, darkening the sprite when locked.
 * Clicking an unlocked location shows the loading screen and requests that room, and the callback
 * hides the loading screen whatever the result.
 */
using UnityEngine;

public class Location : MonoBehaviour
{
	private static Color lockedColor = new Color(0.12f, 0.12f, 0.12f);

	private string _locationId = string.Empty;
	/// <summary>
	/// Starts locked, so clicks do nothing until a definition is applied.
	/// </summary>
	private bool _locked = true;

	void Update()
	{
	}
	
	void OnClick()
	{
		if( _locationId != null && !_locked )
		{
			UIController.GetInstance().SetLoadingScreen(true);
			RoomManager.GetInstance().RequestNewRoomAsync(_locationId, CityMapCallback, "Location::OnClick");
		}
	}
	
	private void CityMapCallback(string room, bool success)
	{
		UIController.GetInstance().SetLoadingScreen(false);
	}

	public void SetLocationDefinition(string room, RoomDef definition)
	{
		_locationId = room;
		_locked = string.IsNullOrEmpty( definition.questLock ) ? 
											false :
											QuestManager.GetInstance().GetStatus(definition.questLock) != "complete";
		_locked = _locked || definition.comingSoon;

		SpriteRenderer sr = GetComponent<SpriteRenderer>();
		if(_locked) 
		{
			sr.color = lockedColor;
		}
		else
		{
			sr.color = Color.white;
		}
	}
}
