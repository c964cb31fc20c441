// Stand-in for the game's servers, on 127.0.0.1: (a) the S3 asset bucket: GET of the files under the
// cdn folder, the manifest (`*.manifest`) naming each folder of cdn/bundles as `<name>_<md5>`, and each
// such name served as the zip of that folder (the AssetBundle stand-in's file); (b) the game server's
// API that GameState, FriendAdd, ScreenFriends and EventCollector call, with the cloud storage behind
// it and the event upload (POST /events...). State is kept in memory; no signature is checked.
// Run: `dotnet run --project stubs/Server [port] [cdn folder]` (settings GAME_SERVER_PORT, GAME_CDN),
// or in-process with Server.Start(port, cdnDir) (port 0 picks a free one) and Dispose to stop.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

public class Server : IDisposable
{
	private class Game
	{
		public string id;
		public string allyCode;
		public string state;	// the last state it was sent (JSON)
		public List<Dictionary<string, string>> gifts = new List<Dictionary<string, string>>();
	}

	private const int UrlLifetime = 3600;	// seconds a storage url stays valid

	private readonly HttpListener _listener = new HttpListener();
	private readonly string _cdn;
	private readonly Dictionary<string, Game> _games = new Dictionary<string, Game>();
	private readonly Dictionary<string, string> _pairs = new Dictionary<string, string>();	// device -> game id
	private readonly Random _random = new Random();

	/// <summary>Bodies of the event uploads, oldest first.</summary>
	public readonly List<string> Events = new List<string>();
	public int Port { get; private set; }

	public static void Main(string[] args)
	{
		int port = int.Parse(args.Length > 0 ? args[0] : Env("GAME_SERVER_PORT", "8761"));
		string cdn = args.Length > 1 ? args[1] : Env("GAME_CDN", "cdn");
		Server server = Start(port, cdn);
		Console.WriteLine("Server: http://127.0.0.1:" + server.Port + "/ serving " + Path.GetFullPath(cdn));
		Thread.Sleep(Timeout.Infinite);
	}

	private static string Env(string name, string defaultValue)
	{
		string value = Environment.GetEnvironmentVariable(name);
		return String.IsNullOrEmpty(value) ? defaultValue : value;
	}

	public static Server Start(int port, string cdnDir)
	{
		if (port == 0)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		Server server = new Server(port, cdnDir);
		server._listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		server._listener.Start();
		Task.Run(server.Listen);
		return server;
	}

	private Server(int port, string cdnDir)
	{
		Port = port;
		_cdn = Path.GetFullPath(cdnDir);
	}

	public void Dispose()
	{
		_listener.Close();
	}

	private async Task Listen()
	{
		while (_listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = await _listener.GetContextAsync();
			}
			catch (Exception)
			{
				return;	// stopped
			}
			_ = Task.Run(() => Handle(context));
		}
	}

	private void Handle(HttpListenerContext context)
	{
		HttpListenerRequest request = context.Request;
		byte[] body = null;
		int status;
		try
		{
			string input = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
			string[] parts = request.Url.AbsolutePath.Trim('/').Split('/');
			lock (_games)
			{
				status = Route(request.HttpMethod, parts, request.QueryString, input, "http://" + request.Url.Authority, out body);
			}
		}
		catch (Exception e)
		{
			Console.WriteLine("Server: " + request.HttpMethod + " " + request.Url + ": " + e.Message);
			status = 400;
		}
		try
		{
			context.Response.StatusCode = status;
			if (body != null)
			{
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
			}
			context.Response.Close();
		}
		catch (Exception)
		{
			// the client went away
		}
	}

	private int Route(string method, string[] p, NameValueCollection query, string input, string self, out byte[] body)
	{
		body = null;
		string path = String.Join("/", p);
		Game game = p.Length >= 4 && p[2] == "games" ? Find(p[3]) : null;

		if (method == "GET" && path == "api/v1/clock")
		{
			return Json(new { time = DateTimeOffset.UtcNow.ToUnixTimeSeconds() }, 200, out body);
		}

		if (p.Length == 4 && p[0] == "api" && p[2] == "pairs")
		{
			if (method == "GET")
			{
				string id;
				Game paired = _pairs.TryGetValue(p[3], out id) ? Find(id) : null;
				return paired == null ? 404 : Json(Info(paired, self), 200, out body);
			}
			if (method == "PUT")
			{
				Game target = Find(JsonNode.Parse(input)["game_id"]?.GetValue<string>());
				if (target == null)
				{
					return 404;
				}
				_pairs[p[3]] = target.id;
				return 200;
			}
		}

		if (path == "api/v2/games" && method == "POST")
		{
			// A new game, or with restore_game_id the game of that id again, holding the state sent.
			JsonNode state = JsonNode.Parse(input);
			string id = query["restore_game_id"];
			Game target = Find(id);
			if (target == null)
			{
				target = new Game();
				target.id = String.IsNullOrEmpty(id) ? Guid.NewGuid().ToString("N") : id;
				string code = state?["allyCode"]?.GetValue<string>();
				target.allyCode = code != null && FindByAllyCode(code).Count == 0 ? code : NewAllyCode();
				_games[target.id] = target;
			}
			target.state = input;
			return Json(Info(target, self), 201, out body);
		}

		if (path == "api/v2/games" && method == "GET")
		{
			JsonArray list = new JsonArray();
			foreach (string id in query.GetValues("games") ?? new string[0])
			{
				Game found = Find(id);
				if (found == null || found.state == null)
				{
					continue;
				}
				JsonNode state = JsonNode.Parse(found.state);
				JsonObject entry = new JsonObject();
				entry["game_id"] = found.id;
				foreach (string section in query.GetValues("sections") ?? new string[0])
				{
					entry[section] = state[section]?.DeepClone();
				}
				list.Add(entry);
			}
			return Json(new JsonObject { ["games"] = list }, 200, out body);
		}

		if (p.Length == 5 && p[0] == "api" && p[2] == "games")
		{
			if (game == null)
			{
				return 404;
			}
			if (method == "GET" && p[4] == "ally_code")
			{
				return Json(new { ally_code = game.allyCode }, 200, out body);
			}
			if (method == "GET" && p[4] == "storage")
			{
				return Json(new { url = StorageUrl(game, self), expiration = Expiration() }, 200, out body);
			}
			if (method == "GET" && p[4] == "gifts")
			{
				return Json(new { gifts = game.gifts }, 200, out body);
			}
			if (method == "DELETE" && p[4] == "gifts")
			{
				List<string> ids = new List<string>(JsonSerializer.Deserialize<Dictionary<string, string[]>>(input)["gifts"]);
				game.gifts.RemoveAll(g => ids.Contains(g["gift_id"]));
				return 204;
			}
		}

		if (method == "GET" && path == "api/v1/ally_codes")
		{
			List<object> matches = new List<object>();
			foreach (string code in query.GetValues("ally_codes") ?? new string[0])
			{
				List<string> ids = FindByAllyCode(code.ToLowerInvariant());
				if (ids.Count > 0)
				{
					matches.Add(new { ally_code = code.ToLowerInvariant(), games = ids });
				}
			}
			return matches.Count == 0 ? 404 : Json(new { ally_codes = matches }, 200, out body);
		}

		if (method == "POST" && path == "api/v2/gifts")
		{
			Dictionary<string, string> content = JsonSerializer.Deserialize<Dictionary<string, string>>(input);
			foreach (string id in query.GetValues("games") ?? new string[0])
			{
				Game target = Find(id);
				if (target == null)
				{
					continue;
				}
				Dictionary<string, string> gift = new Dictionary<string, string>(content);
				gift["gift_id"] = Guid.NewGuid().ToString("N");
				target.gifts.Add(gift);
			}
			return 204;
		}

		if (p.Length == 2 && p[0] == "storage")
		{
			Game owner = Find(p[1]);
			if (owner == null)
			{
				return 404;
			}
			// A successful upload answers 201 here, where an S3 PUT Object answers 200.
			if (method == "PUT")
			{
				owner.state = input;
				return 201;
			}
			if (method == "GET")
			{
				if (owner.state == null)
				{
					return 404;
				}
				body = Encoding.UTF8.GetBytes(owner.state);
				return 200;
			}
		}

		if (method == "POST" && p[0] == "events")
		{
			Events.Add(input);
			return 200;
		}

		if (method == "GET" && p.Length >= 2 && Array.IndexOf(p, "..") < 0)
		{
			// The first path segment is taken as the bucket name and dropped, so every bucket name
			// serves the same cdn folder, unlike S3, where each bucket holds its own objects.
			return Bucket(String.Join("/", p, 1, p.Length - 1), out body);
		}

		return 404;
	}

	/// <summary>The bucket's content at `rel`, the path after the bucket name.</summary>
	private int Bucket(string rel, out byte[] body)
	{
		body = null;
		string file = Path.Combine(_cdn, rel);
		if (File.Exists(file))
		{
			body = File.ReadAllBytes(file);
			return 200;
		}
		// Bundle names are matched after lower-casing, while S3 keys are case-sensitive.
		string name = rel.Substring(rel.LastIndexOf('/') + 1).ToLowerInvariant();
		// Any key ending in .manifest that has no file gets a manifest built from cdn/bundles,
		// whatever folder it names; S3 serves only an object stored under that exact key.
		if (name.EndsWith(".manifest"))
		{
			StringBuilder manifest = new StringBuilder("# bundles: name_md5\n");
			foreach (KeyValuePair<string, byte[]> bundle in Bundles())
			{
				manifest.Append("name: " + bundle.Key + "\n");
			}
			body = Encoding.UTF8.GetBytes(manifest.ToString());
			return 200;
		}
		foreach (KeyValuePair<string, byte[]> bundle in Bundles())
		{
			if (bundle.Key == name)
			{
				body = bundle.Value;
				return 200;
			}
		}
		return 404;
	}

	/// <summary>Each folder of cdn/bundles as `<name>_<md5 of its zip>` and the zip of its files.</summary>
	private List<KeyValuePair<string, byte[]>> Bundles()
	{
		List<KeyValuePair<string, byte[]>> bundles = new List<KeyValuePair<string, byte[]>>();
		string root = Path.Combine(_cdn, "bundles");
		if (!Directory.Exists(root))
		{
			return bundles;
		}
		string[] folders = Directory.GetDirectories(root);
		Array.Sort(folders, StringComparer.Ordinal);
		foreach (string folder in folders)
		{
			// Each request builds the zips again from the folders, so a change under cdn/bundles
			// shows at once under a new md5 name, unlike S3, which serves the bytes it has stored.
			byte[] zip = Zip(folder);
			string md5 = Convert.ToHexString(MD5.HashData(zip)).ToLowerInvariant();
			bundles.Add(new KeyValuePair<string, byte[]>(Path.GetFileName(folder).ToLowerInvariant() + "_" + md5, zip));
		}
		return bundles;
	}

	/// <summary>The same files give the same bytes: entries sorted, with a fixed date.</summary>
	private static byte[] Zip(string folder)
	{
		string[] files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
		Array.Sort(files, StringComparer.Ordinal);
		MemoryStream stream = new MemoryStream();
		using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
		{
			foreach (string file in files)
			{
				ZipArchiveEntry entry = zip.CreateEntry(Path.GetRelativePath(folder, file).Replace('\\', '/'));
				entry.LastWriteTime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
				using (Stream s = entry.Open())
				{
					byte[] data = File.ReadAllBytes(file);
					s.Write(data, 0, data.Length);
				}
			}
		}
		return stream.ToArray();
	}

	private Game Find(string id)
	{
		Game game;
		return id != null && _games.TryGetValue(id, out game) ? game : null;
	}

	private List<string> FindByAllyCode(string code)
	{
		List<string> ids = new List<string>();
		foreach (Game game in _games.Values)
		{
			if (game.allyCode == code)
			{
				ids.Add(game.id);
			}
		}
		return ids;
	}

	private string NewAllyCode()
	{
		const string letters = "abcdefghijkmnpqrstuvwxyz23456789";
		while (true)
		{
			char[] code = new char[8];
			for (int i = 0; i < code.Length; i++)
			{
				code[i] = letters[_random.Next(letters.Length)];
			}
			string s = new string(code);
			if (FindByAllyCode(s).Count == 0)
			{
				return s;
			}
		}
	}

	private static long Expiration()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds() + UrlLifetime;
	}

	private static string StorageUrl(Game game, string self)
	{
		// The expiration sent with this url is never checked, so the url keeps working after
		// UrlLifetime, while a signed S3 url stops working once it expires.
		return self + "/storage/" + game.id;
	}

	private static object Info(Game game, string self)
	{
		return new { game_id = game.id, ally_code = game.allyCode, url = StorageUrl(game, self), expiration = Expiration() };
	}

	private static int Json(object value, int status, out byte[] body)
	{
		body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(value));
		return status;
	}
}
