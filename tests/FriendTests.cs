/*
 * Friend flows between two games on the shared server, each game chosen by its data folder and
 * device ID. Game B is booted first for its code. A then adds B, sends a gift and changes its bow.
 * B claims the gift, adds A, sees A's gift count and outfit, then deletes A. The other tests cover
 * refused codes, paging under a lower ally limit, and reading an encrypted ally list saved by an
 * earlier process, with the limit of twenty.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>J15: friends and gifts between two games on the shared server, and the ally list GameState keeps encrypted.</summary>
public class FriendTests : PlayTest
{
	static GameState State
	{
		get
		{
			return GameState.GetInstance();
		}
	}

	static string Text(string path)
	{
		return Program.Find(path).GetComponent<UILabel>().text;
	}

	static int Social()
	{
		return InventoryManager.GetInstance().GetItemCount("Inv_SocialCurrency");
	}

	static void ToFriends()
	{
		ToMainMenu();
		// A news popup may cover the main menu and is closed first.
		if (Program.Find("NewsOfTheDay/OK") != null)
		{
			Tap("NewsOfTheDay/OK");
		}
		Tap("HUD/TopBar/SocialBox");
		Until(UIController.State.InFriends);
	}

	/// <summary>Types the code on FriendAdd and submits it.</summary>
	static void Submit(string code)
	{
		Program.Find("FriendAdd/Input").GetComponent<UIInput>().value = code;
		Tap("FriendAdd/Submit");
	}

	static string Popup()
	{
		// The whole screen's text is returned and the popup is closed with Yes, so the next step
		// isn't blocked by it.
		Until(() => Program.Find("GenPop/Yes") != null, "a popup");
		string text = Program.PrintScreen();
		Tap("GenPop/Yes");
		return text;
	}

	/// <summary>
	/// The data folder and device ID together pick which game boots; the pair is saved so the test
	/// can come back to B.
	/// </summary>
	static string[] Device()
	{
		return new[] { Environment.GetEnvironmentVariable("GAME_DATA_DIR"), Environment.GetEnvironmentVariable("GAME_DEVICE_ID") };
	}

	static void Device(string[] device)
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", device[0]);
		Environment.SetEnvironmentVariable("GAME_DEVICE_ID", device[1]);
	}

	[Fact]
	public void TwoGames_AddByCode_GiftAndClaim_SeeEachOthersOutfitAndStats_DeleteAfterConfirming()
	{
		UseDevice("B");
		ToMainMenu();
		string bCode = State.allyCode;
		string[] b = Device();

		UseDevice("A");
		ToFriends();
		string aCode = State.allyCode;
		Assert.Equal(Localization.Get("STR_YOUR_ID") + " " + aCode, Text("Friends/PlayerCode"));
		Tap("Friends/Copy");
		Assert.Equal(aCode, UniPasteBoard.Text);

		Tap("Friend2/NoFriendPanel/AddButton");
		Until(UIController.State.InAddFriend);
		// The upper-case code still finds B, and B's code is shown as it was issued.
		Submit(bCode.ToUpperInvariant());
		Until(UIController.State.InFriends);
		Assert.Equal(bCode, Text("Friend2/FriendPanel/LabelID"));

		Until(() => Program.Find("Friends/Send").GetComponent<ButtonMenu>().isLocked == false, "send unlocked");
		Tap("Friends/Send");
		Assert.Contains(Localization.Get("STR_GIFT_SENT"), Popup());
		Assert.NotEqual(Localization.Get("STR_GIFT_ALL"), Text("Friends/Send/Label"));	// the cooldown counts down
		State.SetSocketToItem("BowPolkaRed", "socketBow");

		// The restart checks that A's new ally survives a load.
		Start(UIController.State.InTitle);	// A again: its allies are back, and the load puts its state in the cloud
		Assert.Contains(State.GetAllies(), a => a.ally_code == bCode);

		// Switching back to B and reloading PlayerPrefs from B's data folder; setting the poll
		// time to 0 makes the gift check due at once.
		Device(b);
		PlayerPrefs.Reload();
		PlayerPrefs.SetString("LastGiftPollEpochTime", "0");	// the poll is due
		ToFriends();
		Until(() => Text("Friends/Receive/GiftCount") == "1", "A's gift");
		Tap("Friends/Receive");
		Until(() => Social() == 6, "the gift claimed");

		Tap("Friend2/NoFriendPanel/AddButton");
		Submit(aCode);
		Until(UIController.State.InFriends);
		Until(() => Program.Find("Friend2/FriendPanel/Gift/Count") != null, "A's stats");
		Assert.Equal("2", Text("Friend2/FriendPanel/Gift/Count"));	// A gifted both its allies
		Until(() => Program.Find("Friend2/FriendPanel/Doll/bow").GetComponent<SpriteRenderer>().sprite?.name?.Contains("bow_polka_red") == true, "A's outfit");

		// No keeps the ally and Yes removes it, so the delete only happens after confirming.
		Tap("Friend2/FriendPanel/Delete");
		Tap("GenPop/No");
		Assert.True(State.IsAlly(aCode));
		Tap("Friend2/FriendPanel/Delete");
		Tap("GenPop/Yes");
		Assert.False(State.IsAlly(aCode));
	}

	[Fact]
	public void AddFriend_RefusesEmptyUnknownOwnAndExistingCodes_WithTheirPopups_AndIgnoresShortOnes()
	{
		ToFriends();
		// Added directly, so the list already holds this code when it is typed again in upper
		// case.
		State.AddAlly("earlier", "abcd2345");
		Tap("Friend2/NoFriendPanel/AddButton");
		Until(UIController.State.InAddFriend);

		Submit("");
		Assert.Contains(Localization.Get("STR_FRIEND_ADD_FAIL"), Popup());
		Submit("zz!zz-zzz");	// '!' is dropped as typed: a well-formed code no game has
		Assert.Contains(Localization.Get("STR_FRIEND_ADD_FAIL"), Popup());
		Submit(State.allyCode);
		Assert.Contains(Localization.Get("STR_ADD_SELF"), Popup());
		Submit("ABCD2345");
		Assert.Contains(Localization.Get("STR_ALREADY_FRIEND"), Popup());
		Submit("abc");
		// The condition never holds, so the engine runs to its limit of 60, which gives a popup
		// for the short code time to show.
		Engine.RunUntil(() => false, 60);
		Assert.Null(Program.Find("GenPop/Yes"));
		Assert.Equal(UIController.State.InAddFriend, UI.currentState);
		// Nothing was added: the two allies are the one added above and the one present before it.
		Assert.Equal(2, State.GetAllies().Count);
	}

	[Fact]
	public void ALimitOfTenAllies_GivesThreePages_TheLastWithTheNinthAllyAndTheAddSlot()
	{
		WithOwnServer((server, cdn) =>
		{
			string settings = Path.Combine(cdn, "bundles", "economy", "Settings.json");
			File.WriteAllText(settings, File.ReadAllText(settings).Replace("\"maxAllies\": 20", "\"maxAllies\": 10"));
			ToMainMenu();
			// Eight allies added here plus the one a new game already has make nine.
			for (int i = 2; i <= 9; i++)
			{
				Assert.True(State.AddAlly("game" + i, "code" + i));
			}
			ToFriends();
			try
			{
				Assert.Equal("1 / 3", Text("Friends/PageNumber"));
				Tap("Friends/Next");
				Tap("Friends/Next");
				Assert.Equal("3 / 3", Text("Friends/PageNumber"));
				Assert.Equal("code9", Text("Friend1/FriendPanel/LabelID"));
				Assert.NotNull(Program.Find("Friend2/NoFriendPanel/AddButton"));
				Assert.Null(Program.Find("Friends/Next"));
			}
			finally
			{
				// _page is static, so without this a later test would open the friends screen
				// still on page 3.
				typeof(ScreenFriends).GetField("_page", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);	// the screen opens again on its first page
			}
		});
	}

	[Fact]
	public void AlliesSavedByAnotherProcess_AreReadBack_AndTheListStopsAtTwenty()
	{
		ToMainMenu();
		// Quitting and resetting the engine stands for the process ending, so the save read next
		// comes from disk.
		Engine.SendToAll("OnApplicationQuit", null);
		Engine.Reset();
		// Written by an earlier run (another process): the default friend and one ally.
		string save = Path.Combine(Application.persistentDataPath, "GameState");
		JObject state = JObject.Parse(File.ReadAllText(save));
		// An encrypted ally list, in the form GameState saves, replaces the saved one.
		state["aBlob"] = "a0ZM1WhrUdBT/rs/Ew03D8gJJ9CCY4+QkfZhhZ8NvRp8upZMK9cWo+9kkXN2JSuLxg1sKx00IsyVzk6zmH4fgqblIwTYeTH6ZMlPG3LWJ7kMxjgb+0gx8GKwsvg6dlfKUFLNdXv694GR1dgO1xmOgBDYk5Xe4/mY/EoUYh6f8lAgBWRbH+CthPcvBH8+0kbx";
		File.WriteAllText(save, state.ToString());
		Start(UIController.State.InTitle);
		Assert.Equal(new[] { GameState._DEFAULT_FRIEND_ALLY_CODE, "abcd2345" }, State.GetAllies().Select(a => a.ally_code));

		// Two allies are already there, so these 18 make twenty, and the 21st is refused.
		for (int i = 2; i < 20; i++)
		{
			Assert.True(State.AddAlly("game" + i, "code" + i));
		}
		Assert.False(State.AddAlly("game20", "code20"));
		Assert.False(State.AddAlly("earlier", "other123"));	// the same game twice
		// Removing an ally frees a slot, and the next add fits.
		Assert.True(State.RemoveAlly("earlier"));
		Assert.True(State.AddAlly("game20", "code20"));

		Start(UIController.State.InTitle);
		// After another start all twenty allies are read back.
		Assert.Equal(20, State.GetAllies().Count);
	}
}
