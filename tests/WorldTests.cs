using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>J11–J14, J21 played as a player: the quests from the start, through the map and rooms, NPC bubbles, mail, photos and tutorials.</summary>
public class WorldTests : PlayTest
{
	static GameState State
	{
		get
		{
			return GameState.GetInstance();
		}
	}

	static QuestManager Quests
	{
		get
		{
			return QuestManager.GetInstance();
		}
	}

	static string Room
	{
		get
		{
			return RoomManager.GetInstance().CurrentRoom;
		}
	}

	static int Step(string quest)
	{
		return State.questProgress[quest].currentStep;
	}

	static bool Shown(string path)
	{
		return Program.Find(path) != null;
	}

	static string Text(string path)
	{
		return Program.Find(path).GetComponent<UILabel>().text;
	}

	/// <summary>Taps the NPC's bubble: a tap on the icon shows the line, a tap on the line advances the quest.</summary>
	static void Talk(int taps)
	{
		for (int i = 0; i < taps; i++)
		{
			Tap("DialogueBubble/Bubble");
		}
	}

	/// <summary>The map's pin for a room (placed where the map's definition puts it).</summary>
	static Location Pin(string room)
	{
		Vector3 pos = RoomManager.GetInstance().GetDefinition("london_map").locations.First(l => l.room == room).pos;
		return UnityEngine.Object.FindObjectsOfType<Location>().First(l => l.transform.position == pos);
	}

	/// <summary>From a room, the HUD's city button, then the room's pin on the map.</summary>
	static void GoTo(string room)
	{
		Tap("HUD/OpenMap");
		Until(() => RoomManager.GetInstance().IsMap(), "the map");
		Program.Tap(Pin(room).gameObject);
		Until(() => Room == room, "room " + room);
	}

	/// <summary>Taps the store tile (found by its name) or the wardrobe slot that shows the item.</summary>
	static void TapItem(string item)
	{
		string name = Localization.Get(ClothingManager.GetInstance().GetClothingDataForItem(item).display);
		Program.Tap(UnityEngine.Object.FindObjectsOfType<BuySellButton>().Where(b => b.oName.text == name).Select(b => b.gameObject)
			.Concat(UnityEngine.Object.FindObjectsOfType<ButtonInventory>().Where(b => b.GetComponent<ClothingAssistant>().GetItemKey() == item).Select(b => b.gameObject)).First());
		Engine.RunUntil(() => false, 30);
	}

	/// <summary>Taps the actions that unfold, and the kibble they eject, until the quest step moves or the activity completes.</summary>
	static void DoActions(string quest)
	{
		int step = Step(quest);
		for (int i = 0; i < 60 && Step(quest) == step && !Shown("ActivityComplete/OK"); i++)
		{
			Tap(Shown("Kibble/Touch") ? "Kibble/Touch" : Shown("ActionButton/Action") ? "ActionButton/Action" : "ActionButton/Tint");
		}
	}

	/// <summary>Closes the popups that wait for their animations first (ActivityComplete, LevelUp).</summary>
	static void Close(string button)
	{
		Engine.RunUntil(() => false, 2);	// shown before it is tapped
		for (int i = 0; i < 10 && Shown(button); i++)
		{
			Tap(button);
		}
	}

	/// <summary>A new player's first quest: Grandma's two lines, the activity tutorial, a cup of tea, up to the photo it awards.</summary>
	static void PlayWelcome()
	{
		ToMainMenu();
		Talk(3);
		Tap("HUD/StartActivity");
		Tap("ActivityButton/Frame");
		DoActions("q_welcome");
		Close("ActivityComplete/OK");
		Until(() => Shown("PhotoPop/Container/Close"), "the photo award");
	}

	/// <summary>Closes the awarded photo and the album it was shown in.</summary>
	static void LeaveAlbum()
	{
		Tap("PhotoPop/Container/Close");
		Tap("PhotoAlbum/Back");
		Close("LevelUp/Frame/OK");
	}

	/// <summary>Closes UnlockPop on the room it shows, back to the main menu.</summary>
	static void NextUnlock()
	{
		Until(UIController.State.InUnlocks);
		Tap("UnlockPop/Next");
		Until(UIController.State.InMainMenu);
	}

	/// <summary>Any tap sends the mailman away with the letter; OK reads it.</summary>
	static void ReadMail()
	{
		Until(() => Shown("Mail/Mailman/Bubble"), "the mailman");
		Tap("Mail/Scrim");
		Tap("Mail/Frame/OK");
	}

	/// <summary>Runs a test on other quests than the shipped ones: the JSON is served as economy/Quests.</summary>
	static void WithQuests(string json, Action test)
	{
		WithOwnServer((server, cdn) =>
		{
			File.WriteAllText(Path.Combine(cdn, "bundles", "economy", "Quests.json"), json.Replace('\'', '"'));
			test();
		});
	}

	// J11: the city map, its locations and the rooms they load.
	[Fact]
	public void TheCityButtonShowsTheMap_WithLockedPlacesShutAndAPointerAtTheQuest_AndAnOpenPlaceLoadsItsRoom()
	{
		ToMainMenu();
		Tap("HUD/OpenMap");
		Until(() => RoomManager.GetInstance().IsMap(), "the map");
		Assert.False(Shown("HUD/TopBar"));
		LocationTag[] tags = UnityEngine.Object.FindObjectsOfType<LocationTag>();
		Assert.False(tags.First(t => t.oName.text == "Home").oLockIcon.enabled);
		Assert.True(tags.First(t => t.oName.text == "Park").oLockIcon.enabled);	// until q_welcome is complete
		Assert.False(tags.First(t => t.oName.text == "Museum").oNameContainer.gameObject.activeSelf);	// coming soon
		ObjectivePointer pointer = Assert.Single(UnityEngine.Object.FindObjectsOfType<ObjectivePointer>());	// Grandma's line at home
		Assert.Equal(315f, pointer.oSpritePointer.transform.rotation.eulerAngles.z, 0);	// set above and left of the pin, it points down and right
		pointer.SetData(Pin("london_home").transform.position + new Vector3(0, 1000, 0), new Vector3(-0.1f, 0.1f, 0));	// a pin far above the top of the screen
		Engine.Step();
		Assert.Equal(90f, pointer.oSpritePointer.transform.rotation.eulerAngles.z, 0);	// held at the top, it points up
		Program.Tap(Pin("park").gameObject);
		Program.Tap(Pin("museum").gameObject);
		Engine.RunUntil(() => false, 30);
		Assert.True(RoomManager.GetInstance().IsMap());
		Assert.Equal("london_home", State.currentRoom);	// the map is never the saved room

		Program.Tap(Pin("london_home").gameObject);
		Until(() => Room == "london_home", "home");
		Assert.Equal("home_wall", RoomManager.GetInstance().Wallpaper.material.mainTexture.name);
		Assert.Equal(new[] { "kettle", null }, RoomManager.GetInstance().PropsContainer.GetComponentsInChildren<Prop>().Select(p => p.Key));
		Assert.StartsWith("Grandma", RoomManager.GetInstance().CharacterSockets[0].transform.GetChild(0).name);
		Assert.Equal("HOME", GameObject.Find("Audio (Music)").GetComponent<AudioSource>().clip.name);
		Assert.True(RoomManager.GetInstance().HasActivity());
		Assert.True(Shown("DialogueBubble/Bubble") && !Shown("HUD/StartActivity"));	// Grandma's line comes before tea
	}

	[Fact]
	public void AQuestThatUnlocksARoom_PopsItFromTheMainMenu_OpensItsPin_AndARestartComesBackToTheRoomLastVisited()
	{
		PlayWelcome();
		Assert.Equal(new[] { "park" }, State.GetRoomsUnlocked());
		LeaveAlbum();
		Until(UIController.State.InUnlocks);
		Assert.Equal("Park", Text("UnlockPop/Text"));
		Tap("UnlockPop/Next");
		Until(UIController.State.InMainMenu);
		Assert.Empty(State.GetRoomsUnlocked());

		GoTo("park");
		Assert.Equal("park", State.currentRoom);
		Assert.Equal("SPORTS", GameObject.Find("Audio (Music)").GetComponent<AudioSource>().clip.name);
		Assert.StartsWith("Coach", RoomManager.GetInstance().CharacterSockets[0].transform.GetChild(0).name);
		Tap("HUD/OpenMap");
		Until(() => RoomManager.GetInstance().IsMap(), "the map");
		Start(UIController.State.InTitle);
		Assert.Equal("park", Room);
	}

	// J12: quests begin on their prerequisites, step on the game's events, show in the HUD and are kept in the save.
	[Fact]
	public void TheQuestChain_StepsOnTheGamesEventsFromTheFirstQuestToTheLast_AndSurvivesARestart()
	{
		PlayWelcome();
		LeaveAlbum();
		NextUnlock();
		GoTo("park");
		Assert.Equal(3, Step("q_park"));	// the exit tutorial and the goto are done: Coach has a line
		Start(UIController.State.InTitle);
		Tap("Title");
		Until(UIController.State.InMainMenu);
		Assert.Equal(3, Step("q_park"));
		Talk(2);
		Assert.Equal("act_jog", ActivityManager.GetInstance().CurrentActivityID);	// started by the quest
		DoActions("q_park");
		Assert.Null(ActivityManager.GetInstance().CurrentActivityID);	// two actions, then stopped by the quest
		Assert.Equal(7, Step("q_park"));	// waits for the kibble
		for (int i = 0; i < 20 && Shown("Kibble/Touch"); i++)
		{
			Tap("Kibble/Touch");
		}
		Assert.Equal(8, Step("q_park"));
		Talk(2);
		Until(() => Shown("PhotoPop/Container/Close"), "the photo award");
		LeaveAlbum();
		NextUnlock();

		GoTo("boutique");
		Talk(2);
		Tap("HUD/OpenStore");	// the shop tutorial
		TapItem("HatStraw");
		Tap("BuyConfirm/Container/Buy");
		TapItem("SkirtPinkPleated");
		Tap("BuyConfirm/Container/Buy");
		Tap("Inventory/InventoryBar/Back");
		Assert.Equal(5, Step("q_style"));	// the hat got: the wardrobe tutorial
		Tap("HUD/BottomBar/OpenInventory");
		Tap("Inventory/TabBar/Hats");
		TapItem("HatStraw");
		Tap("Inventory/InventoryBar/Back");
		Assert.Equal(7, Step("q_style"));	// worn, the skirt owned: Tailor's line
		Talk(2);
		Until(() => Shown("PhotoPop/Container/Close"), "the photo award");
		LeaveAlbum();
		Tap("HUD/BottomBar/OpenOptionBar");
		Tap("HUD/BottomBar/OptionBar/OpenAlbum");	// the album tutorial
		Tap("PhotoAlbum/Back");
		Tap("HUD/OpenMap");
		ReadMail();
		Assert.Equal("complete", Quests.GetStatus("q_style"));

		Program.Tap(Pin("london_home").gameObject);	// Grandma's mail comes with the room
		ReadMail();
		Until(() => Shown("PhotoPop/Container/Close"), "the photo award");
		LeaveAlbum();
		Tap("HUD/TopBar/SocialBox");
		Tap("Step2/NextStep");
		Tap("Step3/NextStep");
		Tap("Friends/Send");
		Tap("GenPop/Yes");
		Tap("Step5/FinishTutorial");
		Assert.Equal("complete", Quests.GetStatus("q_friends"));
		Tap("Friends/Back");
		Until(UIController.State.InMainMenu);
	}

	[Fact]
	public void AQuestBeginsOnceAllItsPrerequisitesHold_InProgressCountsAsBegun_AndADevQuestNever()
	{
		WithQuests(@"{
			'p_first': {'steps': [{'type': 'task', 'tasks': [{'type': 'ownItem', 'value': 'BowGold', 'intMod': 1}]}]},
			'p_after': {'prereqs': [{'type': 'questStatus', 'value': 'p_first', 'strMod': 'complete'}, {'type': 'level', 'intMod': 2}, {'type': 'attLevel', 'value': 'Att_Crafts', 'intMod': 2}],
				'steps': [{'type': 'task', 'tasks': [{'type': 'ownItem', 'value': 'BowGold', 'intMod': 9}]}]},
			'p_during': {'prereqs': [{'type': 'questStatus', 'value': 'p_first', 'strMod': 'inProgress'}], 'steps': [{'type': 'task', 'tasks': [{'type': 'ownItem', 'value': 'BowGold', 'intMod': 9}]}]},
			'p_dev': {'dev': true, 'steps': [{'type': 'task', 'tasks': [{'type': 'ownItem', 'value': 'BowGold', 'intMod': 9}]}]}}", () =>
		{
			ToMainMenu();
			Assert.Equal("inProgress", Quests.GetStatus("p_first"));
			Assert.Equal("inProgress", Quests.GetStatus("p_during"));
			InventoryManager.GetInstance().AddItem("BowGold", 1);
			Assert.Equal("complete", Quests.GetStatus("p_first"));
			Assert.Equal("notStarted", Quests.GetStatus("p_after"));	// global level 1
			InventoryManager.GetInstance().AddItem("Att_Sports", 20);
			Close("LevelUp/Frame/OK");
			Assert.Equal("notStarted", Quests.GetStatus("p_after"));	// global level 2, crafts still level 1
			InventoryManager.GetInstance().AddItem("Att_Crafts", 10);
			Close("LevelUp/Frame/OK");
			Assert.Equal("inProgress", Quests.GetStatus("p_after"));
			Assert.Equal("inProgress", Quests.GetStatus("p_during"));
			Assert.Equal(2, Quests.GetNumberOfQuestsInProgress());	// p_during, listed after the quest just begun, is counted once
			Assert.Equal("notStarted", Quests.GetStatus("p_dev"));
		});
	}

	[Fact]
	public void EachTaskType_IsMetByItsOwnEvent_AndAStepWaitsForAllItsTasks()
	{
		WithQuests(@"{'t_types': {'icon': 'quest_grandma', 'steps': [{'type': 'logState', 'value': 'STR_Q_WELCOME_LOG'},
			{'type': 'task', 'tasks': [{'type': 'wearItem', 'value': 'BowBlue'}, {'type': 'attLevel', 'value': 'Att_Crafts', 'intMod': 2}]},
			{'type': 'task', 'tasks': [{'type': 'goto', 'value': 'london_map'}]},
			{'type': 'task', 'tasks': [{'type': 'activity', 'value': 'act_tea', 'intMod': 1, 'strMod': 'london_home'}, {'type': 'action', 'value': 'act_tea', 'intMod': 3}]}]}}", () =>
		{
			ToMainMenu();
			Tap("HUD/BottomBar/OpenInventory");
			Tap("Inventory/TabBar/Bows");
			TapItem("BowBlue");
			Tap("Inventory/InventoryBar/Back");
			Assert.Equal(1, Step("t_types"));	// worn, but crafts is level 1
			InventoryManager.GetInstance().AddItem("Att_Crafts", 10);
			Close("LevelUp/Frame/OK");
			Assert.Equal(2, Step("t_types"));
			Tap("HUD/OpenMap");
			Until(() => RoomManager.GetInstance().IsMap(), "the map");
			Assert.Equal(3, Step("t_types"));
			Assert.Single(UnityEngine.Object.FindObjectsOfType<ObjectivePointer>());	// the activity's room
			Program.Tap(Pin("london_home").gameObject);
			Until(() => Room == "london_home", "home");
			Tap("HUD/StartActivity");
			Tap("ActivityButton/Frame");
			DoActions("t_types");
			Assert.Equal(3, Step("t_types"));	// three actions done, the activity not yet
			Close("ActivityComplete/OK");
			Assert.Equal("complete", Quests.GetStatus("t_types"));
		});
	}

	[Fact]
	public void AnItemTask_CountsWhatComesInAfterItsStepBegins_AndTheHudLogShowsTheCountInTheLanguageInForce()
	{
		WithQuests(@"{'c_count': {'icon': 'quest_grandma', 'steps': [{'type': 'logState', 'value': 'STR_Q_WELCOME_LOG'},
			{'type': 'task', 'tasks': [{'type': 'getItem', 'value': 'BowBlue', 'intMod': 2}, {'type': 'ownItem', 'value': 'BowGold', 'intMod': 2}]}]}}", () =>
		{
			ToMainMenu();
			Assert.Equal("quest_grandma", Program.Find("HUD/QuestIcons/Quest1/Image").GetComponent<UISprite>().spriteName);
			Assert.Equal("Get Blue bow: 0 of 2", Text("Quest1/Log/Task1/Label"));	// the one owned at the start is not counted
			InventoryManager.GetInstance().AddItem("BowBlue", 1);
			InventoryManager.GetInstance().AddItem("BowGold", 2);
			Assert.Equal("Get Blue bow: 1 of 2", Text("Quest1/Log/Task1/Label"));
			InventoryManager.GetInstance().ConsumeItem("BowBlue", 1);	// spending takes one off
			Tap("HUD/BottomBar/OpenOptionBar");
			Tap("HUD/BottomBar/OptionBar/OpenOptions");
			Tap("Options/Language");
			Tap("LanguageButton#2");
			Tap("Language/Back");
			Tap("Options/Back");
			Assert.Equal("Bienvenue à la maison", Text("Quest1/Log/Heading"));
			Assert.Equal("Obtenez Nœud bleu : 0 sur 2", Text("Quest1/Log/Task1/Label"));
			InventoryManager.GetInstance().AddItem("BowBlue", 2);
			Assert.Equal("complete", Quests.GetStatus("c_count"));
			Assert.False(Shown("HUD/QuestIcons/Quest1/Image"));
		});
	}

	[Fact]
	public void TheQuestsScreen_ListsEachQuestInProgress_WithItsTasksTickedAsDone_InTheLanguageInForce()
	{
		WithQuests(@"{'c_first': {'icon': 'quest_grandma', 'steps': [{'type': 'logState', 'value': 'STR_Q_WELCOME_LOG'},
			{'type': 'task', 'tasks': [{'type': 'ownItem', 'value': 'BowGold', 'intMod': 1}, {'type': 'getItem', 'value': 'BowBlue', 'intMod': 2}]}]},
			'c_next': {'icon': 'quest_coach', 'prereqs': [{'type': 'questStatus', 'value': 'c_first', 'strMod': 'complete'}], 'steps': [{'type': 'logState', 'value': 'STR_Q_PARK_LOG'},
			{'type': 'task', 'tasks': [{'type': 'goto', 'value': 'park'}]}]}}", () =>
		{
			ToMainMenu();
			InventoryManager.GetInstance().AddItem("BowGold", 1);
			Tap("HUD/BottomBar/OpenQuests");
			Until(UIController.State.InQuests);
			QuestLog row = Assert.Single(Program.Find("Quests/ScrollView/Anchor").GetComponentsInChildren<QuestLog>());
			Assert.Equal("Welcome home", row.oTitle.text);
			Assert.Equal("Own Golden bow (x1)", row.oTaskLabels[0].text);
			Assert.Equal("checkmark_icn", row.oTaskIcons[0].spriteName);
			Assert.Equal("Get Blue bow: 0 of 2", row.oTaskLabels[1].text);
			Assert.Equal("update_bg", row.oTaskIcons[1].spriteName);
			Assert.False(row.oTasks[2].gameObject.activeSelf);
			Tap("Quests/Back");
			Until(UIController.State.InMainMenu);

			InventoryManager.GetInstance().AddItem("BowBlue", 2);
			Localization.language = "French";
			Tap("HUD/BottomBar/OpenQuests");
			Until(UIController.State.InQuests);
			row = Assert.Single(Program.Find("Quests/ScrollView/Anchor").GetComponentsInChildren<QuestLog>());
			Assert.Equal("Une journée au parc", row.oTitle.text);
			Assert.StartsWith("Allez à ", row.oTaskLabels[0].text);
		});
	}

	[Fact]
	public void StepsRunInOrder_StateStepsPassAtOnce_WhileLinesMailAndRewardsWaitForThePlayer()
	{
		WithQuests(@"{'o_order': {'icon': 'quest_grandma', 'steps': [{'type': 'logState', 'value': 'STR_Q_WELCOME_LOG'}, {'type': 'hudState', 'value': 'currency', 'intMod': 0},
			{'type': 'lockDoorState', 'value': 'london_home', 'intMod': 1}, {'type': 'dialogue', 'character': 'Grandma', 'room': 'london_home', 'value': 'STR_Q_WELCOME_D1', 'icon': 'hud_quest_bubble'},
			{'type': 'lockDoorState', 'value': 'london_home', 'intMod': 0}, {'type': 'mail', 'character': 'Grandma', 'value': 'STR_Q_FRIENDS_MAIL'},
			{'type': 'reward', 'rewards': [{'type': 'photo', 'value': 'photo_tea'}]}]}}", () =>
		{
			ToMainMenu();
			Assert.Equal(3, Step("o_order"));
			Assert.False(Shown("HUD/TopBar/GrindBox") || Shown("HUD/OpenMap"));	// currency hidden, door locked
			Talk(2);
			Assert.Equal(5, Step("o_order"));	// the door opened, the mail waits for the next room
			Assert.True(Shown("HUD/OpenMap"));
			Tap("HUD/OpenMap");
			ReadMail();
			Until(() => Shown("PhotoPop/Container/Close"), "the photo reward");
			Assert.Equal("complete", Quests.GetStatus("o_order"));	// awarded
			LeaveAlbum();
			Program.Tap(Pin("london_home").gameObject);	// the mail came on the map
			Until(() => Room == "london_home", "home");
			Assert.True(Shown("HUD/TopBar/GrindBox"));
		});
	}

	// J13: an NPC's quest lines in its bubble, and quest mail.
	[Fact]
	public void AnNpcWithAQuestLine_ShowsItsBubble_WhoseTapsShowEachLineAndAdvanceTheQuest()
	{
		ToMainMenu();
		Assert.Equal("hud_quest_bubble", Program.Find("DialogueBubble/Bubble/Icon").GetComponent<UISprite>().spriteName);
		Talk(1);
		Assert.EndsWith("Hello, dear! Welcome home.", Text("DialogueBubble/Bubble/Text"));
		Assert.Equal(1, Step("q_welcome"));
		Assert.False(Shown("HUD/OpenMap"));	// the HUD makes way for the line
		Talk(1);
		Assert.Equal(2, Step("q_welcome"));
		Assert.EndsWith("Then the park is yours to visit.", Text("DialogueBubble/Bubble/Text"));
		Assert.Equal("hud_dialogue_bubble_sparkle", Program.Find("DialogueBubble/Bubble").GetComponent<UISprite>().spriteName);	// "excited"
		Talk(1);
		Assert.Equal(3, Step("q_welcome"));
		Assert.False(Program.Find("DialogueBubble/Bubble").GetComponent<UISprite>().enabled);
		Assert.True(Shown("HUD/OpenMap"));
	}

	[Fact]
	public void QuestMail_ComesWithTheNextRoom_ShowsEachLetterOfItsQuest_AndReadingItAdvancesTheQuest()
	{
		WithQuests(@"{'m_mail': {'steps': [{'type': 'mail', 'character': 'Grandma', 'value': 'STR_Q_FRIENDS_MAIL'}, {'type': 'mail', 'character': 'Grandma', 'value': 'STR_Q_STYLE_MAIL'},
			{'type': 'dialogue', 'character': 'Grandma', 'room': 'london_home', 'value': 'STR_Q_WELCOME_D1'}]}}", () =>
		{
			ToMainMenu();
			Assert.False(Shown("Mail"));	// the first room was built before the title
			Tap("HUD/OpenMap");
			Assert.False(Shown("Mail/Frame"));	// the mailman first
			Tap("Mail/Scrim");
			Assert.Equal("Grandma", Program.Find("Mail/Frame/Image").GetComponent<UISprite>().spriteName);
			Assert.Equal("Did you know? You can send gifts to your friends every day.", Text("Mail/Frame/Message"));
			Tap("Mail/Frame/OK");
			Assert.Equal(1, Step("m_mail"));
			Assert.StartsWith("Come back to the boutique soon", Text("Mail/Frame/Message"));
			Tap("Mail/Frame/OK");
			Assert.Equal(2, Step("m_mail"));
			Until(() => !Shown("Mail"), "the letter gone");
		});
	}

	// J14: a quest's photo reward, PhotoPop and the album.
	[Fact]
	public void AQuestPhoto_IsSavedWithTheOutfitAndPoses_PopsInTheAlbum_WhereItIsSelectedAndZoomed()
	{
		PlayWelcome();
		PhotoManager.PhotoProgress photo = PhotoManager.GetInstance().GetProgress("photo_tea");
		Assert.Equal(State.ActiveClothing(), photo.activeClothing);
		Assert.Contains(photo.poseCharacterA, new[] { "Pose01", "Pose02" });	// Grandma's
		Assert.Equal("complete", Quests.GetStatus("q_welcome"));	// awarded as it popped
		Assert.Equal("att_cooking_icn", Program.Find("PhotoPop/Container/Icon1").GetComponent<UISprite>().spriteName);
		Until(() => EnergyManager.GetInstance().maxEnergy == 11, "the other reward: its kibble landed");

		Tap("PhotoPop/Container/Close");
		Assert.False(Shown("PhotoPop"));
		Assert.Equal("Tea with Grandma", Text("PhotoAlbum/Description"));	// the popped photo, revealed
		Assert.StartsWith("Grandma", PhotoManager.GetInstance().CharacterSocket1.transform.GetChild(0).name);
		Assert.Equal("1 of 1", Text("PhotoAlbum/PageNumber"));
		Assert.False(Shown("PhotoAlbum/Next") || Shown("PhotoAlbum/Previous"));
		Tap("PhotoAlbum/Anchor/PhotoButton#2");	// not taken yet
		Assert.Equal("", Text("PhotoAlbum/Description"));
		Tap("PhotoAlbum/Zoom");
		Assert.False(Shown("PhotoPop"));
		Tap("PhotoAlbum/Anchor/PhotoButton#1");
		Until(() => Program.Find("PhotoAlbum/Polaroid").GetComponent<UISprite>().alpha == 0, "the photo developed");
		Tap("PhotoAlbum/Zoom");
		Assert.True(Shown("PhotoPop/Container/Close"));
		Tap("PhotoPop/Container/Close");
		Tap("PhotoAlbum/Back");
		Until(UIController.State.InUnlocks);
	}

	[Fact]
	public void AnAlbumOfTwoPages_OpensOnThePageOfTheAwardedPhoto_AndTurnsItsPages()
	{
		WithOwnServer((server, cdn) =>
		{
			string photos = Path.Combine(cdn, "bundles", "economy", "Photos.json");
			Newtonsoft.Json.Linq.JObject json = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(photos)), list = (Newtonsoft.Json.Linq.JObject)json["list"];
			for (int i = 1; i <= 10; i++)
			{
				list.Add("photo_extra" + i, list["photo_park"].DeepClone());
			}
			list.Add("photo_last", list["photo_tea"].DeepClone());	// the 15th: page 2
			File.WriteAllText(photos, json.ToString());
			File.WriteAllText(Path.Combine(cdn, "bundles", "economy", "Quests.json"), @"{'a_last': {'steps': [{'type': 'dialogue', 'character': 'Grandma', 'room': 'london_home', 'value': 'STR_Q_WELCOME_D1'},
				{'type': 'reward', 'rewards': [{'type': 'photo', 'value': 'photo_last'}]}]}}".Replace('\'', '"'));
			ToMainMenu();
			Talk(2);
			Until(() => Shown("PhotoPop/Container/Close"), "the photo award");
			Assert.Equal("2 of 2", Text("PhotoAlbum/PageNumber"));
			Assert.Equal(3, Program.Find("PhotoAlbum/Anchor").transform.childCount);
			Tap("PhotoPop/Container/Close");
			Assert.True(Shown("PhotoAlbum/Previous") && !Shown("PhotoAlbum/Next"));
			Tap("PhotoAlbum/Previous");
			Assert.Equal("1 of 2", Text("PhotoAlbum/PageNumber"));
			Assert.Equal(12, Program.Find("PhotoAlbum/Anchor").transform.childCount);
			Tap("PhotoAlbum/Next");
			Assert.Equal("2 of 2", Text("PhotoAlbum/PageNumber"));
		});
	}

	// J21: the tutorial steps of the quests and their overlays.
	[Fact]
	public void ATutorialStep_LoadsItsOverlayAtItsHudButton_WhichGoesWhenThePlayerDoesTheAction()
	{
		ToMainMenu();
		Talk(3);
		Assert.True(Shown("TutorialActivity/Container"));
		Tap("HUD/StartActivity");
		Assert.False(Shown("TutorialActivity/Container"));	// hidden on the tap, done when the activity begins
		Assert.Equal(3, Step("q_welcome"));
		Tap("ActivityButton/Frame");
		Assert.False(Shown("TutorialActivity"));
		Assert.Equal(4, Step("q_welcome"));

		DoActions("q_welcome");
		Close("ActivityComplete/OK");
		Until(() => Shown("PhotoPop/Container/Close"), "the photo award");
		LeaveAlbum();
		Until(UIController.State.InUnlocks);
		Assert.False(Shown("TutorialExit/Panel"));	// out of the way of the popup
		Tap("UnlockPop/Next");
		Until(UIController.State.InMainMenu);
		Engine.RunUntil(() => false, 2);
		Assert.Equal(Program.Find("HUD/OpenMap").transform.localPosition.x + 140, Program.Find("TutorialExit/Panel").transform.localPosition.x);
		GoTo("park");
		Assert.False(Shown("TutorialExit"));
		Assert.Equal(3, Step("q_park"));
	}
}
