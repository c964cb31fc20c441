using System.IO;

using UnityEngine;
using BestHTTP;

/// <summary>
/// In charge of updating the localization.csv file. Synchronous in context
/// </summary>
public static class LocalizationUpdater
{
	private const string LocalizationFile = "Localization.csv";
	
	
	/// <summary>
	/// This method launch the download of the localization.csv file with an http Requester.
	/// </summary>
	public static void StartDownloadLocalizationAsync()
    {
		// Declare the URL
		string url = URLManager.GetConfigURLForAWS() + LocalizationFile;
		
		// AWS authentification
		AWSSigner signer = URLManager.GetAWSSigner();
		
		// Create request
		BestHTTP.HTTPRequest req = signer.createHTTPRequest(BestHTTP.HTTPMethods.Get, url, OnRequestComplete);
		req.Send();	
	}
	
	/// <summary>
	/// This method is linked to the http Request and is called at the end of the download.
	/// It will decide depending on the success of the download wether to use the downloaded version or to use the cached one.
	/// </summary>
	/// <param name="request">The request for the localisation file.</param>
	/// <param name="response">The response of the request.</param>
	private static void OnRequestComplete(HTTPRequest request, HTTPResponse response)
	{
		bool success = false;
		if (response != null && response.IsSuccess == true)
		{
			// The download is saved to the cache before loading so the next failed run can use it.
			SaveLocalizationFile(response.Data);
			Localization.LoadCSV(response.Data, false);
			UIController.GetInstance().MoveForward(string.Empty);
			success = true;
		}

		// Failure step
		if (success == false)
		{
			// Localization failed to update properly, load the cached version (if it exists)
			string path = URLManager.GetCachePathForSystemIO() + LocalizationFile;
			// If neither a download nor a cached file is available, startup still continues with
			// no new localization loaded.
			if (File.Exists(path) == true)
			{
				byte[] bytes = File.ReadAllBytes(path);
				if (bytes != null)
				{
					Localization.LoadCSV(bytes, false);
				}
			}
            UIController.GetInstance().MoveForward(string.Empty);
		}
	}
	
	/// <summary>
	/// Saves the localization file when the download was successful.
	/// </summary>
	/// <param name="bytes">Bytes containing the file.</param>
	private static void SaveLocalizationFile(byte[] bytes)
	{
		string path = URLManager.GetCachePathForSystemIO() + LocalizationFile;
		
        if (File.Exists(path) == true)
        {
            // Any existing file is deleted first, then replaced with the downloaded bytes.
            File.Delete(path);
        }
        File.WriteAllBytes(path, bytes);
    }
}
