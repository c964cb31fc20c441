using UnityEngine;

/// <summary>
/// Routes commands to the audio hardware to play sound effects and music.
/// </summary>
[RequireComponent(typeof(Camera))]
public class SoundManager : MonoBehaviour
{
	/// <summary>
	/// Values index MusicClips directly, so the enum order must match the clip array in the editor.
	/// </summary>
	public enum Music 
	{
		NONE = -1,
		TITLE,
		ACTIVITY,
		ADVENTURE,
		HOME,
		MAP,
		READING,
		SHOPPING,
		SPORTS,
		MAX
	}
	
	/// <summary>
	/// Values index UISounds directly; each entry holds several clips, one picked at random.
	/// </summary>
	public enum Sfx 
	{
		NONE = -1,
		SELECT,
		CANCEL,
		LOCKED,
		INVENTORY_OPEN,
		INVENTORY_CLOSE,
		INVENTORY_SELECT,
		INVENTORY_REMOVE,
		INVENTORY_FILTER,
		OPEN_CITY,
		OPEN_WORLD,
		START_GAME,
		BUTTON_YES,
		BUTTON_NO,
		BUTTON_TRANSITION,
		BUTTON_NO_TRANSITION,
		POPUP_OPEN,
		POPUP_CLOSE,
		ATTRIBUTES_OPEN,
		ATTRIBUTES_CLOSE,
		ACTION_COMPLETE,
		CAMERA,
		ACTIVITY_COMPLETE,
		LEVEL_UP,
		MAX
	}

	const float _maxMusicVolume = 0.50f; //Balanced
	public AudioClipList[] UISounds;
	public AudioClip[] MusicClips;
		
	static float musicVolume = _maxMusicVolume;
	static AudioSource MusicSource;
	static AudioSource SfxSource;

	static AudioClip CurrentClip;

	private static SoundManager Instance;
	
	private void Awake()
	{
		// let's make sure volume is set between the max and min bounds
		musicVolume = PlayerPrefs.GetFloat("Music", _maxMusicVolume);
		musicVolume = Mathf.Clamp(musicVolume, 0.0f, _maxMusicVolume);

		GameObject obj = GameObject.Find("Audio (Music)");
		if(obj != null)
		{
			MusicSource = obj.GetComponent<AudioSource>();
		}

		if(MusicSource == null)
		{
			Debug.LogError("SoundManager cannot find the AudioSource for music!");
		}
		
		// Force Music to Play (This Fixes the Start Sound)
		MusicSource.ignoreListenerPause = true;
		MusicSource.ignoreListenerVolume = true;

		// Prevent play on Wake
		CurrentClip = null;
		MusicSource.clip = CurrentClip;

		// Find SFX Audio Source
		obj = GameObject.Find("Audio (SFX)");
		if(obj != null)
		{
			SfxSource = obj.GetComponent<AudioSource>();
		}

		if(SfxSource == null)
		{
			Debug.LogError("SoundManager cannot find the AudioSource for sound effects!");
		}

		SetMusicVolume(musicVolume);
		AudioListener.volume = NGUITools.soundVolume;

		Instance = this;
	}
	
	private void Start() {
	}
	
	private void OnDestroy(){
	}

	private void Update() {
	}
	
	/// <summary>
	/// Sets the volume for sound effects (NGUI Soundvolume).
	/// </summary>
	/// <param name="volume">The sfx volume.</param>
	static public void SetSfxVolume(float volume)
	{
		NGUITools.soundVolume = volume;
		// Sound effects are scaled through the global listener volume, which the music source
		// ignores.
		AudioListener.volume = volume;
	}
	
	/// <summary>
	/// Sets the volume for music.
	/// </summary>
	/// <param name="volume">The music volume.</param>
	static public void SetMusicVolume(float volume)
	{
		// clamp the volume
		musicVolume = Mathf.Clamp(volume, 0.0f, _maxMusicVolume);
		PlayerPrefs.SetFloat("Music", musicVolume);
		
		MusicSource.volume = musicVolume;
		
		if (volume > 0)
		{
			MusicSource.mute = false;
		}
		else
		{
			MusicSource.mute = true;
		}
	}
	
	/// <summary>
	/// Gets the sfx volume.
	/// </summary>
	/// <returns>The sfx volume.</returns>
	static public float GetSfxVolume()
	{
		return NGUITools.soundVolume;
	}

	/// <summary>
	/// Gets the music volume.
	/// </summary>
	/// <returns>The music volume.</returns>
	static public float GetMusicVolume()
	{
		return musicVolume;
	}	
	
	/// <summary>
	/// Plays a sound effect.
	/// </summary>
	/// <param name="clip">The clip being played.</param>
	static public void PlaySfx(AudioClip clip, float volume = 1.0f)
	{
		NGUITools.PlaySound(clip, volume);
	}	
	
	/// <summary>
	/// Plays a random clip of the given sound effect.
	/// </summary>
	/// <param name="sfx">The sound effect being played.</param>
	static public void PlaySfxById(Sfx sfx, float volume = 1.0f)
	{
		// Out-of-range ids and NONE are silently ignored, as is any call before Awake.
		if(Instance != null && sfx != Sfx.NONE && Instance.UISounds.Length > (int)sfx)
		{
			int max = Instance.UISounds[(int)sfx].ClipList.Length;
			PlaySfx(Instance.UISounds[(int)sfx].ClipList[ Random.Range(0, max) ], volume);
		}
	}

	//Plays background music.
	static public void PlayMusic(Music clip)
	{
		// Asking for the track already playing does not restart it.
		if (CurrentClip != Instance.MusicClips[(int)clip])
		{
			CurrentClip = Instance.MusicClips[(int)clip];
			MusicSource.clip = CurrentClip;
			MusicSource.Play();
		}
	}

	//Will immediately stop current music playing.
	static public void StopMusic()
	{
		MusicSource.Stop();
	}

}
