/*
 * Checks the content boot against a per-test server folder or a closed port. The helpers read the
 * local manifest back from _version.txt. Last-write times set to a fixed old date show which
 * bundle files a later boot fetched again. Each test asserts on the popup text, the UI state and
 * which files remain.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

/// <summary>J1: the content configuration, the manifest, and what the boot downloads, keeps and deletes.</summary>
public class ContentTests : PlayTest
{
	/// <summary>
	/// A marker time: a file that still has it after a boot was not written again.
	/// </summary>
	static readonly DateTime Old = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	static string Data(string file)
	{
		return Path.Combine(Application.persistentDataPath, file);
	}

	/// <summary>The bundle files the local manifest (_version.txt) names.</summary>
	static string[] Manifest()
	{
		// Each manifest line is expected to start with "name: "; a shorter line would make
		// Substring throw.
		return File.ReadAllLines(Data("_version.txt")).Select(l => l.Substring("name: ".Length)).ToArray();
	}

	static string Cached(string key)
	{
		// Single throws unless exactly one manifest entry has this key.
		return Manifest().Single(n => BundleManager.GetBundleKey(n) == key);
	}

	/// <summary>The message of the popup the boot stops on, once the game state's requests are over (none is left to reach a later start).</summary>
	static string PopupMessage()
	{
		// Waiting for GameState to finish processing keeps a request of this boot from landing in
		// the next Start.
		Until(() => Program.Find("GenPop/Message") != null && !GameState.GetInstance().IsProcessing(), "a popup");
		return Program.Find("GenPop/Message").GetComponent<UILabel>().text;
	}

	[Fact]
	public void Config_ReadsVersionAndProtocolInLowerCase_TheLaterLineForThisMaster_AndKeepsSavedValuesItLacks()
	{
		WithOwnServer((server, cdn) =>
		{
			// Traced by the asserts: the '#' line is skipped, VERSION=4 is overridden by ~1.0.2=2
			// for this master while ~1.0.1=9 is ignored, Protocol=B reads as "b", and the padded
			// +1.0.2 still counts.
			File.WriteAllText(Path.Combine(cdn, "android.txt"), "# version=5\r\nVERSION=4\r\nProtocol=B\n~1.0.2=2\n~1.0.1=9\n  +1.0.2  \n");
			Start(UIController.State.InTitle);
			Assert.Equal("2", ConfigParser.GetInstance().Version);
			Assert.Equal("b", ConfigParser.GetInstance().Protocol);
			Assert.False(ConfigParser.GetInstance().Offline);

			// This config names neither version nor protocol, so the "2" and "b" saved by the boot
			// above are expected to be kept.
			File.WriteAllText(Path.Combine(cdn, "android.txt"), "+1.0.2\n");
			Start(UIController.State.InTitle);
			Assert.Equal("2", ConfigParser.GetInstance().Version);
			Assert.Equal("b", ConfigParser.GetInstance().Protocol);
		});
	}

	[Fact]
	public void Config_WithoutThisMasterVersionsPlusLine_HoldsTheBootOnTheBlacklistPopup()
	{
		WithOwnServer((server, cdn) =>
		{
			// Only +1.0.1 is listed, not the +1.0.2 that lets the other configs through, so the
			// boot is expected to stop here.
			File.WriteAllText(Path.Combine(cdn, "android.txt"), "version=1\n+1.0.1\n");
			Start(UIController.State.InDownloadConfig);
			Assert.Equal("This version can no longer be played. Please update the game.", PopupMessage());
			Assert.Equal("Update needed", Program.Find("GenPop/Title").GetComponent<UILabel>().text);
			Application.openedURLs.Clear();
			Tap("GenPop/Yes");
			Assert.Single(Application.openedURLs);	// the store page
			Assert.Equal(UIController.State.InDownloadConfig, UI.currentState);
		});
	}

	[Fact]
	public void Offline_AFirstBootSaysSoInWordsAndCanOnlyRetry_ButAfterAFullDownloadItContinuesOnTheCachedBundles()
	{
		string online = Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
		// Binding to port 0 gets a free port from the OS; stopping the listener at once leaves
		// nothing answering there, which stands for having no connection.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string closed = ((IPEndPoint)probe.LocalEndpoint).Port.ToString();
		probe.Stop();
		try
		{
			Environment.SetEnvironmentVariable("GAME_SERVER_PORT", closed);
			Start(UIController.State.InDownloadVersions);
			Assert.Equal("A connection is needed to download the game content the first time.", PopupMessage());	// before any content, in words
			Assert.Equal("No connection", Program.Find("GenPop/Title").GetComponent<UILabel>().text);
			Assert.Null(Program.Find("GenPop/Yes"));	// no way on but a retry

			Environment.SetEnvironmentVariable("GAME_SERVER_PORT", online);
			Tap("GenPop/No");	// the server is up
			Until(UIController.State.InTitle);
			string game = GameState.GetInstance().gameID;

			// Now the bundles of the full download above are cached, so going offline again offers
			// to play with them.
			Environment.SetEnvironmentVariable("GAME_SERVER_PORT", closed);
			Start(UIController.State.InDownloadVersions);
			Assert.Equal("New content could not be checked. Play with the content you have?", PopupMessage());
			Tap("GenPop/Yes");	// continue
			Until(UIController.State.InTitle);
			Assert.Equal(game, GameState.GetInstance().gameID);
			Assert.NotNull(RoomManager.GetInstance().GetDefinition("london_home"));	// read from the cached bundles
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_SERVER_PORT", online);
		}
	}

	[Fact]
	public void NewManifest_FetchesChangedAndNewBundles_DeletesStaleOnes_AndLeavesTheUnchanged()
	{
		WithOwnServer((server, cdn) =>
		{
			Start(UIController.State.InTitle);
			string[] first = Manifest();
			// Six bundle keys after a first full download.
			Assert.Equal(new[] { "coach", "credits", "economy", "grandma", "localization", "tailor" }, first.Select(BundleManager.GetBundleKey).OrderBy(k => k));
			// Dating every file back lets a re-download show up as a newer write time.
			foreach (string name in first)
			{
				File.SetLastWriteTimeUtc(Data(name), Old);
			}

			// One changed bundle and one new bundle, so the next manifest has 7 entries and the
			// old credits file goes.
			File.AppendAllText(Path.Combine(cdn, "bundles", "credits", "English.txt"), "\nNew credits");
			Directory.CreateDirectory(Path.Combine(cdn, "bundles", "extra"));
			File.WriteAllText(Path.Combine(cdn, "bundles", "extra", "Note.txt"), "new");
			Start(UIController.State.InTitle);
			string[] second = Manifest();
			VersionParser versions = GameObject.Find("CDN").GetComponent<VersionParser>();
			Assert.True(GameObject.Find("CDN").GetComponent<DownloadManager>().IsDownloadRequired(versions.PendingDownloads, versions.CachedDownloads));
			Assert.Equal(7, second.Length);
			Assert.False(File.Exists(Data(first.Single(n => n.StartsWith("credits_")))));
			foreach (string name in second)
			{
				Assert.Equal(first.Contains(name), File.GetLastWriteTimeUtc(Data(name)) == Old);	// only what changed or is new was fetched
			}
			string credits = null;
			BundleManager.GetInstance().RequestAsync("credits", "English", typeof(TextAsset), (id, bundle, file, asset) => credits = ((TextAsset)asset).text, null);
			Until(() => credits != null, "the credits");
			Assert.EndsWith("New credits", credits);

			// A third boot with nothing changed on the server: no download is needed, the manifest
			// is the same and no file is rewritten.
			foreach (string name in second)
			{
				File.SetLastWriteTimeUtc(Data(name), Old);
			}
			Start(UIController.State.InTitle);
			versions = GameObject.Find("CDN").GetComponent<VersionParser>();
			Assert.False(GameObject.Find("CDN").GetComponent<DownloadManager>().IsDownloadRequired(versions.PendingDownloads, versions.CachedDownloads));
			Assert.Equal(second.OrderBy(n => n), Manifest().OrderBy(n => n));
			Assert.All(second, name => Assert.Equal(Old, File.GetLastWriteTimeUtc(Data(name))));
		});
	}

	[Fact]
	public void BundleThatFailsToDownload_KeepsItsCachedVersion_AndOffersARetry()
	{
		WithOwnServer((server, cdn) =>
		{
			Start(UIController.State.InTitle);
			string credits = Cached("credits");
			// Writes a manifest on the server's versioned path in which only credits gets a
			// different hashed name, so only that bundle is wanted again.
			string manifest = Path.Combine(cdn, ConfigParser.GetInstance().Version, Device.PlatformName, URLManager.GetVersionFile());
			Directory.CreateDirectory(Path.GetDirectoryName(manifest));
			File.WriteAllLines(manifest, Manifest().Select(n => "name: " + (n == credits ? "credits_" + new string('0', 32) : n)));

			Start(UIController.State.InDownloadAssets);
			Assert.Equal("The game content could not be downloaded. Check your connection.", PopupMessage());
			// The boot stays on the asset download, and credits keeps its cached name and file.
			Assert.Equal(UIController.State.InDownloadAssets, UI.currentState);
			Assert.Equal(credits, Cached("credits"));
			Assert.True(File.Exists(Data(credits)));
			Assert.Null(Program.Find("GenPop/Yes"));	// only a retry
		});
	}

	[Fact]
	public void BundleKey_DropsTheExtensionAndOnlyA32CharacterHash()
	{
		string md5 = "0123456789abcdef0123456789abcdef";
		// Traced: a trailing "_" plus 32 hex characters is dropped, ".unity3d" is dropped too, a
		// suffix of another length stays, and a name with no suffix comes back as it is.
		Assert.Equal("economy", BundleManager.GetBundleKey("economy_" + md5));
		Assert.Equal("ui_menus", BundleManager.GetBundleKey("ui_menus_" + md5 + ".unity3d"));
		Assert.Equal("town_437dg84j35sg3d8f4jo3jgf", BundleManager.GetBundleKey("town_437dg84j35sg3d8f4jo3jgf.unity3d"));
		Assert.Equal("credits", BundleManager.GetBundleKey("credits"));
	}
}
