using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using UnityEngine;

using Daldavia;
using BestHTTP;

using Newtonsoft.Json;




public class GameState : BaseManager
{
	public delegate void GameStateUpdateDelegate();
	public static event GameStateUpdateDelegate gameStateUpdatedEvent;
	
	public delegate void GiftCountUpdatedDelegate(int numGifts);
	public static event GiftCountUpdatedDelegate giftCountUpdatedEvent;
	
	// In this class for easier serialization/ deserialization,
	// note that only the current fields are stored on the game storage backing store
	private class GameStateData
	{
		public string gameID;
		public string storageUrl;
		public long storageUrlExpiration;
		public string allyCode;
		
		// Data that needs to be stored
		public int level;
		public Dictionary<string,int> inventory;
		public Dictionary<string,int> attributeLevels;
		public Dictionary<string,string> activeClothing;
		public string lastEnergy;
		public string lastGiftSend;
		public string lastAd;
		public string currentRoom;
		public string currentActivity;
		public Dictionary<string, ActivityManager.ActivityProgress> activityProgress;
		public Dictionary<string, Quest.QuestProgress> questProgress;
		public Dictionary<string, PhotoManager.PhotoProgress> photoProgress;
		public bool introShown;
		public PlayerStatistics playerStatistics;
		
		public List<string> roomsUnlocked;
		
		public string aBlob;
		public string client;
		
		/// <summary>
		/// Newtonsoft fills fields absent from the JSON only after this constructor has run, so
		/// older saves still get empty collections rather than null.
		/// </summary>
		public GameStateData()
		{
			roomsUnlocked = new List<string>();
			inventory = new Dictionary<string,int>();
			attributeLevels = new Dictionary<string,int>();
			activeClothing = new Dictionary<string,string>();
			activityProgress = new Dictionary<string, ActivityManager.ActivityProgress>();
			questProgress = new Dictionary<string, Quest.QuestProgress>();
			photoProgress = new Dictionary<string, PhotoManager.PhotoProgress>();
			playerStatistics = new PlayerStatistics();
		}

		/// <summary>
		/// Only introShown decides emptiness. Any other progress made before the intro is ignored.
		/// </summary>
		public bool IsEmpty()
		{
			if (!introShown)
			{
				return true;
			}
			
			return false;
		}
		
	}
	public class PlayerStatistics
	{
		public int totalGiftsSent;
		public string maxAttribute;
		public PlayerStatistics(){}
	}


	private const int _MAX_ALLIES = 20;
	
	private const string _SAVE_FILE = "GameState";
	private const string _SAVE_BACKUP = "GameStateBak";

#region _DEFAULT_FRIEND
	public const string _DEFAULT_FRIEND_ALLY_CODE = "-dradavan-";
	public const string _DEFAULT_FRIEND_GAME_ID = "6bc4af0d6b8e44d5ae08c9f7773a45d3";
#endregion _DEFAULT_FRIEND

	private ICryptoTransform _desEncryptor, _desDecryptor;
	
	private float _lastSaveTime; // How long since the last save

	private float _lastCloudSaveTime; // How long since the last cloud save
	
	private float _lastUrlTime; // Track when to check for new storage urls

	private class AllyList
	{
		public List<AllyInfoPair> allies;
		
		public AllyList(){}
	}

	/// <summary>
	/// Two pairs are equal when their game_id matches, whatever their ally codes.
	/// </summary>
	public class AllyInfoPair : IEquatable<AllyInfoPair>
	{
		public string game_id; 	// LOL id
		public string ally_code;
	
		public AllyInfoPair(string game_id, string ally_code)
		{
			this.game_id = game_id;
			this.ally_code = ally_code;
		}
		
		public bool Equals(AllyInfoPair other) 
		{
			if (other == null) return false;
			if (this.game_id == other.game_id) return true;

			return false;
		}
		
		// Override the Object.Equals(object o) method:
		public override bool Equals (object obj)
		{
			if (obj == null) return false;
			AllyInfoPair aip = obj as AllyInfoPair;
			if (aip == null) return false;
			else return Equals(aip);
		}
	}
	
	

	private long _lastGiftPollEpochTime;
	private long _lastDradavanFriendGiftEpochTime;
	
	
	private static string _resourcesPath;
	private bool _waitingForNewStorageUrl;
	private bool _serverClockCheckComplete;
	private bool _waitingOnStateRestoration;
	
	// We use this to manage the loading sequence with all the asynchronous operations
	private enum LoadingState
	{
		NotStarted,
		InProcess,
		Done
	}

	public int level { 
	    get { return _gameStateData.level; } 
	    set { _gameStateData.level = value; } 
	}
	
	public Dictionary<string,int> inventory { 
	    get { return _gameStateData.inventory; } 
	    set { _gameStateData.inventory = value; } 
	}
	
	public string lastEnergy { 
	    get { return _gameStateData.lastEnergy; } 
	    set { _gameStateData.lastEnergy = value; } 
	}
	
	public string lastGiftSend { 
	    get { return _gameStateData.lastGiftSend; } 
	    set { _gameStateData.lastGiftSend = value; } 
	}

	public string lastAd { 
	    get { return _gameStateData.lastAd; } 
	    set { _gameStateData.lastAd = value; } 
	}

	public string currentRoom { 
	    get { return _gameStateData.currentRoom; } 
	    set { _gameStateData.currentRoom = value; } 
	}

	public string gameID { 
	    get { return _gameStateData.gameID; } 
	    set { _gameStateData.gameID = value; } 
	}

	public string allyCode { 
	    get { return _gameStateData.allyCode; }
	}

	public Dictionary<string, PhotoManager.PhotoProgress> photoProgress { 
	    get { return _gameStateData.photoProgress; } 
	    set { _gameStateData.photoProgress = value; } 
	}

	public Dictionary<string, ActivityManager.ActivityProgress> activityProgress { 
	    get { return _gameStateData.activityProgress; } 
	    set { _gameStateData.activityProgress = value; } 
	}

	public Dictionary<string, Quest.QuestProgress> questProgress { 
	    get { return _gameStateData.questProgress; } 
	    set { _gameStateData.questProgress = value; } 
	}

	public string currentActivity { 
	    get { return _gameStateData.currentActivity; } 
	    set { _gameStateData.currentActivity = value; } 
	}

	public bool introShown { 
	    get { return _gameStateData.introShown; }     
	    set { _gameStateData.introShown = value; } 
	}

	private LoadingState _loadingState = LoadingState.NotStarted;
	
	// Data needed by server transactions
	private JSONGameIdAndStorageUrlResponseBody _provisionalData = null;

	// RAPI POST responses
	public class JSONGiftResponseBody
	{
		public Dictionary<string, string>[] gifts;
		
		public JSONGiftResponseBody(){}
	}
	
	private JSONGiftResponseBody _pendingGifts = null;
	private int _localGiftCount = 0;
	
	private class JSONStorageUrlResponseBody
	{
		public string url;
		public long expiration;
		
		public JSONStorageUrlResponseBody(){}
	}

	private class JSONGameIdAndStorageUrlResponseBody
	{
		public string game_id;
		public string ally_code;
		public string url;
		public long expiration;
		
		public JSONGameIdAndStorageUrlResponseBody(string game_id, string ally_code, string url, long expiration)
		{
			this.game_id = game_id;
			this.ally_code = ally_code;
			this.url = url;
			this.expiration = expiration;
		}
	}

	// RAPI Request bodies
	private class JSONPairingRequestBody
	{
		public string game_id;
		
		public JSONPairingRequestBody(string game_id)
		{
			this.game_id = game_id;
		}
	}

	private GameStateData _gameStateData;

	private static GameState _instance;

	#region Singleton

	private TimeSpan _serverTimeDelta = TimeSpan.Zero;

	protected GameState()
	{
		// Nothing
	}
	
	public static GameState GetInstance()      
	{
		return _instance;
	} 
	
	#endregion Singleton
	
	public static string Identifier = "9f692398";
	
	
	/* MonoBehavior methods */
	protected void Awake()
	{
		// Singleton constrcution
		if (_instance != null && _instance != this)
		{
			Destroy(this.gameObject);
			return;
		}
		_instance = this;
		
		_resourcesPath = Application.persistentDataPath + "/";
		
		// Some initialization for the initial load game condition and authentication
		_gameStateData = new GameStateData();
		// Clearing the static events drops handlers registered against any earlier instance.
		gameStateUpdatedEvent = null;
		giftCountUpdatedEvent = null;
		
		float startTime = Time.time;
		_lastSaveTime = startTime;
		_lastCloudSaveTime = startTime;
		_lastUrlTime = startTime;

		// On first run the poll time starts at now, so the first gift poll waits a full
		// giftInterval.
		var savedGiftPollTime = PlayerPrefs.GetString("LastGiftPollEpochTime");
		if (!string.IsNullOrEmpty(savedGiftPollTime))
		{
			_lastGiftPollEpochTime = Convert.ToInt64(savedGiftPollTime);
		}
		else
		{
			_lastGiftPollEpochTime = EpochNow;
			PlayerPrefs.SetString("LastGiftPollEpochTime", "" + _lastGiftPollEpochTime);
		}

		var savedFriendGiftTime = PlayerPrefs.GetString("LastDradavanFriendGiftEpochTime");
		if (!string.IsNullOrEmpty(savedFriendGiftTime))
		{
			_lastDradavanFriendGiftEpochTime = Convert.ToInt64(savedFriendGiftTime);
		}
		else
		{
			_lastDradavanFriendGiftEpochTime = EpochNow;
			PlayerPrefs.SetString("LastDradavanFriendGiftEpochTime", "" + _lastDradavanFriendGiftEpochTime);
		}
		
		DES magicCookie = new DESCryptoServiceProvider();
		magicCookie.Mode = CipherMode.CBC;
		// The aggregate wraps on int overflow, and "x8" always gives exactly eight hex digits,
		// negative values included. Its ASCII bytes therefore make the eight-byte key DES
		// requires.
		magicCookie.Key = Encoding.ASCII.GetBytes(System.Linq.Enumerable.Aggregate(Identifier, 0, (h, c) => h * 31 + c).ToString("x8"));
		magicCookie.IV = new byte[8];
		magicCookie.Padding = PaddingMode.PKCS7;
		_desEncryptor = magicCookie.CreateEncryptor();
		_desDecryptor = magicCookie.CreateDecryptor();
		
		// Set default ally
		AddAlly(_DEFAULT_FRIEND_GAME_ID, _DEFAULT_FRIEND_ALLY_CODE);
		
		BeginInitialization();	// Get the server clock and prepare to load the game state.
	}
	
	public override void BeginInitialization()
	{
		base.BeginInitialization();
		GetServerClock();	// Check the server time to get our offset.
	}
	
	public override void CompleteInitialization()
	{
		base.CompleteInitialization();
	}

	private void Update()
	{
		if (IsComplete())
		{
			// Only save locally on periodic intervals
			if (Time.time - _lastSaveTime >= GameSettings.GetInstance().saveInterval)
			{
				GetAllyCodeFromServer(_gameStateData.gameID);
				SaveLocally();
			}

			// Refresh the storage url once it has expired
			if (EpochNow > _gameStateData.storageUrlExpiration && Time.time - _lastUrlTime >= GameSettings.GetInstance().urlInterval)
			{
				GetNewStorageUrl();
			}

			// Upload to the cloud on intervals
			if (Time.time - _lastCloudSaveTime >= GameSettings.GetInstance().cloudSaveInterval)
			{
				SaveToCloud();
			}

			if (EpochNow - _lastGiftPollEpochTime >= GameSettings.GetInstance().giftInterval)
			{
				// The time is stored before the request is sent, so a failed poll waits a full
				// giftInterval before the next try.
				_lastGiftPollEpochTime = EpochNow;
				PlayerPrefs.SetString("LastGiftPollEpochTime", "" + _lastGiftPollEpochTime);
				
				PollForGifts();
			}

			// The Time.time check keeps friend gifts from being generated in the first ten seconds
			// after launch.
			if (EpochNow - _lastDradavanFriendGiftEpochTime >= GameSettings.GetInstance().dradavanFriendsGiftRechargeTime && Time.time > 10.0f)
			{
				_lastDradavanFriendGiftEpochTime = EpochNow;
				PlayerPrefs.SetString("LastDradavanFriendGiftEpochTime", "" + _lastDradavanFriendGiftEpochTime);

				GenerateGiftsFromDradavanFriends();
			}
		}
		else if (_serverClockCheckComplete && _loadingState == LoadingState.NotStarted)
		{
			LoadState(); // After we've loaded the server time, do the real loading
		}
	}
	
	public DateTime Now
	{
		get { return DateTime.UtcNow + _serverTimeDelta; }
	}
	
	/// This property is the epoch time in seconds (i.e. what needs to be passed to the server)
	public long EpochNow
	{
		get 
		{
			// The epoch DateTime has no Kind, so only ticks are compared. Division truncates, so
			// 90.7 seconds past the epoch gives 90.
			long t = (Now).Ticks - (new DateTime(1970, 1, 1)).Ticks;			
			t = t / TimeSpan.TicksPerSecond;
			return t;
		}
	}
	
	private void InstallNewGameStateData(GameStateData gsd)
	{
		_gameStateData = gsd;
		
		// Announce to other managers, they need to be coded to listen for this event
		if (gameStateUpdatedEvent != null)
		{
			gameStateUpdatedEvent();
		}
	}
	
	public void ResetState()
	{
		// preserve the ally info so that it can be restored on the new state
		GameStateData newState = new GameStateData();
		// Identity and storage URL carry over, so the reset state keeps the same game and uploads
		// to the same blob.
		newState.allyCode = _gameStateData.allyCode;
		newState.gameID = _gameStateData.gameID;
		newState.storageUrl = _gameStateData.storageUrl;
		newState.storageUrlExpiration = _gameStateData.storageUrlExpiration;
		InstallNewGameStateData(newState);
		
		// Set default ally
		AddAlly(_DEFAULT_FRIEND_GAME_ID, _DEFAULT_FRIEND_ALLY_CODE);


		// A reset state has introShown false and so counts as empty. Clearing the flag makes the
		// SaveLocally below write it anyway.
		PlayerPrefs.SetInt("GameHasProgress", 0);
		SaveLocally();
		SaveToCloud();
	}
	
	// Start of actually loading and initializing the game state
	private void LoadState()
	{
		_loadingState = LoadingState.InProcess;
		// DeserializeFromTextFile returns null both for a missing file and for unparsable JSON,
		// and either case falls back to the backup.
		GameStateData restoredState = DeserializeFromTextFile<GameStateData>(_SAVE_FILE);
		
		if (restoredState == null)
		{
			restoredState = DeserializeFromTextFile<GameStateData>(_SAVE_BACKUP);
		}
		
		// With no usable local file, the device pairing on the server decides between a cloud
		// restore and a new game.
		if (restoredState == null)
		{
			// There is no local storage - first time play presumably.
			// Check our service for a device ID pair and if that is also absent will create a new game
			GetDevicePairing();
		}
		else
		{
			InstallNewGameStateData(restoredState);
			
			// Server check
			if (String.IsNullOrEmpty(_gameStateData.gameID))
			{
				// No game ID so need to create a new game with the server
				CreateGameOnServer();
			}
			else
			{
				GetAllyCodeFromServer(_gameStateData.gameID);
				SaveToCloud();
				// The backup copy is taken only after a state has loaded from disk.
				BackupSave();
				IndicateThatLoadingIsComplete();
			}
		}
	}
	
	private void IndicateThatLoadingIsComplete()
	{
		_loadingState = LoadingState.Done;
		ReadyToComplete();
	}
	
	// Actually writes the save file to disk.
	private void SaveLocally()
	{
		bool saveNow = false;
		
		// Check if the game has started yet or not
		// Technically, if the player creates their game and then closes without doing anything else
		// the game state will be invalid because json deserialization will fail, which means the game
		// will create another new game the next time it's started.
		// Preferences are not affected by an uninstall of the game so these will be reset, which also means the
		// server will likely end up with orphaned, unused gameIDs
		int hasProgress = PlayerPrefs.GetInt("GameHasProgress", 0);
		// The first save after the flag is cleared always writes. After that, a state with
		// introShown false is never written.
		if (hasProgress == 0)
		{
			saveNow = true; // If we never got a backup made, make one immediately
			PlayerPrefs.SetInt("GameHasProgress", 1);
		}		
		else if (!_gameStateData.IsEmpty())
		{
			saveNow = true;
		}
		
		
		// Nothing is written before loading is complete, so a half-built state cannot overwrite
		// the file.
		if (saveNow && IsComplete())
		{
            _lastSaveTime = Time.time;
			_gameStateData.client = ConfigParser.MasterVersion;	// every save knows what version it came from
			GameState.SerializeToTextFile(_SAVE_FILE, _gameStateData);
		}
	}
	
	private void BackupSave()
	{
	   if ( File.Exists( _resourcesPath + _SAVE_FILE ) )
       {
            try
            {
                File.Copy( _resourcesPath + _SAVE_FILE, _resourcesPath + _SAVE_BACKUP, true );
            }

            catch ( Exception e )
            {
                Debug.Log( "Cannot save GameState: " + e.Message );
            }
        }
	}
	
	public string Encrypt(string data)
	{
		// The prefix is always eight hex characters, so it is eight UTF-8 bytes, and Decrypt
		// removes it with Substring(8). Keep both sides in step if the prefix length changes.
		var hash = System.Guid.NewGuid().ToString().GetHashCode().ToString("x8");
		var salt = hash + data;
		byte[] clearBytes = Encoding.UTF8.GetBytes(salt);
		return Convert.ToBase64String(_desEncryptor.TransformFinalBlock( clearBytes, 0, clearBytes.Length ));
	}
	
	/// <summary>
	/// Any failure, whether bad Base64, bad padding or text shorter than the prefix, returns null
	/// rather than throwing.
	/// </summary>
	public string Decrypt(string data)
	{
		try
		{
			byte[] valueBytes = Convert.FromBase64String(data);
			string decrypted = Encoding.UTF8.GetString(_desDecryptor.TransformFinalBlock(valueBytes, 0, valueBytes.Length));
			
			// strip off the hash
			return decrypted.Substring(8);
		}
		catch
		{
			return null;	// aBlob invalid, should never happen
		}
	}

	/* Unity operation and event handling */
	void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus == true)
		{
			SaveLocally();
		}
		else
		{
			Debug.Log("Resume from pause handler");
			// On resume the clock is fetched again only after the first check has finished, so
			// this cannot start a second initial load.
			if (this._serverClockCheckComplete)
			{
				HTTPRequest request = RequestSigner.createHTTPRequest(HTTPMethods.Get, "/api/v1/clock", string.Empty ,OnGetServerClock);		
				request.Send();
			}
			
			this.SaveToCloud();
		}
	}
	
	// Escape button on windows, phone back button on android or cmd+q on mac cause this event to be fired
	void OnApplicationQuit()
	{
		SaveLocally();
	}
	
	// Ally operations

	public List<AllyInfoPair> GetAllies()
	{
		// Is a blob present?
		if (!String.IsNullOrEmpty(_gameStateData.aBlob))
		{
			string statusBlob = this.Decrypt(_gameStateData.aBlob);
			if (!String.IsNullOrEmpty(statusBlob))
			{
				try
				{
					AllyList list = JsonConvert.DeserializeObject<AllyList>(statusBlob);
					if (list != null)
					{
						return list.allies;
					}
				}
				catch
				{
					// nothing
				}
			}
		}

		// Always returns a list, even if there was an issue decrypting
		// then return an empty list and resave it to be sure
		List<AllyInfoPair> sanitizedList = new List<AllyInfoPair>();
		
		SaveAllies(sanitizedList);
		return sanitizedList;
	}
	
	private void SaveAllies(List<AllyInfoPair> allies)
	{
		if (allies == null)
		{
			allies = new List<AllyInfoPair>();
		}
		
		AllyList al = new AllyList();
		
		al.allies = allies;
		
		// Serialize to a string
		string json = JsonConvert.SerializeObject(al);

		// Encrypt the string and save it to the game state
		_gameStateData.aBlob = this.Encrypt(json);
	}
	
	public bool IsAlly(string allyCode)
	{
		List<AllyInfoPair> allies = this.GetAllies();
		
		foreach(AllyInfoPair aip in allies)
		{
			if (aip.ally_code == allyCode)
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns false for an empty code or id, a full list of _MAX_ALLIES (20), or a game_id already
	/// present. Calling it again with the same game_id changes nothing, which is why Awake and
	/// ResetState can add the default friend every time.
	/// </summary>
	public bool AddAlly(string gameId, string allyCode)
	{
		if (String.IsNullOrEmpty(allyCode) || String.IsNullOrEmpty(gameId))
		{
			// Can't have empty reference keys nor an empty game id
			return false;
		}
		
		List<AllyInfoPair> allies = this.GetAllies();
		
		if (allies.Count >= _MAX_ALLIES)
		{
			// the user can't have more than _MAX_ALLIES.
			return false;
		}

		// no duplicate entries		
		foreach(AllyInfoPair aip in allies)
		{
			if (aip.game_id == gameId)
			{
				return false;
			}
		}
		
		// Add it
		allies.Add(new AllyInfoPair(gameId, allyCode));
		SaveAllies(allies);
		return true;
	}
	
	public bool RemoveAlly(string gameId)
	{
		if (String.IsNullOrEmpty(gameId))
		{
			return false;
		}
		
		List<AllyInfoPair> allies = this.GetAllies();
		// AllyInfoPair equality compares game_id only, so the ally code given here plays no part
		// in the match. List.Remove drops only the first match, and AddAlly keeps game_ids unique.
		bool removed = allies.Remove(new AllyInfoPair(gameId, "dummy001"));
		SaveAllies(allies);
		return removed;
	}

	/**
	 * Loading & Saving
	 * 
	 * NOTE -- there's an issue with mixing line breaks that should be reviewed for front-to-back release.
     * 	Basically, LF and CR have some conventions to make JSON, TXT or other multi-line file types work properly
     * across Windows, Mac and Linux. Files generated by the app are being saved with CRLF on windows but on Macs as LF.
	 * On reading data, the algorithm treats those as the same.
     */
	
	/// Once this is called, you're free to read/write the file.
	public static TextWriter SaveStream(string filePath)
	{
		var fp = _resourcesPath + filePath;
		StreamWriter tw = null;
		
		
		if (File.Exists(fp))
		{
		    // Append is false, so an existing file is truncated and rewritten.
		    tw = new StreamWriter(_resourcesPath + filePath, false);
		}
		else
		{
			// _resourcesPath ends in "/", so GetDirectoryName returns the persistent data folder
			// itself, e.g. ".../files/" gives ".../files".
			Directory.CreateDirectory(Path.GetDirectoryName(_resourcesPath));
		    tw = File.CreateText(fp);
		}
		
		return tw;
	}
	
	/// Returns the text of a file (or null if not found)
	public static string LoadText(string filePath)
	{
		string text = null;
		var fp = _resourcesPath + filePath;
		
		if (File.Exists(fp))
		{
			using (var reader = new StreamReader(fp))
			{
				text = reader.ReadToEnd();
			}
		}
		
		// A missing file falls back to a Resources TextAsset of the same name.
		if (text == null)
		{
			var t = (TextAsset) Resources.Load(filePath, typeof(TextAsset));
			
			if (t != null)
			{
				var sr = new StringReader(t.text);
				text = sr.ReadToEnd();
			}
		}
		
		return text;
	}

	/// Returns the object derived from a file that uses serialized peristence stored in JSON.Net format
	public static T DeserializeFromTextFile<T>(string path)
	{
		T deserializedObj = default(T);
		
		try
		{			
			// Read the file
			string jsonString = LoadText(path);
			
			if (jsonString == null)
			{
				Debug.Log("Can not find " + path + " file");
			}
			else
			{
				deserializedObj = JsonConvert.DeserializeObject<T>(jsonString);
			}
		}
		catch(Newtonsoft.Json.JsonException) 
		{
			// Parsing issue
		}
		
		return deserializedObj;
		
	}

	/// Saves the data into file at "path" relative to the root app path in JSON.Net serialized format
	public static bool SerializeToTextFile(string path, object obj)
	{
		// Open up a stream to the file
		using (TextWriter tw = GameState.SaveStream(path))
		{
			string json = JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.Indented );
		
			if (tw == null || json == null)
			{
				return false;
			}

			tw.Write(json);
		}

		return true;
	}
	
	/* Lifecycle */	
	private void CreateGameOnServer()
	{	
		// POST /api/v2/games to request a new game ID
		HTTPRequest request = RequestSigner.createHTTPRequest(HTTPMethods.Post, "/api/v2/games", string.Empty, JsonConvert.SerializeObject(this._gameStateData), OnCreateGameOnServer);			
		
		request.Send();
	}
	
	/// <summary>
	/// Only 201 counts as success. Every failure path finishes loading without a game ID, so the
	/// game runs offline and LoadState's next run tries again.
	/// </summary>
	private void OnCreateGameOnServer(HTTPRequest request, HTTPResponse response)
	{
		if (response == null)
		{
			Debug.Log("Server could not be reached for creating game.");
		}
		else if (response.StatusCode != 201)
		{
			Debug.Log("Response code " + response.StatusCode + " when creating game on server.");
		}
		else
		{
			//on success, save the response
			JSONGameIdAndStorageUrlResponseBody responseBody = JsonConvert.DeserializeObject<JSONGameIdAndStorageUrlResponseBody>(response.DataAsText);
			
			if (responseBody != null)
			{
				Debug.Log("Succesfully created new game on server with gameID " + responseBody.game_id);
				
				this._gameStateData.gameID = responseBody.game_id;
				this._gameStateData.allyCode = responseBody.ally_code;
				this._gameStateData.storageUrl = responseBody.url;
				this._gameStateData.storageUrlExpiration = responseBody.expiration;

				// Loading completes in OnPairDevice, not here.
				PairDevice();
				return;
			}
		}
		
		// error condition
		IndicateThatLoadingIsComplete();
	}

	private void RestoreStateOnServer()
	{
		if (!String.IsNullOrEmpty(this._gameStateData.gameID))
		{
			// Both a 404 storage URL and a 404 gift poll lead here. The flag keeps them from
			// starting two restores at once, and it is cleared on failure or once the pairing
			// reply arrives.
			if (!this._waitingOnStateRestoration)
			{
				this._waitingOnStateRestoration = true;
				// The same endpoint as creation, but restore_game_id keeps the existing ID. The
				// success handler leaves gameID untouched.
				HTTPRequest request = RequestSigner.createHTTPRequest(HTTPMethods.Post, "/api/v2/games", "restore_game_id=" + this._gameStateData.gameID, JsonConvert.SerializeObject(this._gameStateData), OnRestoreStateOnServer);			
				request.Send();
			}
		}
		else
		{
			Debug.LogError("Attempting to RestoreStateOnServer when local game does not have a game_id.");
		}
	}
	
	private void OnRestoreStateOnServer(HTTPRequest request, HTTPResponse response)
	{
		if (response == null)
		{
			Debug.Log("Server could not be reached for restoring game.");
		}
		else if (response.StatusCode != 201)
		{
			Debug.Log("Response code " + response.StatusCode + " when restoring game on server.");
		}
		else
		{
			//on success, save the response
			JSONGameIdAndStorageUrlResponseBody responseBody = JsonConvert.DeserializeObject<JSONGameIdAndStorageUrlResponseBody>(response.DataAsText);
			
			if (responseBody != null)
			{
				Debug.Log("Succesfully restored game on server with gameID " + responseBody.game_id);
				
				this._gameStateData.allyCode = responseBody.ally_code;
				this._gameStateData.storageUrl = responseBody.url;
				this._gameStateData.storageUrlExpiration = responseBody.expiration;
				
				JSONPairingRequestBody pairingRequestBody = new JSONPairingRequestBody(this._gameStateData.gameID);
    			string deviceIdentifier = GetCachedDeviceUniqueIdentifier();
				
				HTTPRequest pairingRequest = RequestSigner.createHTTPRequest(HTTPMethods.Put, "/api/v2/pairs/" + deviceIdentifier, string.Empty, JsonConvert.SerializeObject(pairingRequestBody), OnRestoreDevicePairing);
				pairingRequest.Send();
				
				return;
			}
		}
		
		this._waitingOnStateRestoration = false;
	}
	
	public void OnRestoreDevicePairing(HTTPRequest request, HTTPResponse response)
	{
		if (response == null)
		{
			Debug.Log("Server could not be reached to restore device pairing.");
		}
		else if (response.StatusCode != 200)
		{
			Debug.Log("Response code " + response.StatusCode + " when restoring device pairing.");
		}
		else
		{
			Debug.Log("Restoration of device pairing successful.");
		}
		
		this._waitingOnStateRestoration = false;		
	}
	
	public void GetNewStorageUrl()
	{
		// Only one URL request is outstanding at a time. The flag is cleared in the handler on
		// every outcome.
		if (!this._waitingForNewStorageUrl && !String.IsNullOrEmpty(this._gameStateData.gameID))
		{
			// GET /api/v2/games/{:game_id}/storage
			var request = RequestSigner.createHTTPRequest(HTTPMethods.Get, "/api/v2/games/" + gameID + "/storage", string.Empty, OnGetNewStorageUrl);
			
			this._waitingForNewStorageUrl = true;
			this._lastUrlTime = Time.time;
			request.Send();
		}
	}
	
	public void OnGetNewStorageUrl(HTTPRequest request, HTTPResponse response)
	{
		if (response == null)
		{
			Debug.Log("Server could not be reached to get new storage url.");
		}
		else if (response.StatusCode == 404)
		{
			RestoreStateOnServer();
		}
		else if (response.StatusCode != 200)
		{
			Debug.Log("Response code " + response.StatusCode + " when requesting new storage url.");
		}
		else
		{
            Debug.Log("Got new storage url from server.");
            
            var responseBody = JsonConvert.DeserializeObject<JSONStorageUrlResponseBody>(response.DataAsText);
            
            if (responseBody != null)
            {
                _gameStateData.storageUrl = responseBody.url;
                _gameStateData.storageUrlExpiration = responseBody.expiration;
            }
		}
		
		_waitingForNewStorageUrl = false;
	}
	
	public void PairDevice()
	{
		if (!String.IsNullOrEmpty(this._gameStateData.gameID))
		{			
			// Form the request body
			JSONPairingRequestBody requestBody = new JSONPairingRequestBody(this._gameStateData.gameID);
			
			// PUT /api/v2/pairs/{:device_identifier}
			string deviceIdentifier = GetCachedDeviceUniqueIdentifier();
			
			var request = RequestSigner.createHTTPRequest(HTTPMethods.Put, "/api/v2/pairs/" + deviceIdentifier, string.Empty, JsonConvert.SerializeObject(requestBody), OnPairDevice);
			request.Send();
		}
		else
		{
			Debug.LogError("Attempting to pair device with a null gameID, this should never happen");
			IndicateThatLoadingIsComplete();
		}
	}
	
	public void OnPairDevice(HTTPRequest request, HTTPResponse response)
	{
		if (response == null)
		{
			Debug.Log("Server could not be reached to pair device.");
		}
		else if (response.StatusCode != 201 && response.StatusCode != 200)
		{			
			Debug.Log("Response code " + response.StatusCode + " when pairing device.");
		}
		else
		{
			Debug.Log("Device pairing successful.");
		}

		// Loading completes whatever the pairing result, since the game ID is already set.
		IndicateThatLoadingIsComplete();
	}
	
	private void GetDevicePairing()
	{
		// Try to look up if this device is already pairing with a device
		string deviceIdentifier = GetCachedDeviceUniqueIdentifier();

		var request = RequestSigner.createHTTPRequest(HTTPMethods.Get, "/api/v2/pairs/" + deviceIdentifier, string.Empty, OnGetDevicePairing);
		request.Send();
	}
	
	private void OnGetDevicePairing(HTTPRequest request, HTTPResponse response)
	{
		// Any result except 404 and 200 finishes loading with whatever local state exists.
		if (response == null)
		{
			Debug.Log("Server could not be reached to lookup device pairing.");
			IndicateThatLoadingIsComplete();
		}
		else if (response.StatusCode == 404)
		{
			// Pairing not found, as if no sever data exists, create a new game
			CreateGameOnServer();
		}
		else if (response.StatusCode == 200)
		{
			// Pairing exists, get the pairing url
			this._provisionalData = JsonConvert.DeserializeObject<JSONGameIdAndStorageUrlResponseBody>(response.DataAsText);		
			LoadFromCloud(); // if successful, hopefully we have a best save
		}
		else
		{
			IndicateThatLoadingIsComplete();
		}
	}

	private void LoadFromCloud()
	{
		if (_provisionalData != null && !String.IsNullOrEmpty(_provisionalData.url))
		{
			// GET the server pairing data
			var request = new HTTPRequest(new Uri(_provisionalData.url), HTTPMethods.Get, OnLoadFromCloud);
			
			request.SetHeader("Content-Type", "application/json; charset=UTF-8");
			request.UseAlternateSSL = true;
			request.ConnectTimeout = TimeSpan.FromSeconds(RequestSigner._serverTimeout);
			
			request.Send();
		}
	}

	private void OnLoadFromCloud(HTTPRequest request, HTTPResponse response)
	{
		if (response == null)
		{
			Debug.Log("Server could not be reached for retrieving game state.");
		}
		else
		{			
			if (response.StatusCode == 200)
			{
				string responseData = response.DataAsText;
				GameStateData responseObj = JsonConvert.DeserializeObject<GameStateData>(responseData);
				
				if (responseObj != null)
				{
					// Re-install the state
					Debug.Log ("Loaded game " + _provisionalData.game_id + " from cloud storage.");
					InstallNewGameStateData(responseObj);
				}
			}
			
			// Maintain the common ally pairing 
			_gameStateData.gameID = _provisionalData.game_id;
			_gameStateData.allyCode = _provisionalData.ally_code;
			_gameStateData.storageUrl = _provisionalData.url;
			_gameStateData.storageUrlExpiration = _provisionalData.expiration;
		}

		_provisionalData = null;
		IndicateThatLoadingIsComplete();
	}
	
	/// <summary>
	/// Needs both a game ID and a storage URL. Otherwise it does nothing.
	/// </summary>
	private void SaveToCloud()
	{
		if (String.IsNullOrEmpty(_gameStateData.gameID))
		{
			Debug.LogWarning("SaveToCloud called with null or empty gameID, ignoring request");
			return;
		}

		if (String.IsNullOrEmpty(_gameStateData.storageUrl))
		{
			Debug.LogWarning("SaveToCloud called with null or empty storageUrl, ignoring request");
			return;
		}
		
		_gameStateData.client = ConfigParser.MasterVersion;	// every cloud save knows what version it came from
		var request = new HTTPRequest(new Uri(_gameStateData.storageUrl), HTTPMethods.Put, OnSaveToCloud);
			
		request.SetHeader("Content-Type", "application/json; charset=UTF-8");
		// Azure Blob Storage requires this header on a Put Blob and answers 201 Created on
		// success, which OnSaveToCloud checks for.
		request.SetHeader("x-ms-blob-type", "BlockBlob");
		request.RawData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(_gameStateData));
		request.UseAlternateSSL = true;
		request.ConnectTimeout = TimeSpan.FromSeconds(RequestSigner._serverTimeout);

		// The timer is set before sending, so a failed upload waits a full cloudSaveInterval
		// before the next try.
		_lastCloudSaveTime = Time.time;
		request.Send();

	}

	private void OnSaveToCloud(HTTPRequest request, HTTPResponse response)
	{
		if (response == null)
		{
			Debug.Log("Cloud storage could not be reached for saving.");
		}
		else if (response.StatusCode != 201)
		{
			Debug.Log("Response code " + response.StatusCode + " when saving game to cloud storage.");
			
			this._gameStateData.storageUrlExpiration = 0;
		}
	}

	private void GetServerClock()
	{
		if (!this._serverClockCheckComplete)
		{
			HTTPRequest request = RequestSigner.createHTTPRequest(HTTPMethods.Get, "/api/v1/clock", string.Empty ,OnGetServerClock);		
			request.Send();
		}
	}
	
	void OnGetServerClock(HTTPRequest request, HTTPResponse response)
	{
		// The delta is reset first, so any failure leaves Now on the local UTC clock. Example: a
		// server 5 s ahead gives a delta of +5 s.
		_serverTimeDelta = TimeSpan.Zero;
		
		if (response == null)
		{	
			Debug.Log("Server could not be reached for retrieving server time.");
		}
		else if (response.StatusCode != 200)
		{
			Debug.Log("Response code " + response.StatusCode + " when requesting server time.");
		}
		else
		{
			string responseData = response.DataAsText;
			if (!String.IsNullOrEmpty(responseData))
			{			
				Dictionary<string, int> serverClockDictionary = JsonConvert.DeserializeObject<Dictionary<string, int>>(responseData);
				DateTime serverTime = Utils.FromServerTime(serverClockDictionary["time"]);
				
				_serverTimeDelta = serverTime - DateTime.UtcNow;  // typically a negative value for client clock ticking behind server time
			}	
		
		}
		
		// This is set on failure too, so loading never waits on a reachable clock.
		_serverClockCheckComplete = true;
	}
	
	/// <summary>
	/// Get the ally code if this device does not already have one.
	/// </summary>
	/// <param name='gameIDForLookup'>
	/// The allycode is always associated with the device own game id - not the possibly changed/ recovered one.
	/// As such, we only call this method with a specific game ID. That way, "ally code" and "deviceID" and "gameID"
	/// are independent values that are always reconcilable.
	/// </param>
	private void GetAllyCodeFromServer(string gameIDForLookup)
	{
		// The request is made only while no ally code is stored. Update retries it at each save
		// interval until one arrives.
		if (String.IsNullOrEmpty(_gameStateData.allyCode) && !String.IsNullOrEmpty(gameIDForLookup))
		{
			// Get for /api/v1/games/{:game_id}/ally_code per server documentation
			HTTPRequest request = RequestSigner.createHTTPRequest(HTTPMethods.Get, "/api/v1/games/" + gameIDForLookup + "/ally_code", string.Empty ,OnGetAllyCodeFromServer);
			
			request.Send();			
		}
		else
		{
			// nothing to do - we already have an ally code
		}
	}
	
	void OnGetAllyCodeFromServer(HTTPRequest request, HTTPResponse response)
	{		
		if (response == null)
		{	
			Debug.Log("Server could not be reached for retrieving ally code.");

		}
		else if (response.StatusCode != 200 && response.StatusCode != 204)
		{
			Debug.Log("Response code " + response.StatusCode + " when retrieving ally code.");
		}
		else
		{
			string responseData = response.DataAsText;
			// An empty 200 or 204 body leaves the ally code empty, so it is requested again later.
			if (!String.IsNullOrEmpty(responseData))
			{			
				Dictionary<string, string> allyCodeResponse = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseData);
				
				this._gameStateData.allyCode = allyCodeResponse["ally_code"];
			}	
		}
	}
	
	private void PollForGifts()
	{
		if (!String.IsNullOrEmpty(_gameStateData.gameID))
		{		
			HTTPRequest request = RequestSigner.createHTTPRequest(HTTPMethods.Get, 
				"/api/v1/games/" + gameID + "/gifts", string.Empty ,OnPollForGifts);
			request.Send();
		}
	}
	
	private void OnPollForGifts(HTTPRequest request, HTTPResponse response)
	{
		if (response == null)
		{	
			Debug.Log("Server could not be reached for gift check.");
		}
		else if (response.StatusCode == 404)
		{
			RestoreStateOnServer();
		}
		else if (response.StatusCode != 204 && response.StatusCode != 200)
		{
			Debug.Log("Response code " + response.StatusCode + " when requesting gift check.");
		}
		else
		{
			// successfully got gifts
			this._pendingGifts = JsonConvert.DeserializeObject<JSONGiftResponseBody>(response.DataAsText);
		}
		
		NotifyGiftCountChange();
	}
	
	
	// Gets current total gift count, regardless of pending status
	public int GetGiftCount()
	{
		// Remote plus local. Example: 3 pending server gifts and 2 local ones give 5.
		int remoteGiftCount = this._pendingGifts != null ? this._pendingGifts.gifts.Length : 0;
		return remoteGiftCount + this._localGiftCount;	
	}
	
	// Generate gifts from ally pairs that are also dradavan friends
	private void GenerateGiftsFromDradavanFriends()
	{
		string[] dradavanFriends = GameSettings.GetInstance().dradavanFriends;
		
		foreach (var friendAllyCode in dradavanFriends)
		{
			if (this.IsAlly(friendAllyCode))
			{
				this._localGiftCount ++;
			}
		}
		
		NotifyGiftCountChange();
	}
	
	private void NotifyGiftCountChange()
	{
		if (GameState.giftCountUpdatedEvent != null)
		{
			int remoteGiftCount = this._pendingGifts != null ? this._pendingGifts.gifts.Length : 0;
			GameState.giftCountUpdatedEvent(remoteGiftCount + this._localGiftCount);
		}
	}
	
	/// <summary>
	/// Local gifts go to inventory at once. Remote gifts are credited only when the server confirms
	/// the delete in OnDeleteGifts. If the delete fails, they stay pending and can be claimed
	/// again.
	/// </summary>
	public void ClaimGifts()
	{
		// claim local gifts
		InventoryManager.GetInstance().AddItem(GameSettings.GetInstance().giftItemName, this._localGiftCount);

		this._localGiftCount = 0;
		NotifyGiftCountChange();
		
		// claim remote gifts
		if (this._pendingGifts != null && this._pendingGifts.gifts.Length != 0)
		{
			string[] gifts = new string[this._pendingGifts.gifts.Length];
			
			// Make an array of gift IDs directly for deletion and sanitize any other codes that were present
			for(int i = 0; i < this._pendingGifts.gifts.Length; i++)
			{
				// Every pending gift entry must carry "gift_id", or the indexer throws.
				gifts[i] = this._pendingGifts.gifts[i]["gift_id"];
			}
			
			Dictionary<String, String[]> giftDeleteBody = new Dictionary<string, string[]>();	
			giftDeleteBody["gifts"] = gifts;
			
			HTTPRequest request = RequestSigner.createHTTPRequest(HTTPMethods.Delete, 
				"/api/v1/games/" + this.gameID + "/gifts", string.Empty, JsonConvert.SerializeObject(giftDeleteBody), OnDeleteGifts);
			request.Send();		
		}
	}
	
	private void OnDeleteGifts(HTTPRequest request, HTTPResponse response)
	{
		if (response == null)
		{	
			Debug.Log("Server could not be reached for gift delete.");
		}
		else if (response.StatusCode != 204 && response.StatusCode != 200)
		{
			Debug.Log("Response code " + response.StatusCode + " when requesting gift delete.");
		}
		else
		{
			// Add the total gifts up and award them in the inventory
			int telegianQty = 0;
			string telegiansKey = GameSettings.GetInstance().giftItemName;	// local inventory item
			string telegiansShortKey = GameSettings.GetInstance().giftItemShortName; // server side gift syntax
			
			// Only entries holding the short key count, and an unparsable quantity adds 0.
			// Example: values "5", "x" and a missing key give 5.
			for(int i = 0; i < this._pendingGifts.gifts.Length; i++)
			{
				if (this._pendingGifts.gifts[i].ContainsKey(telegiansShortKey))
				{
					int qty = 0;
					Int32.TryParse(this._pendingGifts.gifts[i][telegiansShortKey], out qty);
					
					telegianQty += qty;
				}
			}

			InventoryManager.GetInstance().AddItem(telegiansKey, telegianQty);

			FlurryListener.onGiftReceived(this._pendingGifts.gifts.Length);

			
			this._pendingGifts = null;
			NotifyGiftCountChange();
			
		}
	}

	public void creditGiftsSent(int n)
	{
		// Only positive counts are credited. Zero or less is logged and ignored.
		if ( n > 0 )
		{
			if ( _gameStateData.playerStatistics != null)
			{
				_gameStateData.playerStatistics.totalGiftsSent += n;
			}
		}

		else
		{
			Debug.LogError("GameState crediting player statistics with sending " + n + "gifts, should be a positive number");
		}
	}

	public bool isAttributeLevelCached(string attr)
	{
		return _gameStateData.attributeLevels.ContainsKey(attr);
	}
	
	public int getCachedLevelForAttribute(string attr)
	{
		// -1 means no level is cached, since stored levels are never negative.
		int result = -1;
		
		if ( isAttributeLevelCached(attr) )
		{
			result = _gameStateData.attributeLevels[attr];
		}
		
		return result;
	}
	
	public void setCachedLevelForAttribute(string attr, int level)
	{
		// Negative levels are ignored. Otherwise maxAttribute is recomputed over all attributes,
		// and a tie keeps the first one enumerated. Example: a=3, b=5, c=5 gives b when enumerated
		// in that order.
		if ( level >= 0)
		{
			_gameStateData.attributeLevels[attr] = level;
			
			int maxLevel = -1;
			string maxLevelAttr = string.Empty;
			
			foreach (KeyValuePair<string,int> kvp in _gameStateData.attributeLevels)
			{
				if ( kvp.Value > maxLevel )
				{
					maxLevel = kvp.Value;
					maxLevelAttr = kvp.Key;
				}
			}
			
			if ( maxLevel != -1 )
			{
				_gameStateData.playerStatistics.maxAttribute = maxLevelAttr;
			}
		}
	}
	
	public Dictionary<string, string> ActiveClothing()
	{
		return this._gameStateData.activeClothing;
	}
	
	public void ClearActiveClothing()
	{
		this._gameStateData.activeClothing.Clear();
	}
	
	public void SetSocketToItem(String item, String socket)
	{
		if (this._gameStateData.activeClothing.ContainsKey(socket))
		{
			this._gameStateData.activeClothing[socket] = item;
		}
		else
		{
			this._gameStateData.activeClothing.Add(socket, item);
		}
	}
	
	public String GetSocket(string socket)
	{
		if (this._gameStateData.activeClothing.ContainsKey(socket))
		{
			return this._gameStateData.activeClothing[socket];
		}

		return null;
	}
	
	public bool IsEquipped(String item)
	{
		foreach(KeyValuePair<String, String> pair in this._gameStateData.activeClothing)
		{
			if (pair.Value == item)
			{
				return true;
			}
		}
		
		return false;
	}
	
	// This saved list is to support the "we need some way to track that a user has gone through all the play tutorials before
	// we allow them to select that outfit. If they havent, they'll see a popup that says they need to complete all the téo café puzzles before they can wear this outfit."
	// from the doc as to why the PlayerFashionCatalog is being deprecated.
	public List<string> GetRoomsUnlocked()
	{
		return this._gameStateData.roomsUnlocked;
	}
	
	public void SetRoomUnlocked(string room)
	{
		// No duplicate check is made, so a room added twice needs two removals. Remove drops only
		// the first occurrence.
		this._gameStateData.roomsUnlocked.Add(room);
	}
	
	public void RemoveRoomUnlocked(string room)
	{
		this._gameStateData.roomsUnlocked.Remove(room);
	}

	private static string GetCachedDeviceUniqueIdentifier()
	{
		// The stored identifier is preferred so that pairing keeps the same device key. The
		// fallback is returned even if storing it fails.
		string returnId = DeviceIdentifier.GetDeviceIdentifier();
		
		if (returnId == null)
		{
			Debug.Log("Found no device identifier in the keychain");
			returnId = SystemInfo.deviceUniqueIdentifier;
			
			bool success = DeviceIdentifier.SetDeviceIdentifier(returnId, returnId.Length);
			if (success)
			{
				Debug.Log("Saving device identifier in the keychain successfully");
			}
			else
			{
				Debug.LogError("Saving device identifier in the keychain failed!!!");
			}
		}
		else
		{
			Debug.Log("Found device identifier in the keychain");
		}
		
		return returnId;
	}
}
