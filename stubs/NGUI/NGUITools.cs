// Stand-in for NGUI's helpers: NGUITools (adding a view under a parent, the sound effects volume kept in
// PlayerPrefs, playing a UI sound) and RealTime (time that ignores Time.timeScale).
using UnityEngine;

public static class NGUITools
{
	/// <summary>The sound effects volume, kept in PlayerPrefs under "Sound".</summary>
	public static float soundVolume
	{
		get { return PlayerPrefs.GetFloat("Sound", 1f); }
		set { PlayerPrefs.SetFloat("Sound", value); }
	}

	/// <summary>Instantiates the view under parent, in the parent's layer, at the parent's origin, keeping the view's name.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab, parent.transform);
		go.name = prefab.name;
		go.layer = parent.layer;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		return go;
	}

	/// <summary>Plays the clip once through the scene's AudioListener, scaled by soundVolume.</summary>
	public static AudioSource PlaySound(AudioClip clip, float volume)
	{
		volume *= soundVolume;
		AudioListener listener = Object.FindObjectOfType<AudioListener>();
		if (clip == null || volume <= 0 || listener == null)
		{
			return null;
		}
		AudioSource source = listener.GetComponent<AudioSource>() ?? listener.gameObject.AddComponent<AudioSource>();
		source.PlayOneShot(clip, volume);
		return source;
	}
}

public static class RealTime
{
	public static float time { get { return Time.realtimeSinceStartup; } }
	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}
