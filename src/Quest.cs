/*
 * Describes a quest as plain data: a title, an icon, prerequisite requirements and an ordered list
 * of steps, each with its own tasks, rewards, character placements and activity placements. Nested
 * static classes hold the string constants used for status, step type and text type values.
 * QuestProgress holds a status string, a current step number and an array of counts.
 */
using UnityEngine;

public class Quest {
	public static class Status {
		public const string NOTSTARTED = "notStarted";
		public const string INPROGRESS = "inProgress";
		public const string COMPLETE = "complete";
	}

	public static class StepType {
		public const string BREADCRUMB = "breadcrumb";
		public const string DIALOGUE = "dialogue";
		public const string MAIL = "mail";
		public const string TASK = "task";
		public const string REWARD = "reward";
		public const string ACTIVITYTRIGGER = "activityTrigger";
		public const string ANIMTRIGGER = "animTrigger";
		public const string KIBBLEPICKUP = "kibblePickup";
		public const string HUDSTATE = "hudState";
		public const string ACTIVITY = "activityState";
		public const string CHARACTER = "characterState";
		public const string LOG = "logState";
		public const string LOCKDOOR = "lockDoorState";
		public const string TUTORIAL = "tutorial";
	}
	public static class TextType {
		public const string CHARACTER = "character";
		public const string MAIL = "mail";
	}

	public string title;
	public string icon;
	public QuestStep[] steps;
	public QuestRequirement[] prereqs;

	public bool dev = false;
	public bool auto = false;	

	public class QuestStep {
		public string type;
		public string character;
		public string room;
		public string value;
		public string strMod;
		public bool auto = false;
		public int intMod;
		public string icon;
		public QuestRequirement[] tasks;
		public QuestReward[] rewards;
		public QuestCharacter[] characters;
		public QuestActivity[] activities;
	}

	public class QuestProgress {
		/// <summary>
		/// A new progress record starts as INPROGRESS at step zero, not as NOTSTARTED.
		/// </summary>
		public string status = Quest.Status.INPROGRESS;
		public int currentStep = 0;
		/// <summary>
		/// Left null here; nothing in this class gives it a length.
		/// </summary>
		public int[] count;
	}

	public class QuestRequirement {
		public string type;
		public string value;
		public string strMod;
		public int intMod;
	}

	public class QuestText {
		public string type;
		public string character;
		public string text;
		public string room;
		public string mood;
		public bool auto = false;
	}

	public class QuestReward {
		public string type;
		public string value;
		public string strMod;
		public int intMod;
	}

	public class QuestActivity {
		public string room;
		public string activity;
		/// <summary>
		/// Defaults to the origin when no location is set.
		/// </summary>
		public Vector3 location = new Vector3(0,0,0);
	}

	public class QuestCharacter {
		public string room;
		public string character;
		/// <summary>
		/// Same origin default as the activity location.
		/// </summary>
		public Vector3 location = new Vector3(0,0,0);
	}
}
