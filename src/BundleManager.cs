using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Asset bundle manager. Should be enabled on a object with this class or a derivative.
/// </summary>
public class BundleManager : BaseManager 
{
	// Delegates
	public delegate void RequestSuccess(int id, string bundle, string file, UnityEngine.Object asset);
	public delegate void RequestFailure(int id, string bundle, string file, string error);

	// Keys
	private const string CompleteSetKey = "CompleteSet";
	
	// List of bundle we are using
	private Dictionary<string, BundleInfo> Bundles;

	// Unique tracking ID of the async requests
	private static int _requestId;

	/// <summary>
	/// Protected Constructor to enforce singleton.
	/// </summary>
	protected BundleManager() { }

	/// <summary>
	/// Gets the singleton instance for this manager
	/// </summary>
	public static BundleManager GetInstance() 
	{
			return _instance;	
	}

	// singleton implementation
	private static BundleManager _instance = null;
	
	/// <summary>
	/// Monobehaviour awake implementation, registers the singleton instance.
	/// </summary>
	protected void Awake() 
	{
		
		// A second instance destroys its own object and leaves the singleton reference as it is.
		if (_instance != null && _instance != this) 
		{
			Destroy(this.gameObject);
			return;
		}
		_instance = this;
	}

	/// <summary>
	/// Monobehaviour start implementation, makes the scene ready.
	/// </summary>
	private void Start() 
	{
		Bundles = new Dictionary<string, BundleInfo>();
		
		// Initialization runs through all three stages at once; bundle entries are added later by
		// the download manager.
		BeginInitialization();
		ReadyToComplete();
		CompleteInitialization();
	}
	
	/// <summary>
	/// Return the key for the provided filename. Should be bundle name
	/// </summary>
	/// <param name="filename">ie town_437dg84j35sg3d8f4jo3jgf</param>
	/// <returns>A key similar to town</returns>
	public static string GetBundleKey(string filename) 
	{
		string baseName = filename;
		// The extension is removed first so the hash length test sees only the part between the
		// last underscore and the dot.
		if (filename.LastIndexOf('.') != -1) 
		{
			baseName = filename.Remove(filename.LastIndexOf('.'));
		}
		
		if (baseName.LastIndexOf('_') != -1) 
		{			
			string fileMD5 = baseName.Substring(baseName.LastIndexOf('_') + 1);
			// Only a suffix of exactly 32 characters counts as a hash, so
			// "town_437dg84j35sg3d8f4jo3jgf.unity3d" keeps its suffix and yields
			// "town_437dg84j35sg3d8f4jo3jgf", while a 32-character suffix is stripped to give
			// "town".
			if (fileMD5.Length == 32) return baseName.Remove(baseName.LastIndexOf('_'));
			else return baseName;
		}
		else 
		{
			return baseName; 
		}
	}
	
	/// <summary>
	/// Internal method to add bundle infos to our list of bundle info.
	/// </summary>
	/// <param name="filename">File of the bundle ie scripts_78fdg7df3sgj38hjdsfgj8</param>
	private void AddBundleInfo(string filename) 
	{
		BundleInfo info = new BundleInfo(filename);
		string key = GetBundleKey(filename);
		DebugLog("Add remote Bundle with name " + filename + " and " + key);
		// Dictionary.Add throws on a duplicate key, so two files whose names reduce to the same
		// key must come through UpdateBundleInfo, which overwrites instead of adding.
		Bundles.Add(key, info);
	}
	
	/// <summary>
	/// Update the information of a bundle
	/// </summary>
	/// <param name="filename">File name of a cached bundle (ie scripts_78fdg7df3sgj38hjdsfgj8</param>
	public void UpdateBundleInfo(string filename) 
	{		
		BundleInfo info = new BundleInfo(string.Empty);
		string key = GetBundleKey(filename);
		DebugLog("Key for " + filename + " is " + key);
		// TryGetValue replaces the placeholder info with null when the key is absent; the else
		// branch then creates the entry.
		if (Bundles.TryGetValue(key, out info)) 
		{
			// The same file name means the cached bundle is already current, so the entry is left
			// untouched.
			if (info.Filename == filename) return;
			DebugLog("Overwrite Bundle with name " + filename);
			info.Overwrite(filename);
		}
		else 
		{
			AddBundleInfo(filename);
		}
	}
	
	/// <summary>
	/// Preloads a asset bundle.
	/// </summary>
	/// <param name="bundle">Asset bundle name</param>
	public void OpenAsync(string bundle) 
	{ }
    
	/// <summary>
	/// Ignore sucess in case of a null instance.
	/// </summary>
	/// <param name="id">The ID of the query.</param>
	/// <param name="bundle">The name of the asset bundle.</param>
	/// <param name="file">The name of the file within that asset bundle.</param>
	/// <param name="asset">The asset instance loaded.</param>
	private void IgnoreSuccess(int id, string bundle, string file, UnityEngine.Object asset)
	{ }
	
	/// <summary>
	/// Ignore failures in case of a null instance.
	/// </summary>
	/// <param name="id">The ID of the query.</param>
	/// <param name="bundle">The name of the asset bundle.</param>
	/// <param name="file">The name of the file within that asset bundle.</param>
	/// <param name="error">The reported error.</param>
	private void IgnoreFailure(int id, string bundle, string file, string error)
	{ }
	
	/// <summary>
	/// Requests an asset async from bundle with the provided name.
	/// </summary>
	/// <param name="path">Full path (bundle/file) requested.</param>
	/// <param name="type">Type of the asset.</param>
	/// <param name="success">The function to call in the case of a success.</param>
	/// <param name="failure">The function to call in the case of a failure.</param>
	/// <param name="scene">Set to true to load a scene</param>
	/// <returns>The ID of the other async query</returns>
	public int RequestAsync(string path, Type type, RequestSuccess success, RequestFailure failure, bool scene = false, bool loadAll = false)
	{
		// As in the bundle and file overload, a null failure callback is replaced with a no-op
		// handler, since this path calls it directly.
		if (failure == null) failure = new RequestFailure(this.IgnoreFailure);

		// Splitting at the last slash means "ui/menus/Logo" gives bundle "ui/menus" and file
		// "Logo".
		if (path.LastIndexOf('/') == -1)
		{
			failure(-1, string.Empty, path, "Unable to extract bundle from path (missing /)");
			return -1;
		}

		string bundle = path.Remove(path.LastIndexOf("/"));
		string file   = path.Substring(path.LastIndexOf("/") + 1);

		if (bundle == null || bundle.Length == 0)
		{
			failure(-1, string.Empty, path, "Unable to extract bundle from path (null of empty)");
			return -1;
		}
		
		if (file == null || file.Length == 0)
		{
			failure(-1, string.Empty, path, "Unable to extract file from path (null of empty)");
			return -1;
		}
		
		return RequestAsync(bundle, file, type, success, failure, scene, loadAll);
	}
		
	/// <summary>
	/// Requests a asset async from bundle with the provided name.
	/// </summary>
	/// <param name="bundle">Asset bundle we should request from (ie scripts).</param>
	/// <param name="file">The file we want asset from.</param>
	/// <param name="type">Type of the asset.</param>
	/// <param name="success">The function to call in the case of a success.</param>
	/// <param name="failure">The function to call in the case of a failure.</param>
	/// <param name="scene">Set to true to load a scene</param>
	/// <returns>The ID of the other async query</returns>
	public int RequestAsync(string bundle, string file, Type type, RequestSuccess success, RequestFailure failure, bool scene = false, bool loadAll = false)
	{
		// Default implementations
		// Null callbacks are replaced with no-op handlers so the coroutine can call them without
		// checks.
		if (success == null) success = new RequestSuccess(this.IgnoreSuccess);
		if (failure == null) failure = new RequestFailure(this.IgnoreFailure);

		// Unique tracking ID
		++_requestId;

		DebugLog("Starting async request " + _requestId);

		// Start co-routine
		StartCoroutine(RequestCoroutine(_requestId, bundle, file, type, success, failure, scene, loadAll));

		return _requestId;
	}
	
	/// <summary>
	/// Co-routine used to complete the async request
	/// </summary>
	/// <param name="requestId">The ID of the query.</param>
	/// <param name="bundle">The name of the asset bundle.</param>
	/// <param name="file">The name of the file within that asset bundle.</param>
	/// <param name="type">Type of the asset.</param>
	/// <param name="scene">Tell us we are loading a scene</param>
	/// <param name="success">The function to call in the case of a success.</param>
	/// <param name="failure">The function to call in the case of a failure.</param>
	/// <returns>Coroutine object</returns>
	private IEnumerator RequestCoroutine(int requestId, string bundle, string file, Type type, RequestSuccess success, RequestFailure failure, bool scene, bool loadAll)
	{
		int safety = 0;
		
		BundleInfo info = GetInfo(bundle); // Our bundle info
		if (info == null) 
		{
			// Every failure path first tries a built-in copy under Resources; the failure callback
			// is called only when none exists.
			if(TryCriticalSection(requestId, bundle, file, type, success, failure, scene, loadAll))
				yield break;
			
			failure(requestId, bundle, file, "Bundle info not found"); // No infos means no bundle, do not initializing
			yield break;
		}
		
		info.IncrementRefCount(); // Increment, we have new access
		
		// Only the first requester downloads; later requesters poll every 0.1 s until the download
		// flag clears, so the flag must be reset on every exit from the download branch.
		if (info.RefCount > 1) // Wait until no longer in download state if ref is more than 1
		{
			while (info.downloading)
			{
				// Polling gives up after 301 checks of 0.1 s, about 30 seconds, and falls back to
				// the built-in copy before reporting a timeout.
				if (CheckAndIncrementLoopSafety(ref safety, bundle, file)) 
				{
					// The reference taken above must be released on every early exit, otherwise
					// the count never reaches zero and the bundle is never unloaded.
					DecrementRefCountAndFinalize(info, loadAll);
					if(TryCriticalSection(requestId, bundle, file, type, success, failure, scene, loadAll))
						yield break;
					
					failure(requestId, bundle, file, "Request timed out"); // stuck
					yield break;
				}
				yield return new WaitForSeconds(0.1f);
			}
		}
		else // First invokation, start downloading the bundle!
		{
			// Local variables
			string url = info.GetFullURL();
			// Set before the first yield so that requests started on the same frame see the
			// download in progress and wait instead of downloading again.
			info.downloading = true;

			// WWW request
            WWW www = new WWW(url);
			
            yield return www;
            if (URLManager.CheckForError(www, url))
            {
                www.Dispose();
                DecrementRefCountAndFinalize(info, loadAll);
                // Cleared after the reference is released so waiting requests stop polling; they
                // then find no bundle and fall back themselves.
                info.downloading = false;
                
                if(TryCriticalSection(requestId, bundle, file, type, success, failure, scene, loadAll))
                    yield break;
                
                failure(requestId, bundle, file, "WWW failed!");
                
                yield break;
            }
            
			// Update bundle infos
			info.bundle = www.assetBundle;
			info.downloading = false;
			
			// Clean up
			www.Dispose();
		}

		DebugLog("id is " + requestId);
		UnityEngine.Object asset = null;
		
		// Only load the bundle in an instancied object
		if (info.bundle != null)
		{
			if (scene == true)
			{
                // The scene is loaded by name alone, which relies on the bundle above having been
                // loaded so its scenes are available.
                UnityEngine.AsyncOperation op = Application.LoadLevelAdditiveAsync(file);

				yield return op;
				if (op == null)
				{
					DecrementRefCountAndFinalize(info, loadAll);
					if(TryCriticalSection(requestId, bundle, file, type, success, failure, scene, loadAll))
						yield break;
					
					failure(requestId, bundle, file, "Async request for scene failed!");
					yield break;
				}
			}
			else if (loadAll == true)
			{
                AssetBundleRequest req = info.bundle.LoadAllAssetsAsync();

				yield return req;
				if (req == null)
				{
					DecrementRefCountAndFinalize(info, loadAll);
					if(TryCriticalSection(requestId, bundle, file, type, success, failure, scene, loadAll))
						yield break;
					
					failure(requestId, bundle, file, "Async request for all assets failed!");
					yield break;
				}
			}
			else
			{
                AssetBundleRequest req = info.bundle.LoadAssetAsync(file, type);

				yield return req;
				if (req == null)
				{
					DecrementRefCountAndFinalize(info, loadAll);
					if(TryCriticalSection(requestId, bundle, file, type, success, failure, scene, loadAll))
						yield break;
					
					failure(requestId, bundle, file, "Async request for asset failed!");
					yield break;
				}
				
				// A completed request can still hold no asset when the name or type does not match
				// anything in the bundle.
				if (req.asset == null)
				{
					DecrementRefCountAndFinalize(info, loadAll);
					if(TryCriticalSection(requestId, bundle, file, type, success, failure, scene, loadAll))
						yield break;
					
					failure(requestId, bundle, file, "Asset not found in bundle!");
					yield break;
				}
				
				asset = req.asset;
			}
		}
		else // Unable to load bundle
		{
			DecrementRefCountAndFinalize(info, loadAll);
			if(TryCriticalSection(requestId, bundle, file, type, success, failure, scene, loadAll))
				yield break;
			
			failure(requestId, bundle, file, "No asset bundle found at URL");
			yield break;
		}
		
		// The reference is released before the success callback, so with a count of zero the
		// bundle is unloaded with Unload(false), which keeps the assets already loaded.
		DecrementRefCountAndFinalize(info, loadAll);

		// Complete
		success(requestId, bundle, file, asset);
		
		DebugLog("Finished async request " + requestId);

		// Done. Unload request instance
		yield break;
	}

	/// <summary>
	/// This will attempt to perform critical section on the provided asset.
	/// </summary>
	/// <param name="requestId">The ID of the query.</param>
	/// <param name="bundle">The name of the asset bundle.</param>
	/// <param name="file">The name of the file within that asset bundle.</param>
	/// <param name="type">Type of the asset.</param>
	/// <param name="scene">Is the asset to load a scene or no</param>
	/// <param name="success">The function to call in the case of a success.</param>
	/// <param name="failure">The function to call in the case of a failure.</param>
	/// <returns>True is the critical section was sucessfull, false if not</returns>
	private bool TryCriticalSection(int requestId, string bundle, string file, Type type, RequestSuccess success, RequestFailure failure, bool scene, bool loadAll)	
	{
		// Load-all requests have no built-in fallback and always report failure.
		if (loadAll == true)
		{
			Debug.LogError("TryCriticalSection: we cannot load the critical section of a loadAll request " + bundle + " " + file);
			return false;
		}
		
		if (scene == true)
		{
			Application.LoadLevelAdditive(file);
			// The additive load completes later, so the scene fallback counts as found when the
			// scene can be loaded.
			if (Application.CanStreamedLevelBeLoaded(file))
			{
                DebugLog("TryCriticalSection: found critical version for " + file);
				success(requestId, bundle, file, null);
				return true;
			}
			Debug.LogError("TryCriticalSection: unable to find critical version for " + file);
			return false;
		}
		
		// Local varaibles
		string path1 = "Critical/" + bundle + "/" + file;
		string path2 = "Critical/" + bundle + "/" + Device.Resolution + "/" + file;
		
		string path = path1;
		UnityEngine.Object asset = Resources.Load(path, type);
		if (asset == null)
		{
			path = path2;
			asset = Resources.Load(path, type);	
		}
		
		// Good news, we found something hopefully
		if (asset != null)
		{
			DebugLog("TryCriticalSection: found critical version for " + path);
			success(requestId, bundle, file, asset);
			return true;
		}
		
		Debug.LogError("TryCriticalSection: unable to find critical version for " + path);
		return false;
	}
	
	/// <summary>
	/// Performs a decremental ref count and will unload the asset bundle if it reaches zero
	/// </summary>
	/// <param name="info">instance of AssetBundle we are decrementing and unloading</param>
	private void DecrementRefCountAndFinalize(BundleInfo info, bool loadAll)
	{
		info.DecrementRefCount();
		// Unload(false) keeps the assets already loaded, load-all requests' included, so a later
		// request can load the bundle again.
		if (info.RefCount == 0 && info.bundle != null)
		{
			info.bundle.Unload(false);
		}
	}
	
	public void UnloadAssetBundle(BundleInfo info)
	{
		if (info.bundle != null)
		{
			info.bundle.Unload(false);
		}
	}
	
	/// <summary>
	/// Gets the asset bundle info previously instancied by Update function.
	/// </summary>
	/// <returns>The info or null if not found.</returns>
	/// <param name="key">Key.</param>
	public BundleInfo GetInfo(string key) 
	{
		BundleInfo info = null;

			if (Bundles.TryGetValue(key, out info)) return info;
			
			DebugLog("Unable to find bundle for key " + key);

		return null;
	}
	
	/// <summary>
	/// Logs warnings while the bundle is taking time to load and reports a timeout
	/// </summary>
	private bool CheckAndIncrementLoopSafety(ref int count, string bundle, string file)
	{
		// Warnings are logged at the 10th, 50th, 100th and 300th checks; true is returned once the
		// count passes 300.
		if (count == 10)
			Debug.Log("Warning(1): delay encountered loading " + bundle + "/" + file);
		else if(count == 50)
			Debug.LogWarning("Warning(2): major delay encountered loading " + bundle + "/" + file);
		else if(count == 100)
			Debug.LogError("Warning(3): critical delay encountered loading " + bundle + "/" + file);	
		else if(count == 300)
			Debug.Log("Warning(4): timeout loading " + bundle + "/" + file);
		count++;
		return count > 300;	
	}
	
	/// <summary>
	/// Debug log implementation
	/// </summary>
	/// <param name="message">Message.</param>
	private void DebugLog(string message)
	{
	}
	
	
	// KEY MANAGEMENT
	
	/// <summary>
	/// Is this a completely downloaded set of asset bundles
	/// </summary>
	/// <returns>True is the game is complete, false if not</returns>
	public static bool IsCompleteSet()
	{
		// The flag is stored as 1 or absent; any other stored value reads as not complete.
		return PlayerPrefs.GetInt(CompleteSetKey, 0) == 1;
	}
	
	/// <summary>
	/// Mark the downloaded asset bundles as a complete set
	/// </summary>
	public static void SetCompleteSet()
	{
		PlayerPrefs.SetInt(CompleteSetKey, 1);
	}
}
