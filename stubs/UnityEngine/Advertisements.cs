// Stand-in for the Unity Ads service (UnityEngine.Advertisements): a shown video reports its result
// through the callback on a later frame: the viewer watches it to the end.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished,
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		static bool _showing;

		public static bool IsReady(string zoneId)
		{
			return !string.IsNullOrEmpty(zoneId) && !_showing;
		}

		public static void Show(string zoneId, ShowOptions options)
		{
			bool shown = IsReady(zoneId);
			ShowResult result = shown ? ShowResult.Finished : ShowResult.Failed;
			if (shown)
			{
				_showing = true;
			}
			Debug.Log("Advertisement: Show " + zoneId + " -> " + result);
			Engine.Post(() =>
			{
				if (shown)
				{
					_showing = false;
				}
				if (options != null && options.resultCallback != null)
				{
					options.resultCallback(result);
				}
			});
		}
	}
}
