/*
 * Singleton that loads the clothing definitions, a serialized dictionary in the economy bundle,
 * and answers lookups on them by item key. BeginInitialization requests the asset. Success
 * replaces the dictionary and raises clothingDataUpdatedEvent, while both success and failure
 * signal ReadyToComplete, and completion also waits on the BundleManager. While no data is loaded,
 * every lookup except GetEnumerator returns false, zero or null.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using UnityEngine;

public class ClothingManager : BaseManager
{
	//Hard coded sockets/plugs, yay!
	public const string SOCKET_BODY = "socketBody";
    public const string SOCKET_FACE = "socketFace";
    public const string SOCKET_FACE_ACCESSORY = "socketFaceAccessory";
	public const string SOCKET_HAIR_FRONT = "socketHairFront";
	public const string SOCKET_HAIR_BACK = "socketHairBack";
	public const string SOCKET_PLAQUE = "socketPlaque";
	public const string SOCKET_BODYBOTTOM = "socketBodyBottom";
	public const string SOCKET_BODYTOP = "socketBodyTop";
	public const string SOCKET_BODYTOP_BACK = "socketBodyTopBack";
	public const string SOCKET_UNIFORMPARTS = "socketUniformParts";
	public const string SOCKET_TEAR_STREAMS = "socketTearStreams";
	public const string SOCKET_UNIFORMEMBLEM = "socketUniformEmblem";
	public const string SOCKET_TAILS = "socketTails";
	public const string SOCKET_COSTUMEBOTTOMPANTIES = "socketCostumeBottomPanties";
	public const string SOCKET_BODYTOPPRIEST = "socketBodyTopPriest";
	public const string SOCKET_BODYTOPBATWING = "socketBodyTopBatwing";
	public const string SOCKET_MAKEUP = "socketMakeup";
	public const string SOCKET_FEET = "socketFeet";
	public const string SOCKET_BOW = "socketBow";
	public const string SOCKET_EARCLIPS = "socketEarClips";
	public const string SOCKET_SPECIAL = "socketSpecial";

    public const string SOCKET_HAT = "socketHat";

    public const string SOCKET_HEADWEAR = "socketHeadwear";

    /// <summary>
    /// Item keys that are filled in when the top, bottom or bow socket is empty.
    /// </summary>
    public const string DEFAULT_TOP = "DefaultTop";
	public const string DEFAULT_BOTTOM = "DefaultBottom";
	public const string DEFAULT_BOW = "DefaultBow";
	
	public class SocketSpritePair
    {
    	public string socket;
    	public string sprite;
    }
	
    /// <summary>
    /// One definition per item key: parts maps sockets to sprite files, and tail, ears and whiskers
    /// default to shown and are false when the item hides them. color, when set, is a tint string
    /// decoded by Utils.DecodeColor.
    /// </summary>
    public class ClothingData
	{
		public string filter;
		public string display = String.Empty;
		public SocketSpritePair[] parts;
		public string questLock;
		public int minAttrLevel;
		public string attribute;
		public bool tail = true;
		public bool ears = true;
		public bool whiskers = true;
		public string color;

		/// <summary>
		/// Dev entries are hidden from GetClothingDataForItem but are still counted by
		/// GetNumberOfClothingOptions, returned by GetEnumerator and checked by IsEquipped.
		/// </summary>
		public bool dev;
	}

	public delegate void ClothingUpdateDelegate();
	/// <summary>
	/// Static, so subscribers need no instance; it is raised each time the definitions load
	/// successfully.
	/// </summary>
	public static event ClothingUpdateDelegate clothingDataUpdatedEvent;
	
	//
	// Fields
	//
	private Dictionary<string, ClothingData> _data;
	static ClothingManager _instance = null;

	public Paperdoll HelloKitty;
	
	//
	// Constructors
	//
	protected ClothingManager ()
	{
	}
	
	/// <summary>
	/// Null until an instance's Awake has run.
	/// </summary>
	public static ClothingManager GetInstance()
	{
		return _instance;
	}
		
	protected void Awake()
	{
		// A second copy destroys its GameObject and leaves _instance on the live manager.
		if (_instance != null && _instance != this) {
			Destroy(this.gameObject);
			return;
		}
			
		_instance = this;
	}
	
	
	
	public override void BeginInitialization()
	{
		base.BeginInitialization();
		
		// Loads the Clothing text asset from the economy bundle; the reply arrives through
		// DefinitionSuccess or DefinitionFailure.
		BundleManager.GetInstance().RequestAsync("economy", "Clothing", typeof(TextAsset),
		                                         new BundleManager.RequestSuccess(DefinitionSuccess),
		                                         new BundleManager.RequestFailure(DefinitionFailure), false, false);
	}
	
	public override void CompleteInitialization()
	{
		//Cannot complete until we have bundle manager successfully initialize
		ValidateDependency(BundleManager.GetInstance());
		
		base.CompleteInitialization();
	}
	
	private void Start()
	{

	}

	private void DefinitionSuccess(int id, string bundle, string file, UnityEngine.Object asset)
	{
		TextAsset textAsset = (TextAsset)asset;
		// Replaces any previously loaded dictionary wholesale.
		_data = ResourceManager.DeserializeFromBuffer< Dictionary<string,ClothingData> >(textAsset.text);

		if (ClothingManager.clothingDataUpdatedEvent != null)
		{
			ClothingManager.clothingDataUpdatedEvent();
		}

		ReadyToComplete();
	}
	
	private void DefinitionFailure(int id, string bundle, string file, string error)
	{
		Debug.LogError("ClothingManager: CRITICAL: unable to load definitions with error " + error);
		
		// Initialization completes even on failure. _data then stays null, and GetEnumerator will
		// throw.
		ReadyToComplete();
	}
	
	
	/// <summary>
	/// Checks only the socket of the item's first part: the item counts as equipped if GameState
	/// maps that socket to this key. No loaded data, an unknown key or an item with no parts all
	/// give false.
	/// </summary>
	public bool IsEquipped(string item)
	{
		ClothingData data = null;
		if (_data == null)
		{
			return false;
		}

		if ( _data.TryGetValue(item, out data) == true && data.parts.Length > 0 )
		{
			return GameState.GetInstance().GetSocket( data.parts[0].socket ) == item;
		}

		return false;
	}

	public int GetNumberOfClothingOptions()
	{
		if ( _data != null )
		{
			return _data.Count;
		}

		return 0;
	}
	
	public Dictionary<string, ClothingData>.Enumerator GetEnumerator()
	{
		return _data.GetEnumerator ();
	}

	public ClothingData GetClothingDataForItem( string item )
	{
		ClothingData data = null;
		// Unknown keys and dev items both give null, so callers cannot tell them apart.
		if ( ContainsItem(item) == true && _data[item].dev == false )
		{
			data = _data[item];
		}

		return data;
	}

	public bool ContainsItem( string item )
	{
		// Also false before the definitions load.
		return _data != null && _data.ContainsKey(item);
	}
}
