// Stand-in for NGUI's Localization: loads the CSV the game hands it (a KEY column, then one column per
// language; quoted fields may hold commas, quotes and line breaks), Get returns a key's text in the current
// language (the key itself when missing), and setting language saves it in PlayerPrefs and raises onLocalize.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public static class Localization
{
	public delegate void OnLocalizeNotification();
	public static OnLocalizeNotification onLocalize;

	static Dictionary<string, Dictionary<string, string>> mTexts = new Dictionary<string, Dictionary<string, string>>();
	static string mLanguage;
	static bool mTriedResources;

	public static string language
	{
		get { return mLanguage ?? PlayerPrefs.GetString("Language", mTexts.Count > 0 ? mTexts.Keys.First() : "English"); }
		set
		{
			if (mLanguage == value)
			{
				return;
			}
			mLanguage = value;
			PlayerPrefs.SetString("Language", value);
			if (onLocalize != null)
			{
				onLocalize();
			}
		}
	}

	/// <summary>Reads the CSV; merge keeps what was loaded before, else it is replaced.</summary>
	public static bool LoadCSV(byte[] bytes, bool merge)
	{
		if (bytes == null)
		{
			return false;
		}
		List<List<string>> rows = Parse(new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF'));
		if (rows.Count == 0 || rows[0].Count < 2)
		{
			return false;
		}
		if (!merge)
		{
			mTexts.Clear();
		}
		List<string> header = rows[0];
		for (int c = 1; c < header.Count; c++)
		{
			Dictionary<string, string> texts;
			if (!mTexts.TryGetValue(header[c], out texts))
			{
				mTexts[header[c]] = texts = new Dictionary<string, string>();
			}
			foreach (List<string> row in rows.Skip(1))
			{
				if (row.Count > c && row[0].Length > 0)
				{
					texts[row[0]] = row[c];
				}
			}
		}
		if (onLocalize != null)
		{
			onLocalize();
		}
		return true;
	}

	static List<List<string>> Parse(string s)
	{
		var rows = new List<List<string>>();
		var row = new List<string>();
		var field = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i < s.Length; i++)
		{
			char ch = s[i];
			if (quoted)
			{
				if (ch != '"')
				{
					field.Append(ch);
				}
				else if (i + 1 < s.Length && s[i + 1] == '"')
				{
					field.Append('"');
					i++;
				}
				else
				{
					quoted = false;
				}
			}
			else if (ch == '"')
			{
				quoted = true;
			}
			else if (ch == ',')
			{
				row.Add(field.ToString());
				field.Clear();
			}
			else if (ch == '\n' || ch == '\r')
			{
				if (ch == '\r' && i + 1 < s.Length && s[i + 1] == '\n')
				{
					i++;
				}
				row.Add(field.ToString());
				field.Clear();
				if (row.Count > 1 || row[0].Length > 0)
				{
					rows.Add(row);
				}
				row = new List<string>();
			}
			else
			{
				field.Append(ch);
			}
		}
		row.Add(field.ToString());
		if (row.Count > 1 || row[0].Length > 0)
		{
			rows.Add(row);
		}
		return rows;
	}

	static Dictionary<string, string> Current
	{
		get
		{
			// Before the game hands over a CSV, a "Localization" text in Resources is read, if there is one.
			if (mTexts.Count == 0 && !mTriedResources)
			{
				mTriedResources = true;
				TextAsset asset = Resources.Load<TextAsset>("Localization");
				if (asset != null)
				{
					LoadCSV(asset.bytes, false);
				}
			}
			Dictionary<string, string> texts;
			return mTexts.TryGetValue(language, out texts) ? texts : null;
		}
	}

	public static string Get(string key)
	{
		string text;
		Dictionary<string, string> texts = Current;
		return key != null && texts != null && texts.TryGetValue(key, out text) ? text : key;
	}
}
