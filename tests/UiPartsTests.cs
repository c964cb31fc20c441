/*
 * Tests single UI parts in a bare scene, each built by hand or by Make from an indented hierarchy
 * spec, without booting the game. The parts covered are a ButtonPopup sending its function up to a
 * Receiver, GenPop answering Escape, the boot screen's progress from DownloadManager's counts,
 * NumberSpinner counting up, and the room's butterfly and tiling. Each test steps the engine frame
 * by frame and asserts on the components' fields and labels.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class UiPartsTests : GameTest
{
	/// <summary>
	/// Collects each OnChosen call that a button sends up the hierarchy, in order.
	/// </summary>
	public class Receiver : MonoBehaviour
	{
		public List<GameObject> Chosen = new List<GameObject>();

		void OnChosen(GameObject button)
		{
			Chosen.Add(button);
		}
	}

	[Fact]
	public void Button_SendsItsFunctionUpwardsOnClick_UnlessLocked()
	{
		// The button sits two levels below the Receiver, so its call has to go upwards to reach
		// it.
		GameObject screen = Make("Screen", "Screen : Receiver\n  Panel\n    Button : UISprite ButtonPopup{FunctionName=OnChosen}");
		GameObject button = screen.transform.Find("Panel/Button").gameObject;
		Engine.Step();
		UICamera.Tap(button);
		Assert.Equal(new[] { button }, screen.GetComponent<Receiver>().Chosen);

		// A locked button sends nothing, so the list keeps its single entry.
		button.GetComponent<ButtonPopup>().SetLocked(true);
		UICamera.Tap(button);
		Assert.Single(screen.GetComponent<Receiver>().Chosen);
	}

	[Fact]
	public void GenPop_BackConfirmsAOneButtonPopup()
	{
		GameObject ui = new GameObject("UI Root");
		UIController controller = ui.AddComponent<UIController>();
		controller.enabled = false;	// no boot: only its popup service is used
		controller.RootPanelPopup = new GameObject("Popup").AddComponent<UIPanel>();
		ui.AddComponent<InputManager>();
		var answers = new List<bool>();

		// Only the Yes label is given, which makes a one-button popup whose answer goes into
		// answers.
		controller.LoadPopup("STR_T", "STR_M", "STR_YES", null, null, GenPop.Type.GREEN, answers.Add);
		Engine.Step();
		// Escape is held for one frame only, so the popup gets a single key-down.
		Input.keysDown.Add(KeyCode.Escape);
		Engine.Step();
		Input.keysDown.Clear();
		// One more frame lets the answered popup leave the panel before it is checked.
		Engine.Step();
		Assert.Equal(new[] { true }, answers);
		Assert.Equal(0, controller.RootPanelPopup.transform.childCount);
	}

	[Fact]
	public void BootScreen_ShowsProgressFromTheDownloadCounts()
	{
		LoadLocalization();
		DownloadManager downloads = new GameObject("CDN").AddComponent<DownloadManager>();
		// The private pending count is set by reflection to drive the boot screen's progress
		// directly.
		FieldInfo pending = typeof(DownloadManager).GetField("numberOfPendingDownloads", BindingFlags.Instance | BindingFlags.NonPublic);
		ScreenBoot boot = NGUITools.AddChild(new GameObject("HUD"), Resources.Load<GameObject>("UI/Prefabs/Boot")).GetComponent<ScreenBoot>();
		Engine.Step();
		Assert.False(boot.oProgressBar.enabled);	// no count yet

		// The first count seen becomes the total, so 4 pending shows 0%.
		pending.SetValue(downloads, 4);
		Engine.Step();
		Assert.Equal("0%", boot.oProgressText.text);
		Assert.True(boot.oProgressBar.enabled);

		pending.SetValue(downloads, 3);
		Engine.Step();
		// 1 of 4 done is 25%, and 25% of the 500-wide bar is 125.
		Assert.Equal("Downloading 25%", boot.oProgressText.text);
		Assert.Equal(125, boot.oProgressBar.width);

		pending.SetValue(downloads, 4);	// a retry: the bar does not go back
		Engine.Step();
		Assert.Equal(125, boot.oProgressBar.width);

		// −1 counts as everything done: 100% and the full 500 width.
		pending.SetValue(downloads, -1);	// finalized
		Engine.Step();
		Assert.Equal("Downloading 100%", boot.oProgressText.text);
		Assert.Equal(500, boot.oProgressBar.width);
	}

	[Fact]
	public void NumberSpinner_CountsUpToItsTarget_ShowingAtMostMaxValue()
	{
		GameObject go = Make("Coins", "Coins : UILabel NumberSpinner");
		UILabel label = go.GetComponent<UILabel>();
		NumberSpinner spinner = go.GetComponent<NumberSpinner>();
		spinner.SetValueImmediate(100);
		Assert.Equal("100", label.text);

		spinner.SetValue(1100);
		int last = 100, frames = 0;
		// The loop stops at the target or after 120 frames, and each frame's value must lie
		// between the last one shown and 1100.
		while (label.text != "1100" && frames++ < 120)
		{
			Engine.Step();
			int shown = int.Parse(label.text);
			Assert.InRange(shown, last, 1100);
			last = shown;
		}
		Assert.Equal("1100", label.text);
		Assert.InRange(frames, 2, 90);	// eases in over a few spinTimes, not in one frame

		spinner.SetValueImmediate(spinner.maxValue + 5);
		// A value above maxValue is shown as maxValue.
		Assert.Equal(spinner.maxValue.ToString(), label.text);
	}

	[Fact]
	public void RoomScenery_AButterflyBobsAboutItsPath_AndTilingFollowsTheScaleOfAQuadWithNoTexture()
	{
		GameObject camera = new GameObject("Main Camera");
		camera.AddComponent<Camera>();
		// The camera controller and the room manager are disabled so that only the butterfly and
		// the tiling run.
		camera.AddComponent<CameraController>().enabled = false;
		RoomManager room = new GameObject("Room").AddComponent<RoomManager>();
		room.enabled = false;
		room.Floor = new GameObject("Floor").AddComponent<MeshRenderer>();
		room.Ceiling = new GameObject("Ceiling").AddComponent<MeshRenderer>();	// at the floor's height: the butterfly's path stays at 0
		Butterfly butterfly = new GameObject("Butterfly").AddComponent<Butterfly>();
		for (int i = 0; i < 90; i++)
		{
			Engine.Step();
			// With floor and ceiling at the same height, the butterfly's path stays at y = 0 and
			// only its bob of at most 0.11 moves it.
			Assert.InRange(butterfly.transform.position.y, -0.11f, 0.11f);	// the bob alone
		}

		GameObject quad = new GameObject("Quad");
		quad.AddComponent<MeshRenderer>();
		quad.AddComponent<Tiling>();
		Engine.Step();
		// A scale change on a quad whose renderer has no material or texture must not throw.
		quad.transform.localScale = new Vector3(2, 1, 1);
		Engine.Step();
		Assert.Empty(Engine.Exceptions);
	}
}
