using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>J2: the game's identity on the server and its saves (local, backup, cloud), through GameState's conversations.</summary>
public class SaveTests : PlayTest
{
	static readonly HttpClient Http = new HttpClient();

	/// <summary>A GET to the server the game uses: the JSON answer, or null unless it succeeded.</summary>
	static JObject Get(string url)
	{
		if (!url.StartsWith("http"))
		{
			url = "http://127.0.0.1:" + Environment.GetEnvironmentVariable("GAME_SERVER_PORT") + url;
		}
		HttpResponseMessage answer = Http.GetAsync(url).Result;
		return answer.IsSuccessStatusCode ? JObject.Parse(answer.Content.ReadAsStringAsync().Result) : null;
	}

	/// <summary>The server's pairing of this device: game id, ally code and storage url.</summary>
	static JObject Pairing(string device)
	{
		return Get("/api/v2/pairs/" + device);
	}

	/// <summary>The state the paired game's cloud storage holds.</summary>
	static JObject CloudSave(string device)
	{
		JObject pairing = Pairing(device);
		return pairing == null ? null : Get((string)pairing["url"]);
	}

	/// <summary>Runs the test with the game sent to a server in front of the shared one, which answers the device pairing lookup with the given status and passes every other request on.</summary>
	static void WithPairingLookupAnswering(int status, Action test)
	{
		string port = Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string front = ((IPEndPoint)probe.LocalEndpoint).Port.ToString();
		probe.Stop();
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + front + "/");
		listener.Start();
		Task.Run(async () =>
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;	// stopped
				}
				HttpListenerRequest request = context.Request;
				byte[] answer = new byte[0];
				if (request.HttpMethod == "GET" && request.Url.AbsolutePath.StartsWith("/api/v2/pairs/"))
				{
					context.Response.StatusCode = status;
				}
				else
				{
					HttpRequestMessage forward = new HttpRequestMessage(new HttpMethod(request.HttpMethod), "http://127.0.0.1:" + port + request.Url.PathAndQuery);
					MemoryStream body = new MemoryStream();
					request.InputStream.CopyTo(body);
					if (body.Length > 0)
					{
						forward.Content = new ByteArrayContent(body.ToArray());
					}
					HttpResponseMessage reply = await Http.SendAsync(forward);
					context.Response.StatusCode = (int)reply.StatusCode;
					answer = await reply.Content.ReadAsByteArrayAsync();
				}
				context.Response.OutputStream.Write(answer, 0, answer.Length);
				context.Response.Close();
			}
		});
		Environment.SetEnvironmentVariable("GAME_SERVER_PORT", front);
		try
		{
			test();
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_SERVER_PORT", port);
			listener.Close();
		}
	}

	static int Count(string item)
	{
		return InventoryManager.GetInstance().GetItemCount(item);
	}

	[Fact]
	public void FirstRun_PairsTheDeviceAndSavesToTheCloud_SoAReinstallRestoresTheGameFromTheKeychainsId()
	{
		string device = Environment.GetEnvironmentVariable("GAME_DEVICE_ID");
		Environment.SetEnvironmentVariable("GAME_KEYCHAIN_DIR", Path.Combine(Application.persistentDataPath, "keychain"));
		try
		{
			ToMainMenu();
			string game = GameState.GetInstance().gameID, ally = GameState.GetInstance().allyCode;
			Assert.False(string.IsNullOrEmpty(ally));
			Assert.Equal(game, (string)Pairing(device)["game_id"]);
			Assert.Equal(ally, (string)Pairing(device)["ally_code"]);
			InventoryManager.GetInstance().AddItem("Inv_GrindCurrency", 77);
			Until(() => Engine.frameCount % 30 == 0 && (int?)CloudSave(device)?["inventory"]?["Inv_GrindCurrency"] == 577, "the cloud save");

			// Reinstalled: an empty data folder and another system id; the keychain kept the old id.
			Engine.SendToAll("OnApplicationQuit", null);
			Engine.Reset();
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Application.persistentDataPath, "reinstalled"));
			Environment.SetEnvironmentVariable("GAME_DEVICE_ID", Guid.NewGuid().ToString("N"));
			Start(UIController.State.InTitle);
			Tap("Title");
			Until(UIController.State.InMainMenu);	// no intro: the restored game has seen it
			Assert.Equal(game, GameState.GetInstance().gameID);
			Assert.Equal(ally, GameState.GetInstance().allyCode);
			Assert.Equal(577, Count("Inv_GrindCurrency"));
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_KEYCHAIN_DIR", null);
		}
	}

	[Fact]
	public void Restart_ReadsTheSaveBack_AndWithTheSaveBrokenFallsBackToTheBackupOfTheLastStart()
	{
		string save = Path.Combine(Application.persistentDataPath, "GameState"), device = Environment.GetEnvironmentVariable("GAME_DEVICE_ID");
		ToMainMenu();
		string game = GameState.GetInstance().gameID;
		InventoryManager.GetInstance().ConsumeItem("Inv_PremiumCurrency", 10);	// none left, and none granted again
		InventoryManager.GetInstance().AddItem("Inv_GrindCurrency", 77);

		Start(UIController.State.InTitle);
		Assert.Equal(0, Count("Inv_PremiumCurrency"));
		Assert.Equal(577, Count("Inv_GrindCurrency"));

		// Later progress reaches the save and the cloud, but the backup stays as this start found the save.
		InventoryManager.GetInstance().AddItem("Inv_GrindCurrency", 1);
		Until(() => Engine.frameCount % 30 == 0 && (int?)CloudSave(device)?["inventory"]?["Inv_GrindCurrency"] == 578, "the cloud save");
		Engine.SendToAll("OnApplicationQuit", null);
		Engine.Reset();
		File.WriteAllText(save, File.ReadAllText(save).Substring(0, 200));	// cut off
		Start(UIController.State.InTitle);
		Assert.Equal(game, GameState.GetInstance().gameID);
		Assert.Equal(577, Count("Inv_GrindCurrency"));
		Assert.Equal(0, Count("Inv_PremiumCurrency"));
	}

	[Fact]
	public void APairingLookupTheServerFails_StillEndsLoading_AndTheNextStartMakesTheGameOnTheServer()
	{
		WithPairingLookupAnswering(500, () =>
		{
			Start(UIController.State.InTitle);
			Assert.True(string.IsNullOrEmpty(GameState.GetInstance().gameID));
		});
		Start(UIController.State.InTitle);
		string game = GameState.GetInstance().gameID;
		Assert.False(string.IsNullOrEmpty(game));
		Assert.Equal(game, (string)Pairing(Environment.GetEnvironmentVariable("GAME_DEVICE_ID"))["game_id"]);
	}

	[Fact]
	public void AServerThatLostTheGame_GetsItBackUnderTheSameIdAndAllyCode_WithTheDevicePairedAgain()
	{
		WithOwnServer((server, cdn) =>
		{
			string device = Environment.GetEnvironmentVariable("GAME_DEVICE_ID");
			ToMainMenu();
			string game = GameState.GetInstance().gameID, ally = GameState.GetInstance().allyCode;
			server.Dispose();
			using (Server.Start(server.Port, cdn))
			{
				Assert.Null(Pairing(device));
				Until(() => Engine.frameCount % 30 == 0 && Pairing(device) != null, "the game restored on the server");
				Assert.Equal(game, (string)Pairing(device)["game_id"]);
				Assert.Equal(ally, (string)Pairing(device)["ally_code"]);
				Assert.Equal(game, (string)CloudSave(device)["gameID"]);
			}
		});
	}
}
