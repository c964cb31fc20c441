/*
 * Drives the activity-complete popup. It freezes game time while open, fills a rainbow bar, shows
 * grind and XP rewards and up to three gift slots, and staggers the gift tweens when the full
 * reward was earned. SetPopup fills the display and counts the tweens it starts, and each finished
 * tween lowers that count. The back button closes the popup and runs the stored callback only once
 * the count reaches zero. OnDestroy restores the time scale and unsubscribes from the back button.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class ActivityComplete : MonoBehaviour {
	public UILabel oMessage;
	public UITexture oImage;
	public UIWidget oRays1;
	public UIWidget oRays2;
	public UILabel oBonus;
	public UISprite oRainbow;
	public UILabel oGrind;
	public UILabel oXP;
	public UISprite oXPIcon;
	public RewardDisplay[] oBonuses;
	
	private ActivityCompleteCallback Callback;
	private Dictionary<string, int> _rewards;
	private Dictionary<string, int> _gifts;
	private int _unitsEarned;
	private int _numTweensToWaitOn;
	private string _activityID;
	
	void Awake() {
		Time.timeScale = 0;
		
		_numTweensToWaitOn = 0;
		
		oRainbow.fillAmount = 0;
		
		InputManager.backPressedEvent += ActionYes;
	}

	void Update() {
		if (oRainbow.fillAmount < 1) {
			// Unscaled time is needed because Time.timeScale is 0 while the popup exists. At rate
			// 1 the bar fills in about one second.
			oRainbow.fillAmount += RealTime.deltaTime*1;
			if (oRainbow.fillAmount >= 1) {
				oRainbow.fillAmount = 1;
			}
		}
	}
	
	public delegate void ActivityCompleteCallback(Dictionary<string, int> rewards, Dictionary<string, int> gifts, int unitsEarned, string activityID);
	
	public void SetPopup(Dictionary<string, int> rewards, Dictionary<string, int> gifts, int unitsEarned, string activityID) {
		float delay = 1.0f;
		_activityID = activityID;
		_rewards = rewards;
		_gifts = gifts;
		_unitsEarned = unitsEarned;
		_numTweensToWaitOn = 0;
		ActivityManager.ActivityDef def = ActivityManager.GetInstance().GetActivityDef(activityID);
		if (!string.IsNullOrEmpty(def.popupTexture)) {
			string resPath = "UI/Textures/" + Device.Resolution.ToUpper() + "/";
			Texture2D tex = Resources.Load<Texture2D>(resPath + def.popupTexture);
			oImage.mainTexture = tex;
		} else {
			oImage.gameObject.SetActive(false);
			oRays1.gameObject.SetActive(false);
			oRays2.gameObject.SetActive(false);
		}
		oMessage.text = Localization.Get("STR_CONGRATULATIONS");
		
		oXP.text = "0";
		oGrind.text = "0";
		oXPIcon.gameObject.SetActive(false);
		if (rewards != null && rewards.Count > 0) {
			string[] rewardKeys = rewards.Keys.ToArray();
			for (int i = 0; i < rewardKeys.Length; i++) {
				// Only Inv_GrindCurrency and Att_ keys are shown. With several Att_ keys, the last
				// one enumerated sets the XP label and icon.
				if (rewardKeys[i] == "Inv_GrindCurrency") {
					oGrind.text = rewards[rewardKeys[i]].ToString();
				}
				else if (rewardKeys[i].StartsWith("Att_")) {
					KibbleManager.KibbleDef kib = KibbleManager.GetInstance().GetDef(rewardKeys[i]);
					oXP.text = rewards[rewardKeys[i]].ToString();
					oXPIcon.spriteName = kib.uiSpriteName();
					oXPIcon.gameObject.SetActive(true);
				}
			}
		}
		// The full reward needs earned units of at least the completion count looked up by the
		// activity's inventoryIcon. Otherwise gifts are shown without tweens.
		bool fullReward = unitsEarned >= ActivityManager.GetInstance().GetActivityUnitsForCompletion(def.inventoryIcon);
		if (gifts != null && gifts.Count > 0) {
			string[] giftKeys = gifts.Keys.ToArray();
			//number of rewards is limited to 3
			int numRewardsToShow = giftKeys.Length;
			if (numRewardsToShow > 3) {
				numRewardsToShow = 3;
			}
			
			for (int i = 0; i < numRewardsToShow; i++) {
				KibbleManager.KibbleDef kib = KibbleManager.GetInstance().GetDef(giftKeys[i]);
				// A gift with no kibble def leaves its slot i untouched. oBonuses needs as many
				// entries as gifts shown, which is at most 3.
				if (kib != null) {
					RewardDisplay o = oBonuses[i];
					o.SetInfo(InventoryManager.GetInstance().GetUISprite(giftKeys[i]), gifts[giftKeys[i]], true, fullReward);
					
					//tween in only if a reward is earned
					if (fullReward) {
						UITweener[] tweeners = o.gameObject.GetComponentsInChildren<UITweener>();
						
						for (int j = 0; j < tweeners.Length; j++) {
							// Delay grows by half a second per rewarded gift, giving 0.5s, 1.0s
							// and 1.5s for the first three.
							tweeners[j].delay = 0 + (delay)*0.5f;
							tweeners[j].enabled = true;
							tweeners[j].PlayForward();
							// Each started tween adds one to the count that ActionYes waits on.
							_numTweensToWaitOn++;
							tweeners[j].SetOnFinished(tweenerOnFinished);
						}
						
						delay++;
					}
				}
			}
		}
		
		SoundManager.PlaySfxById(SoundManager.Sfx.ACTIVITY_COMPLETE, 0.6f);
	}

	//this function is called once for each tweener when the tweener finishes.  used to count tweeners
	public void tweenerOnFinished() {
		_numTweensToWaitOn--;
	}
	
	public void SetCallback(ActivityCompleteCallback function) {
		Callback = function;
	}
	
	void ClearCallback() {
		Callback = null;
	}
	
	void ActionYes() {
		
		// Back presses during tweens do nothing. The callback is cleared after its call, so it
		// fires once.
		if (_numTweensToWaitOn <= 0) {
			UIController.GetInstance().UnloadActivityComplete();
			if (Callback != null) {
				Callback(_rewards, _gifts, _unitsEarned, _activityID);
				ClearCallback();
			}
		}
	}

	void OnDestroy() {
		Time.timeScale = 1;
		
		InputManager.backPressedEvent -= ActionYes;
	}
}
