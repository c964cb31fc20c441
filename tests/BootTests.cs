/*
 * Two end-to-end boot checks. The first: a first run reaches the main menu with the intro marked
 * shown, a game ID, a saved local manifest and an energy label of 10/10, and a later start from
 * the title keeps that game ID. The second: a pause and resume passes through the content check
 * back to the same UIController, but after a served file changes it ends on a new one in the
 * title.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>J1–J4: the program starts, downloads its content, makes its game and reaches the main menu.</summary>
public class BootTests : PlayTest
{
	[Fact]
	public void FirstRun_BootsThroughTitleAndIntro_ToTheMainMenu_AndASecondRunResumesTheGame()
	{
		ToMainMenu();
		Assert.True(GameState.GetInstance().introShown);
		string game = GameState.GetInstance().gameID;
		Assert.False(string.IsNullOrEmpty(game));
		Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "_version.txt")));
		Assert.Equal("10/10", GameObject.Find("EnergyBox/Energy").GetComponent<UILabel>().text);

		Start(UIController.State.InTitle);
		Tap("Title");
		Until(UIController.State.InMainMenu);
		Assert.Equal(game, GameState.GetInstance().gameID);
	}

	[Fact]
	public void Resume_ChecksForNewContent_ResumingWhenTheManifestIsTheSame_RebootingWhenItChanged()
	{
		WithOwnServer((server, cdn) =>
		{
			ToMainMenu();
			UIController first = UI;
			// Pausing then resuming is what starts the content check; getting the same
			// UIController back shows the game was not rebuilt.
			Engine.SendToAll("OnApplicationPause", true);
			Engine.SendToAll("OnApplicationPause", false);
			Until(() => UI.currentState == UIController.State.InDownloadConfig, "the content check");
			Until(UIController.State.InMainMenu);
			Assert.Same(first, UI);

			// Changing a file under the server's bundles folder is what the next check is expected
			// to see as new content.
			File.AppendAllText(Path.Combine(cdn, "bundles", "credits", "English.txt"), "\nnew");
			Engine.SendToAll("OnApplicationPause", true);
			Engine.SendToAll("OnApplicationPause", false);
			Until(() => UI != first && UI != null && UI.currentState == UIController.State.InTitle, "a reboot to the title");
			Assert.Null(GameObject.Find("Reboot"));
		});
	}
}
