/*
 * Sets static platform and resolution values in Awake for any code to read; until an instance's
 * Awake runs they hold unknown and 1.0. The platform is always android, and the screen width picks
 * the resolution tier and its scale factor.
 */
using UnityEngine;

public class Device : MonoBehaviour
{
	[Tooltip("Force a specific resolution. Overrides the default resolution logic.")]
	public string ForcedResolutionInEditor = string.Empty;

	private static float _resolutionFactor = 1.0f;
	private static string _resolution = "unknown";
	private static string _platformName = "unknown";

	public static float ResolutionFactor
	{
		get { return _resolutionFactor; }
	}

	public static string Resolution
	{
		get { return _resolution; }
	}

	public static string PlatformName
	{
		get { return _platformName; }
	}

	void Awake()
	{
		DetectPlatform();
		DetectResolution();
	}

	private void DetectPlatform()
	{
		_platformName = "android";
	}

	private void DetectResolution()
	{
		// A width of 2048 or more gives ud (factor 2), 800 to 2047 gives hd (factor 1), and
		// anything smaller gives sd (factor 0.5); a 1280-pixel width is hd.
		if (Screen.width >= 2048)
		{
			_resolution = "ud";
		}
		else if (Screen.width >= 800)
		{
			_resolution = "hd";
		}
		else
		{
			_resolution = "sd";
		}

		_resolution = _resolution.ToLower();
		SetResolutionFactorForResolution();
	}

	private void SetResolutionFactorForResolution()
	{
		if (_resolution == "ud")
		{
			_resolutionFactor = 2.0f;
		}
		else if (_resolution == "sd")
		{
			_resolutionFactor = 0.5f;
		}
		else
		{
			_resolutionFactor = 1.0f;
		}
	}
}
