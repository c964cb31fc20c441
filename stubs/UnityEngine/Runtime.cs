// Stand-in for Unity's runtime services (UnityEngine): Time, Debug, yield instructions, attributes,
// PlayerPrefs (kept in a file), Application (folders from settings, scene loading), Input and the device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		public static float time, deltaTime, unscaledDeltaTime, realtimeSinceStartup;
		public static float timeScale = 1;
		public static int frameCount { get { return Engine.frameCount; } }
	}

	public static class Debug
	{
		/// <summary>Set false to keep Debug.Log quiet (warnings and errors still print).</summary>
		public static bool logEnabled = Engine.Setting("GAME_LOG", "1") != "0";

		public static void Log(object m)
		{
			if (logEnabled)
			{
				Console.WriteLine(m);
			}
		}

		public static void Log(object m, Object context)
		{
			Log(m);
		}

		public static void LogWarning(object m)
		{
			Console.WriteLine("Warning: " + m);
		}

		public static void LogWarning(object m, Object context)
		{
			LogWarning(m);
		}

		public static void LogError(object m)
		{
			Console.WriteLine("Error: " + m);
		}

		public static void LogError(object m, Object context)
		{
			LogError(m);
		}

		public static void LogException(Exception e)
		{
			Console.WriteLine("Exception: " + e);
		}

		/// <summary>
		/// Does nothing in this stub; in Unity it pauses the Editor.
		/// </summary>
		public static void Break() {}
	}

	public class YieldInstruction {}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds, until;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public abstract class CustomYieldInstruction : System.Collections.IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public void Reset() {}
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone = true;
		public float progress = 1;
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute {}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		/// <summary>
		/// The type is discarded, so nothing in this stub adds the required component when the
		/// class is added to a GameObject.
		/// </summary>
		public RequireComponent(Type t) {}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute {}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menu) {}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class PropertyAttribute : Attribute {}

	public sealed class TooltipAttribute : PropertyAttribute
	{
		public TooltipAttribute(string t) {}
	}

	/// <summary>Player preferences, kept as JSON in PlayerPrefs.json under persistentDataPath.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> _values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, string> Values
		{
			get
			{
				if (_values == null)
				{
					_values = File.Exists(FilePath) ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
				}
				return _values;
			}
		}

		/// <summary>Forgets what is in memory, so the next read comes from the file (a restart).</summary>
		public static void Reload()
		{
			_values = null;
		}

		public static void Save()
		{
			File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(Values));
		}

		static void Set(string key, string v)
		{
			Values[key] = v;
			// Each Set writes the whole file at once in this stub, where Unity keeps changes in
			// memory until Save or quit.
			Save();
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}

		public static void SetInt(string key, int v)
		{
			Set(key, v.ToString());
		}

		public static void SetFloat(string key, float v)
		{
			Set(key, v.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		public static void SetString(string key, string v)
		{
			Set(key, v);
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int d)
		{
			string v;
			int r;
			return Values.TryGetValue(key, out v) && int.TryParse(v, out r) ? r : d;
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0);
		}

		public static float GetFloat(string key, float d)
		{
			string v;
			float r;
			return Values.TryGetValue(key, out v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out r) ? r : d;
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string d)
		{
			string v;
			return Values.TryGetValue(key, out v) ? v : d;
		}
	}

	public enum SystemLanguage
	{
		English
	}

	public static class Application
	{
		/// <summary>GAME_DATA_DIR: the folder that stands for the device's persistent data path.</summary>
		public static string persistentDataPath
		{
			get
			{
				string p = Path.GetFullPath(Engine.Setting("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "game-data")));
				Directory.CreateDirectory(p);
				return p;
			}
		}

		public static string loadedLevelName = "Boot";
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		/// <summary>Set by Quit; the example stops on it.</summary>
		public static bool quitRequested;
		public static List<string> openedURLs = new List<string>();

		public static void Quit()
		{
			quitRequested = true;
			Debug.Log("Application.Quit");
		}

		public static void OpenURL(string url)
		{
			openedURLs.Add(url);
			Debug.Log("Application.OpenURL " + url);
		}

		public static void LoadLevel(string name)
		{
			Engine.LoadLevel(name, false);
		}

		/// <summary>Whether the scene can be loaded: here, whether it is registered.</summary>
		public static bool CanStreamedLevelBeLoaded(string name)
		{
			return Engine.HasScene(name);
		}

		public static void LoadLevelAdditive(string name)
		{
			Engine.LoadLevel(name, true);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			// The scene is loaded at once, before the operation is returned, and isDone starts
			// true; in Unity the load runs over later frames.
			Engine.LoadLevel(name, true);
			return new AsyncOperation();
		}

		public static void CaptureScreenshot(string file, int superSize)
		{
			CaptureScreenshot(file);
		}

		public static void CaptureScreenshot(string file)
		{
			// Writes an empty file under persistentDataPath in this stub; Unity writes an image of
			// the screen to the given path.
			File.WriteAllBytes(Path.Combine(persistentDataPath, file), new byte[0]);
		}
	}

	public enum KeyCode
	{
		None = 0, Escape = 27
	}

	/// <summary>Input: keys and the pointer as the example (the player's hands) sets them for a frame.</summary>
	public static class Input
	{
		public static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		public static Vector3 mousePosition;
		public static bool[] mouseDown = new bool[3];

		public static bool GetKeyDown(KeyCode k)
		{
			return keysDown.Contains(k);
		}

		public static bool GetKeyDown(string k)
		{
			KeyCode c;
			return Enum.TryParse(k, true, out c) && keysDown.Contains(c);
		}

		public static bool GetKey(KeyCode k)
		{
			// Reads the same set as GetKeyDown in this stub, so held and newly pressed keys are
			// not told apart as Unity does.
			return keysDown.Contains(k);
		}

		public static bool GetMouseButtonDown(int b)
		{
			return mouseDown[b];
		}

		public static bool GetMouseButton(int b)
		{
			return mouseDown[b];
		}

		/// <summary>
		/// Buttons and axes are never pressed or moved in this stub; Unity reads them from its
		/// input settings and throws for a name that is not defined there.
		/// </summary>
		public static bool GetButtonDown(string name)
		{
			return false;
		}

		public static bool GetButton(string name)
		{
			return false;
		}

		public static float GetAxis(string name)
		{
			return 0;
		}
	}

	public static class Screen
	{
		public static int width = 1280, height = 720;
	}

	public enum DeviceType
	{
		Unknown, Handheld, Console, Desktop
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return Engine.Setting("GAME_DEVICE_ID", "device-" + Environment.MachineName); } }
		public static string deviceModel = "Stand-in device";
		public static DeviceType deviceType = DeviceType.Handheld;
	}

	public struct LayerMask
	{
		public int value;

		public static int GetMask(params string[] names)
		{
			// Any non-empty list of names gives -1, every bit set, unlike Unity, which sets only
			// the bits of the named layers.
			return names.Length == 0 ? 0 : -1;
		}

		public static implicit operator int(LayerMask m)
		{
			return m.value;
		}

		public static implicit operator LayerMask(int v)
		{
			return new LayerMask { value = v };
		}
	}
}
