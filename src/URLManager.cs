using UnityEngine;
using System;

/// <summary>
/// Functions garbage holds here. It will contain all functions and facilities related to URL management only. Implementation may be revised for cases where rewriting is required.
/// </summary>
public class URLManager 
{	
	/// <summary>
	/// Gets the first part of URLPath for aws
	/// </summary>
	/// <returns>The config UR ls for AW.</returns>
	public static string GetConfigURLForAWS()
	{		
		return "/";
	}
	
	/// <summary>
	/// Gets the URL for asset bundles in AWS S3
	/// </summary>
	/// <returns>The asset ur ls for AW.</returns>
	public static string GetAssetURLForAWS()
	{
        return "/" + ConfigParser.GetInstance().Version + "/" + Device.PlatformName + "/";
	}
	
	/// <summary>
	/// Gets teh cache URL for WWW
	/// </summary>
	/// <returns>The cache UR ls for W.</returns>
	public static string GetCacheURLForWWW()
	{
		return "file:///" + GetCachePathForSystemIO();
	}
	
	/// <summary>
	/// Gets teh cache URL for System IO
	/// </summary>
	/// <returns>The cache path for system I.</returns>
	public static string GetCachePathForSystemIO()
	{
        return Application.persistentDataPath + "/";
	}
	
	/// <summary>
	/// Determines if there is an error with a web request
	/// </summary>
	/// <returns><c>true</c> if there is an error or no web request; otherwise, <c>false</c>.</returns>
	public static bool CheckForError(WWW www, string url)
	{
		if (www == null)
		{
			Debug.LogError("Unable to download " + url + " - www returned is null");
			return true;
		}
		
		
		if (www.error != null)
		{
			Debug.LogError("Unable to download " + url + " - error: " + www.error);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Gets the version file to use when handling versions
	/// </summary>
	/// <returns>The version file.</returns>
	public static string GetVersionFile()
	{
		#if UNITY_WEBPLAYER
			return "windows.manifest";
		#elif UNITY_STANDALONE_WIN
			return "windows.manifest";
		#elif UNITY_STANDALONE_MAC
			return "osx.manifest";
		#elif UNITY_IOS
			return "ios.manifest"; 
		#elif UNITY_ANDROID
			return "android.manifest";
		#else 
			return "other.manifest"; // should not be reached
		#endif
	}
	

	/// <summary>
	/// Provides the access key for AWS actions
	/// </summary>
	/// <returns>The AWS access key.</returns>
	public static string GetAWSAccessKey()
	{		
		return "AWS_ACCESS_KEY_PLACEHOLDER";
	}
	
	/// <summary>
	/// Provides the secret key for AWS actions
	/// </summary>
	/// <returns>The AWS secret key.</returns>
	public static string GetAWSSecretKey()
	{
        return "AWS_SECRET_KEY_PLACEHOLDER";
	}
	
	/// <summary>
	/// Gets teh AWS signer to initialize the password correclty for requests
	/// </summary>
	/// <returns>The AWS signer.</returns>
	public static AWSSigner GetAWSSigner()
    {
        return new AWSSigner(GetAWSAccessKey(), GetAWSSecretKey());
    }
}
