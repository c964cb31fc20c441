/*
 * At start, swaps a UITexture's texture for one with the same name loaded from Resources under a
 * per-resolution folder, and clears the texture on destroy.
 */
using UnityEngine;

[RequireComponent(typeof(UITexture))]
public class LoadResolution : MonoBehaviour 
{
	[Tooltip("The path to the textures to load minus the resolution sub-folder. Path relative to Resources. Code trims leading and trailing /.")]
	public string	Path = string.Empty;

	void Start () 
	{
		UITexture tex = GetComponent<UITexture>();
		if( tex != null )
		{
			// A texture must already be assigned at start, since its name picks the file to load.
			string path = GetFullPath(Path, tex.mainTexture.name);
			
			Texture2D replacement = Resources.Load( path, typeof(Texture2D) ) as Texture2D;
			// If loading fails, the texture assigned at start stays in place.
			if( replacement != null )
			{
				tex.mainTexture = replacement;
			}
			else
			{
				Debug.LogError("LoadResolution is unabled to load " + path);
			}
		}
		else
		{
			Debug.LogError("LoadResolution needs a UITexture script!");
		}
	}

	void OnDestroy()
	{
		UITexture tex = GetComponent<UITexture>();
		if( tex != null )
		{
			tex.mainTexture = null;
		}
		else
		{
			Debug.LogError("LoadResolution needs a UITexture script!");
		}	
	}

	private string GetFullPath( string path, string file )
	{
		string fullPath = path.TrimStart('/');
		fullPath = fullPath.TrimEnd('/');
		
		// For example, "/UI/bg/" with resolution "hd" and file "sky" gives "UI/bg/HD/sky", and an
		// empty path gives "HD/sky".
		return (fullPath + "/" + Device.Resolution.ToUpper() + "/" + file).TrimStart('/');
	}
}
