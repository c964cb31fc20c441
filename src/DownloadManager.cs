using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Collections.Generic;

public class DownloadManager : MonoBehaviour 
{
	private bool pendingConfirmation = false;
	
	private int numberOfFailedDownloads = 0;
	public int NumberOfFailedDownloads
	{ get { return numberOfFailedDownloads; } }

	private int numberOfPendingDownloads = -1;
	public int NumberOfPendingDownloads
	{ get { return numberOfPendingDownloads; } }
	
	private class refCountReq
	{
		public BestHTTP.HTTPRequest req;
		public int retries;
	}
	
	// FinalizeDownloads
	private List<string> deletes;
	private List<string> downloads;
	private List<string> local;
	private List<string> unmodifiedCached;
	private List<refCountReq> reqs;
	
	// Start time of the downloads
	private DateTime start;
	
	
	/// <summary>
	/// Deterine if a download is required or not
	/// </summary>
	/// <param name="pending"></param>
	/// <param name="cached"></param>
	/// <returns></returns>
	public bool IsDownloadRequired(List<string> pending, List<string> cached)
	{
		int extra = pending.Count;
		foreach(string file in cached)
		{
			// Each cached file already in the pending list reduces the count, so a download is
			// required only when some pending file is not cached.
			if (pending.Contains(file))
				extra--;
		}
		return extra > 0;
	}
	
	/// <summary>
	/// Starts all the downloads async. Results are reported in the monobehaviour functions
	/// </summary>
	/// <param name="pending">List of files we need</param>
	/// <param name="cached">Files already cached</param>
	public void StartAllDownloadsAsync(List<string> pending, List<string> cached)
	{
		StartCoroutine(DownloadCoroutine(pending, cached));
	}

	
	/// <summary>
	/// Implementation for async download
	/// </summary>
	/// <param name="pending">Files to download</param>
	/// <param name="cached">Cached files</param>
	/// <returns>Coroutine object</returns>
	private IEnumerator DownloadCoroutine(List<string> pending, List<string> cached)
	{
		pendingConfirmation = false;
		numberOfFailedDownloads = 0;

		// No pending to download, then install all
		if (pending.Count == 0)
		{
			// With nothing pending, cached files are registered without deleting anything or
			// writing the manifest.
			local = new List<string>(cached); // fill local list
			FinalizeDownloads(false); // install
			yield break;
		}

		unmodifiedCached = new List<string>(cached);
		downloads = new List<string>(pending);
		deletes = new List<string>(cached);
		local = new List<string>();
		reqs = new List<refCountReq>(pending.Count);
		start = DateTime.Now;
		
		// Find unmodfied files
		foreach(string file in unmodifiedCached)
		{
			// Files present in both lists are kept as they are: neither downloaded nor deleted.
			if (downloads.Contains(file))
			{
				DebugLog("Do not download (unchanged) " + file);
				deletes.Remove(file);
				downloads.Remove(file);
				local.Add(file);
			}
			else
			{
				DebugLog("Obsolete bundle (will be deleted) " + file);
			}
		}
		
		// Set before any request is sent because completion callbacks decrement this count.
		numberOfPendingDownloads = downloads.Count;
		
		// Prepare to perform downloads
		foreach(string file in downloads)
		{
			DebugLog("Download (new) " + file);
			
			string url = URLManager.GetAssetURLForAWS() + file;
			
			// AWS authentification
			AWSSigner signer = URLManager.GetAWSSigner();
			
			// Create request
			BestHTTP.HTTPRequest req = signer.createHTTPRequest(BestHTTP.HTTPMethods.Get, url, this.OnRequestComplete);
			
			refCountReq rcr = new refCountReq();
			rcr.req = req;
			rcr.retries = 0;
			reqs.Add(rcr);
			// Send request
			req.Send();
		}

        // When every pending file was already cached no callback will ever fire, so finalization
        // must happen here.
        if (numberOfPendingDownloads == 0)
        {
            FinalizeDownloads(true);
        }

        yield break;
	}
	
	/// <summary>
	/// Finish the download successfully and move to the next stage
	/// </summary>
	/// <param name="online">Determine if we are online or not. We are off line when requests fail.</param>
	private void FinalizeDownloads(bool online)
	{
        numberOfPendingDownloads = -1;

		// Prep the app for installation
		if (online == true)
		{
			// Delete old files, new files overwrite
			foreach (string oldFile in deletes)
			{
				DebugLog("Delete (old) " + oldFile);
				string oldPath = URLManager.GetCachePathForSystemIO() + oldFile;
				File.Delete(oldPath);	// Just do it!
            }
			
			// Generate the manifest
			string path = URLManager.GetCachePathForSystemIO() + "_version.txt";
			
			// The old manifest is removed before it is rewritten from the local list.
			DeleteLocalManifest(); // Manifest should not exist, we check for existance in General Download Control
			
			StreamWriter manifest = new StreamWriter(path);
			foreach (string localFile in local)
			{
				// Each file in the manifest is registered with the bundle manager in the same
				// pass, so entries in memory match the manifest.
				BundleManager.GetInstance().UpdateBundleInfo(localFile);
				manifest.WriteLine("name: " + localFile);
			}
			manifest.Close();
			
			if (File.Exists(path) == true)
			{
				DebugLog("Manifest saved: " + path);
			}
			else
			{
				DebugLog("Manifest failed to save: " + path);
			}
			
			// The full set is marked complete and the duration reported only when no download
			// failed; otherwise the player is offered a retry.
			if (numberOfFailedDownloads == 0)
			{
				// Set the complete set
				BundleManager.SetCompleteSet();
				
				// Report the download duration
				TimeSpan duration = DateTime.Now.Subtract(start);
				FlurryListener.onDownloadComplete((int)duration.TotalSeconds);
			}
			else
			{
				// Try again, if we can
				WarnPlayerAboutDownloadFailure();
			}
		
		}
		else
		{
			// File was individually updated from request coroutine return, this is just to update them in memory
			foreach (string file in local)
			{
				BundleManager.GetInstance().UpdateBundleInfo(file);
			}

			// Let the user know about the situation
			if (numberOfFailedDownloads > 0)
			{
				DebugLog("Offline with download failures");
			}
		}
		
		// Move to next stage via localization loading
		if (numberOfFailedDownloads == 0)
		{
			BundleManager.GetInstance().RequestAsync("localization", "Localization", typeof(TextAsset), this.LocalizationSuccess, this.LocalizationFailure, false, false);
		}
	}
	
	
	/// <summary>
	/// Reports that loading the localization from the assetbundle failed
	/// </summary>
	/// <param name="id">Identifier of bundle request</param>
	/// <param name="bundle">Bundle we tried to load to (localization)</param>
	/// <param name="file">File we tried to load to (Localization)</param>
	/// <param name="error">Error message</param>
	private void LocalizationFailure(int id, string bundle, string file, string error)
	{
		Debug.LogError("DownloadManager: CRITICAL: unable to load localization with error " + error);
		FinalizeLocalization(false);
    }
	
	/// <summary>
	/// Determines what happened when loading localization
	/// </summary>
	/// <param name="id">Identifier of bundle request</param>
	/// <param name="bundle">Bundle we tried to load to (localization)</param>
	/// <param name="file">File we tried to load to (Localization)</param>
	/// <param name="asset">The loaded file as a generic UnityEngine.Object</param>
	private void LocalizationSuccess(int id, string bundle, string file, UnityEngine.Object asset)
	{
		// Cast to required object
		TextAsset ta = (TextAsset) asset;
		
		// Lets make sure we load it first
		Localization.LoadCSV(ta.bytes, false);
		
		// Call the other version to finalize download completion
		FinalizeLocalization(true);
	}
	
	
	/// <summary>
	/// Finalizes the localization loading, continues updates stage
	/// </summary>
	/// <param name="success">Success.</param>
	private void FinalizeLocalization(bool success)
	{
		// Continue to start
		UIController.GetInstance().MoveForward(string.Empty);
	}
	
	/// <summary>
	/// Handles the completion of a bundle download: caches the file or retries the request
	/// </summary>
	/// <param name="request"></param>
	/// <param name="response"></param>
	private void OnRequestComplete(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
	{
		string url = request.Uri.OriginalString;
		string file = url.Substring(url.LastIndexOf('/') + 1);		// Extract the actual file name
		
		bool success = false;
        
		// Get the refcount
		refCountReq rcr = null;
        // The request object is matched by reference to find its retry record.
        for (int i = 0; i < reqs.Count; i++)
        {
            if (reqs[i].req == request)
                rcr = reqs[i];
        }
		
		// Check if we saved this one
		if (response != null)
		{
			if (response.IsSuccess == true)
			{
				// Do cache
				string filePath = URLManager.GetCachePathForSystemIO() + file;
				FileStream stream = new FileStream(filePath, FileMode.Create);
				stream.Write(response.Data, 0, response.Data.Length);
				stream.Close();

				// Are we done here?
				if (File.Exists(filePath) == true)
				{
					success = true;
					local.Add(file);
					DebugLog("Cache saved: " + filePath);
				}
				else
				{
					DebugLog("File Failed to cache: " + filePath);
				}
			}
			else
			{
				FlurryListener.onDownloadFailed(file, response.Message);
			}
		}
		else
		{
			Debug.LogWarning("DownloadManager: unable to download: " + url);
			FlurryListener.onDownloadFailed(file, "Response is null");
		}
        
		if (success == false)
		{
			if (rcr != null)
			{
				if (rcr.retries < GameSettings.GetInstance().maxRetries)
				{
					rcr.retries++;
					// The same request is cleared and sent again rather than replaced, so the
					// reference match above still finds it on the next callback.
					rcr.req.Clear(); // Ref count now 1 again
					rcr.req.Send();
					DebugLog("Retry " + file + " (" + rcr.retries + ")");
				}
				else
				{
					// Failed, final
					reqs.Remove(rcr);
					// After the last retry the file counts as failed and leaves the pending count.
					numberOfFailedDownloads++;
					numberOfPendingDownloads--;
					
					// Try to search for the last file and use it instead, else we might break the game's mainflow
					string key = BundleManager.GetBundleKey(file);
					foreach (string localFileName in unmodifiedCached)
					{
						// Cached files whose names start with the bundle key are kept and not
						// deleted, so the game can keep running on an older bundle.
						if (localFileName.StartsWith(key))
						{
							DebugLog("Could not download new " + file + " so keep local old " + localFileName);
							deletes.Remove(localFileName);
							local.Add(localFileName);
						}
					}
					
					// Finalization here relies on the request list being empty; on the success
					// path the pending counter is used instead.
					if (reqs.Count == 0)
					{
                        FinalizeDownloads(true);
					}
					else
					{
						DebugLog("Still " + reqs.Count + " requests pending");
					}	
				}	
			}
			else
			{
				Debug.LogError("CRITICAL ERROR: can't find request in cached list!(should never happen)");
			}
		}
		else
		{	
			// Success, request was from new or missing files only
			reqs.Remove(rcr);
			numberOfPendingDownloads--;
            if (numberOfPendingDownloads == 0)
			{	
				FinalizeDownloads(true);
			}
		}
    }

	/// <summary>
	/// Called when the player confirms the download failure popup, retries the downloads
	/// </summary>
	/// <param name="value"></param>
	private void ErrorConfirmationCallback(bool value)
	{
		// Reset the requests
		reqs.Clear();
		InputManager.DisableInputs();
		UIController.GetInstance().MoveForward("retry");
	}


	/// <summary>
	/// Simple trace
	/// </summary>
	/// <param name="message"></param>
	private static void DebugLog(string message)
	{
	}
    
	/// <summary>
	/// Deletes the local manifest that is unused and unwanted to save space.
	/// </summary>
	public static void DeleteLocalManifest()
	{
		string path = URLManager.GetCachePathForSystemIO() + "_version.txt";

		if (File.Exists(path))
		{
			DebugLog("Delete local manifest " + path);
			File.Delete(path);
		}
	}

	/// <summary>
	/// Lets the player know that some downloads failed and offers a retry
	/// </summary>
	private void WarnPlayerAboutDownloadFailure()
	{
		InputManager.EnableInputs();
		UIController.GetInstance().LoadPopup("STR_BOOT_TITLE_NO_CONNECTION", "STR_BOOT_TEXT_NO_DATA_OFFLINE", null, "STR_BOOT_RETRY", null, GenPop.Type.GREEN, new GenPop.GenPopCallback(this.ErrorConfirmationCallback));
	}
}
