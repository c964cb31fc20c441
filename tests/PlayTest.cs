using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The program as the example starts it: the server stand-in (one for all tests, on a free port), the main
/// scene, frames; a device is a data folder, so a second one is a second player.
/// </summary>
public abstract class PlayTest : GameTest
{
	static readonly Server Shared = StartServer();

	protected PlayTest()
	{
		Environment.SetEnvironmentVariable("GAME_SERVER_PORT", Shared.Port.ToString());
	}

	static Server StartServer()
	{
		Server server = Server.Start(0, Path.Combine(Engine.ProjectRoot, "cdn"));
		Environment.SetEnvironmentVariable("GAME_SERVER_PORT", server.Port.ToString());
		return server;
	}

	protected static UIController UI
	{
		get
		{
			return UIController.GetInstance();
		}
	}

	/// <summary>Runs a test against a server of its own over a copy of cdn/ (the copy's folder is passed: change it to change what is served); the shared server is back afterwards.</summary>
	protected static void WithOwnServer(Action<Server, string> test)
	{
		string cdn = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"), "cdn"), source = Path.Combine(Engine.ProjectRoot, "cdn");
		foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
		{
			string copy = Path.Combine(cdn, Path.GetRelativePath(source, file));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(file, copy);
		}
		string port = Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
		Server server = Server.Start(0, cdn);
		Environment.SetEnvironmentVariable("GAME_SERVER_PORT", server.Port.ToString());
		try
		{
			test(server, cdn);
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_SERVER_PORT", port);
			server.Dispose();
			Directory.Delete(Path.GetDirectoryName(cdn), true);
		}
	}

	/// <summary>Starts (or restarts) the game on the current data folder and runs it to the given state.</summary>
	protected static void Start(UIController.State until)
	{
		Engine.SendToAll("OnApplicationQuit", null);	// the player leaves a running game
		Engine.Reset();
		PlayerPrefs.Reload();
		Scene.Register();
		Scene.Build();
		Until(until);
	}

	/// <summary>Switches to another device: its own data folder (in the test's, so it goes with it) and keychain.</summary>
	protected void UseDevice(string name)
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(_dataDir, name));
		Environment.SetEnvironmentVariable("GAME_DEVICE_ID", Guid.NewGuid().ToString("N"));
	}

	protected static void Until(UIController.State state)
	{
		Assert.True(Engine.RunUntil(() => UI != null && UI.currentState == state, 3000), "stuck in " + (UI == null ? "no UI" : UI.currentState.ToString()) + ", waiting for " + state);
	}

	protected static void Until(Func<bool> condition, string what)
	{
		Assert.True(Engine.RunUntil(condition, 3000), "never came to: " + what);
	}

	/// <summary>A tap as the example's `tap` makes it, then a second of frames.</summary>
	protected static void Tap(string path)
	{
		GameObject target = Program.Find(path);
		Assert.True(target != null, "no object " + path);
		Program.Tap(target);
		Engine.RunUntil(() => false, 30);
	}

	/// <summary>From a new start to the main menu, through the title (and the intro on a first run).</summary>
	protected static void ToMainMenu()
	{
		Start(UIController.State.InTitle);
		Tap("Title");
		if (UI.currentState == UIController.State.InIntro)
		{
			SkipIntro();
		}
		Until(UIController.State.InMainMenu);
	}

	static void SkipIntro()
	{
		for (int i = 0; i < 10 && UI.currentState == UIController.State.InIntro; i++)
		{
			Tap("Intro/Intro");
		}
	}
}
