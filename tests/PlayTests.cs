/*
 * Plays the energy, activity, kibble and level-up journeys in london_home on a first run.
 * Inventory counts, HUD labels and objects found by path show what the game did. ToActivities and
 * StartTea bring the player into act_tea. DoAction unfolds an action button and taps its action.
 * CollectKibble waits until every kibble has flown in or timed out, so the rewards it carries are
 * counted before an assert reads them. Energy numbers are traced through the asserts: the cap is
 * 10, and the expected counts fit one unit per 30 seconds.
 */
using System;
using System.Collections.Generic;
using Prime31;
using UnityEngine;
using Xunit;

/// <summary>J5–J7 are played in london_home on a first run, once Grandma's two lines are tapped through (q_welcome's activity step).</summary>
public class PlayTests : PlayTest
{
	static int Count(string item)
	{
		return InventoryManager.GetInstance().GetItemCount(item);
	}

	static string Text(string path)
	{
		return Program.Find(path).GetComponent<UILabel>().text;
	}

	static Kibble[] Kibbles()
	{
		return UnityEngine.Object.FindObjectsOfType<Kibble>();
	}

	static ActionButton[] ActionButtons()
	{
		return UnityEngine.Object.FindObjectsOfType<ActionButton>();
	}

	/// <summary>
	/// The same as Tap, but for an object already in hand, so there is no lookup or existence
	/// check.
	/// </summary>
	static void TapObject(GameObject target)
	{
		Program.Tap(target);
		Engine.RunUntil(() => false, 30);
	}

	static void ToActivities()
	{
		ToMainMenu();
		// Four taps on the bubble, one more than the three that start q_welcome's tutorial, make
		// HUD/StartActivity usable.
		for (int i = 0; i < 4; i++)
		{
			Tap("DialogueBubble/Bubble");
		}
	}

	static void StartTea()
	{
		Tap("HUD/StartActivity");
		Tap("ActivityButton/Frame");
		// Fails here, with the activity id, if the first activity offered is not tea, rather than
		// later in an assert about its numbers.
		Assert.Equal("act_tea", ActivityManager.GetInstance().CurrentActivityID);
	}

	/// <summary>Taps the open action button's action (else unfolds the first one) the given number of times (0: until the action is done).</summary>
	static ActionButton DoAction(int taps = 0)
	{
		// An action button whose action object is active is already unfolded; if none is, the
		// first button's Tint is tapped to unfold it.
		ActionButton button = Array.Find(ActionButtons(), b => b.oActionButton.gameObject.activeSelf);
		if (button == null)
		{
			button = ActionButtons()[0];
			TapObject(button.transform.Find("Tint").gameObject);
		}
		// With taps at 0 the loop runs until the button or its action hides, which is when the
		// action is done. DoAction(1) taps once, and stops earlier if the action finishes.
		for (int i = 0; (taps == 0 || i < taps) && button.gameObject.activeSelf && button.oActionButton.gameObject.activeSelf; i++)
		{
			TapObject(button.oActionButton.gameObject);
		}
		return button;
	}

	/// <summary>Runs until the object shows, and three seconds more while it plays in.</summary>
	static void Shows(string path)
	{
		Until(() => Program.Find(path) != null, path);
		// 90 frames are three seconds, at the 30 frames a second that Tap uses.
		Engine.RunFrames(90);
	}

	/// <summary>Lets every kibble in the world fly in or time out.</summary>
	static void CollectKibble()
	{
		// Fails after RunUntil's 3000 frames if any kibble is still in the world.
		Until(() => Kibbles().Length == 0, "every kibble collected");
	}

	// J5: energy.
	[Fact]
	public void Actions_SpendEnergy_TheHudShowsItsTimer_TheFullReminderIsRescheduled_AndARestartCreditsTheTimeAway()
	{
		ToActivities();
		// Cleared so that Single below counts only the reminder the first action schedules.
		EtceteraAndroid.Scheduled.Clear();
		StartTea();
		DoAction();
		Assert.Equal(8, Count("Inv_Energy"));
		Assert.Equal("8/10", Text("HUD/TopBar/EnergyBox/Energy"));
		EtceteraAndroid.Notification reminder = Assert.Single(EtceteraAndroid.Scheduled);
		// The reminder is for full energy. Two missing units take at most 60 s, and the low bound
		// allows two seconds for the frames run since it was scheduled.
		Assert.InRange(reminder.secondsFromNow, (long)EnergyManager.GetInstance().timeToFullRecharge().TotalSeconds - 2, 60);

		EnergyManager.GetInstance().ConsumeEnergy(4);
		Engine.RunFrames(2);
		// Spending again replaces the reminder rather than adding a second one.
		Assert.Single(EtceteraAndroid.Scheduled);
		Assert.Equal(Utils.FormatTime(EnergyManager.GetInstance().timeToRecharge.TotalSeconds, true), Text("HUD/TopBar/EnergyBox/EnergyTimer"));

		// The last unit is put 95 s back. On restart, 4 energy plus 3 units (90 s) makes 7, with 5
		// s into the next unit, so about 25 s remain.
		GameState.GetInstance().lastEnergy = GameState.GetInstance().Now.AddSeconds(-95).ToString();
		Start(UIController.State.InTitle);
		Engine.RunFrames(2);
		Assert.Equal(4 + 3, Count("Inv_Energy"));
		Assert.InRange(EnergyManager.GetInstance().timeToRecharge.TotalSeconds, 23, 26);

		// A lastEnergy that cannot be read credits nothing, so energy stays at 7.
		GameState.GetInstance().lastEnergy = "not a date";	// unreadable: counted from now
		Start(UIController.State.InTitle);
		Engine.RunFrames(2);
		Assert.Equal(4 + 3, Count("Inv_Energy"));
	}

	[Fact]
	public void Recharge_GivesOneUnitPerRechargeTime_KeepsTheRemainder_AndStopsAtTheCapOfBasePlusAttributeLevels()
	{
		ToMainMenu();
		EnergyManager energy = EnergyManager.GetInstance();
		energy.ConsumeEnergy(6);
		// If 30 s are left, that is 65 s in all: 2 units (60 s) and 5 s into the next. That gives
		// 4 + 2 energy and about 25 s to go.
		energy.DecreaseWaitTime(35 + (float)energy.timeToRecharge.TotalSeconds);	// 65 s since the last unit
		Engine.RunFrames(2);
		Assert.Equal(4 + 2, Count("Inv_Energy"));
		Assert.InRange(energy.timeToRecharge.TotalSeconds, 24, 26);

		// An hour fills energy to the cap of 10 and brings the full-energy reminder to 0 seconds.
		energy.DecreaseWaitTime(3600);
		Engine.RunFrames(2);
		Assert.Equal(10, Count("Inv_Energy"));
		Assert.Equal(0, EtceteraAndroid.Scheduled.Find(n => n.requestCode == RemindersManager.ENERGY_FULL).secondsFromNow);

		// Items can push energy over the cap to 15. A minute of recharge then neither adds to it
		// nor takes it down.
		InventoryManager.GetInstance().AddItem("Inv_Energy", 5);
		energy.DecreaseWaitTime(60);
		Engine.RunFrames(2);
		Assert.Equal(15, Count("Inv_Energy"));

		// The cap is 10 plus one per attribute level above the first: 30 Sports points make 12
		// here, and Crafts at level 4 makes 13 in the level-up test.
		InventoryManager.GetInstance().AddItem("Att_Sports", 30);
		Assert.Equal(12, energy.maxEnergy);
	}

	// J6: activities.
	[Fact]
	public void AnActivity_StartsFromItsButton_SpendsEnergyPerTap_FillsTheBar_AndPaysItsRewardsOnYes()
	{
		ToActivities();
		Tap("HUD/StartActivity");
		Assert.Equal("Tea time", Text("ActivityButton/Frame/Label"));
		Assert.Equal("x3", Text("ActivityButton/Frame/Energy"));
		Tap("ActivityButton/Frame");
		Assert.Equal(2, ActionButtons().Length);

		string completed = null;
		ActivityManager.ActivityCompleteDelegate onComplete = id => completed = id;
		// The event is static, so the handler is removed in finally; otherwise later tests would
		// still write to this test's variable.
		ActivityManager.activityCompleteEvent += onComplete;
		try
		{
			DoAction();
			Assert.Equal(8, Count("Inv_Energy"));
			Assert.NotEmpty(Kibbles());
			CollectKibble();
			// One of the activity's three units earned shows as 33%.
			Assert.Equal("33%", Text("HUD/StartActivity/Label"));
			// A single tap on the next action shows its cost of 1 energy on the button.
			Assert.Equal("1", DoAction(1).oEnergyLabel.text);
			CollectKibble();
			Assert.Equal(1, ActivityManager.GetInstance().GetUnitsCompleted("act_tea"));	// half an action earns no unit
			DoAction();
			CollectKibble();
			Assert.Null(Program.Find("ActivityComplete"));
			// The third unit completes the activity and opens the reward popup.
			DoAction();
			Shows("ActivityComplete/OK");
			Assert.Equal("50", Text("ActivityComplete/Grind"));
			Assert.Equal("5", Text("ActivityComplete/XP"));
			Assert.Equal("+25", Text("ActivityComplete/Bonus1/Label"));
			Assert.Equal("+5", Text("ActivityComplete/Bonus2/Label"));
			// Kibble from the last action is collected before the counts are taken, so the
			// differences below are only what OK pays.
			CollectKibble();
			int grind = Count("Inv_GrindCurrency"), cooking = Count("Att_Cooking");
			Tap("ActivityComplete/OK");
			CollectKibble();
			// The base reward plus its bonus, 50 + 25 grind and 5 + 5 Cooking, is paid once OK is
			// tapped.
			Assert.Equal(grind + 50 + 25, Count("Inv_GrindCurrency"));
			Assert.Equal(cooking + 5 + 5, Count("Att_Cooking"));
			Assert.Equal("act_tea", completed);

			Dictionary<string, int> paid = null;
			// Opens the popup directly with rewards and null gifts; the callback must still
			// receive the rewards dictionary.
			UI.LoadActivityComplete(new Dictionary<string, int> { { "Inv_GrindCurrency", 10 } }, null, 0, "act_tea", (rewards, gifts, units, id) => paid = rewards);	// rewards with no gifts
			Shows("ActivityComplete/OK");
			Assert.Equal("10", Text("ActivityComplete/Grind"));
			Tap("ActivityComplete/OK");
			Assert.Equal(10, paid["Inv_GrindCurrency"]);
		}
		finally
		{
			ActivityManager.activityCompleteEvent -= onComplete;
		}
	}

	[Fact]
	public void AtTheTopAttributeLevel_AnActivityTakesTheLastEntryOfEachTable()
	{
		ToActivities();
		GameState.GetInstance().inventory["Att_Cooking"] = 300;	// level 8 of 8
		StartTea();
		// With units earned also set high, the percentage and the rewards below come from the last
		// entries of the tables, as the test's name states.
		GameState.GetInstance().activityProgress["act_tea"].unitsEarned = 8;
		DoAction();
		CollectKibble();
		Assert.Equal("90%", Text("HUD/StartActivity/Label"));
		DoAction();
		Shows("ActivityComplete/OK");
		Assert.Equal("400", Text("ActivityComplete/Grind"));
		Assert.Equal("40", Text("ActivityComplete/XP"));
		Assert.Equal("+200", Text("ActivityComplete/Bonus1/Label"));
		Assert.Equal("+40", Text("ActivityComplete/Bonus2/Label"));
	}

	[Fact]
	public void LeavingForTheCity_PausesTheActivity_ComingHomeResumesIt_AndWithNoEnergyThePopupLeadsToTheEnergyStore()
	{
		ToActivities();
		StartTea();
		DoAction(1);
		Tap("HUD/OpenMap");
		// Leaving for the map clears the current activity but keeps its progress: one step of the
		// first action.
		Until(() => RoomManager.GetInstance().IsMap(), "the map");
		Assert.Null(ActivityManager.GetInstance().CurrentActivityID);
		Assert.Equal(1, GameState.GetInstance().activityProgress["act_tea"].currentActions[0]);

		Tap("Location");
		Until(() => ActivityManager.GetInstance().CurrentActivityID == "act_tea", "the activity resumed");
		Assert.Equal("london_home", RoomManager.GetInstance().CurrentRoom);
		// 30 frames give the resumed activity time to bring its action buttons back.
		Engine.RunFrames(30);
		Assert.Equal(2, ActionButtons().Length);
		ActionButton boil = Array.Find(ActionButtons(), b => b.oLabel.text == "Boil");
		Assert.Equal("1", boil.oEnergyLabel.text);

		// Spends all energy, so the next tap must open the out-of-energy popup and leave progress
		// at 1.
		EnergyManager.GetInstance().ConsumeEnergy(Count("Inv_Energy"));
		TapObject(boil.transform.Find("Tint").gameObject);
		TapObject(boil.oActionButton.gameObject);
		Assert.Equal("Out of energy", Text("GenPop/Title"));
		Assert.Equal(1, GameState.GetInstance().activityProgress["act_tea"].currentActions[0]);
		Tap("GenPop/Yes");
		Until(UIController.State.InStore);
		Assert.Equal("Energy", Text("Store/Title"));
	}

	// J7: pickups and level-ups.
	static Kibble Of(string type)
	{
		// A kibble is told by its sprite matching its type's definition. Returns null when no
		// kibble of that type is in the world.
		return Array.Find(Kibbles(), k => k.GetComponentInChildren<SpriteRenderer>().sprite == KibbleManager.GetInstance().GetDef(type).kibbleSprite);
	}

	[Fact]
	public void Kibble_IsCollectedOnATap_OnItsTimeout_OrAtOnceOnARoomChange_AndATappableEjectsAtMostMaxTapsPerRecharge()
	{
		ToActivities();
		StartTea();
		DoAction(1);
		float spawned = Time.time;
		TapObject(Of("Att_Cooking").gameObject);
		Until(() => Of("Att_Cooking") == null, "the tapped kibble in");
		// A tap takes the kibble in before its 5-second timeout.
		Assert.True(Time.time < spawned + 5f, "before its timeout");
		Assert.Equal(1, Count("Att_Cooking"));

		spawned = Time.time;
		DoAction();
		Assert.NotNull(Of("progress"));
		CollectKibble();
		// Left alone, kibble is taken in on its timeout, 10 s or more after it appeared.
		Assert.True(Time.time >= spawned + 10f, "on its timeout");
		Assert.Equal(2, Count("Att_Cooking"));
		Assert.Equal(1, ActivityManager.GetInstance().GetUnitsCompleted("act_tea"));

		// A pooled kibble is triggered directly with a type that no kibble shows; it must not add
		// to the inventory.
		ObjectPool.GetInstance().GetObjectForType("Kibble").GetComponent<Kibble>().Trigger(Vector3.zero, "Inv_Ad", Kibble.MEDIUM, 1);	// a type no kibble shows
		CollectKibble();
		Assert.Equal(0, Count("Inv_Ad"));

		DoAction(1);
		Tap("HUD/OpenMap");
		// The room change takes the half action's kibble in at once: none is left, and Cooking
		// reaches 3.
		Assert.Empty(Kibbles());
		Assert.Equal(3, Count("Att_Cooking"));

		Tap("Location");
		Until(() => Program.Find("Tappable") != null, "the tappable");
		int grind = Count("Inv_GrindCurrency"), energy = Count("Inv_Energy");
		KibbleEjector tappable = Program.Find("Tappable").GetComponent<KibbleEjector>();
		// With a 1-second delay, the 31 frames between rounds let each round start recharged; six
		// taps in a round eject at least one kibble and at most maxTaps.
		tappable.rechargeDelay = 1;
		for (int round = 0; round < 20; round++)
		{
			Assert.InRange(Ejected(tappable.gameObject, 6), 1, tappable.maxTaps);	// then nothing until the delay has passed
			Engine.RunFrames(31);
		}
		CollectKibble();
		Assert.True(Count("Inv_GrindCurrency") > grind || Count("Inv_Energy") > energy);
		InventoryManager.GetInstance().AddItem("Inv_Energy", 10);	// at the cap a tap gives coins: up to 20 / 3 x 4
		// The reward is at most 20 / 3 × 4, which is 26.67, and rewardMax is 26.
		Assert.Equal(26, Actions.GetTappableReward().rewardMax);
	}

	/// <summary>
	/// All taps happen within one frame, so the difference counts only what these taps ejected.
	/// </summary>
	static int Ejected(GameObject tappable, int taps)
	{
		int before = Kibbles().Length;
		for (int i = 0; i < taps; i++)
		{
			Program.Tap(tappable);
		}
		return Kibbles().Length - before;
	}

	[Fact]
	public void AttributeXp_RaisesTheLevelAtEachThreshold_AndAJumpShowsEachLevel_GrantingEachOnce()
	{
		ToMainMenu();
		int grind = Count("Inv_GrindCurrency"), premium = Count("Inv_PremiumCurrency");
		InventoryManager.GetInstance().AddItem("Att_Crafts", 9);
		Engine.RunFrames(30);
		// Nine points stay below the level-2 threshold of 10, so no popup shows.
		Assert.Null(Program.Find("LevelUp"));
		InventoryManager.GetInstance().AddItem("Att_Crafts", 1);
		Shows("LevelUp/Frame/OK");
		Assert.Equal("New Crafts level: 2!", Text("LevelUp/Frame/Message"));
		Assert.Equal("+50", Text("LevelUp/Frame/Grind"));
		Tap("LevelUp/Frame/OK");
		CollectKibble();
		Assert.Equal(grind + 50, Count("Inv_GrindCurrency"));
		Assert.Equal(premium + 2, Count("Inv_PremiumCurrency"));
		// Level 2 refills energy to the new cap of 11.
		Assert.Equal(11, Count("Inv_Energy"));

		InventoryManager.GetInstance().AddItem("Att_Crafts", 50);	// 60: level 4
		Shows("LevelUp/Frame/OK");
		Assert.Equal("New Crafts level: 3!", Text("LevelUp/Frame/Message"));
		Tap("LevelUp/Frame/OK");
		Shows("LevelUp/Frame/OK");
		Assert.Equal("New Crafts level: 4!", Text("LevelUp/Frame/Message"));
		Tap("LevelUp/Frame/OK");
		CollectKibble();
		Assert.Null(Program.Find("LevelUp"));
		// Each level pays 50 grind per level above the first (50, 100, 150) and as much premium
		// currency as the new level (2, 3, 4).
		Assert.Equal(grind + 50 + 100 + 150, Count("Inv_GrindCurrency"));
		Assert.Equal(premium + 2 + 3 + 4, Count("Inv_PremiumCurrency"));
		Assert.Equal(13 + 1, Count("Inv_Energy"));	// refilled to the cap of 13, then one over it
	}
}
