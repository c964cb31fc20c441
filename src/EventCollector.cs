using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using BestHTTP;
using System.IO;

/// <summary>
/// Buffers analytics events, saves them to disk every 30 seconds and posts the whole buffer every 2
/// minutes, clearing the events sent only after a 200 reply.
/// </summary>
public class EventCollector : MonoBehaviour {
	
	//Constants
	//========================================
	private const string _SAVE_FILE = "Events";
	private const float _SAVE_INTERVAL = 30f; //seconds
	private const float _TRANSMIT_INTERVAL = 2 * 60f; //seconds
	private const int _MAX_EVENTS = 150;

	//Data Structures
	//========================================
	//Event Storage Mechanism
	private class Event {
		public string timestamp;
		public string eventname;
		public Dictionary<string, string> parameters;	
	}

	//Server Post Package
	private class ServerPackage {
		public string appVersion;
		public string platform;
		public string device;
		public string userId;
		public List<Event> items;	
	}
	
	//Member Data
	//========================================
	private float _lastSaveTime;
	private float _lastTransmitTime;
	private string _serverUrl;
	private List<Event> _events;
	private List<Event> _sentEvents;

	//Singleton
	//========================================
	private static EventCollector _instance;
	public static EventCollector GetInstance() {
		return _instance;
	}
	
	//Constructor (protected enforces singleton)
	//========================================
	protected EventCollector() {}
	
	//Getter/Setter
	//========================================
	public string serverUrl {
		get {return _serverUrl;}
		set {_serverUrl = value;}
	}

	//MonoBehavior Functions
	//========================================
	protected void Awake() {
		//Enforce Singleton
		if(_instance != null && _instance != this) {
			// Destroy runs at the end of the frame; the duplicate returns before taking _instance.
			Destroy(this.gameObject);
			return;
		}
		_instance = this;

		//Statically cache the Resources Path
		_resourcesPath = Application.persistentDataPath + "/";

		//Initialize History Collector
		_lastSaveTime = Time.time;
		// A missing file yields null from the loader, which is replaced by an empty list.
		_events = DeserializeFromTextFile<List<Event>>(_SAVE_FILE);
		if(_events == null) { //No File
			_events = new List<Event>();
		}
	}
	
	void Start () {}
	
	void Update () {
		//Save Collected Events to Disk
		if(Time.time >= _lastSaveTime+_SAVE_INTERVAL) {
			SaveLocally();
		}
		
		//Transmit To Server
		if(Time.time-_lastTransmitTime >= _TRANSMIT_INTERVAL) {
			TransmitToServer();
		}
	}
	
	//Protected Methods
	//========================================
	//Perform a server post with the entire history log
	private void TransmitToServer()	{
		//Enforce Timer
		_lastTransmitTime = Time.time;
		
		//Not Ready
		if(string.IsNullOrEmpty(_serverUrl)) { //No Server URL
			return;
		}
		if(_events == null || _events.Count == 0) { //No Events
			return;
		}

		//Concat Package
		ServerPackage package = new ServerPackage();
		package.appVersion = ConfigParser.MasterVersion;
		package.platform = SystemInfo.deviceType.ToString();
		package.device = SystemInfo.deviceModel;
		package.userId = GameState.GetInstance().gameID;
		_sentEvents = new List<Event>(_events);
		package.items = _sentEvents;

		//Request
		var request = new HTTPRequest(new Uri(_serverUrl), HTTPMethods.Post, OnTransmit);
		request.SetHeader("Content-Type", "application/json; charset=UTF-8");
		// This header is what Azure Blob storage requires for a direct block-blob upload.
		request.SetHeader("x-ms-blob-type", "BlockBlob");
		string json = JsonConvert.SerializeObject(package);
		request.RawData = System.Text.Encoding.UTF8.GetBytes(json);
		request.UseAlternateSSL = true;
		request.ConnectTimeout = TimeSpan.FromSeconds(RequestSigner._serverTimeout);
		
		//Send
		request.Send();
	}
	
	private void OnTransmit(HTTPRequest request, HTTPResponse response)	{
		//Connection Error (Retry)
		if(response == null) { //No Response
			// Events are kept, so the next interval sends them again.
			Debug.Log("Event collector could not be reached for transmission.");
			return;
		}
		
		//Update State (Once Transmitted)
		if(response.StatusCode == 200) { //Success
			//Clear Sent Events
			_events.RemoveAll(_sentEvents.Contains);
			SaveLocally();
		}
	}
	
	//Public Methods
	//========================================
	public void LogEvent(string eventName, Dictionary<string, string> parameters) {
		//Cache Event
		Event ev = new Event();
		ev.eventname = eventName;
		ev.parameters = parameters;
		ev.timestamp = GameState.GetInstance().Now.ToString();
		_events.Add(ev);
		
		//Enforce Max
		while(_events.Count > _MAX_EVENTS) {
			_events.RemoveAt(0); //Shift out
		}
	}
	
	//Save to Disk
	private void SaveLocally() {
		//Enforce Timer
		_lastSaveTime = Time.time;

		//Save
		SerializeToTextFile(_SAVE_FILE, _events);
	}
	
	//Helper Methods
	//========================================
	private static string _resourcesPath = null;
	
	public static bool SerializeToTextFile(string path, System.Object obj) {
		//Save To File
		using(TextWriter tw = SaveStream (path)) {
			string json = JsonConvert.SerializeObject(obj, Formatting.Indented);
			if(tw == null || json == null) { //Failure
				return false;
			}
			tw.Write(json);
		}
		return true;
	}
	
	public static TextWriter SaveStream (string filePath)
	{
		//Find Path
		string fullPath = _resourcesPath+filePath;
		StreamWriter sw = null;
		if (File.Exists(fullPath)) {
			sw = new StreamWriter(_resourcesPath+filePath, false);
		} else {
			//Create File
			Directory.CreateDirectory(Path.GetDirectoryName(_resourcesPath));
			sw = File.CreateText(fullPath);
		}
		return sw;
	}
	
	public static string LoadText(string filePath) {
		string text = null;
		
		//File First
		string fullPath = _resourcesPath+filePath;
		if (File.Exists(fullPath)) {
			//Open Stream
			using(TextReader tr = new StreamReader(fullPath)) {
				text = tr.ReadToEnd();
			}
		}
		
		//Asset Fallback
		if (text == null) {
			TextAsset file = (TextAsset) Resources.Load (filePath, typeof(TextAsset));
			if (file != null) {
				StringReader sr = new StringReader(file.text);
				text = sr.ReadToEnd();
			}
		}
		
		return text;
	}
	
	public static T DeserializeFromTextFile<T>(string path) {
		T obj = default(T);
		string text = LoadText(path);
		if (text == null) {
			Debug.LogError("Can not find " + path + " file");
		} else {
			obj = JsonConvert.DeserializeObject<T>(text);
		}
		return obj;
	}
	
	//Monobehavior Events
	//========================================
	private void OnApplicationPause(bool pauseStatus) {
		// Saves when the app goes to the background, since mobile platforms may kill it without
		// calling OnApplicationQuit.
		if (pauseStatus) {
			SaveLocally();
		}
	}
	
	private void OnApplicationQuit() {
		SaveLocally();
	}
}
