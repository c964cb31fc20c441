/*
 * Checks EventCollector and EnergyManager through the running game. EventCollector keeps a rolling
 * buffer of analytics events from FlurryListener, saves it to the "Events" file and posts it to a
 * local Server. EnergyManager schedules a single full-energy reminder through EtceteraAndroid. The
 * constructor empties the scheduled-notification list before each test.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Prime31;
using UnityEngine;
using Xunit;

public class SdkTests : GameTest
{
	public SdkTests()
	{
		// xUnit builds a new instance for each test, so every test starts with no scheduled
		// notifications and Assert.Single sees only its own.
		EtceteraAndroid.Scheduled.Clear();
	}

	/// <summary>What EventCollector has written to "Events" after its 30 s save interval.</summary>
	static JArray SavedEvents()
	{
		// 31 × 30 = 930 frames are run so the 30 s save interval has passed before the file is
		// read.
		Engine.RunFrames(31 * 30);
		return JArray.Parse(File.ReadAllText(Path.Combine(Application.persistentDataPath, "Events")));
	}

	[Fact]
	public void EventCollector_KeepsTheLast150Events_WritesThemToEvents_AndDropsOnlyThosePosted()
	{
		Managers(typeof(EventCollector), typeof(FlurryListener));
		for (int i = 0; i < 160; i++)
		{
			FlurryListener.onQuestBegin("q" + i);
		}
		JArray saved = SavedEvents();
		// Of 160 events, the oldest 10 (q0 to q9) are dropped, so the saved buffer runs from q10
		// to q159.
		Assert.Equal(150, saved.Count);
		Assert.Equal("q10", (string)saved[0]["parameters"]["QuestId"]);
		Assert.Equal("Quest Begin", (string)saved[149]["eventname"]);
		Assert.Equal("q159", (string)saved[149]["parameters"]["QuestId"]);

		// Posted at its 2 minute interval; an event logged before the reply stays for the next post.
		using (Server server = Server.Start(0, Path.Combine(Engine.ProjectRoot, "cdn")))
		{
			// The collector is pointed at the local server through GAME_SERVER_PORT and its
			// serverUrl before its first post at 120 s of game time.
			Environment.SetEnvironmentVariable("GAME_SERVER_PORT", server.Port.ToString());
			EventCollector.GetInstance().serverUrl = "https://s3.amazonaws.com/events";
			Assert.True(Engine.RunUntil(() => Time.time >= 120, 4000), "no post");
			FlurryListener.onQuestBegin("late");
			string file = Path.Combine(Application.persistentDataPath, "Events");
			// When the reply comes, the 150 posted events leave the file and only "late", logged
			// after the post went out, remains.
			Assert.True(Engine.RunUntil(() => JArray.Parse(File.ReadAllText(file)).Count < 150, 3000), "the post never answered");	// long before the next post
			Assert.Equal(150, JObject.Parse(Assert.Single(server.Events))["items"].Count());
			Assert.Equal("late", (string)Assert.Single(JArray.Parse(File.ReadAllText(file)))["parameters"]["QuestId"]);
		}
	}

	[Fact]
	public void EnergyReminder_ScheduledForFullEnergy_ReplacingTheLastOne()
	{
		Managers(typeof(InventoryManager), typeof(EnergyManager));
		EnergyManager energy = EnergyManager.GetInstance();
		energy.BeginInitialization();
		energy.CompleteInitialization();
		InventoryManager.GetInstance().AddItem("Inv_Energy", 10);

		energy.ConsumeEnergy(3);	// 3 units of 30 s to refill
		// 3 units × 30 s = 90 s; the range allows for the frame time already spent.
		Assert.InRange(Assert.Single(EtceteraAndroid.Scheduled).secondsFromNow, 89, 90);

		energy.DecreaseWaitTime(60);	// two units come back on the next frame
		Engine.Step();
		Assert.Equal(9, energy.currentAmount);
		EtceteraAndroid.Notification n = Assert.Single(EtceteraAndroid.Scheduled);
		// The new reminder replaces the 90 s one: with 9 of 10, a single 30 s unit is left.
		Assert.InRange(n.secondsFromNow, 29, 30);
		Assert.Equal(RemindersManager.ENERGY_FULL, n.requestCode);
	}
}
