/*
 * Shows pooled activity buttons, at most one per activity ID and at most six in all. Each button
 * is placed at the next free slot of a fixed position table. Buttons come from ObjectPool and go
 * back to it. RemoveAllActivityButtons resets the slot counter, so the next batch fills from the
 * first slot again.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class ActivityButtonController : MonoBehaviour {
	private int _activityIndex;

	private Dictionary<string, ActivityButton> _activities;
	
	/// <summary>
	/// Slot positions in display order; their count caps how many buttons can be shown at once.
	/// </summary>
	private Vector3[] _positions = {
		new Vector3(0, 2, -3),
		new Vector3(4, 1, -4),
		new Vector3(8, 2, -3),
		new Vector3(-4, 1, -4),
		new Vector3(12, 1, -4),
		new Vector3(16, 1, -3)
	};
	
	private static ActivityButtonController _instance;
	
	protected ActivityButtonController() {
	}
	
	public static ActivityButtonController GetInstance() {
		return _instance;
	}
	
	protected void Awake() {
		if (_instance != null && _instance != this) {
			Destroy(gameObject);
			return;
		}
		
		_instance = this;
	}

	void Start () {
		_activityIndex = 0;
		_activities = new Dictionary<string, ActivityButton>();
	}

	public void DisplayActivityButton(Vector3 pos, string activityID) {
		GameObject obj = null;
		if (_activities.ContainsKey(activityID)) {
			return;
		}
		
		ActivityManager.ActivityDef def = ActivityManager.GetInstance().GetActivityDef(activityID);
		if (def != null) {
			// A questLock needs status complete, while a minQuest only needs any status other than
			// notStarted. An empty field locks nothing.
			bool isQuestLocked = string.IsNullOrEmpty(def.questLock) ? false : QuestManager.GetInstance().GetStatus(def.questLock) != "complete";
			bool isMinQuestLocked = string.IsNullOrEmpty(def.minQuest) ? false : QuestManager.GetInstance().GetStatus(def.minQuest) == "notStarted";

			if (!isQuestLocked && !isMinQuestLocked) {
				// Once all six slots are filled, further activities are skipped without a trace. A
				// locked or skipped activity is not recorded, so a later call can try it again.
				if (_activityIndex < _positions.Length) {
					obj = ObjectPool.GetInstance().GetObjectForType("ActivityButton", false);
					ActivityButton button = obj.GetComponent<ActivityButton>();
					button.SetData(_positions[_activityIndex], activityID);
					_activities.Add(activityID, button);
					_activityIndex++;
				}
			}
		}
	}
	
	public void RemoveAllActivityButtons() {
		_activityIndex = 0;
		string[] ids = _activities.Keys.ToArray();
		for (int i = 0; i < ids.Length; i++) {
			ObjectPool.GetInstance().PoolObject(_activities[ids[i]].gameObject);
		}
		_activities.Clear();
	}

	public void ShowAllActivityButtons() {
		string[] ids = _activities.Keys.ToArray();
		for (int i = 0; i < ids.Length; i++) {
			_activities[ids[i]].Show();
		}
	}

	public void HideAllActivityButtons() {
		string[] ids = _activities.Keys.ToArray();
		for (int i = 0; i < ids.Length; i++) {
			_activities[ids[i]].Hide();
		}
	}
}
