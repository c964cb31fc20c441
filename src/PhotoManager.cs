using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Singleton that loads a photo scene asynchronously and swaps it in all at once. Wallpaper, props,
/// companion characters and the main character's clothing are staged in the _next* fields, and
/// FinalizePhoto applies them only when requestsInProgress reaches zero.
/// </summary>
public class PhotoManager : BaseManager {
	private static PhotoManager _instance = null;

	protected PhotoManager() {
	}

	public static PhotoManager GetInstance() {
		return _instance;
	}

	protected void Awake() {
		if (_instance != null && _instance != this) {
			Destroy(gameObject);
			return;
		}
		_instance = this;
	}

	public MeshRenderer Wallpaper;                  // reference to the wallpaper so we can change the photo textures
	public GameObject CharacterSocket1;             // reference to where we want to drop in the backup characters
	public GameObject CharacterSocket2;			    // reference to where we want to drop in the backup characters
	public GameObject PropsContainer;               // reference to where we want to drop props
	public ClothingAssistant Kitty;                 // reference to the default character of the app

	private Photos photos;							// our loaded photo definitions for this game

	private string currentPhoto;					// used to track what our current photo is (as we transition, we can't rely on nextPhoto, which may have been fired off already, so this will only change on FinalizePhoto)
	private string nextPhoto;                       // which photo we're currently trying to load up

	private bool requestFailed = false;				// flag to tell us that something went wrong during our most recent request.

	public Vector3 KittyDefaultPos {
		get{ return new Vector3( -1.4f, -2.5f, 0.0f); }
	}
	public Vector3 Character1DefaultPos {
		get{ return new Vector3( 1.3f, -2.5f, 0.0f); }
	}
	public Vector3 Character2DefaultPos {
		get{ return new Vector3( 0.37f, -2.5f, 0.0f); }
	}

#region initialization and deinitialization
	// BEGIN INIT DEFINITION

	public override void BeginInitialization() {
		base.BeginInitialization();

		// load up our room definitions, props, and any other serialized things from our resource system
		BundleManager.GetInstance().RequestAsync("economy", "Photos", typeof( TextAsset), DefinitionSuccess, DefinitionFailure);
	}



	public override void CompleteInitialization(){
		// we need the save state to exist before we finish our init
		ValidateDependency( GameState.GetInstance() );
		ValidateDependency( BundleManager.GetInstance() );
		ValidateDependency( ClothingManager.GetInstance() );


		// call this at the end. Your initialization is done!
		base.CompleteInitialization();
	}


	// END INIT DEFINITION

	// handy vars
	private int requestsInProgress = 0;
	// Use this for initialization
	void Start() {
		currentPhoto = string.Empty;
		nextPhoto = null;
		photos = null;

		requestsInProgress = 0;
		_props = new List<GameObject>();
		_propRequests = new List<PropPair>();

		GameState.gameStateUpdatedEvent += OnGameStateUpdated;
	}


	void OnDestroy() {
		GameState.gameStateUpdatedEvent -= OnGameStateUpdated;
	}

	private void DefinitionSuccess(int id, string bundle, string file, Object asset) {
		TextAsset ta = (TextAsset)asset;
		photos = new Photos(ta.text);

		RefreshProgress();

		ReadyToComplete();
	}

	private void DefinitionFailure(int id, string bundle, string file, string error) {
		Debug.LogError("PhotoManager: CRITICAL: unable to load definitions with error " + error);
		ReadyToComplete();
	}
#endregion initialization and deinitialization

#region photo loading

	public delegate void RequestCallback( string photo, bool success );
	/// <summary>
	/// Only one request may run at a time; a second call while requestsInProgress is above zero is
	/// logged and dropped, and its callback is never invoked. The photo needs both a definition and
	/// saved progress, otherwise nothing is loaded.
	/// </summary>
	public void RequestNewPhotoAsync( string photo, RequestCallback callback ) {
		if( requestsInProgress > 0 ) {
			Debug.LogError("Cannot request a photo when a photo request is already in progress!");
			return;
		}

		// cache this!
		requestCallback = callback;

		// kick off our various asset requests for this photo!
		requestFailed = false;
		nextPhoto = photo;



		// look up our definition for that photo (we need our layout, our columns, our backup column details, etc!)
		PhotoDefinition def = photos.GetDefinition( photo );
		PhotoManager.PhotoProgress progress = GetProgress( photo );
		bool valid = (def != null && progress != null);
		if( valid ) {
			// before we do anything, clean up our existing props
			for( int i = 0; i < _props.Count; i++ ) {
				ObjectPool.GetInstance().PoolObject( _props[i] );
			}
			_props.Clear();

			// clean up cache vars in case we left a request on the table (unlikely)
			ClearCache();
			// Fallback texture that stays in place only if the wallpaper request never reports
			// success.
			_nextWallpaper = Resources.Load<Texture2D>("missing");


			// kick off our wallpaper
			requestsInProgress++;
			requestsInProgress++;
			BundleManager.GetInstance().RequestAsync(def.wallpaper, typeof(Texture2D), WallpaperSuccess, PhotoAssetFailure);

			// load up our props
			if( def.props != null ) {
				for( int i = 0; i < def.props.Length; i++ ) {
					// Each prop gets its own pending entry so PropSuccess and PropFailure can
					// match results back by asset key.
					PropPair pair = new PropPair();
					pair.definition = def.props[i];
					pair.asset = null;

					_propRequests.Add(pair);
					requestsInProgress++;

					BundleManager.GetInstance().RequestAsync(def.props[i].asset, typeof(Sprite), PropSuccess, PropFailure);
				}
			}

			// now, load up our characters! Use the character profile from the definition; look up the character prefabs from the photo manager (if we cannot find it, use the normal definition position, or deactivate it if backup)
			if( def.characters != null ) {
				// reset our cache
				_nextCharacterPose1 = null;
				_nextCharacterPose2 = null;

				// The order of the character keys decides slot use: the first key goes to
				// CharacterSocket1 with poseCharacterA, the second to CharacterSocket2 with
				// poseCharacterB. Any further keys are ignored.
				string[] keys = def.characters.Keys.ToArray();
				if( keys.Length > 0 ) {
					// attempt to load up the corresponding slot for the characters
					requestsInProgress++;

					// The bundle path is the lowercased key, then "/", then the key itself.
					BundleManager.GetInstance().RequestAsync( keys[0].ToLower()+"/"+keys[0], typeof( GameObject ), CharacterSlot1Success, PhotoAssetFailure );
					_nextCharacterPose1 = progress.poseCharacterA;

					// check to see if this definition has a special position for this character. Set it here!
					if( SetPosition(def, CharacterSocket1, keys[0]) == false ) {
						CharacterSocket1.transform.localPosition = Character1DefaultPos;
					}
				}

				if( keys.Length > 1 ) {
					// attempt to load up the corresponding slot for the characters
					requestsInProgress++;

					BundleManager.GetInstance().RequestAsync( keys[1].ToLower()+"/"+keys[1], typeof( GameObject ), CharacterSlot2Success, PhotoAssetFailure );
					_nextCharacterPose2 = progress.poseCharacterB;

					// check to see if this definition has a special position for this character. Set it here!
					if( SetPosition(def, CharacterSocket2, keys[1]) == false ) {
						CharacterSocket2.transform.localPosition = Character2DefaultPos;
					}
				}
			}

			// set up our position for kitty!
			if( SetPosition(def, Kitty.gameObject, "HelloKitty") == false ) {
				Kitty.gameObject.transform.localPosition = KittyDefaultPos;
			}


			// set up our clothing for Hello Kitty
			Kitty.ClearAllSockets();
			// Default pose used when the saved progress has no player pose.
			_kittyPose = "Pose01";
			if( progress.posePlayer != null ) {
				_kittyPose = progress.posePlayer;
			}
			if( progress.activeClothing.Count > 0 ) {
				string[] outfits = progress.activeClothing.Values.ToArray();
				for( int i = 0; i < outfits.Length; i++ ) {
					// Saved items the ClothingManager no longer knows are skipped, not equipped.
					if( ClothingManager.GetInstance().ContainsItem( outfits[i] ) ) {
						Kitty.Equip( outfits[i] );
					}
				}
			}

			// Counted for every photo, with or without saved clothing; FinalizeKitty releases it.
			requestsInProgress++;
			Kitty.RequestClothingSetAsync( FinalizeKitty );




			// attempt to finalize the request in case we have nothing to load up
			requestsInProgress--;
			if( requestsInProgress == 0 ) {
				requestsInProgress++;
				FinalizeRequest(true);	// success!
			}
		}
		else if( def == null ) {
			Debug.LogError("TODO: handle the case where we cannot find a photo in the definition!");
		}
		else {
			Debug.LogError("TODO: handle the case where we cannot find a photo in the save state!");
		}
	}
	/// <summary>
	/// Returns false when the definition has no position for this character, so the caller can
	/// apply its default.
	/// </summary>
	private bool SetPosition( PhotoDefinition def, GameObject obj, string character ) {
		bool result = false;

		if( def.positions != null && def.positions.ContainsKey( character ) ) {
			obj.transform.localPosition = def.positions[ character ];
			result = true;
		}

		return result;
	}
	/// <summary>
	/// Without a per-character scale in the definition, the object is reset to unit scale.
	/// Otherwise a pooled or reused object could keep a scale from an earlier photo.
	/// </summary>
	private void SetScale(PhotoDefinition def, GameObject obj, string character) {
		bool result = false;
		
		if( def.scales != null && def.scales.ContainsKey( character ) ) {
			obj.transform.localScale = def.scales[ character ];
			result = true;
		}

		if( result == false ) {
			obj.transform.localScale = Vector3.one;
		}
	}

	private void WallpaperSuccess(int id, string bundle, string file, Object asset) {
		_nextWallpaper = (Texture2D)asset;
		FinalizeRequest(true);
	}

	/// <summary>
	/// Every counted request must call this exactly once. A single failure marks the whole request
	/// failed, but the photo is still finalized once the count hits zero.
	/// </summary>
	void FinalizeRequest( bool success ) {
		if( !success ) {
			requestFailed = true;
		}


		requestsInProgress--;
		if( requestsInProgress == 0 ) {

			FinalizePhoto();


			// kick off the callback
			requestCallback( currentPhoto, !requestFailed );
			requestCallback = null;
		}
	}

	/// <summary>
	/// Called back when the clothing set is ready. The pose is applied before the request is
	/// released.
	/// </summary>
	void FinalizeKitty( bool success, bool updatedSet ) {
		Animator anim = Kitty.GetComponent<Animator>();
		anim.Play( _kittyPose );
		
		FinalizeRequest(success);

		// Scale comes from the definition of nextPhoto, the photo being loaded.
		SetScale( GetPhotoDefinition(nextPhoto), Kitty.gameObject, "HelloKitty" );
	}
	void FinalizeWallpaper() {
		Wallpaper.material.mainTexture = _nextWallpaper;

		// The wallpaper is tiled relative to a 256-pixel-wide texture: 5 × 256 / width. For
		// example, width 512 gives 2.5 and width 128 gives 10.
		float scale = 10.0f / 2.0f;
		scale *= ( 256.0f / Wallpaper.material.mainTexture.width );
		Wallpaper.material.SetFloat( "_Scale", scale );
	}

	// attempt to set up our two character slots
	private Texture2D _nextWallpaper;

	private string _nextCharacter1;
	private string _nextCharacter2;
	private string _kittyPose;
	private string _nextCharacterPose1;
	private string _nextCharacterPose2;
	private GameObject _nextCharacterPrefab1;
	private GameObject _nextCharacterPrefab2;
	/// <summary>
	/// Records the prefab only. Instantiation waits until FinalizeCharacters so the old characters
	/// stay visible during loading.
	/// </summary>
	private void CharacterSlot1Success(int id, string bundle, string file, Object asset) {
		_nextCharacter1 = file;
		_nextCharacterPrefab1 = (GameObject)asset;

		FinalizeRequest(true);
	}
	private void CharacterSlot2Success(int id, string bundle, string file, Object asset) {
		_nextCharacter2 = file;
		_nextCharacterPrefab2 = (GameObject)asset;

		FinalizeRequest(true);
	}

	/// <summary>
	/// Old characters are removed before the new ones are added. A slot with no loaded prefab
	/// simply stays empty.
	/// </summary>
	void FinalizeCharacters() {
		// remove previous characters, if they exist
		RemoveCharacterFromSlot( CharacterSocket1 );
		RemoveCharacterFromSlot( CharacterSocket2 );

		SetCharacterInSlot( _nextCharacter1, _nextCharacterPrefab1, CharacterSocket1, _nextCharacterPose1 );
		SetCharacterInSlot( _nextCharacter2, _nextCharacterPrefab2, CharacterSocket2, _nextCharacterPose2 );
	}

	void SetCharacterInSlot( string character, GameObject prefab, GameObject target, string pose ) {
		if( prefab != null ) {
			// instantiate and set up the character slot!
			GameObject instance = GameObject.Instantiate( prefab );
			instance.transform.parent = target.transform;
			instance.transform.localPosition = Vector3.zero;

			// OVERRIDE ANY SPRITE RENDERERS TO USE THE SPRITE LAYER OF THE TARGET CHARACTER SOCKET
			SpriteRenderer[] sprites = instance.GetComponentsInChildren<SpriteRenderer>(true);
			for( int i = 0; i < sprites.Length; i++ ) {
				// Each sprite takes its sorting layer from the socket's tag, so the socket's tag
				// must name an existing sorting layer.
				sprites[i].sortingLayerName = target.tag;
			}


			
			// play the animation, if we have one, or stop playback if not
			if( pose != null ) {
				Animator characterAnim = instance.GetComponent<Animator>();
				characterAnim.Play( pose );
			}
			else {
				Animator characterAnim = instance.GetComponent<Animator>();
				characterAnim.StartPlayback();
				characterAnim.speed = 0.0f;
			}

			// now, check our scale values for any specific changes
			SetScale( GetPhotoDefinition(nextPhoto), instance, character );
		}
	}

	private void PhotoAssetFailure(int id, string bundle, string file, string error) {
		Debug.LogWarning("Failed to load photo asset " + bundle + "/" + file + " with error " + error);
		FinalizeRequest(false);
	}

	class PropPair {
		public RoomDef.PropDef definition;
		public Object asset;
	}
	/// <summary>
	/// Matches by the bundle/file key against the prop's asset path. The first entry still waiting
	/// takes the asset, so duplicate props using the same asset are each filled once.
	/// </summary>
	private void PropSuccess(int id, string bundle, string file, Object asset) {
		string key = bundle + "/" + file;
		for( int i = 0; i < _propRequests.Count; i++ ) {
			if( _propRequests[i].definition.asset == key && _propRequests[i].asset == null ) {
				_propRequests[i].asset = asset;
				FinalizeRequest(true);
				break;
			}
		}
	}
	/// <summary>
	/// Props come from the object pool and are tracked in _props, so the next request or ClearPhoto
	/// can return them to the pool.
	/// </summary>
	private void FinalizeProps() {
		for( int i = 0; i < _propRequests.Count; i++ ) {
			GameObject tempProp = ObjectPool.GetInstance().GetObjectForType( "Prop", false );
			Prop prop = tempProp.GetComponent<Prop>();

			SpriteRenderer renderer = prop.oSpriteRenderer;
			_propColor = Utils.DecodeColor( _propRequests[i].definition.color );

			renderer.sprite = (Sprite)_propRequests[i].asset;
			renderer.color = _propColor;
			renderer.sortingOrder = _propRequests[i].definition.depth;
			tempProp.transform.parent = PropsContainer.transform;
			tempProp.transform.localPosition = _propRequests[i].definition.pos;
			tempProp.transform.localRotation = Quaternion.Euler( _propRequests[i].definition.rot );
			tempProp.transform.localScale = _propRequests[i].definition.scale;

			_props.Add( tempProp );
		}
		_propRequests.Clear();
	}
	/// <summary>
	/// A failed prop is dropped from the pending list, so FinalizeProps never spawns it.
	/// </summary>
	private void PropFailure(int id, string bundle, string file, string error) {
		string key = bundle + "/" + file;
		for( int i = 0; i < _propRequests.Count; i++ ) {
			if( _propRequests[i].definition.asset == key && _propRequests[i].asset == null ) {
				_propRequests.RemoveAt(i);
				FinalizeRequest(false);
				break;
			}
		}
	}

	/// <summary>
	/// The order matters: currentPhoto is set first, and ClearCache runs only after every Finalize
	/// step has used the cached values.
	/// </summary>
	void FinalizePhoto() {
		// STEP 1: SET OUR PHOTO PATH (this is so users do not click propositions while we're transitioning)
		currentPhoto = nextPhoto;

		// STEP 2: INSTANTIATE THE WALLPAPER
		FinalizeWallpaper();

		// STEP 3: SPAWN PROPS
		FinalizeProps();

		// STEP 4: ADD IN CHARACTERS
		FinalizeCharacters();

		// STEP 5: RESET OUR CACHE
		ClearCache();
		
		
		// STEP 6: INVOKE OUR CALLBACK
		if( photoChangedEvent != null ) {
			photoChangedEvent( currentPhoto );
		}
	}
	void ClearCache() {
		// DELETE OUR CACHE
		_nextWallpaper = null;
		_nextCharacter1 = null;
		_nextCharacter2 = null;
		_nextCharacterPrefab1 = null;
		_nextCharacterPrefab2 = null;
		_propRequests.Clear();
	}

	// This gets the current definition for the photograph.
	public PhotoDefinition GetPhotoDefinition( string identifier ) {
		// look up our photos by our normal non-dress up identifiers
		return photos.GetDefinition( identifier );
	}

	public delegate void PhotoChangedDelegate(string newPhoto);
	public static PhotoChangedDelegate photoChangedEvent;

	private RequestCallback requestCallback;

	private void RemoveCharacterFromSlot( GameObject slot ) {
		// Iterates backwards because DestroyImmediate removes the child at once, which would shift
		// the indices of a forward loop.
		for( int i = slot.transform.childCount - 1; i >= 0; i-- ) {
			Transform child = slot.transform.GetChild(i);
			GameObject.DestroyImmediate(child.gameObject);
		}
	}
#endregion photo loading

	public int GetNumberOfPhotos() {
		return photos.GetNumberOfPhotos();
	}

	/// <summary>
	/// Counts the saved progress entries whose viewed flag is false, which are the photos already
	/// taken but not yet looked at.
	/// </summary>
	public int GetNumberOfUnviewedPhotos() {
		int unviewed = 0;
		string[] keys = _currentPhotos.Keys.ToArray();
		for( int i = 0; i < keys.Length; i++ ) {
			if( !_currentPhotos[keys[i]].viewed ) {
				unviewed++;
			}
		}
		return unviewed;
	}
	public int GetNumberOfPhotosAwarded() {
		int awarded = 0;
		if( _currentPhotos != null ) {
			awarded = _currentPhotos.Keys.Count;
		}
		return awarded;
	}
	public Dictionary<string, PhotoDefinition>.Enumerator GetEnumerator() {
		return photos.GetEnumerator();
	}

#region cleanup
	private List<GameObject> _props;
	private List<PropPair> _propRequests;		// cache of prop asset requests

	private static Color _propColor = Color.white;
	public void ClearPhoto() {
		for( int i = 0; i < _props.Count; i++ ) {
			ObjectPool.GetInstance().PoolObject( _props[i] );
		}
		_props.Clear();

		RemoveCharacterFromSlot ( CharacterSocket1 );
		RemoveCharacterFromSlot ( CharacterSocket2 );
	}
#endregion cleanup

	public class PhotoProgress {
		public Dictionary<string, string> activeClothing;
		public System.DateTime date;
		public string posePlayer;
		public string poseCharacterA;
		public string poseCharacterB;
		public bool viewed;
	}

	private Dictionary<string, PhotoProgress> _currentPhotos;	// photo progress taken from the game state

	/// <summary>
	/// Changes to the game state are ignored until initialization is complete.
	/// </summary>
	public void OnGameStateUpdated() {
		if( IsComplete() ) {
			RefreshProgress();
		}
	}
	/*******
	* GameState synchronization and logic area!
	*******/
	private void RefreshProgress() {
		// Holds the game state's dictionary itself, so additions made here go into the same
		// object.
		_currentPhotos = GameState.GetInstance().photoProgress;
	}

	// this gets called after a photo opportunity resolves; it caches the details of the game state, including
	// the clothing Kitty was wearing, the date of the photo, the poses all the characters were in, etc.
	public void SavePhotograph( string photoId ) {
		PhotoDefinition photoData = photos.GetDefinition( photoId );
		PhotoManager.PhotoProgress progress = new PhotoManager.PhotoProgress();

		// Copied, so later outfit changes do not alter the saved photo.
		progress.activeClothing = new Dictionary<string, string>(GameState.GetInstance().ActiveClothing());
		progress.date = System.DateTime.Now;
		progress.posePlayer = photos.GetRandomPoseFor( "HelloKitty" );

		if( photoData.characters != null ) {
			string[] keys = photoData.characters.Keys.ToArray();
			if( keys.Length > 0 ) {
				progress.poseCharacterA = photos.GetRandomPoseFor( keys[0] );
			}
			if( keys.Length > 1 ) {
				progress.poseCharacterB = photos.GetRandomPoseFor( keys[1] );
			}
		}


		if( !_currentPhotos.ContainsKey( photoId ) ) {
			// slap in our progress
			_currentPhotos.Add( photoId, progress );
		}
		else {
			_currentPhotos[ photoId ] = progress;
		}

		// Set and save outfit ID to GameState
		GameState.GetInstance().photoProgress = _currentPhotos;

		// Propogate photo info to HUD
		UIController.GetInstance().GetHUD().SetPhotoInfo();
	}

	/// <summary>
	/// Returns null when the photo has not been taken yet; RequestNewPhotoAsync will not load it in
	/// that case.
	/// </summary>
	public PhotoProgress GetProgress( string photoId ) {
		if( _currentPhotos.ContainsKey( photoId ) ) {
			return _currentPhotos[ photoId ];
		}
		return null;
	}
}
