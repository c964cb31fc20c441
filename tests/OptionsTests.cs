/*
 * Plays the options, news, analytics and back-key journeys from a new start on PlayTest's helpers.
 * Each tap or Escape press is followed by a second of frames, and the test then reads UI labels,
 * the static event lists of the analytics services and files in the data folder. Start resets the
 * engine but keeps the data folder, so a choice made before a restart is what the asserts after it
 * read. Static flags a test changes (the Flurry opt-out, the quit request) are put back in finally
 * blocks, and tests that change what is served edit WithOwnServer's copy of cdn/.
 */
using System;
using System.IO;
using System.Linq;
using com.adjust.sdk;
using Newtonsoft.Json.Linq;
using Prime31;
using UnityEngine;
using Xunit;

/// <summary>J16–J19: options, news of the day, analytics, back key and popups, played from the start.</summary>
public class OptionsTests : PlayTest
{
	static string Text(string path)
	{
		return Program.Find(path).GetComponent<UILabel>().text;
	}

	/// <summary>The Escape key for one frame, as the example's `back`, then a second of frames.</summary>
	static void Back()
	{
		// The key is added before a single Step and cleared right after it, so only one frame sees
		// Escape; left in, every later frame would press back again and close more screens.
		Input.keysDown.Add(KeyCode.Escape);
		Engine.Step();
		Input.keysDown.Clear();
		// The condition never holds, so this always runs the full 30 frames, a second as Tap
		// counts it.
		Engine.RunUntil(() => false, 30);
	}

	static void OpenOptions()
	{
		// The options button sits in the bottom bar's option bar, which the first tap unfolds.
		Tap("HUD/BottomBar/OpenOptionBar");
		Tap("HUD/BottomBar/OptionBar/OpenOptions");
		Until(UIController.State.InOptions);
	}

	// J16: options.
	[Fact]
	public void SoundMusicLanguageAndOptOut_AreKeptAcrossARestart_ReDownloadAndResetRebootTheGame()
	{
		// The finally clears the opt-out even when an assert fails, so the next test does not
		// start opted out.
		try
		{
			ToMainMenu();
			OpenOptions();
			Tap("Options/Audio");
			Tap("Options/Music");
			Assert.Equal("options_checkmark_not_checked_icn", Program.Find("Options/Music/Check").GetComponent<UISprite>().spriteName);
			Assert.Equal(0f, AudioListener.volume);
			Assert.True(GameObject.Find("Audio (Music)").GetComponent<AudioSource>().mute);
			Tap("Options/Music");
			Assert.Equal(0.5f, GameObject.Find("Audio (Music)").GetComponent<AudioSource>().volume);	// on again, at the cap
			// The third tap leaves music off, which the restart below reads back as a music volume
			// of 0.
			Tap("Options/Music");

			Tap("Options/Language");
			Assert.Equal(new[] { "English", "Français" }, UnityEngine.Object.FindObjectsOfType<ButtonLanguage>().Select(b => b.Label.text));
			// The second button is French: the Language screen's own title switches at once.
			Tap("LanguageButton#2");
			Assert.Equal("Langue", Text("Language/Title"));
			Back();
			Tap("Options/Credits");
			Assert.Contains(": " + GameState.GetInstance().allyCode + "\n\nCREDITS", Text("Credits/Text"));
			Tap("Credits/OptOut");
			// The first tap only opens a GenPop; the opt-out is set on Yes, and Adjust is disabled
			// with it.
			Assert.False(FlurryListener.GetOptOut());	// it asks first
			Tap("GenPop/Yes");
			Assert.True(FlurryListener.GetOptOut());
			Assert.False(Adjust.Enabled);
			Back();
			Back();
			Assert.Equal("Bienvenue à la maison", Text("Quest1/Log/Heading"));	// the open HUD relocalised

			// Cleared so that the assert after the restart shows an opted-out player starts no
			// Flurry session.
			FlurryAnalytics.SessionStarted = false;
			Start(UIController.State.InTitle);
			Assert.Equal(0f, SoundManager.GetSfxVolume());
			Assert.Equal(0f, SoundManager.GetMusicVolume());
			Assert.Equal("French", Localization.language);
			Assert.False(FlurryAnalytics.SessionStarted);

			Tap("Title");
			Until(UIController.State.InMainMenu);
			// Single throws unless exactly one economy bundle file is in the data folder.
			string economy = Directory.GetFiles(Application.persistentDataPath, "economy_*").Single();
			// Backdating the file makes a fresh download visible as a later year, whatever today's
			// date is.
			File.SetLastWriteTimeUtc(economy, new DateTime(2000, 1, 1));
			OpenOptions();
			Tap("Options/Download");
			Tap("GenPop/Yes");
			Until(UIController.State.InTitle);
			Assert.True(File.GetLastWriteTimeUtc(economy).Year > 2000, "bundle downloaded again");

			Tap("Title");
			Until(UIController.State.InMainMenu);
			// The controller is kept so that NotSame proves the reset built a new one rather than
			// switching the old one's state.
			UIController before = UI;
			OpenOptions();
			Tap("Options/Reset");
			Tap("GenPop/Yes");
			Until(UIController.State.InTitle);
			Assert.NotSame(before, UI);	// the Boot scene again, through Reboot
			Assert.False(GameState.GetInstance().introShown);
			Assert.Equal(0f, SoundManager.GetMusicVolume());	// a reset keeps the sound choices
			Tap("Title");
			// With introShown cleared, the title leads into the intro, as on a first run.
			Assert.Equal(UIController.State.InIntro, UI.currentState);
		}
		finally
		{
			FlurryListener.SetOptOut(false);
		}
	}

	// J17: news of the day.
	[Fact]
	public void News_ShowsFromTheMainMenuInTheLanguageInForce_OncePerItem_AndIsFetchedAgainOnResume()
	{
		// An own server is needed because the test rewrites news2.json in the served copy.
		WithOwnServer((server, cdn) =>
		{
			for (int i = 0; i < 3; i++)
			{
				Start(UIController.State.InTitle);	// the news waits for the 4th launch
			}
			// Set before the start, so the news is checked in the language in force when the menu
			// opens.
			Localization.language = "French";
			ToMainMenu();
			Until(UIController.State.InNewsOfTheDay);
			Engine.RunFrames(2);	// the screen starts
			Assert.StartsWith("Bienvenue en ville", Text("NewsOfTheDay/Text"));
			Texture2D image = (Texture2D)Program.Find("NewsOfTheDay/Texture").GetComponent<UITexture>().mainTexture;
			// The texture is re-encoded and compared byte for byte with the PNG in the served
			// copy.
			Assert.Equal(File.ReadAllBytes(Path.Combine(cdn, "news", "welcome.png")), image.EncodeToPNG());
			Back();
			Assert.Equal(UIController.State.InMainMenu, UI.currentState);

			string file = Path.Combine(cdn, "news", "news2.json");
			JObject news = JObject.Parse(File.ReadAllText(file));
			((JArray)news["news"]).Add(JObject.Parse("{ id: 'sale', active: true, text: { English: 'Sale!', French: 'Soldes !' } }"));
			File.WriteAllText(file, news.ToString());
			// A pause followed by a resume is what makes the game fetch the news again.
			Engine.SendToAll("OnApplicationPause", true);
			Engine.SendToAll("OnApplicationPause", false);
			Until(UIController.State.InNewsOfTheDay);
			Engine.RunFrames(2);
			Assert.Equal("Soldes !", Text("NewsOfTheDay/Text"));	// the item already seen is skipped
			Assert.Null(Program.Find("NewsOfTheDay/Texture"));	// no image: hidden
		});
	}

	// J18: analytics from play.
	[Fact]
	public void EventsOfPlay_ReachTheServicesTheSettingsEnable_AndAreSavedAndPostedToTheEventServer()
	{
		// These event lists are static, so they are emptied to hold only this test's events.
		FlurryAnalytics.Events.Clear();
		Adjust.Events.Clear();
		Tenjin.Events.Clear();
		WithOwnServer((server, cdn) =>
		{
			// The settings are edited in the served copy before any start, so the first download
			// already has Tenjin off.
			string settings = Path.Combine(cdn, "bundles", "economy", "Settings.json");
			JObject json = JObject.Parse(File.ReadAllText(settings));
			json["event4"] = "";	// Tenjin off
			File.WriteAllText(settings, json.ToString());

			ToMainMenu();
			for (int i = 0; i < 3; i++)
			{
				Tap("DialogueBubble/Bubble");	// Grandma's lines, then q_welcome's tutorial starts
			}
			Assert.Contains(FlurryAnalytics.Events, e => e.name == "Quest Begin" && e.parameters["QuestId"] == "q_welcome");
			Assert.Contains(FlurryAnalytics.Events, e => e.name == "Tutorial Activity Start");
			// Of the events so far, exactly one reached Adjust, with this token.
			Assert.Equal(new[] { "1f8c1a" }, Adjust.Events.Select(e => e.eventToken));
			Assert.Empty(Tenjin.Events);

			string saved = Path.Combine(Application.persistentDataPath, "Events");
			// Events are first written to the Events file in the data folder, and only then
			// posted.
			Until(() => File.Exists(saved) && File.ReadAllText(saved).Contains("Tutorial Activity Start"), "events written to Events");
			Assert.True(Engine.RunUntil(() => server.Events.Count > 0, 4000), "events never posted");
			JObject posted = JObject.Parse(server.Events[0]);
			Assert.Equal(GameState.GetInstance().gameID, (string)posted["userId"]);
			// Distinct and ordinal ordering make the check independent of how often and in what
			// order each event was sent.
			Assert.Equal(new[] { "Quest Begin", "Tutorial Activity Start" },
				posted["items"].Select(i => (string)i["eventname"]).Distinct().OrderBy(n => n, StringComparer.Ordinal));
			// Once posted, the file is emptied down to an empty JSON array.
			Until(() => JArray.Parse(File.ReadAllText(saved)).Count == 0, "the posted events cleared");

			json["event1"] = "";	// Flurry, the collector and Adjust off, Tenjin on
			json["event2"] = "";
			json["event3"] = "";
			json["event4"] = "tenjin";
			File.WriteAllText(settings, json.ToString());
			FlurryAnalytics.Events.Clear();
			Adjust.Events.Clear();
			Start(UIController.State.InTitle);	// the new settings are downloaded; the tutorial starts again
			Assert.Equal(new[] { "Tutorial Activity Start" }, Tenjin.Events);
			Assert.Empty(FlurryAnalytics.Events);
			Assert.Empty(Adjust.Events);
			// 31 × 30 frames is 31 seconds. With the collector off, no event is saved for posting
			// in that time.
			Engine.RunFrames(31 * 30);
			Assert.Empty(JArray.Parse(File.ReadAllText(saved)));
		});
	}

	// J19: the back key and GenPop.
	[Fact]
	public void Back_ReachesTheTopScreensHandler_AndGenPopsYesAndNoCallTheirCallback()
	{
		// The finally clears quitRequested, which the last Yes sets.
		try
		{
			ToMainMenu();
			Tap("HUD/TopBar/SocialBox");
			Until(UIController.State.InFriends);
			Back();
			Until(UIController.State.InMainMenu);
			Tap("HUD/TopBar/LevelIndicator");
			Assert.NotNull(Program.Find("HUD/AttributeList"));
			Back();	// the attribute list closes; the menu stays
			Assert.Null(Program.Find("HUD/AttributeList"));
			Assert.Equal(UIController.State.InMainMenu, UI.currentState);
			Tap("HUD/BottomBar/OpenInventory");
			Until(UIController.State.InInventory);
			Engine.RunFrames(60);	// slid in
			Back();
			Until(UIController.State.InMainMenu);
			OpenOptions();
			Tap("Options/Credits");
			// Back from Credits returns to Options, then to the main menu, then to the title: one
			// screen per press.
			Back();
			Assert.Equal(UIController.State.InOptions, UI.currentState);
			Back();
			Assert.Equal(UIController.State.InMainMenu, UI.currentState);
			Back();
			Assert.Equal(UIController.State.InTitle, UI.currentState);

			Back();	// the title asks to quit; back on the popup is No
			Assert.Equal("Leave the game?", Text("GenPop/Message"));
			Assert.Equal(0f, Time.timeScale);	// the game waits under the popup
			// Back on the popup acts as No: the popup closes and time runs again.
			Back();
			Assert.Null(Program.Find("GenPop"));
			Assert.Equal(1f, Time.timeScale);
			Back();
			// Reopened by Back, the popup's No button must also leave without a quit request.
			Tap("GenPop/No");
			Assert.Null(Program.Find("GenPop"));
			Assert.False(Application.quitRequested);
			Back();
			Tap("GenPop/Yes");
			Assert.True(Application.quitRequested);
		}
		finally
		{
			Application.quitRequested = false;
		}
	}
}
