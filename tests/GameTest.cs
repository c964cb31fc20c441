using System;
using System.IO;
using System.Reflection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts on an empty engine with a fresh data folder, and leaves nothing behind.</summary>
public abstract class GameTest : IDisposable
{
	protected readonly string _dataDir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		Engine.Reset();
		Engine.Exceptions.Clear();
		Environment.SetEnvironmentVariable("GAME_SERVER_PORT", "1");	// no server, unless the test starts the program
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", _dataDir);
		Environment.SetEnvironmentVariable("GAME_DEVICE_ID", Guid.NewGuid().ToString("N"));
		PlayerPrefs.Reload();
		BindingFlags hidden = BindingFlags.Static | BindingFlags.NonPublic;	// NGUI's texts go with the process: none are loaded at a new start
		((System.Collections.IDictionary)typeof(Localization).GetField("mTexts", hidden).GetValue(null)).Clear();
		typeof(Localization).GetField("mTriedResources", hidden).SetValue(null, false);
		Debug.logEnabled = Environment.GetEnvironmentVariable("GAME_LOG") == "1";
	}

	public void Dispose()
	{
		var thrown = Engine.Exceptions.ToArray();
		Engine.Reset();
		Localization.language = "English";	// a new device's, whatever the test switched to
		try
		{
			Directory.Delete(_dataDir, true);
		}
		catch (IOException)
		{
		}
		Xunit.Assert.Empty(thrown);	// no script threw
	}

	public static string Bundles(string file)
	{
		return Path.Combine(Engine.ProjectRoot, "cdn", "bundles", file);
	}

	/// <summary>The localization bundle's CSV, loaded as DownloadManager loads it, in English.</summary>
	public static void LoadLocalization()
	{
		Localization.LoadCSV(File.ReadAllBytes(Bundles("localization/Localization.csv")), false);
		Localization.language = "English";
	}

	/// <summary>economy/Settings handed to GameSettings' bundle callback, as BundleManager does.</summary>
	public static void LoadSettings()
	{
		typeof(GameSettings).GetMethod("DefinitionSuccess", BindingFlags.Instance | BindingFlags.NonPublic)
			.Invoke(GameSettings.GetInstance(), new object[] { 0, "economy", "Settings", new TextAsset(File.ReadAllText(Bundles("economy/Settings.json"))) });
	}

	/// <summary>A managers object in the scene's order: GameState (kept from loading a game), GameSettings with the bundle's settings, then the given managers.</summary>
	public static GameObject Managers(params Type[] managers)
	{
		GameObject go = new GameObject("Managers");
		go.AddComponent<GameState>().enabled = false;
		go.AddComponent<GameSettings>();
		LoadSettings();
		foreach (Type t in managers)
		{
			go.AddComponent(t);
		}
		Engine.Step();
		return go;
	}

	/// <summary>An instance of a view written inline (format in stubs/UnityEngine/View.cs).</summary>
	public static GameObject Make(string name, string view)
	{
		return (GameObject)UnityEngine.Object.Instantiate(View.Build(name, view));
	}
}
