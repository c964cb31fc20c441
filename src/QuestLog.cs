/*
 * Shows a quest-log panel with the quest's current log text as its title and the current step's
 * tasks, each with a checkmark or placeholder icon. SetData fills the texts, stacks the task
 * labels below the title, and resizes the panel to fit. When there is a title, it opens the panel
 * and schedules an automatic close. Each frame, Update eases the scale toward targetScale. Once
 * the panel is fully open and _hideTime has passed, Update calls OnClick, which flips the target
 * to 0 so the panel shrinks. A language change re-runs SetData through Refresh.
 */
using UnityEngine;

public class QuestLog : MonoBehaviour
{
	/// <summary>
	/// Seconds the panel stays open before closing on its own. Each time a tap opens it, the
	/// countdown restarts.
	/// </summary>
	private const float SHOWDURATION = 5.0f;

	//==========================================================================
	// CONSTANTS
	//==========================================================================
	private const int _FONT_HEIGHT = 24;
	/// <summary>
	/// Extra spacing added below each task label when the panel height is computed.
	/// </summary>
	private const int _MARGIN = 6;

	//==========================================================================
	// INSPECTOR MEMBERS
	//==========================================================================
	public int depthOffset = 0;

	public UILabel oTitle;
	public UIWidget[] oTasks;

	public UISprite[] oTaskIcons;
	
	public UILabel[] oTaskLabels;

	//==========================================================================
	// PRIVATE MEMBERS
	//==========================================================================
	private string _questId;
	private static System.Collections.Generic.Dictionary<string, int> qm;
	
	// Animation time.
	private float targetScale;
	/// <summary>
	/// The Time.time value after which a fully open panel closes itself.
	/// </summary>
	private float _hideTime;

	//==========================================================================
	//==========================================================================
	private void Awake()
	{
		Localization.onLocalize += Refresh;

		// Offset.
		oTitle.depth += depthOffset;
		for(int i = 0; i < oTaskIcons.Length; ++i)
			oTaskIcons[i].depth += depthOffset;
		for(int i = 0; i < oTaskLabels.Length; ++i)
			oTaskLabels[i].depth += depthOffset;
		
		GetComponent<UISprite>().depth += depthOffset;
		
		// The panel starts with a closed target, so it shrinks toward zero until SetData opens it.
		targetScale = 0.0f;
	}
	
	// Use this for initialization
	//==========================================================================
	private void Start()
	{
		
	}
	
	// Update is called once per frame
	//==========================================================================
	private void Update()
	{
		// The x scale stands in for the panel's uniform scale.
		float currentScale = transform.localScale.x;
		
		// The auto-close check below only runs once the scale equals the target exactly.
		if(currentScale != targetScale)
		{
			currentScale = Utils.MoveTowardsTarget(currentScale, targetScale, 4.0f);
			transform.localScale = Vector2.one * currentScale;
		}
		else if(targetScale == 1.0f) // At target.
		{
			if(Time.time >= _hideTime)
			{
				// With the target at 1, OnClick flips it to 0, so the panel starts closing.
				OnClick();
			}
		}
	}
	
	//==========================================================================
	private void OnDestroy()
	{
		// De Register.
		Localization.onLocalize -= Refresh;
	}
	
	//==========================================================================
	private void ClearAll()
	{
		for(int i = 0; i < oTasks.Length; ++i)
			oTasks[i].gameObject.SetActive(false);
	}
	
	//==========================================================================
	public bool HasTitle()
	{
		// An empty title means there is no log text, and SetData then leaves the panel closed.
		return !string.IsNullOrEmpty(oTitle.text);
	}

	//==========================================================================
	public void SetData(string questId)
	{
		_questId = questId;
		
		// Every task row is hidden first, so rows left over from an earlier quest or step do not
		// stay visible. FormatTask re-activates each row it fills.
		ClearAll();

		// The message.
		string log = QuestManager.GetInstance().GetCurrentLog(questId);
		
		if(log != null)
		{
			oTitle.text = Localization.Get(log);
		}
		else
		{
			oTitle.text = string.Empty;
		}
		// The text is refreshed now, so the title's height reflects the new text before the layout
		// uses it.
		oTitle.UpdateNGUIText();
		
		// Calculate task height.
		int vOffset = oTitle.height - _FONT_HEIGHT;
		// Task labels keep the first label's x position and start from the title's y position.
		Vector3 taskPos = new Vector3(oTaskLabels[0].transform.localPosition.x,
										oTitle.transform.localPosition.y,
										0.0f);
		
		Quest quest = QuestManager.GetInstance().GetQuest(questId);
		
		if( quest != null )
		{
			Quest.QuestStep step = QuestManager.GetInstance().GetCurrentStep(questId);
			if(step != null)
			{
				int tasksHeight = 0;
				if(step.tasks != null && step.tasks.Length > 0)
				{
					int taskCount = step.tasks.Length;
					// Tasks beyond the number of rows are not shown. oTaskIcons and oTaskLabels
					// need at least as many entries as oTasks.
					if(taskCount > oTasks.Length)
						taskCount = oTasks.Length;
					for(int i = 0; i < taskCount; ++i)
					{
						// Format task.
						FormatTask(questId, i, step.tasks[i]);
						
						// Change the position.
						taskPos.y -= vOffset + 30;
						oTaskLabels[i].transform.localPosition = taskPos;
						vOffset = oTaskLabels[i].height - _FONT_HEIGHT;
						
						// Adjust height.
						tasksHeight += oTaskLabels[i].height + _MARGIN;
					}
				}
				
				UIWidget widget = gameObject.GetComponent<UIWidget>();
				// Height is the title height, plus twice the title's distance below the origin,
				// plus the tasks. A title 24 high at y -20 with two 24-high tasks gives 24 + 40 +
				// 2 × (24 + 6) = 124.
				widget.height = oTitle.height + (-2 * (int)oTitle.transform.localPosition.y) + tasksHeight;
			}
		}
		else
		{
			// When there is no quest, the panel height is not recalculated, but the panel can
			// still open below if a title was found.
			Debug.LogError("QuestLog::SetDefinition: definition should not be null!");
		}
		
		// Throw this out there after the data is set.
		if(HasTitle())
		{
			targetScale = 1.0f;
			_hideTime = Time.time + SHOWDURATION;
		}
	}
	
	//==========================================================================
	private void FormatTask(string questId, int index, Quest.QuestRequirement requirement)
	{
		// Picks the label text and icon from requirement.type, then writes the label. index must
		// be valid for oTasks, oTaskIcons and oTaskLabels.
		string taskText = null;
		
		oTasks[index].gameObject.SetActive(true);

		if(requirement.type == "attLevel")
		{
			// A cached level of -1 means none is stored, so the level is derived from how many of
			// that item the inventory holds.
			int actualLevel = GameState.GetInstance().getCachedLevelForAttribute(requirement.value);
			if (actualLevel == -1)
			{
				actualLevel = GameSettings.GetInstance().GetLevelForAttribute(InventoryManager.GetInstance().GetItemCount(requirement.value));
			}
			string format = Localization.Get("STR_QUEST_TASK_REACH_ATTRIBUTE_LEVEL");
			string itemName = InventoryManager.GetInstance().GetDisplayString(requirement.value);
			// The arguments are the attribute name, the target level (intMod) and the current
			// level. This type never shows a checkmark.
			taskText = string.Format(format, Localization.Get(itemName), requirement.intMod.ToString(), actualLevel.ToString());
			SetCheckmark(oTaskIcons[index], false);
		}
		else if(requirement.type == "ownItem")
		{
			string format = Localization.Get("STR_QUEST_TASK_OWN_ITEM");
			string itemName = InventoryManager.GetInstance().GetDisplayString(requirement.value);
			// When the inventory has no display name, the clothing data is tried, and after that
			// the mystery-item text.
			if (itemName == null)
			{
				ClothingManager.ClothingData cData = ClothingManager.GetInstance().GetClothingDataForItem(requirement.value);
				
				if (cData != null)
				{
					itemName = Localization.Get(cData.display);
					
					// If the name is invalid, use the ??? text.
					if(itemName == cData.display)
					{
						itemName = null;
					}
				}
				
				if (itemName == null)
				{
					itemName = Localization.Get("STR_QUEST_TASK_MYSTERY_ITEM");
				}
			}
			taskText = string.Format(format, Localization.Get(itemName), requirement.intMod.ToString());
			// Only owned-item, worn-item and reached-count tasks can show a checkmark. Here the
			// state comes from QuestManager.
			if (!QuestManager.GetInstance().IsTaskComplete(questId, index))
			{
				SetCheckmark(oTaskIcons[index], false);
			}
			else
			{
				SetCheckmark(oTaskIcons[index], true);
			}
		}
		else if(requirement.type == "wearItem")
		{
			string format = Localization.Get("STR_QUEST_TASK_WEAR_ITEM");
			string itemName = null;
			
			ClothingManager.ClothingData cData = ClothingManager.GetInstance().GetClothingDataForItem(requirement.value);
			
			if (cData != null)
			{
				itemName = Localization.Get(cData.display);
				
				// If the name is invalid, use the ??? text.
				if(itemName == cData.display)
				{
					itemName = null;
				}
			}
			
			if (itemName == null)
			{
				itemName = Localization.Get("STR_QUEST_TASK_MYSTERY_ITEM");
			}

			// The worn item's name comes only from the clothing data or the mystery text, never
			// from the inventory.
			taskText = string.Format(format, itemName);
			if (!QuestManager.GetInstance().IsTaskComplete(questId, index))
			{
				SetCheckmark(oTaskIcons[index], false);
			}
			else
			{
				SetCheckmark(oTaskIcons[index], true);
			}
		}
		else if(requirement.type == "action")
		{
			taskText = Localization.Get("STR_QUEST_TASK_ACTION");
			SetCheckmark(oTaskIcons[index], false);
		}
		else if(requirement.type == "activity")
		{
			ActivityManager.ActivityDef adef = ActivityManager.GetInstance().GetActivityDef(requirement.value);
			
			// A target of 1 shows the singular text without counts and is never checked.
			if(requirement.intMod == 1)
			{
				// Singular.
				string format = Localization.Get("STR_QUEST_TASK_COMPLETE_1_ACTIVITY");
				taskText = string.Format(format, Localization.Get(adef.displayName));
				SetCheckmark(oTaskIcons[index], false);
			}
			else if(GameState.GetInstance().questProgress.ContainsKey(questId) && 
			        GameState.GetInstance().questProgress[questId].count.Length > index)
			{
				int activityTotal = GameState.GetInstance().questProgress[questId].count[index];
				// With a target of 5, a total of 3 shows 5 and 3, unchecked. A total of 7 shows 5
				// and 5 with a checkmark, so the display never exceeds the target.
				if(activityTotal < requirement.intMod)
				{
					// Plural.
					string format = Localization.Get("STR_QUEST_TASK_COMPLETE_N_ACTIVITY");
					taskText = string.Format(format,
					                         Localization.Get(adef.displayName),
					                         requirement.intMod.ToString(),
					                         activityTotal.ToString());
					SetCheckmark(oTaskIcons[index], false);
				}
				else
				{
					// Reached: shown as the full count with a checkmark.
					string format = Localization.Get("STR_QUEST_TASK_COMPLETE_N_ACTIVITY");
					taskText = string.Format(format,
					                         Localization.Get(adef.displayName),
					                         requirement.intMod.ToString(),
					                         requirement.intMod.ToString());
					SetCheckmark(oTaskIcons[index], true);
				}
			}
		}
		else if(requirement.type == "getItem")
		{
			// Unlike the other branches, the inventory display-name lookup here also receives the
			// target amount.
			string itemName = InventoryManager.GetInstance().GetDisplayString(requirement.value, requirement.intMod);
			if (itemName == null)
			{
				ClothingManager.ClothingData cData = ClothingManager.GetInstance().GetClothingDataForItem(requirement.value);
				
				if (cData != null)
				{
					itemName = Localization.Get(cData.display);
					
					// If the name is invalid, use the ??? text.
					if(itemName == cData.display)
					{
						itemName = null;
					}
				}
				
				if (itemName == null)
				{
					itemName = Localization.Get("STR_QUEST_TASK_MYSTERY_ITEM");
				}
			}

			if(requirement.intMod == 1)
			{
				// Singular.
				string format = Localization.Get("STR_QUEST_TASK_GET_1_ITEM");
				taskText = string.Format(format, Localization.Get(itemName));
				SetCheckmark(oTaskIcons[index], false);
			}
			else if(GameState.GetInstance().questProgress.ContainsKey(questId) && 
			        GameState.GetInstance().questProgress[questId].count.Length > index)
			{
				int itemTotal = GameState.GetInstance().questProgress[questId].count[index];
				if(itemTotal < requirement.intMod)
				{
					// Plural.
					string format = Localization.Get("STR_QUEST_TASK_GET_N_ITEM");
					taskText = string.Format(format, 
						Localization.Get(itemName),
					    requirement.intMod.ToString(),
						itemTotal.ToString());
					SetCheckmark(oTaskIcons[index], false);
				}
				else
				{
					// Reached: shown as the full count with a checkmark.
					string format = Localization.Get("STR_QUEST_TASK_GET_N_ITEM");
					taskText = string.Format(format, 
						Localization.Get(itemName),
					    requirement.intMod.ToString(),
						requirement.intMod.ToString());
					SetCheckmark(oTaskIcons[index], true);
				}
			}
		}
		else if(requirement.type == "goto")
		{
			string format = Localization.Get("STR_QUEST_TASK_GO_TO");
			// An unknown room falls back to the mystery-location text. Go-to tasks are never
			// checked.
			RoomDef room = RoomManager.GetInstance().GetDefinition(requirement.value);
			
			string location = null;
			
			if(room != null)
			{
				location = Localization.Get(room.displayName);
			}
			else
			{
				location =Localization.Get("STR_QUEST_TASK_MYSTERY_LOCATION");
			}

			taskText = string.Format(format, location);
			SetCheckmark(oTaskIcons[index], false);
		}
		else if (requirement.type == "questStatus")
		{
			// This type gets the same text as an unknown type, plus a warning in the log.
			Debug.LogWarning("questStatus is not a supported task type in this screen!");
			taskText = Localization.Get("STR_QUEST_TASK_MYSTERY_TASK");
			SetCheckmark(oTaskIcons[index], false);
		}
		else
		{
			taskText = Localization.Get("STR_QUEST_TASK_MYSTERY_TASK");
			SetCheckmark(oTaskIcons[index], false);
		}
		
		oTaskLabels[index].text = taskText;
		// The text is refreshed so that SetData reads this label's up-to-date height.
		oTaskLabels[index].UpdateNGUIText();
	}
	
	private void SetCheckmark(UISprite target, bool check)
	{
		if (check)
		{
			// A done task shows the checkmark sprite. Any other task shows the placeholder sprite.
			target.spriteName = "checkmark_icn";
		}
		else 
		{
			target.spriteName = "update_bg";
		}
	}
	
	// When tapped.
	//==========================================================================
	public void OnClick()
	{
		// Toggles between 0 and 1, so a tap during opening starts closing and vice versa.
		targetScale = 1.0f - targetScale;
		
		if(targetScale == 1.0f)
		{
			// Just set the time.
			_hideTime = Time.time + SHOWDURATION;
		}
	}
	
	//==========================================================================
	private void Refresh()
	{
		// Nothing is redrawn until SetData has been called once. After that, a language change
		// rebuilds all texts and the layout.
		if(_questId != null)
			SetData(_questId);
	}
}
