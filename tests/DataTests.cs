/*
 * Checks the managers against the shipped data. One test boots while console output is captured,
 * then rejects log words that mark failures, and checks that a second copy of every singleton
 * leaves the live instances in place. The other tests trace GameSettings' tables and prices, and
 * the start inventory read from the shipped JSON files, on a first run, after a reset and with no
 * inventory definitions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>J3: the managers read the shipped data from the bundles, and the rules the data drives.</summary>
public class DataTests : PlayTest
{
	[Fact]
	public void Boot_StartsEachManagerAfterItsDependencies_AndLoadsItsShippedFile_WithoutAFailureOrAMalformedStep_WhileASecondCopyOfEachGoes()
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		// Synchronized guards the captured writer if the boot writes to the console from more than
		// one thread.
		Console.SetOut(TextWriter.Synchronized(log));
		try
		{
			Start(UIController.State.InTitle);
		}
		finally
		{
			Console.SetOut(console);
		}

		Assert.DoesNotContain("CRITICAL", log.ToString());
		Assert.DoesNotContain("dependency", log.ToString());
		Assert.DoesNotContain("Malformed", log.ToString());

		// A second copy of the scene's singletons (the scene loaded again) goes, and the live ones stay theirs.
		Type[] singletons = { typeof(GameState), typeof(GameSettings), typeof(ClothingManager), typeof(InventoryManager),
			typeof(EnergyManager), typeof(ActivityManager), typeof(QuestManager), typeof(MTXManager), typeof(UnityAdsHelper),
			typeof(ActionButtonController), typeof(ActivityButtonController), typeof(KibbleManager), typeof(DialogueManager),
			typeof(InputManager), typeof(EventCollector), typeof(NewsOfTheDayManager), typeof(ObjectPool), typeof(ConfigParser),
			typeof(BundleManager), typeof(RoomManager), typeof(PhotoManager), typeof(UIController) };
		// Each listed type is expected to have a public static GetInstance with no arguments.
		Func<Type, object> instance = t => t.GetMethod("GetInstance").Invoke(null, null);
		object[] live = singletons.Select(instance).ToArray();
		IEnumerator Copy()
		{
			yield return null;	// made in a frame, as a scene's objects are
			GameObject copy = new GameObject("Copy");
			foreach (Type t in singletons)
			{
				copy.AddComponent(t);
			}
		}
		// The copy is made inside a coroutine and two frames are run, so it starts the way a
		// scene's objects do before the instances are compared again.
		UI.StartCoroutine(Copy());
		Engine.RunFrames(2);
		Assert.Equal(live, singletons.Select(instance));
		Tap("Title");
		Until(UIController.State.InIntro);
	}

	[Fact]
	public void Settings_AttributeLevelsXpRewardsAndPrices_FollowTheShippedTables()
	{
		new GameObject("Managers").AddComponent<GameSettings>();
		GameSettings settings = GameSettings.GetInstance();
		Assert.Equal(0, settings.GetXPForAttributeLevel(2));	// no settings loaded: the defaults have no levels
		LoadSettings();

		// attributeLevels [10, 30, 60, 100, 150, 220, 300]
		Assert.Equal(new[] { 1, 1, 2, 2, 3, 7, 8, 8 }, new[] { 0, 9, 10, 29, 30, 299, 300, 5000 }.Select(settings.GetLevelForAttribute));
		Assert.All(Enumerable.Range(1, 8), level => Assert.Equal(level, settings.GetLevelForAttribute(settings.GetXPForAttributeLevel(level))));
		// Level 2 starts at the first threshold of 10, and level 9, beyond the table, stays at the
		// last threshold of 300.
		Assert.Equal(new[] { 0, 10, 300 }, new[] { 0, 2, 9 }.Select(settings.GetXPForAttributeLevel));
		Assert.Equal(150, settings.GetGrindRewardForAttributeLevel(4, "Att_Cooking"));
		Assert.Equal(4, settings.GetPremiumRewardForAttributeLevel(4, "Att_Cooking"));

		Assert.Equal(new[] { 150, 160, 180 }, new[] { 1, 2, 3 }.Select(g => settings.CalculatePrice(g, 1, 0, "Inv_GrindCurrency")));
		Assert.Equal(235, settings.CalculatePrice(1, 1.5f, 5, "Inv_GrindCurrency"));
		Assert.Equal(1, settings.CalculatePrice(0, 1, 0, "Inv_GrindCurrency"));	// never below 1
		Assert.Equal(6, settings.CalculatePrice(3, 2, 0, "Inv_PremiumCurrency"));
		Assert.Equal(45, settings.CalculatePrice(3, 1.5f, 0, "Inv_SocialCurrency"));
		Assert.Equal(25, settings.GetStylistReward(250, "Inv_GrindCurrency"));
	}

	[Fact]
	public void Inventory_GrantsTheStartAmountsAndDefaultClothes_AndWearsTheStartupOutfit_OnAFirstRunAndAfterAReset()
	{
		// The expected inventory is each definition's startAmount, plus one each of the default
		// top, bottom and bow and of the startup outfit.
		string outfit = JObject.Parse(File.ReadAllText(Bundles("economy/Settings.json")))["startupOutfit"].ToString();
		Dictionary<string, int> start = ((JObject)JObject.Parse(File.ReadAllText(Bundles("economy/Inventory.json")))["inventoryDefs"]).Properties()
			.ToDictionary(p => p.Name, p => (int)p.Value["startAmount"]);
		foreach (string item in new[] { "DefaultTop", "DefaultBottom", "DefaultBow", outfit })
		{
			start[item] = 1;
		}

		Start(UIController.State.InTitle);
		for (int run = 0; run < 2; run++)
		{
			Assert.Equal(start.OrderBy(p => p.Key), GameState.GetInstance().inventory.OrderBy(p => p.Key));
			// Every socket the outfit's parts use has to hold the outfit.
			string[] sockets = ClothingManager.GetInstance().GetClothingDataForItem(outfit).parts.Select(p => p.socket).ToArray();
			Assert.NotEmpty(sockets);
			Assert.All(sockets, socket => Assert.Equal(outfit, GameState.GetInstance().GetSocket(socket)));
			GameState.GetInstance().ResetState();	// the options' reset: a fresh state, granted again
		}

		WithOwnServer((server, cdn) =>
		{
			File.Delete(Path.Combine(cdn, "bundles", "economy", "Inventory.json"));
			// A fresh device, so no earlier save supplies an inventory.
			UseDevice("new");
			Start(UIController.State.InTitle);
			Assert.Empty(GameState.GetInstance().inventory);	// no definitions: nothing granted
			GameState.GetInstance().ResetState();
			Assert.Empty(GameState.GetInstance().inventory);
		});
	}
}
