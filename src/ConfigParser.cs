using UnityEngine;
using System;
using System.Collections;
using System.Text;

/// <summary>
/// In charge of parsing the data received by the configuration file. Implements singleton pattern.
/// </summary>
public class ConfigParser : MonoBehaviour 
{
	// Global variables
	[Tooltip("Override the version of the assets to download for the game. Leave blank for no override. BRAVARIA only")]
	public string VersionOverride = string.Empty;
	
	// PlayerPrefs keys
	private const string VersionKey 	= "ConfigVersion";
	private const string ProtocolKey	= "ConfigProtocol";
	
	// Member variables	
	public static string SubVersion 	= "4341";
	
	// Member variables
	private bool _offline 				= true;
	private string _version 		    = null;
	private string _protocol			= null;	

	private bool  _blacklist			= false;
	
	private static bool _pending 		= true;
	/// <summary>
	/// Is this version of the game blacklisted from downloading (ie demo)
	/// </summary>
	public bool Blacklist 
	{ 
		get 
		{ 
			// Reading any config property before the config request finishes logs an error but
			// still returns the current value.
			Check(); 
			return _blacklist; 
		}
	}
		
	// Singleton
	private static ConfigParser _instance;
	
	/// <summary>
	/// Protected Constructor to enforce singleton.
	/// </summary>
	protected ConfigParser() { }
	
	
	
	
	private static string _masterVersion = "1.0.2";
	/// <summary>
	/// This identifies the major changes in the structure of the application
	/// </summary>
	public static string MasterVersion { get { return _masterVersion; } }	
	
	/// <summary>
	/// The version of the assets loaded
	/// </summary>
	public string Version 	{ get { Check(); return _version; 	} }
	
	/// <summary>
	/// The protocol read from the configuration
	/// </summary>
	public string Protocol 	{ get { Check(); return _protocol; 	} }
	
	/// <summary>
	/// Identify if the configuration is resolvable online or not.
	/// </summary>
	public bool Offline 	{ get { Check(); return _offline; 	} }
	
	/// <summary>
	/// Gets the singleton instance for this manager
	/// </summary>
	public static ConfigParser GetInstance() 
	{
		return _instance;	
	}

	
	/// <summary>
	/// Monobehaviour awake implementation, registers the singleton instance.
	/// </summary>
	protected void Awake() 
	{
		if (_instance != null && _instance != this) 
		{
			Destroy(this.gameObject);
			return;
		}
		_instance = this;
	}
	
	
	
	
	
	/// <summary>
	/// Monobehaviour start implementation, executed at initialization.
	/// </summary>
	private void Start () 
	{
		LoadDefaults();
		// The master version string itself is used as the PlayerPrefs key, recording that this
		// master version has run at least once.
		if (PlayerPrefs.HasKey(_masterVersion) == false)
		{
			PlayerPrefs.SetInt(_masterVersion, 1);
        }
		
	}
	
	/// <summary>
	/// Inits the default parsing
	/// </summary>
	private void LoadDefaults()
	{
		_version 	= PlayerPrefs.GetString(VersionKey, null);
		// With no saved protocol the default is "a"; the version stays null until a config
		// supplies one.
		_protocol 	= PlayerPrefs.GetString(ProtocolKey, "a");
	}
	
	/// <summary>
	/// Save defaults 
	/// </summary>
	private void SaveDefaults()
	{
		// Save defaults
		PlayerPrefs.SetString(VersionKey, _version);
		PlayerPrefs.SetString(ProtocolKey, _protocol);
	}
	
	/// <summary>
	/// Warns that you rely on uninitialized data. Call only when you want to display a error message regarding using configs
	/// directly. Config data are only valid in start, otherwise you need to queue your code
	/// </summary>
	private static void Check()
	{
		if (_pending)
		{
			Debug.LogError("ConfigParse: using a configuration before retrieving the value!\nRework your code: you are relying on an uninitialized configuration.");
		}
	}
	
	/// <summary>
	/// Start the downloading for the game base configuration. Async
	/// </summary>
	public void StartDownloadAndParseAsync()
	{
        StartCoroutine(DownloadAndParseCoroutine());
	}
	
	/// <summary>
	/// Coroutine for parsing and requesting data. Return directly after use of StartCoroutine
	/// </summary>
	/// <returns>Coroutine object</returns>
	private IEnumerator DownloadAndParseCoroutine()
	{
		// Declare the URL
		string url = URLManager.GetConfigURLForAWS() + Device.PlatformName + ".txt";
		
		// AWS authentification
		AWSSigner signer = URLManager.GetAWSSigner();
		
		// Create request
		BestHTTP.HTTPRequest req = signer.createHTTPRequest(BestHTTP.HTTPMethods.Get, url, this.OnRequestComplete);
		req.Send();

        yield break;
	}
	
	/// <summary>
	/// Callback on completion of the HTTP Request
	/// </summary>
	/// <param name="request">Request.</param>
	/// <param name="response">Response.</param>
	private void OnRequestComplete(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
	{
		bool success = false;
		if (response != null && response.IsSuccess == true)
		{
			_offline = false;				// Ok, let's suppose that we are online
			// A successful download turns on the demo flag by default; only a line
			// "+<MasterVersion>" in the config turns it off again.
			_blacklist = true;				// Let's suppose blacklist as well, this is intended for the marketplace page
			// The values read here overwrite the ones loaded from PlayerPrefs, so keys missing
			// from the config keep their last saved value.
			Parse(response.DataAsText);		// Parse text
			SaveDefaultAndContinue(); 		// Save the defaults and continue
			success = true;
		}

		// Failure step
		if (success == false)
		{
			// On failure the previously saved values are saved again and startup continues
			// offline.
			SaveDefaultAndContinue();
		}
    }
	
	/// <summary>
	/// Saves the default and continue to the next stage (download management, continue game loading)
	/// </summary>
	private void SaveDefaultAndContinue()
	{
		SaveDefaults();           					// Save config in player readable prefs settings
		// Cleared before moving forward so property reads from the next stage no longer log the
		// uninitialized-config error.
		_pending = false;         					// Mark as not pending
		UIController.GetInstance().MoveForward(string.Empty);
	}
	
	/// <summary>
	/// Parses the configuration text.
	/// </summary>
	/// <param name="text">Text of the configuration file.</param>
	private void Parse(string text)
	{
		// The whole text is lowered first, so keys and values such as the version match only in
		// lower case.
		string ltext = text.ToLower();
		string[] tokens = ltext.Split('\n');
		foreach(string token in tokens)
		{
			string str = token;
			if (str == null) continue;
			str = str.Trim();									// Apply trim to get rid of extra spaces
			str = str.TrimEnd('\r');							// Deal with \r in txt files
			if (str == string.Empty) continue;					// Empty line
			// Lines starting with any of these symbols are treated as comments and skipped.
			if (str[0] == '#') continue;
			if (str[0] == '!') continue;
			if (str[0] == '@') continue;
			if (str[0] == '$') continue;
			if (str[0] == '%') continue;
			if (str[0] == '^') continue;
			if (str[0] == '&') continue;
			if (str[0] == '*') continue;
			if (str[0] == '-') continue;
			string[] tmpstrs = str.Split('=');
			
			// Checked before the length test, so a bare "+<MasterVersion>" line with no "=" still
			// clears the demo flag.
			if (tmpstrs[0] == "+" + MasterVersion) _blacklist = false;		// Identify demo version

			if (tmpstrs.Length < 2) continue;					// Strange, trie to continue
			if (tmpstrs[0] == "version") _version = tmpstrs[1];	// old style version management for all bundles
			if (tmpstrs[0] == "protocol") _protocol = tmpstrs[1];	// protocol management right
			// A "~<MasterVersion>=..." line sets the version for this master version; being
			// checked per line, the later of it and a "version=" line wins.
			if (tmpstrs[0] == "~" + MasterVersion) _version = tmpstrs[1]; // Starts with tilda
        }
	}
	
	/// <summary>
	/// Tries to parse a boolean value from its number in configuration file and return either the found value or default value if not found.
	/// </summary>
	/// <param name="token">Index</param>
	/// <param name="defaultValue">Default value if not found.</param>
	/// <returns>The found value or if not found the default one.</returns>
	private bool TryParseBool(string token, bool defaultValue)
	{
		bool result = false;
		bool found = bool.TryParse(token, out result);
		if (found == true)
		{
			return result;
		}
		
		// Return
		return defaultValue;
	}
	
	/// <summary>
	/// Tries to parse a int value from its number in configuration file and return either the found value or default value if not found.
	/// </summary>
	/// <param name="token">Index</param>
	/// <param name="defaultValue">Default value if not found.</param>
	/// <returns>The found value or if not found the default one.</returns>
	private int TryParseInt(string token, int defaultValue)
	{
		int result = 0;
		bool found = int.TryParse(token, out result);
		if (found == true) 
		{
			return result;
		}
		
		// Return
		return defaultValue;
	}

	/// <summary>
	/// Tries to parse a float value from its number in configuration file and return either the found value or default value if not found.
	/// </summary>
	/// <param name="token">Index</param>
	/// <param name="defaultValue">Default value if not found.</param>
	/// <returns>The found value or if not found the default one.</returns>
	private float TryParseFloat(string token, float defaultValue)
	{
		float result = 0.0f;
		bool found = float.TryParse(token, out result);
		if (found == true) 
		{
			return result;
		}
		
		// Return
		return defaultValue;
	}

	/// <summary>
	/// Parses some tests options from config file that are currently unused in game.
	/// </summary>
	/// <param name="tokens">The lines of the config file.</param>
	private void ParseTests(string[] tokens)
	{
	}

	/// <summary>
	/// Prints the test success on console.
	/// </summary>
	/// <param name="test">The test made and its state</param>
	private void PrintTestSuccess(string test)
	{
		Debug.Log("ConfigParser: test successful: " + test);
	}
	
	/// <summary>
	/// Debug log proxy function (currently unused in release)
	/// </summary>
	/// <param name="message">Message to trace.</param>
	private static void DebugLog(string message)
	{
	}
}
