using UnityEngine;
/// <summary>
/// Holds information about an asset bundle, including name and bundle data
/// </summary>
public class BundleInfo
{  
    /// <summary>
    /// See Filename
    /// </summary>
    private string _filename;
  
    /// <summary>
    /// Loaded asset bundle, null until download is complete
    /// </summary>
    public AssetBundle bundle;

    /// <summary>
    /// The downloader object, null if the download is complete
    /// </summary>
    public WWW www;

    /// <summary>
    /// Number of items so far who have requested this bundle. 
    /// Used by the download manager to hold the asset until all of its dependants are unloaded.
    /// </summary>
    private int _refcount;

    /// <summary>
    /// True if the bundle is in the download queue but not yet started
    /// </summary>
    public bool downloading;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="filename">the bundle's file name</param>
    public BundleInfo(string filename)
    {
        _filename = filename;
        bundle = null;
        www = null;
        _refcount = 0;
        downloading = false;
    }

    public string Filename
    {
        get { return _filename; }
    }

    public int RefCount
    {
        get { return _refcount; }
    }

    /// <summary>
    /// Overwrites the current bundle name.
    /// Assumes we have already confirmed the file is identical via fingerprinting (hash)
    /// </summary>
    /// <param name="filename">the given name in the file system</param>
    public void Overwrite(string filename)
    {
        // Only the name changes. The bundle, downloader and count are kept, and later URLs use the
        // new name.
        _filename = filename;
    }

    /// <summary>
    /// Returns the full URL path for this asset bundle, based on its file name.
    /// </summary>
    /// <returns>The full URL path for this asset bundle, based on its file name</returns>
    public string GetFullURL()
    {
        // The base and file name are joined as they are, with no separator added. The base must
        // already end with one, as in "base/" + "x.unity3d".
        return URLManager.GetCacheURLForWWW() + _filename;
    }
 
    public void IncrementRefCount()
    {
        _refcount++;
    }

    public void DecrementRefCount()
    {
        _refcount--;
        // An over-release is logged and the count is clamped at zero, so it never goes negative. A
        // later increment then starts again from zero.
        if(_refcount < 0)
        {
            Debug.LogError("Refcount error on " + _filename + ": released more items than we requested!");
            _refcount = 0;
        }
    }

}
