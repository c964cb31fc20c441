/*
 * Singleton that hands pooled dialogue bubbles to characters and tracks the filled ones by
 * character name. AttachDialogBubble must run for a character before FetchAllAvailable, which
 * reads the bubble back from the Character component. FetchAllAvailable fills the bubble with
 * quest text and hides it when there is no text or an activity is in progress. Flush returns every
 * tracked bubble to the pool, and the two queries scan the tracked set.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class DialogueManager : MonoBehaviour
{
	private Dictionary<string, DialogueBubble> _activeBubbles;
	static DialogueManager _instance = null;

	protected DialogueManager ()
	{
	}

	public static DialogueManager GetInstance()
	{
		return _instance;
	}

	protected void Awake()
	{
		if (_instance != null && _instance != this) {
			Destroy(this.gameObject);
			return;
		}

		_instance = this;
	}

	void Start()
	{
		_activeBubbles = new Dictionary<string, DialogueBubble>();
	}

	void Update()
	{
	}

	public void AttachDialogBubble(GameObject character, string name)
	{
		// The bubble is only handed to the character here; it joins the tracked set in
		// FetchAllAvailable, so Flush does not pool it before then.
		GameObject bubbleObject = ObjectPool.GetInstance().GetObjectForType("DialogueBubble", false);
		DialogueBubble bubble = bubbleObject.GetComponent<DialogueBubble>();
		Character characterScript = character.GetComponent<Character>();
		if (characterScript != null)
		{
			characterScript.dialogueBubble = bubble;
		}
	}

	public void FetchAllAvailable(GameObject character, string name, string room)
	{
		string text = QuestManager.GetInstance().CharacterTextAvailable(name, room);
		Character characterScript = character.GetComponent<Character>();
		DialogueBubble bubble = characterScript.dialogueBubble;
		bubble.SetDialog(character, name, text, room);

		if (string.IsNullOrEmpty(text))
		{
			bubble.Hide();
		}

		// A repeat call for the same name replaces the tracked bubble.
		if (_activeBubbles.ContainsKey(name))
		{
			_activeBubbles[name] = bubble;
		}
		else
		{
			_activeBubbles.Add(name, bubble);
		}

		if (RoomManager.GetInstance().ActivityInProgress())
		{
			bubble.Hide();
		}
	}

	public void Flush()
	{
		string[] keys = _activeBubbles.Keys.ToArray();
		for (int i = 0; i < keys.Length; ++i)
		{
			ObjectPool.GetInstance().PoolObject(_activeBubbles[keys[i]].gameObject);
		}
		_activeBubbles.Clear();
	}

	/// <summary>
	/// Asks QuestManager again for each tracked bubble's text instead of reading the bubble's
	/// visibility, and always returns false while an activity runs.
	/// </summary>
	public bool AreAnyBubblesShowing()
	{
		if (RoomManager.GetInstance().ActivityInProgress())
		{
			return false;
		}

		bool showing = false;
		// Both queries return false before Start has created the dictionary.
		if (_activeBubbles != null)
		{
			string[] keys = _activeBubbles.Keys.ToArray();
			for (int i = 0; i < keys.Length; ++i)
			{
				DialogueBubble bubble = _activeBubbles[keys[i]];
				if (!string.IsNullOrEmpty(QuestManager.GetInstance().CharacterTextAvailable(bubble.characterId, bubble.roomId)))
				{
					showing = true;
					break;
				}
			}
		}

		return showing;
	}

	public bool IsAnyDialoguePlaying()
	{
		bool playing = false;
		if (_activeBubbles != null)
		{
			string[] keys = _activeBubbles.Keys.ToArray();
			for (int i = 0; i < keys.Length; ++i)
			{
				DialogueBubble bubble = _activeBubbles[keys[i]];
				// Only EXPANDED counts as playing.
				if (bubble.mode == DialogueBubble.Mode.EXPANDED)
				{
					playing = true;
					break;
				}
			}
		}

		return playing;
	}
}
