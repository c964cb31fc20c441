// The start: does the host's part (the Unity player's and the main scene's) and no more. It starts the
// server stand-in on this machine, builds the main scene, runs frames in real time and plays the player's
// input from standard input, a line each:
//   tap <object path>   NGUI's OnClick on that object (a name, or names joined with '/'; "#n" picks the n-th match)
//   type <path> <text>  types the text into that input field
//   back                the Escape key for one frame
//   wait <seconds>      lets the game run
//   screen              prints the open UI: active objects with label texts and sprite names
//   pause / resume      OnApplicationPause(true / false)
//   quit
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public static class Program
{
	static string _lastState;

	public static int Main(string[] args)
	{
		int port = int.Parse(Engine.Setting("GAME_SERVER_PORT", "8761"));
		using (Server server = Engine.Setting("GAME_SERVER_EXTERNAL", "0") == "1" ? null : Server.Start(port, Engine.Setting("GAME_CDN", Path.Combine(Engine.ProjectRoot, "cdn"))))
		{
			Scene.Register();
			Scene.Build();
			string line;
			while (!Application.quitRequested && (line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
				{
					continue;
				}
				Console.WriteLine("> " + line);
				Command(line);
			}
			Engine.SendToAll("OnApplicationQuit", null);
		}
		return 0;
	}

	/// <summary>Plays one line of input, then lets the game run a little.</summary>
	public static void Command(string line)
	{
		string verb = line.Split(' ')[0], arg = line.Substring(verb.Length).Trim();
		switch (verb)
		{
			case "wait":
				Run(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
				return;
			case "tap":
				GameObject target = Find(arg);
				if (target == null)
				{
					Console.WriteLine("no object " + arg);
				}
				else if (!UICamera.IsDrawn(target))
				{
					Console.WriteLine("nothing to hit at " + arg + ": it is not drawn");
				}
				else
				{
					Tap(target);
				}
				break;
			case "type":
				int space = arg.IndexOf(' ');
				GameObject field = Find(space < 0 ? arg : arg.Substring(0, space));
				if (field == null || field.GetComponent<UIInput>() == null)
				{
					Console.WriteLine("no input field " + arg);
				}
				else
				{
					field.GetComponent<UIInput>().value = space < 0 ? "" : arg.Substring(space + 1);
				}
				break;
			case "back":
				Input.keysDown.Add(KeyCode.Escape);
				Frame();
				Input.keysDown.Clear();
				break;
			case "screen":
				Console.Write(PrintScreen());
				return;
			case "pause":
				Engine.SendToAll("OnApplicationPause", true);
				break;
			case "resume":
				Engine.SendToAll("OnApplicationPause", false);
				break;
			case "quit":
				Application.Quit();
				return;
			default:
				Console.WriteLine("unknown command " + verb);
				return;
		}
		Run(0.5f);
	}

	/// <summary>A finger on the screen: the mouse button is down for the frame, and NGUI delivers the touch to the target.</summary>
	public static void Tap(GameObject target)
	{
		Input.mouseDown[0] = true;
		UICamera.Tap(target);
		Frame();
		Input.mouseDown[0] = false;
	}

	/// <summary>Runs frames for that many seconds of real time.</summary>
	public static void Run(float seconds)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		while (DateTime.UtcNow < end && !Application.quitRequested)
		{
			DateTime next = DateTime.UtcNow.AddSeconds(Engine.FrameTime);
			Frame();
			TimeSpan left = next - DateTime.UtcNow;
			if (left > TimeSpan.Zero)
			{
				System.Threading.Thread.Sleep(left);
			}
		}
	}

	static void Frame()
	{
		Engine.Step();
		UIController ui = UIController.GetInstance();
		string state = ui == null ? null : ui.currentState.ToString();
		if (state != _lastState && state != null)
		{
			Console.WriteLine("[UIController] " + state);
		}
		_lastState = state;
	}

	/// <summary>The active object whose path ends with the given names; "path#n" takes the n-th of several.</summary>
	public static GameObject Find(string path)
	{
		int n = 1, hash = path.LastIndexOf('#');
		if (hash > 0 && int.TryParse(path.Substring(hash + 1), out n))
		{
			path = path.Substring(0, hash);
		}
		return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => ("/" + PathOf(t)).EndsWith("/" + path))
			.Select(t => t.gameObject).Skip(n - 1).FirstOrDefault();
	}

	static string PathOf(Transform t)
	{
		return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
	}

	/// <summary>The renderer's stand-in: the active UI (the UI root and the widgets out in the world), with label texts and sprite names.</summary>
	public static string PrintScreen()
	{
		var text = new StringBuilder();
		foreach (Transform root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
		{
			if (root.name == "UI Root" || root.GetComponentInChildren<UIWidget>() != null)
			{
				Print(root, 0, text);
			}
		}
		return text.ToString();
	}

	static void Print(Transform t, int depth, StringBuilder text)
	{
		if (!UICamera.Draws(t))
		{
			return;
		}
		text.Append(new string(' ', depth * 2)).Append(t.name);
		UILabel label = t.GetComponent<UILabel>();
		UISprite sprite = t.GetComponent<UISprite>();
		if (label != null && label.enabled)
		{
			text.Append(" \"").Append(label.text.Replace("\n", "\\n")).Append('"');
		}
		if (sprite != null && sprite.enabled && !string.IsNullOrEmpty(sprite.spriteName))
		{
			text.Append(" [").Append(sprite.spriteName).Append(']');
		}
		text.Append('\n');
		foreach (Transform child in t)
		{
			Print(child, depth + 1, text);
		}
	}
}
