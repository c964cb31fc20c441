/*
 * Builds two lists of asset names for the current resolution. One comes from a cached
 * _version.txt, read through WWW when the file exists, and the other from the version file fetched
 * by a signed HTTP GET. The coroutine ends right after sending that request; OnRequestComplete
 * then parses the reply and advances the UI. On failure it shows a no-connection popup, which
 * offers to continue only when BundleManager reports a complete set. The lists are null until the
 * coroutine starts and after ReleaseDownloadLists.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class VersionParser : MonoBehaviour
 {

    List<string> _cachedDownloads;
    List<string> _pendingDownloads;

    public List<string> CachedDownloads
    {
        get { return _cachedDownloads; }
    }

    public List<string> PendingDownloads
    {
        get { return _pendingDownloads; }
    }

    void Start()
    {
    }

    //PRAGMA MARK - Public Interface
    public void StartDownloadAndParseAsync()
    {
        StartCoroutine(DownloadAndParseCoroutine());
    }

    //PRAGMA MARK - Internal
    IEnumerator DownloadAndParseCoroutine()
    {
        string url = null;
        WWW www = null;

        // Fresh lists are made on each run, so a second call drops earlier results.
        _cachedDownloads = new List<string>();
        _pendingDownloads = new List<string>();

        //Check for Cache first
        string cachePath = URLManager.GetCachePathForSystemIO() + "_version.txt";
        System.IO.FileInfo cachedFile = new System.IO.FileInfo(cachePath);
        if (cachedFile.Exists)	//version.txt is saved in the root
        {
            DebugLog("Downloading version.txt (CACHED)");
            url = URLManager.GetCacheURLForWWW() + "_version.txt";
            www = new WWW(url);

            yield return www;

            // A read error on the cached copy leaves the cached list empty and falls through to
            // the CDN fetch.
            if (URLManager.CheckForError(www, url))
            {
                www.Dispose();
                www = null;
            }
            else
            {
                DebugLog("Parsing version.txt (CACHED)");
                Parse(www.text, ref _cachedDownloads);
                www.Dispose();
                www = null;
            }
        }

        //Check for Download
        url = URLManager.GetAssetURLForAWS() + URLManager.GetVersionFile();
        DebugLog("Downloading version.txt (CDN) v" + ConfigParser.GetInstance().Version + " at " + url);

        AWSSigner signer = URLManager.GetAWSSigner(); 
        BestHTTP.HTTPRequest req = signer.createHTTPRequest(BestHTTP.HTTPMethods.Get, url, OnRequestComplete);
        req.Send();

        // The coroutine is done here; the response arrives later through OnRequestComplete.
        yield break;
    }

    void OnRequestComplete(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
    {
        bool success = false;
        if (response != null)
        {
            if (response.IsSuccess)
            {
                DebugLog("Parsing version.txt (CDN) v" + ConfigParser.GetInstance().Version);
                DebugLog(response.DataAsText);

                Parse(response.DataAsText, ref _pendingDownloads);
                UIController.GetInstance().MoveForward(string.Empty);
                success = true;
            }
        }

        // Both a null response and a non-success status land here; inputs are enabled so the popup
        // can be answered, and each callback disables them again.
        if (!success)
        {
            //Go straight to error screen
            InputManager.EnableInputs();
            if (BundleManager.IsCompleteSet())
            {
                //Check for existing data sets
                UIController.GetInstance().LoadPopup("STR_BOOT_TITLE_NO_CONNECTION", "STR_BOOT_TEXT_NO_VERSION", "STR_BOOT_CONTINUE", "STR_BOOT_RETRY", null, GenPop.Type.GREEN, ErrorConfirmationCallback);
            }
            else
            {
                //Otherwise, block
                UIController.GetInstance().LoadPopup("STR_BOOT_TITLE_NO_CONNECTION", "STR_BOOT_TEXT_NO_VERSION_1STBOOT", null, "STR_BOOT_RETRY", null, GenPop.Type.GREEN, RetryCallback);
            }
        }
    }

    /// <summary>
    /// True moves forward just as a successful fetch does, but with the pending list left empty;
    /// false retries.
    /// </summary>
    void ErrorConfirmationCallback(bool value)
    {
        InputManager.DisableInputs();
        if (value)
        {
            UIController.GetInstance().MoveForward(string.Empty);
            return;
        }

        RetryCallback(true);
    }

    /// <summary>
    /// Ignores its argument and moves forward with retry.
    /// </summary>
    void RetryCallback(bool value)
    {
        InputManager.DisableInputs();
        UIController.GetInstance().MoveForward("retry");
    }

    /// <summary>
    /// Lowercases the text, then keeps each trimmed line that begins with name:, with that prefix
    /// removed, and skips lines that open with one of the listed marker characters. A name
    /// containing a dot is kept only if it ends in a dot plus the device resolution. On an hd
    /// device, name: ui.hd gives ui.hd, name: ui.sd is dropped and name: fonts gives fonts.
    /// </summary>
    void Parse(string text, ref List<string> list)
    {
        DebugLog("Parse version file");

        //Some servers may lower case the path
        text = text.ToLower();

        //Read all assets
        string[] lines = text.Split('\n');
        for (int i = 0; i < lines.Length; ++i)
        {
            string cleaned = lines[i];
            if (cleaned == null)
                continue;

            cleaned = lines[i].Trim();
            cleaned = cleaned.TrimEnd('\r');
            if (cleaned == string.Empty)
                continue;

            //Skip comments
            if (cleaned[0] == '#')
                continue;
            if (cleaned[0] == '~')
                continue;
            if (cleaned[0] == ('!'))
                continue;
            if (cleaned[0] == ('@'))
                continue;
            if (cleaned[0] == ('$'))
                continue;
            if (cleaned[0] == ('%'))
                continue;
            if (cleaned[0] == ('^'))
                continue;
            if (cleaned[0] == ('&'))
                continue;
            if (cleaned[0] == ('*'))
                continue;
            if (cleaned[0] == ('-'))
                continue;
            if (cleaned[0] == '+')
                continue;

            if (cleaned.StartsWith("name: ") == false)
                continue;

            cleaned = cleaned.Substring(6);

            // Only the final suffix is compared, so a.b.hd is kept on hd devices; both the text
            // and Device.Resolution are lowercase by this point.
            if (cleaned.Contains("."))
                if (cleaned.EndsWith("." + Device.Resolution.ToLower()) == false)
                    //this is an asset for a different resolution
                    continue;

            DebugLog("Found asset " + cleaned);

            list.Add(cleaned);
        }
    }

    /// <summary>
    /// After this the public lists are null until StartDownloadAndParseAsync runs again.
    /// </summary>
    public void ReleaseDownloadLists()
    {
        _pendingDownloads = null;
        _cachedDownloads = null;
    }

    void DebugLog(string message)
    {
    }
}
