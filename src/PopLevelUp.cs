/*
 * Shows a level-up popup that freezes game time while open. It lists the rewards for the reached
 * level and the next one, and steps through multi-level jumps one level per back press. SetPopup
 * shows the first new level and queues the rest. FullyAnimatedIn must be called before a back
 * press does anything. ActionYes then either shows the next queued level with its tweens replayed,
 * or unloads the popup and fires the callback once. OnDestroy restores the time scale and tells
 * the current screen to show its hidden content again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PopLevelUp : MonoBehaviour
{
	public delegate void PopLevelUpCallback(int level, string attribute);

	public UILabel oMessage;
	public UILabel oUnlocks;
	public UILabel oGrind;
	public UILabel oPremium;
	public UILabel oNextGrind;
	public UILabel oNextPremium;
	public UITexture oTexture;
	public UIWidget oRays1;
	public UIWidget oRays2;
	public UIWidget oFrame;

	/// <summary>
	/// Gates ActionYes. StartTransitioning clears it, and it stays false until FullyAnimatedIn is
	/// called for each shown level.
	/// </summary>
	private bool _animatedIn = false;

	private int _level;
	private string _attribute;
	/// <summary>
	/// This list and the next are parallel: entries are always added and removed together, so index
	/// 0 of both describes the same pending level.
	/// </summary>
	private List<int> _queuedLevels;
	private List<string> _queuedAttributes;

	private PopLevelUpCallback Callback;

	//==========================================================================
	private void Awake()
	{
		_queuedLevels = new List<int>();
		_queuedAttributes = new List<string>();

		// Time is frozen and the picture scaled to zero before SetPopup is called.
		StartTransitioning();
	}

	//==========================================================================
	private void StartTransitioning()
	{
		_animatedIn = false;
		// Zero pauses everything driven by scaled time. OnDestroy sets it back to 1, not to any
		// earlier value.
		Time.timeScale = 0.0f;
		TemporarilyHideAllKitties();
		// The picture and rays start at zero scale, so their scale tweens grow them in from
		// nothing.
		oTexture.transform.localScale = Vector3.zero;
		oRays1.transform.localScale = Vector3.zero;
		oRays2.transform.localScale = Vector3.zero;
	}

	//==========================================================================
	public void SetPopup(int previousLevel, int newLevel, string attribute)
	{
		// Example: previous 3, new 6 shows level 4 now and queues levels 5 and 6 with the same
		// attribute. Previous 3, new 4 shows level 4 with nothing queued.
		if (newLevel != previousLevel + 1)
		{
			_level = previousLevel + 1;
			_attribute = attribute;
			for (int nextLevel = previousLevel+2; nextLevel <= newLevel; nextLevel++)
			{
				_queuedLevels.Add(nextLevel);
				_queuedAttributes.Add(attribute);
			}
		}
		else
		{
			_level = newLevel;
			_attribute = attribute;
		}
		
		// Without a GameSettings instance, the reward labels keep whatever text they had before.
		if (GameSettings.GetInstance() != null)
		{
			int grindReward = GameSettings.GetInstance().GetGrindRewardForAttributeLevel(_level, _attribute);
			int premiumReward = GameSettings.GetInstance().GetPremiumRewardForAttributeLevel(_level, _attribute);
			oGrind.text = "+" + grindReward.ToString();
			oPremium.text = "+" + premiumReward.ToString();

			// The second pair of labels shows what the following level, _level + 1, would pay.
			grindReward = GameSettings.GetInstance().GetGrindRewardForAttributeLevel(_level+1, _attribute);
			premiumReward = GameSettings.GetInstance().GetPremiumRewardForAttributeLevel(_level+1, _attribute);
			oNextGrind.text = "+" + grindReward.ToString();
			oNextPremium.text = "+" + premiumReward.ToString();
		}
		
		string itemName = InventoryManager.GetInstance().GetDisplayString(_attribute);
		oMessage.text = string.Format(Localization.Get("STR_NEW_X_LEVEL_Y"), Localization.Get(itemName), _level.ToString());
		
		
		string textureName = InventoryManager.GetInstance().GetUITexture(_attribute);
		
		// An attribute without a UI texture hides the picture and both ray widgets.
		if (!string.IsNullOrEmpty(textureName))
		{
			// The texture is loaded from Resources under a folder named by the upper-cased device
			// resolution.
			string folder = "UI/Textures/" + Device.Resolution.ToUpper() + "/";
			Texture2D texture = Resources.Load<Texture2D>(folder + textureName);
			oTexture.mainTexture = texture;
			oTexture.gameObject.SetActive(true);
			oRays1.gameObject.SetActive(true);
			oRays2.gameObject.SetActive(true);
		}
		else
		{
			oTexture.gameObject.SetActive(false);
			oRays1.gameObject.SetActive(false);
			oRays2.gameObject.SetActive(false);
		}
		
		oUnlocks.text = Localization.Get("STR_NEXT_LEVEL_UNLOCKS_GENERIC");

		// Removing before adding keeps exactly one subscription, because ActionYes calls SetPopup
		// again for every queued level.
		InputManager.backPressedEvent -= ActionYes;
		InputManager.backPressedEvent += ActionYes;
		SoundManager.PlaySfxById(SoundManager.Sfx.LEVEL_UP);
	}

	//==========================================================================
	public void QueueAdditionalLevelUp(int newLevel, string attribute)
	{
		// Appended levels are shown after all earlier queued entries, in the order they were
		// added.
		_queuedLevels.Add(newLevel);
		_queuedAttributes.Add(attribute);
	}

	//==========================================================================
	public void SetCallback(PopLevelUpCallback function)
	{
		Callback = function;
	}
	
	//==========================================================================
	private void ClearCallback()
	{
		Callback = null;
	}

	//==========================================================================
	public void FullyAnimatedIn() {
		_animatedIn = true;
	}
		
	//==========================================================================
	private void ActionYes()
	{
		// Presses that arrive before FullyAnimatedIn are ignored.
		if (_animatedIn)
		{
			if (_queuedLevels.Count > 0)
			{
				int nextLevel = _queuedLevels[0];
				string nextAttribute = _queuedAttributes[0];
				_queuedLevels.RemoveAt(0);
				_queuedAttributes.RemoveAt(0);
				
				// Passing nextLevel - 1 makes SetPopup take its single-level branch, so no extra
				// levels are queued.
				SetPopup(nextLevel-1, nextLevel, nextAttribute);

				TweenScale ts;

				ts = oFrame.GetComponent<TweenScale>();
				ts.ResetToBeginning();
				ts.PlayForward();
				
				ts = oRays1.GetComponent<TweenScale>();
				ts.ResetToBeginning();
				ts.PlayForward();
				
				ts = oRays2.GetComponent<TweenScale>();
				ts.ResetToBeginning();
				ts.PlayForward();
				
				ts = oTexture.GetComponent<TweenScale>();
				ts.ResetToBeginning();
				ts.PlayForward();
				// This clears _animatedIn again, so the next press waits for FullyAnimatedIn, and
				// it re-freezes time.
				StartTransitioning();
			}
			else
			{
				// This runs on the last level. The callback gets the final level and attribute and
				// is then cleared, so it fires at most once.
				UIController.GetInstance().UnloadLevelUp();
				if (Callback != null)
				{
					Callback(_level, _attribute);
					ClearCallback();
				}
			}
		}
	}

	//==========================================================================
	private void OnDestroy()
	{
		_queuedLevels = null;
		_queuedAttributes = null;

		RestoreKitties();
		// Time is unfrozen here, so destroying the popup by any route resumes the game.
		Time.timeScale = 1.0f;

		// Remove.
		InputManager.backPressedEvent -= ActionYes;
	}

	//==========================================================================
	private void TemporarilyHideAllKitties()
	{
		// The message is skipped when there is no current screen. DontRequireReceiver avoids an
		// error when no receiver handles it.
		GameObject screen = UIController.GetInstance().GetCurrentScreen();
		if (screen != null)
			screen.SendMessage("HideHelloKitty", SendMessageOptions.DontRequireReceiver);
	}

	//==========================================================================
	private void RestoreKitties()
	{
		GameObject screen = UIController.GetInstance().GetCurrentScreen();
		if (screen != null)
			screen.SendMessage("ShowHelloKitty", SendMessageOptions.DontRequireReceiver);
	}
}
