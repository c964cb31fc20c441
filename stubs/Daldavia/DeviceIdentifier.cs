// Stand-in for Daldavia.DeviceIdentifier (the native plugin keeping the device id in the device
// keychain): the id is kept in the file DeviceIdentifier in the folder named by the setting
// GAME_KEYCHAIN_DIR (default: Application.persistentDataPath), so a restart finds it.
using System;
using System.IO;
using UnityEngine;

namespace Daldavia
{
	public static class DeviceIdentifier
	{
		private static string FilePath
		{
			get { return Path.Combine(Engine.Setting("GAME_KEYCHAIN_DIR", Application.persistentDataPath), "DeviceIdentifier"); }
		}

		/// <summary>The stored id, or null when none was stored.</summary>
		public static string GetDeviceIdentifier()
		{
			string path = FilePath;
			if (!File.Exists(path))
			{
				return null;
			}
			string id = File.ReadAllText(path);
			return id.Length == 0 ? null : id;
		}

		/// <summary>Stores the first `length` characters of the id; true when it was written.</summary>
		public static bool SetDeviceIdentifier(string id, int length)
		{
			try
			{
				string path = FilePath;
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, id.Substring(0, Math.Min(length, id.Length)));
				return true;
			}
			catch (Exception e)
			{
				Debug.LogError("DeviceIdentifier: " + e.Message);
				return false;
			}
		}
	}
}
