using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Manages the single room on screen: sends every asset request for the next room, counts them
/// down, and only builds the room once the count reaches zero.
/// </summary>
public class RoomManager : BaseManager 
{
	// identifier for when we first start the game, before the player has chosen
	// a room to visit
	public const string startupRoom = "london_home";
	
	// the current room we're in
	private string currentRoom;
	public string CurrentRoom { get { return currentRoom; } }
	
	// the room we're loading/will end up in
	private string nextRoom;
	
	// flags when transitions failed
	private bool requestFailed;
	
	// track loading assets
	private int requestsInProgress;
	
	// wallpaper (left, right, back)
	public MeshRenderer Wallpaper;
	public MeshRenderer WallpaperLeft;
	public MeshRenderer WallpaperRight;
	
	// flooring
	public MeshRenderer Floor;
	
	// ceiling
	public MeshRenderer Ceiling;
	
	// the player character
	public GameObject HelloKitty;
	
	// where does npc's get parented
	public GameObject[] CharacterSockets;
	
	// colliders on the walls in room
	public GameObject PhysLeftWall;
	
	public GameObject PhysRightWall;
	public GameObject PhysFloor;
	
	// where do locations go?
	public GameObject LocationsContainer;
	
	// where do props go?
	public GameObject PropsContainer;
	
	public delegate void RequestCallback(string room, bool success);
	
	public delegate void RoomChangedDelegate(string newRoom);
	private RequestCallback requestCallback;
	
	public static RoomChangedDelegate roomChangedEvent;
	
	// room definitions
	Rooms rooms;
	
	// left edge of the room
	float leftEdgeX = 0;
	
	// internal storage of all the important game objects
	CameraController _cameraController = null;
	List<GameObject> _props;
	List<PropPair> _propRequests;
	List<GameObject> _taps;
	List<GameObject> _locations;
	List<GameObject> _objectives;
	List<LocationPair> _locationRequests;
	List<LocationTag> _locationTags;
	
	// internal storage of textures as they load
	Texture2D _nextWallpaper;
	Texture2D _nextWallpaperLeft;
	Texture2D _nextWallpaperRight;
	Texture2D _nextFloor;
	Texture2D _nextCeiling;
	
	string _nextCharacter1;
	string _nextCharacter2;
	string _nextCharacter3;
	
	GameObject _nextCharacterPrefab1;
	GameObject _nextCharacterPrefab2;
	GameObject _nextCharacterPrefab3;
	
	bool _activityCompletedInRoom;
	
	#region Internal Access
	
	private static RoomManager _instance;
	
	private Vector3 ScaleToFillCamera = Vector3.zero;
	
	protected RoomManager() { }
	
	static readonly Vector3 halfScale = new Vector3( 0.75f, 0.75f, 1.0f );
	static Color _propColor = new Color();
	static Vector2 _storePosition = new Vector2( 6f, 1.5f );
	
	public static RoomManager GetInstance()
	{
		return _instance;
	}
	
	#endregion

	#region MonoBehaviour interface
		
	protected void Awake()
	{
		// have we already been defined?
		if ( _instance != null && _instance != this ) {
			Destroy( this.gameObject );
			return;
		}
		
		// if no, set it up
		_instance = this;
	}
	
	#endregion
	
	#region BaseManager interface
	
	// kick off (for now, synchronous) loading of assets for this manager
	public override void BeginInitialization()
	{	
		base.BeginInitialization();
		
		//load region/cluster definitions and work out path for this location
		BundleManager.GetInstance().RequestAsync( "economy", "Rooms", 
			typeof( TextAsset ), DefinitionSuccess, DefinitionFailure );		
	}
	
	// once we are ready, do some set-up work
	public override void CompleteInitialization()
	{
		ValidateDependency( GameState.GetInstance() );
		ValidateDependency( BundleManager.GetInstance() );
		
		base.CompleteInitialization();
	}
	
	// determine if we are in a map room
	public bool IsMap()
	{
		bool result = false;
		
		if ( rooms != null ) {
			RoomDef definition = rooms.GetDefinition(currentRoom);
			
			if ( definition != null ) {
				// A map room is one whose definition lists at least one location.
				result = ( definition.locations != null && definition.locations.Length > 0 );
			}
		}

		return result;
	}
	
	public bool HasActivity()
	{
		bool result = false;
		
		// Once an activity is completed, the room reports no activity until the next room is
		// finalized.
		if ( _activityCompletedInRoom ) {
			return false;
		}
		
		if ( rooms != null ) {
			List<Quest.QuestActivity> overrideActivities = 
				QuestManager.GetInstance().ActivityOverride(currentRoom);
			
			// When overrides exist, the room's own activities are ignored, and the result comes
			// from the last override that names an activity.
			if ( overrideActivities.Count > 0 ) {
				for ( int i = 0; i < overrideActivities.Count; ++i ) {
					if ( ! String.IsNullOrEmpty( overrideActivities[i].activity ) ) {
						result = ( ActivityManager.GetInstance().GetActivityDef( overrideActivities[i].activity ) != null );
					}
				}
			} else {
				RoomDef definition = rooms.GetDefinition(currentRoom);
			
				if ( definition != null && definition.activities != null && definition.activities.Count > 0) {
					string[] keys = definition.activities.Keys.ToArray();
					
					for ( int i = 0; i < keys.Length; ++i ) {
						if ( ActivityManager.GetInstance().GetActivityDef( keys[i] ) != null ) {
							result = true;
							break;
						}
					}
				}
			}
		}
		
		return result;
	}
	
		
	#endregion

	#region Object interface
	
	void Start()
	{	
		currentRoom = String.Empty;
		nextRoom = null;
		rooms = null;
		requestsInProgress = 0;
		
		_props = new List<GameObject>();
		_propRequests = new List<PropPair>();
		
		_taps = new List<GameObject>();
		
		_locations = new List<GameObject>();
		_locationRequests = new List<LocationPair>();
		_locationTags = new List<LocationTag>();
		
		_objectives = new List<GameObject>();
		
		GameState.gameStateUpdatedEvent += OnGameStateUpdated;
		QuestManager.questStatusChangeEvent += OnQuestStatusChanged;
		ActivityManager.activityCompleteEvent += OnActivityComplete;
		
		// The floor's editor scale is taken as the size that fills the camera, so it must be read
		// before SetRoomSize first changes it.
		ScaleToFillCamera = this.Floor.transform.localScale;
		_cameraController = Camera.main.GetComponent<CameraController>();
	}
	
	void OnDestroy () 
	{
		GameState.gameStateUpdatedEvent -= OnGameStateUpdated;
		QuestManager.questStatusChangeEvent -= OnQuestStatusChanged;
		ActivityManager.activityCompleteEvent -= OnActivityComplete;
	}
	
	#endregion
	
	#region Room Definition
	
	void DefinitionSuccess(int id, string bundle, string file, UnityEngine.Object asset)
	{
		TextAsset textAsset = (TextAsset)asset;
		// Room definitions are parsed from the "Rooms" text asset in the "economy" bundle.
		rooms = new Rooms(textAsset.text);

		ReadyToComplete();
	}
	
	void DefinitionFailure(int id, string bundle, string file, string error)
	{
		// Initialization still completes after this, leaving rooms null, so later calls that use
		// rooms will fail.
		Debug.LogError("RoomManager: CRITICAL: unable to load definitions with error " + error);
		ReadyToComplete();
	}
	
	public void RequestMapAsync( RequestCallback callback, string caller )
	{
		// This requires the definitions to be loaded. The current room's "map" field names the map
		// room to load.
		RoomDef definition = rooms.GetDefinition( currentRoom );
		
		if ( definition != null ) {
			string room = definition.map;
			
			RequestNewRoomAsync( room, callback, caller );
		}
	}
	
	// request new room, calling callback(room_name, success)
	// when done
	public void RequestNewRoomAsync( string room, RequestCallback callback, string caller )
	{
		// Only one room load may be in flight, since the shared counter and the _next* fields
		// would mix two rooms. A rejected request never invokes its callback.
		if ( requestsInProgress > 0 ) {
			Debug.LogError("Cannot request a room when a room request is already in progress!");
			return;
		}
		
		requestCallback = callback;
		requestFailed = false;
		
		nextRoom = room;
		
		// An unknown room leaves the current room untouched, but nextRoom and the stored callback
		// have already been overwritten.
		RoomDef definition = rooms.GetDefinition(room);
		
		if ( definition != null ) {
			// destroy all old props
			for ( int i = 0; i < _props.Count; ++i ) {
				ObjectPool.GetInstance().PoolObject( _props[i] );
			}
			
			_props.Clear();
			
			for ( int i = 0; i < _taps.Count; ++i ) {
				ObjectPool.GetInstance().PoolObject( _taps[i] );
			}
			
			_taps.Clear();
			
			for ( int i = 0; i < _locations.Count; ++i ) {
				ObjectPool.GetInstance().PoolObject( _locations[i] );
			}
			
			_locations.Clear();
			
			for ( int i = 0; i < _locationTags.Count; ++i ) {
				_locationTags[i].Reset();
				ObjectPool.GetInstance().PoolObject( _locationTags[i].gameObject );
			}
			
			_locationTags.Clear();
			
			for ( int i = 0; i < _objectives.Count; ++i ) {
				ObjectPool.GetInstance().PoolObject( _objectives[i] );
			}
			
			_objectives.Clear();
			
			// Pending prop and location requests are dropped here, so late results from earlier
			// requests find no matching entry.
			ClearCache();
			
			// reset it all to the missing texture
			Texture2D missing = Resources.Load<Texture2D>("missing");
			
			_nextWallpaper = missing;
			_nextWallpaperLeft = missing;
			_nextWallpaperRight = missing;
			_nextFloor = missing;
			_nextCeiling = missing;
			
			// 1 held back until all requests are sent, 2 for wallpaper and floor,
			// and 1 for each side wall, ceiling, prop, location and character
			
			requestsInProgress++;
			
			// load wallpaper
			requestsInProgress += 2;

			BundleManager.GetInstance().RequestAsync( definition.wallpaper, typeof( Texture2D ), 
				WallpaperSuccess, RoomAssetFailure );
			
			// load floor
			BundleManager.GetInstance().RequestAsync( definition.flooring, typeof( Texture2D ), 
				FloorSuccess, RoomAssetFailure );
			
			// load left wall
			if ( definition.wallpaperleft != null && definition.wallpaperleft.Length > 0 ) {
				requestsInProgress++;
				BundleManager.GetInstance().RequestAsync( definition.wallpaperleft, typeof( Texture2D ), 
					WallpaperLeftSuccess, RoomAssetFailure );
			}
			
			// load right wall
			if ( definition.wallpaperright != null && definition.wallpaperright.Length > 0 ) {
				requestsInProgress++;
				BundleManager.GetInstance().RequestAsync( definition.wallpaperright, typeof( Texture2D ), 
					WallpaperRightSuccess, RoomAssetFailure );
			}
			
			// load ceiling
			if ( definition.ceiling != null ) {
				requestsInProgress++;
				BundleManager.GetInstance().RequestAsync( definition.ceiling, typeof( Texture2D ), 
					CeilingSuccess, RoomAssetFailure );
			}
			
			// load props - this can be either a sprite, or a prefab

			if ( definition.props != null ) {
				// Each prop is counted and recorded before its request is sent, so even a
				// synchronous reply finds its entry in _propRequests.
				for ( int i = 0; i < definition.props.Length; ++i ) {
					// now create a new request, record what we are asking for
					PropPair pair = new PropPair();
					
					pair.definition = definition.props[i];
					pair.asset = null;
					_propRequests.Add(pair);

					// do we need this for a sprite or a gameobject?
					System.Type type;
					
					if ( definition.props[i].animated ) {
						type = typeof( GameObject );
					} else {
						type = typeof( Sprite );
					}
				
					// and actually send the request
					requestsInProgress++;
					BundleManager.GetInstance().RequestAsync( definition.props[i].asset, type, 
						PropSuccess, PropFailure );
				}
			}
						
			if ( definition.taps != null ) {
				for ( int i = 0; i < definition.taps.Length; ++i ) {
					// Taps come straight from the pool and are not counted, because no asset load
					// is involved.
					GameObject tap = ObjectPool.GetInstance().GetObjectForType( definition.taps[i].asset, false );
					
					if ( tap != null ) {
						tap.transform.position = definition.taps[i].pos;
						_taps.Add( tap );
					}
				}
			}
			
			// load locations
			if ( definition.locations != null ) {
				for ( int i = 0; i < definition.locations.Length; ++i ) {
					var location = definition.locations[i];
					
					// Locations marked dev are neither requested nor shown.
					if ( location.dev ) {
						continue;
					}
					
					// same as props, this is for being able to support sprites OR animations
					// in the future
					LocationPair pair = new LocationPair();
					
					pair.definition = location;
					pair.sprite = null;
					_locationRequests.Add(pair);
				
					// and actually send the request
					requestsInProgress++;
					
					BundleManager.GetInstance().RequestAsync( location.asset, typeof( Sprite ), 
						LocationSuccess, LocationFailure );
				}
			}
			
			// trigger character dialog
			DialogueManager.GetInstance().Flush();
			
			List<Quest.QuestCharacter> overrideCharacters = 
				QuestManager.GetInstance().CharacterOverride(room);
			
			// Quest character overrides replace the room's own characters entirely. Only the first
			// three entries are used, one per socket.
			if ( overrideCharacters.Count > 0 ) {
				if ( ! String.IsNullOrEmpty( overrideCharacters[0].character ) ) {
					var character = overrideCharacters[0].character;
					
					CharacterSockets[0].transform.localPosition = overrideCharacters[0].location;
					
					requestsInProgress++;
					// Character bundles follow the pattern lowercased name, slash, name. For
					// example, "Bob" is requested as "bob/Bob".
					BundleManager.GetInstance().RequestAsync( 
						character.ToLower() + "/" + character, typeof( GameObject ),
						CharacterSlot1Success, RoomAssetFailure );

				}
				
				if ( overrideCharacters.Count > 1 && !String.IsNullOrEmpty( overrideCharacters[1].character ) ) {
					var character = overrideCharacters[1].character;
					
					CharacterSockets[1].transform.localPosition = overrideCharacters[1].location;
					
					requestsInProgress++;
					BundleManager.GetInstance().RequestAsync( 
						character.ToLower() + "/" + character, typeof( GameObject ),
						CharacterSlot2Success, RoomAssetFailure );
				}
				
				if ( overrideCharacters.Count > 2 && !String.IsNullOrEmpty( overrideCharacters[2].character ) ) {
					var character = overrideCharacters[2].character;
					
					CharacterSockets[2].transform.localPosition = overrideCharacters[2].location;
					requestsInProgress++;
					
					BundleManager.GetInstance().RequestAsync( 
						character.ToLower() + "/" + character, typeof( GameObject ),
						CharacterSlot3Success, RoomAssetFailure );
				}
				
			} else {		
			
				if ( definition.characters != null ) {
					// Slot order follows the dictionary's key enumeration order, and any
					// characters beyond the third are ignored.
					string[] characters = definition.characters.Keys.ToArray();
					
					if ( characters.Length > 0 ) {
				
						CharacterSockets[0].transform.localPosition = definition.characters[characters[0]];
						requestsInProgress++;
						
						BundleManager.GetInstance().RequestAsync( 
							characters[0].ToLower() + "/" + characters[0], typeof( GameObject ),
							CharacterSlot1Success, RoomAssetFailure );
					}
					
					if ( characters.Length > 1 ) {
					
						
						CharacterSockets[1].transform.localPosition = definition.characters[characters[1]];
						requestsInProgress++;
						
						BundleManager.GetInstance().RequestAsync( 
							characters[1].ToLower() + "/" + characters[1], typeof( GameObject ),
							CharacterSlot2Success, RoomAssetFailure );
					}
					
					if ( characters.Length > 2 ) {
					
						
						CharacterSockets[2].transform.localPosition = definition.characters[characters[2]];
						requestsInProgress++;
						
						BundleManager.GetInstance().RequestAsync( 
							characters[2].ToLower() + "/" + characters[2], typeof( GameObject ),
							CharacterSlot3Success, RoomAssetFailure );
					}
				}
			}
			
			// now clear the initial, because we messed with it up above
			requestsInProgress--;
			
			// The count is back to zero here only if every request completed synchronously inside
			// RequestAsync. In that case no callback is left to finish the room, so the counter is
			// raised again and FinalizeRequest takes it back to zero.
			if ( requestsInProgress == 0 ) {
				// must do this again, because everything returned instantly
				requestsInProgress++;
				
				FinalizeRequest(true);
			}
		} else {
			Debug.LogError("TODO: handle the case where we cannot find a room in the definition!");
		}
	}
	
	void WallpaperSuccess(int id, string bundle, string file, UnityEngine.Object asset)
	{
		_nextWallpaper = (Texture2D)asset;
		
		FinalizeRequest(true);
	}
	
	void WallpaperLeftSuccess(int id, string bundle, string file, UnityEngine.Object asset)
	{
		_nextWallpaperLeft = (Texture2D)asset;
		
		FinalizeRequest(true);
	}
	
	void WallpaperRightSuccess(int id, string bundle, string file, UnityEngine.Object asset)
	{
		_nextWallpaperRight = (Texture2D)asset;
		
		FinalizeRequest(true);
	}
	
	/// <summary>
	/// Every success and failure handler calls this exactly once per counted request. The room is
	/// built when the last one arrives, and one failure marks the whole request as failed while
	/// still building the room with whatever loaded.
	/// </summary>
	void FinalizeRequest(bool success)
	{
		if (!success) {
			requestFailed = true;
		}
		
		requestsInProgress--;
		
		if ( requestsInProgress == 0 ) {
			// now finalize the room
			FinalizeRoom();

			// kick off callback
			if ( requestCallback != null ) {
				// The callback receives currentRoom, which FinalizeRoom has just set to the
				// requested room.
				requestCallback(currentRoom, !requestFailed);
			}
			// The callback is cleared so a later request made with a null callback cannot call the
			// previous caller again.
			requestCallback = null;

			// search for available quests
			QuestManager.GetInstance().FindAllAvailableQuests();

			// if we have an available mail, trigger so it appears right away
			string mail = QuestManager.GetInstance().MailAvailable();
			if(mail != null){
				QuestManager.GetInstance().TriggerMail(mail);
			}
		}
	}
	
	void FinalizeSides(RoomDef definition)
	{
		FinalizeQuad(this.Wallpaper, _nextWallpaper);
		FinalizeQuad(this.WallpaperLeft, _nextWallpaperLeft);
		FinalizeQuad(this.WallpaperRight, _nextWallpaperRight);
		FinalizeQuad(this.Floor, _nextFloor);
		FinalizeQuad(this.Ceiling, _nextCeiling);
	}
	
	void FloorSuccess(int id, string bundle, string file, UnityEngine.Object asset)
	{
		_nextFloor = (Texture2D)asset;
		
		FinalizeRequest(true);
	}
	
	void CeilingSuccess(int id, string bundle, string file, UnityEngine.Object asset)
	{
		_nextCeiling = (Texture2D)asset;
		
		FinalizeRequest(true);
	}
	
	void FinalizeQuad(MeshRenderer render, Texture2D texture) {
		render.material.mainTexture = texture;
	}
	
	void CharacterSlot1Success(int id, string bundle, string file, UnityEngine.Object asset)
	{
		_nextCharacter1 = file;
		_nextCharacterPrefab1 = (GameObject)asset;
		
		FinalizeRequest(true);
	}
	
	void CharacterSlot2Success(int id, string bundle, string file, UnityEngine.Object asset)
	{
		_nextCharacter2 = file;
		_nextCharacterPrefab2 = (GameObject)asset;
		
		FinalizeRequest(true);
	}
	
	void CharacterSlot3Success(int id, string bundle, string file, UnityEngine.Object asset)
	{
		_nextCharacter3 = file;
		_nextCharacterPrefab3 = (GameObject)asset;
		
		FinalizeRequest(true);
	}
	
	void FinalizeCharacters(string room, RoomDef definition)
	{
		RemoveCharacterFromSlot( CharacterSockets[0] );
		RemoveCharacterFromSlot( CharacterSockets[1] );
		RemoveCharacterFromSlot( CharacterSockets[2] );
		
		SetCharacterInSlot( _nextCharacter1, _nextCharacterPrefab1, CharacterSockets[0], definition.scale.z );
		SetCharacterInSlot( _nextCharacter2, _nextCharacterPrefab2, CharacterSockets[1], definition.scale.z );
		SetCharacterInSlot( _nextCharacter3, _nextCharacterPrefab3, CharacterSockets[2], definition.scale.z );
	
		// place Hello Kitty
		if ( definition.locations != null ) {
			var localPos = GetPositionOnMap( room, definition );
			// The player stands 1 unit left of and 0.25 units in front of the previous room's map
			// pin, at 75% scale. If the previous room has no pin, the result is (−1, 0, −0.25).
			localPos.x -= 1.0f;
			localPos.z -= 0.25f;
			
			HelloKitty.transform.localScale = halfScale;
			SetCharacterTransform( HelloKitty, localPos, Vector3.zero, definition.scale.z );
		} else {
			HelloKitty.transform.localScale = Vector3.one;
			SetCharacterTransform( HelloKitty, definition.player, Vector3.zero, definition.scale.z );	
		}
	}
	
	void SetCharacterInSlot( string character, GameObject prefab, GameObject target, float maxDepth ) {
		if ( prefab != null ) {
			var npcObj = UnityEngine.Object.Instantiate( prefab );
			npcObj.transform.parent = target.transform;
			SetCharacterTransform( npcObj, Vector3.zero, Vector3.zero, maxDepth );
			
			DialogueManager.GetInstance().AttachDialogBubble( npcObj, character );
				
			DialogueManager.GetInstance().FetchAllAvailable( npcObj, character, currentRoom );
		}
	}
	
	void SetCharacterTransform( GameObject character, Vector3 pos, Vector3 rot, float maxDepth ) {			
		character.transform.localPosition = pos;
		character.transform.localRotation = Quaternion.Euler( rot );
	
		var zToDepth = character.GetComponent<ZToDepth>();
	
		// This reads the world z after the local position is set. The object must carry a ZToDepth
		// component.
		zToDepth.SetDepth( GetSortingOrderForDepth( character.transform.position.z, maxDepth ) );
	}
	
	void RoomAssetFailure(int id, string bundle, string file, string error)
	{
		Debug.LogWarning("Failed to load room asset " + bundle + "/" + file + " with error " + error);
		FinalizeRequest(false);
	}
	
	void PropSuccess(int id, string bundle, string file, UnityEngine.Object asset)
	{
		string assetID = bundle + "/" + file;
		
		for ( int i = 0; i < _propRequests.Count; ++i ) {
			// Results are matched by "bundle/file" against the first unfilled request. When two
			// props share the same asset, each reply fills the next empty entry in turn.
			if ( _propRequests[i].definition.asset == assetID && _propRequests[i].asset == null ) {
				_propRequests[i].asset = asset;
				
				FinalizeRequest(true);
				break;
			}
		}
	}
	
	void FinalizeProps(RoomDef definition)
	{
		for ( int i = 0; i < _propRequests.Count; ++i ) {
			var prop = ObjectPool.GetInstance().GetObjectForType( "Prop", false );
			
			// Animated props are instantiated as children of a pooled "Prop" object. Color,
			// sorting order and bundle keys are set only for sprite props.
			if ( _propRequests[i].definition.animated ) {
				var anim = UnityEngine.Object.Instantiate((GameObject)_propRequests[i].asset);
				
				anim.transform.parent = prop.transform;
			} else {
				var p = prop.GetComponent<Prop>();
				SpriteRenderer sr = p.oSpriteRenderer;
				
				_propColor = Utils.DecodeColor( _propRequests[i].definition.color );
				
				sr.sprite = (Sprite) _propRequests[i].asset;
				sr.color = _propColor;
				sr.sortingOrder = GetSortingOrderForDepth( _propRequests[i].definition.pos.z, definition.scale.z );
				
				p.BundleRef = _propRequests[i].definition.asset;
				p.Key = _propRequests[i].definition.prop;
			}
			
			prop.transform.parent = this.PropsContainer.transform;
			prop.transform.position = _propRequests[i].definition.pos;
			prop.transform.localRotation = Quaternion.Euler(_propRequests[i].definition.rot);
			prop.transform.localScale = _propRequests[i].definition.scale;
			
			_props.Add( prop );
		}
		
		_propRequests.Clear();
	}
	
	void PropFailure(int id, string bundle, string file, string error)
	{
		string assetID = bundle + "/" + file;
		
		for ( int i = 0; i < _propRequests.Count; ++i ) {
			if ( _propRequests[i].definition.asset == assetID && _propRequests[i].asset == null ) {
				// A failed prop is removed from the list, so FinalizeProps creates nothing for it
				// instead of an empty sprite.
				_propRequests.RemoveAt(i);
				
				FinalizeRequest(false);
				break;
			}
		}
	}
	
	void LocationSuccess( int id, string bundle, string file, UnityEngine.Object asset )
	{
		string assetID = bundle + "/" + file;
		
		for ( int i = 0; i < _locationRequests.Count; ++i ) {
			if ( _locationRequests[i].definition.asset == assetID && _locationRequests[i].sprite == null ) {
				_locationRequests[i].sprite = (Sprite) asset;
				
				FinalizeRequest(true);
				break;
			}
		}
	}
	
	void FinalizeLocations( RoomDef definition )
	{
		for ( int i = 0; i < _locationRequests.Count; ++i ) {			
			GameObject instance = ObjectPool.GetInstance().GetObjectForType( "Location", false );
			SpriteRenderer sr = instance.GetComponent<SpriteRenderer>();
			
			instance.GetComponent<SpriteRenderer>().sprite = _locationRequests[i].sprite;
			
			instance.transform.parent = this.LocationsContainer.transform;
			instance.transform.position = _locationRequests[i].definition.pos;
			instance.transform.localRotation = Quaternion.Euler(_locationRequests[i].definition.rot);
			instance.transform.localScale = Vector3.one;
			sr.sortingOrder = GetSortingOrderForDepth( _locationRequests[i].definition.pos.z, definition.scale.z );
			
			// This definition describes the room the location leads to, not the map it sits on.
			RoomDef locationRoomDef = RoomManager.GetInstance().GetDefinition( _locationRequests[i].definition.room );
			
			Location location = instance.GetComponent<Location>();
			location.SetLocationDefinition( _locationRequests[i].definition.room, locationRoomDef );
			
			// store it
			_locations.Add( instance );
			
			// now create the tag
			GameObject tagInstance = ObjectPool.GetInstance().GetObjectForType( "LocationTag", false );
			if ( tagInstance != null ) {
				Vector3 locationPos = _locationRequests[i].definition.pos;
				
				LocationTag tag = tagInstance.GetComponent<LocationTag>();
				
				// if the location is closer to the camera, then shift the die more
				float offsetScale = (definition.scale.z - locationPos.z) / definition.scale.z;
				
				tag.SetData( locationRoomDef, locationPos, offsetScale );
				
				_locationTags.Add( tag );
			}
		}
		
		_locationRequests.Clear();
	}
	
	void LocationFailure(int id, string bundle, string file, string error)
	{
		string assetID = bundle + "/" + file;
		
		for ( int i = 0; i < _locationRequests.Count; ++i ) {
			if ( _locationRequests[i].definition.asset == assetID && _locationRequests[i].sprite == null ) {
				// A failed location is removed, so the map shows no icon or tag for it.
				_locationRequests.RemoveAt(i);
				
				FinalizeRequest(false);
				break;
			}
		}
	}
	
	void FinalizeRoom()
	{		
		// By this point nextRoom has already been validated by RequestNewRoomAsync.
		RoomDef definition = rooms.GetDefinition( nextRoom );
		
		// cache the now former room ID
		string previousRoomID = currentRoom;
			
		// update the current room
		currentRoom = nextRoom;
		
		// Only non-map rooms are written to GameState, so the saved room is always the last real
		// room, never a map.
		if ( GameState.GetInstance() != null && definition.locations == null ) {
			GameState.GetInstance().currentRoom = currentRoom;
		}
		
		nextRoom = null;
		
		if ( IsMap() ) {
			Camera.main.GetComponent<CameraController>().ForceTargetOffset( new Vector2( 0f, 0f ) );
		} else {
			Camera.main.GetComponent<CameraController>().ForceTargetOffset( new Vector2( 0f, 0f ) );
		}
		
		// fix up the room scale, according to the amount of space required by the
		// wallpaper and side wallpapers
		SetRoomSize( definition );
		
		FinalizeSides( definition );
		FinalizeProps( definition );
		FinalizeLocations( definition );
		// The previous room is passed in because, on a map, the player is placed next to the
		// location of the room just left.
		FinalizeCharacters( previousRoomID, definition );
	
		SetObjectiveMarkers();
		
		// clear caches so if a request has failed we won't accidentally use a stale texture
		ClearCache();
		
		// A new room starts with no completed activity, so HasActivity can report true again.
		_activityCompletedInRoom = false;
		
		ShowActivityButtons();
		
		// trigger callback someone's listening
		if ( roomChangedEvent != null ) {
			roomChangedEvent( currentRoom );
		}
			
		// fix camera
		Camera.main.GetComponent<CameraController>().FocusOn( this.HelloKitty, new Vector2( 2f, 0f ) );
		
		// start ambient music this room
		PlayRoomMusic();
	}
	
	public void PlayRoomMusic() {
		RoomDef room = rooms.GetDefinition( currentRoom );
		
		if(!String.IsNullOrEmpty(room.music)){
			// The parse ignores case and throws if the name matches no SoundManager.Music value.
			SoundManager.Music music = (SoundManager.Music)System.Enum.Parse(typeof( SoundManager.Music ), room.music, true);
			
			if(music != SoundManager.Music.NONE){
				SoundManager.PlayMusic(music);
			}
		}
	}
	
	void ClearCache() {
		_nextWallpaper = null;
		_nextFloor = null;
		_nextCharacter1 = null;
		_nextCharacter2 = null;
		_nextCharacter3 = null;
		_nextCharacterPrefab1 = null;
		_nextCharacterPrefab2 = null;
		_nextCharacterPrefab3 = null;
		
		_propRequests.Clear();
		_locationRequests.Clear();
	}
	
	void EnforceMinimumSize(ref Vector3 size) {
		if (size.x < 20.0f)
		{
			size.x = 20.0f;
		}
		
		if (size.y < 6.0f)
		{
			size.y = 6.0f;
		}

		if (size.z < 4.0f)
		{
			size.z = 4.0f;
		}
	}
	
	void SetObjectiveMarkers() {
		// Old markers are always pooled first, so calling this on a non-map room simply clears
		// them.
		for ( int i = 0; i < _objectives.Count; ++i ) {
			ObjectPool.GetInstance().PoolObject( _objectives[i] );
		}
		
		_objectives.Clear();
		
		if ( IsMap() ) {
			// locate stuff based on current room, and stuff to spawn based on quest states
			RoomDef definition = rooms.GetDefinition( currentRoom );
			
			if ( definition.locations != null ) {
				List<string> questRooms = QuestManager.GetInstance().GetActiveQuestRooms();
				
				for ( int i = 0; i < questRooms.Count; ++i ) {
					// A room without a pin on this map returns the zero vector and gets no marker,
					// so a pin placed exactly at the origin would also be skipped.
					var pos = GetPositionOnMap( questRooms[i], definition );
					
					// create a new icon in the right position on the map
					if ( pos != Vector3.zero ) {
						var icon = ObjectPool.GetInstance().GetObjectForType( "ObjectivePointer", false );
					
						icon.GetComponent<ObjectivePointer>().SetData( 
							GetPositionOnMap( questRooms[i], definition ), new Vector3( -0.1f, 0.1f, 0.0f ) );
						
						_objectives.Add( icon );
					}
				}
			}
		}
	}
	
	void SetRoomSize(RoomDef definition)
	{		
		if (definition != null) 
		{
			Vector3 scale = definition.scale;
			// Each axis has a floor of 20 × 6 × 4 (x, y, z), applied before the stock override.
			EnforceMinimumSize(ref scale);		
			if (definition.stock != null) // amtrack, so forcing narrow
			{
				scale.x = 16.0f;
			}

			float x = scale.x;
			float y = scale.y;
			float z = scale.z;
			
			Vector3 pos = Vector3.zero;
			
			// position on x is 50% of the current width - 50% of the scale on the camera, because
			// anything off-screen assumes a -8ish unit on X, so we need to remove 8 and halve the width.
			// nice emergent phenomena since it works for all view sizes
			// we also need to offset in z, because when the flooring is the same size as
			// the screen, we want it to look correct
			pos.x = (x - ScaleToFillCamera.x) / 2.0f;
			pos.z = (z / 2.0f) - ScaleToFillCamera.y;

			// Y is easy because we just scale it with our new height
			pos.y = y / 2.0f;
			
			// calculate some helpful extra positions
			float leftEdge = pos.x - (x / 2.0f);
			float rightEdge = pos.x + (x / 2.0f);
			
			float height = y;
			float bottomEdge = 0;
			float topEdge = pos.z + (z / 2.0f);
			
			// unit scale used for planes, since they ignore z...
			Vector3 unitScale = Vector3.one;
			
			// wallpaper
			unitScale.x = x;
			unitScale.y = y;
			
			Vector3 planePos;
			planePos.x = pos.x;
			planePos.y = pos.y;
			planePos.z = topEdge;

			this.Wallpaper.transform.localScale = unitScale;
			this.Wallpaper.transform.localPosition = planePos;
			
			// wallpaper left
			unitScale.x = z;
			unitScale.y = y;
			
			planePos.x = leftEdge;
			planePos.y = pos.y;
			planePos.z = pos.z;

			this.WallpaperLeft.transform.localScale = unitScale;
			this.WallpaperLeft.transform.localPosition = planePos;
			
			// wallpaper right		
			planePos.x = rightEdge;
			
			this.WallpaperRight.transform.localScale = unitScale;
			this.WallpaperRight.transform.localPosition = planePos;
			
			// floor
			unitScale.x = x;
			unitScale.y = z;
			
			planePos.x = pos.x;
			planePos.y = bottomEdge;
			planePos.z = pos.z;

			this.Floor.transform.localScale = unitScale;
			this.Floor.transform.localPosition = planePos;
			
			// ceiling
			planePos.y = height;

			this.Ceiling.transform.localScale = unitScale;
			this.Ceiling.transform.localPosition = planePos;
			
			// colliders
			if ( this.PhysLeftWall != null ) {
				Vector3 collider = PhysLeftWall.transform.position;
				// Wall colliders follow the wallpaper's world bounds, which are only valid after
				// the scale and position above are set.
				collider.x = this.Wallpaper.bounds.min.x;
				this.PhysLeftWall.transform.position = collider;
			}
			
			if ( this.PhysRightWall != null ) {
				Vector3 collider = PhysRightWall.transform.position;
				collider.x = this.Wallpaper.bounds.max.x;
				this.PhysRightWall.transform.position = collider;
			}

			if ( this.PhysFloor != null ) {
				float width = this.Wallpaper.bounds.max.x - this.Wallpaper.bounds.min.x;
				
				Vector3 collider = PhysFloor.transform.position;
				Vector3 colliderScale = PhysFloor.transform.localScale;

				colliderScale.x = x;
				PhysFloor.transform.localScale = colliderScale;

				collider.x = this.Wallpaper.bounds.min.x + width * 0.5f;
				this.PhysFloor.transform.position = collider;
			}
		
			// here we locate min and max positions for the camera to know about
			bool leftSideEnabled = (definition.wallpaperleft != null && definition.wallpaperleft.Length > 0);
			bool rightSideEnabled = (definition.wallpaperright != null && definition.wallpaperright.Length > 0);
			
			_cameraController.SetExtents( 
				this.Wallpaper.bounds.min.x, 
				this.Wallpaper.bounds.max.x,
				this.Floor.bounds.min.z,
				leftSideEnabled,
				rightSideEnabled
			);
		
			// store the left edge for placing the exit
			if (leftSideEnabled) {
				leftEdgeX = this.Wallpaper.bounds.min.x;
			} else {
				// Without a left wall, the exit is placed 1 unit inside the wallpaper edge.
				leftEdgeX = this.Wallpaper.bounds.min.x + 1f;
			}

			this.WallpaperLeft.enabled = leftSideEnabled;
			this.WallpaperRight.enabled = rightSideEnabled;

			// Rooms with both side walls keep the size computed above. Only rooms with an open
			// side are widened to fill the view.
			if (leftSideEnabled && rightSideEnabled) {
				return;
			}

			// ok so if one of our sides wasn't enabled, then we need to resize the wallpaper and flooring to fit
			Camera camera = this._cameraController.GetComponent<Camera>();
			
			// distance of the camera to the back wall
			float cx = Mathf.Abs(camera.transform.localPosition.z);
			
			// Interior distance to frustum apex
			float fdx = cx + definition.scale.z;
			
			// height of the visible area at the back wall
			float halfVerticalFOV = camera.fieldOfView * 0.5f * Mathf.Deg2Rad;
			float tangentAngle = Mathf.Tan(halfVerticalFOV);
			
			// This is half the visible height at the back wall, and horizontalLength below is half
			// the visible width.
			float verticalLength = fdx * tangentAngle;
			float horizontalLength = verticalLength * camera.aspect;

			// ratio of visible area at back wall to the visible width at the camera
			// ...apex...
			//  *       *
			//   *     *     /|\
			//    *   * ------|------ horizontal Length
			//     * *       \|/
			// the one I don't have a picture for:
			// \------|-------/
			//  \-----|------/
			//   \verL|horizL/
			//    \    |    /
			//     \   |   /
			//      \fdx|  /
			//       \ |dy/
			//        \|/
             // -camera position
			
			float dx = horizontalLength / fdx;
			// width of frustum at camera position
			float dy = cx * dx;

			// ratio given by wallpaper scale
			// we take the left over frustum that wasn't occupied by the wallpaper
			// and scale it by the dx/dy ratio
			float oldWidthMaxWall = ( this.Wallpaper.bounds.max.x - this.Wallpaper.bounds.min.x );
			// Continuing that example, the wallpaper width grows by 12.12 / 8.66 ≈ 1.4, and newX =
			// 24.24 plus that width.
			float newWallpaperWidth = oldWidthMaxWall * horizontalLength / dy;
			
			// and now we can generate a new mesh size and position
			float newX = horizontalLength * 2.0f + newWallpaperWidth;
			float newZ = z;
			
			// and now a new center position
			pos.x = 0.0f;
			
			// update wallpaper
			unitScale.x = newX;
			unitScale.y = y;
			
			planePos.x = pos.x;
			planePos.y = pos.y;
			planePos.z = topEdge;

			this.Wallpaper.transform.localScale = unitScale;
			this.Wallpaper.transform.localPosition = planePos;
			
			// update flooring
			unitScale.x = newX;
			unitScale.y = newZ;
			
			planePos.x = pos.x;
			planePos.y = bottomEdge;
			planePos.z = pos.z;

			this.Floor.transform.localScale = unitScale;
			this.Floor.transform.localPosition = planePos;
	
			// update ceiling
			planePos.y = height;

			this.Ceiling.transform.localScale = unitScale;
			this.Ceiling.transform.localPosition = planePos;
		}
	}
	
	public RoomDef GetDefinition(string identifier)
	{
		return rooms.GetDefinition(identifier);
	}
	
	public bool ShowStorePosition()
	{
		RoomDef definition = rooms.GetDefinition( currentRoom );
	
		return ( definition.stock != null );
	}
	
	public Vector2 GetStorePosition()
	{
		RoomDef definition = rooms.GetDefinition( currentRoom );
		
		return GetStorePosition( definition );
	}
	
	private Vector2 GetStorePosition( RoomDef definition )
	{
		Vector2 storePos = _storePosition;
		
		// A zero storeIcon means none is set, and the default (6, 1.5) is used instead.
		if ( definition != null && definition.storeIcon != Vector2.zero ) {
			storePos = definition.storeIcon;
		}
		
		return storePos;
	}
	
	public Vector2 GetExitPosition()
	{
		RoomDef definition = rooms.GetDefinition( currentRoom );
		
		return GetExitPosition( definition );
	}
	
	private Vector2 GetExitPosition( RoomDef definition )
	{
		Vector2 exitPos = new Vector2( leftEdgeX, 3.5f );
		
		// A zero exitCity means none is set, and the exit sits at the left edge, 3.5 units up.
		if ( definition != null && definition.exitCity != Vector2.zero ) {
			exitPos = definition.exitCity;
		}
	
		return exitPos;
	}
	
	public bool ActivityInProgress()
	{
		bool result = false;
		Dictionary<string, ActivityManager.ActivityProgress> progress = GameState.GetInstance().activityProgress;
		
		if (progress != null) {
			string[] keys = progress.Keys.ToArray();
			
			for ( int i = 0; i < keys.Length; ++i ) {
				string activityID = keys[i];
				
				// This resumes the first saved activity whose room matches, as a side effect of
				// the check.
				if ( progress[activityID].roomId == currentRoom ){
					ActivityManager.GetInstance().StartActivity( activityID );
					result = true;
					break;
				}
			}	
		}	
		
		return result;
	}
	
	#endregion
	
	#region Disgusting HACK for Activity Buttons
	// hack to turn the darn things on
	public void ShowActivityButtons() 
	{	
		if ( rooms == null || currentRoom == null ) {
			return;
		}

		RoomDef definition = rooms.GetDefinition( currentRoom );
		
		if ( definition == null ) {
			return;
		}

		bool activityAreaActive = false;
		
		List<Quest.QuestActivity> overrideActivities = 
			QuestManager.GetInstance().ActivityOverride(currentRoom);
		
		if ( ActivityManager.IsReady() ) {
			activityAreaActive = ActivityInProgress();
			
			if ( ! activityAreaActive ) {
				// While dialogue bubbles are showing, buttons stay as they are and the HUD is left
				// alone.
				if(DialogueManager.GetInstance().AreAnyBubblesShowing()){
					// hide if there are bubbles
					return;
				} else if ( overrideActivities.Count > 0 ) {
					// Override buttons replace existing ones, while the room's default buttons are
					// added without removing any first.
					ActivityButtonController.GetInstance().RemoveAllActivityButtons();
					
					for ( int i = 0; i < overrideActivities.Count; ++i ) {
						if ( ! String.IsNullOrEmpty( overrideActivities[i].activity ) ) {
							if ( ActivityButtonController.GetInstance() != null ) {
								ActivityButtonController.GetInstance().DisplayActivityButton( overrideActivities[i].location, overrideActivities[i].activity );
							}
						}
					}
				} else if (definition.activities != null) {
					if ( ActivityButtonController.GetInstance() != null ) {
						string[] keys = definition.activities.Keys.ToArray();
						
						for ( int i = 0; i < keys.Length; ++i ) {
							ActivityButtonController.GetInstance().DisplayActivityButton( definition.activities[keys[i]], keys[i] );
						}
					}
				}
			}
		} 
		
		// this is a part of the hack, and should be removed later if we get buttons working reasonably
		ScreenHUD hud = UIController.GetInstance().GetHUD();
		
		if ( hud != null && !activityAreaActive ) {
			hud.HideActivityProgress( false );
		}
		
	}
	
	#endregion
	
	#region GameState
	
	// called when the game state is updated.
	// we use this to reset the current room to the one specified in the gamestate
	// when it changes. Yay, consistency.
	private void OnGameStateUpdated()
	{
		// if gamestate is updated, the room won't actually be where we're currently in,
		// unless we've told it we've changed room. Check this, and load the new room.
		if ( this.IsComplete() && GameState.GetInstance().currentRoom != null ) {
			string toLoad = GameState.GetInstance().currentRoom;
			
			RequestNewRoomAsync( toLoad, null, "OnGameStateUpdated" );
		}
	}
	
	#endregion
	
	#region Character handling
	/// removes any characters from a given slot
	private void RemoveCharacterFromSlot( GameObject slot )
	{
		// Iterates backwards because DestroyImmediate removes the child at once, which would shift
		// the indices of a forward loop.
		for (int i=slot.transform.childCount-1;i>=0;i--) {
			Transform child = slot.transform.GetChild(i);
			DestroyImmediate(child.gameObject);		
		}
	}
	
	#endregion
	
	#region Queries
	
	public bool IsActivityInCurrentRoom( string activityID )
	{
		bool result = false;
		RoomDef definition = rooms.GetDefinition( currentRoom );
		
		if ( definition != null && definition.activities != null ) {
			result = definition.activities.ContainsKey(activityID);
		}
		
		return result;
	}
	
	#endregion
	
	#region Quests
	
	// internal handling of quest state changes
	private void OnQuestStatusChanged( string questID, string newStatus, int curStep )
	{
		if(!DialogueManager.GetInstance().AreAnyBubblesShowing()){
			ShowActivityButtons();
		}
		
		if ( IsMap() ) {
			SetObjectiveMarkers();
		}
		
		// When a quest is completed, save the unlocked rooms immediately
		if(newStatus == "complete"){
			SaveUnlockedRooms(questID);
		}
	}
	
	private void OnActivityComplete( string activityID )
	{
		_activityCompletedInRoom = true;
	}
	#endregion
	
	/// HACKHACKHACK: This shouldn't live here at all, but we need it placed somewhere quick for now
	public int GetSortingOrderForDepth( float depth, float maxDepth )
	{
		float scale = 10f;
		// The sort order is ten steps per unit of depth, spaced 110 apart. For example, maxDepth 4
		// and depth 1 gives (int)(3 × 10) × 110 = 3300. The cast happens before the multiply, so
		// depth 3.95 gives (int)0.5 = 0.
		return (int)( ( maxDepth - depth ) * scale ) * 110;
	}
	
	// returns position on map itself
	private Vector3 GetPositionOnMap( string roomId, RoomDef map ) {
		for (int i=0;i<map.locations.Length;++i) {
			var location = map.locations[i];
			
			if ( location.room == roomId ) {
				return location.pos;
			}
		}
		
		return Vector3.zero;
	}
	
	public string LocateClothingItem( string clothingID ) {
		return rooms.LocateClothingItem( clothingID );
	}
	
	//Saves the unlocked rooms so that they can never be locked again.
	private void SaveUnlockedRooms(string questId){
		
		//Find which rooms are unlocked by the quest.
		//These are any rooms which have their questLock set to the quest id of the completed quest
		foreach(KeyValuePair<string, RoomDef> room in rooms){
			// Every room whose questLock equals the finished quest is recorded, and rooms with
			// other locks are untouched.
			if(room.Value.questLock == questId){
				Debug.Log("Saving " + room.Key + " as unlocked");
				GameState.GetInstance().SetRoomUnlocked(room.Key);
			}
		}
	}
	
	#region Internal Types
	
	private class PropPair {
		public UnityEngine.Object  asset;
		public RoomDef.PropDef definition;
	}
	
	private class LocationPair {
		public Sprite sprite;
		public RoomDef.LocationDef definition;
	}
	
	#endregion
}
