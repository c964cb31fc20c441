/*
 * Keeps at most one pooled action button per action index, taking buttons from ObjectPool and
 * handing them back to it. Awake keeps the first instance as the shared one and destroys any later
 * copy. Start creates the map, so no other method works before Start has run.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class ActionButtonController : MonoBehaviour {
	private Dictionary<int, ActionButton> _actions;
	
	private static ActionButtonController _instance;
	
	
	protected ActionButtonController() {
	}
	
	public static ActionButtonController GetInstance() {
		return _instance;
	}
	
	protected void Awake() {
		if (_instance != null && _instance != this) {
			Destroy(gameObject);
			return;
		}
		
		_instance = this;
	}

	private void Start () {
		_actions = new Dictionary<int, ActionButton>();
	}

	public void DisplayActionButton(Vector3 pos, int actionIndex) {
		// A repeated index is ignored, so the first button and its position stay.
		if (_actions.ContainsKey(actionIndex)) { 
			return;
		}
		GameObject obj = ObjectPool.GetInstance().GetObjectForType("ActionButton", false);
		ActionButton button = obj.GetComponent<ActionButton>();
		button.SetActionData(pos, actionIndex);
		_actions.Add(actionIndex, button);
	}

	public void PoolActionButton(int index) {
		// The index must be on display, or the dictionary indexer throws.
		ObjectPool.GetInstance().PoolObject(_actions[index].gameObject);
		_actions.Remove(index);
	}
	
	public void RemoveAllActionButtons() {
		// Keys are copied first, and every button returns to the pool before the map is cleared.
		int[] indexes = _actions.Keys.ToArray();
		for (int i = 0; i < indexes.Length; i++) {
			ObjectPool.GetInstance().PoolObject(_actions[indexes[i]].gameObject);
		}
		_actions.Clear();
	}
	
	public void FoldAllActionButtons() {
		int[] indexes = _actions.Keys.ToArray();
		for (int i = 0; i < indexes.Length; i++) {
			_actions[indexes[i]].Fold(false);
		}
	}
}
