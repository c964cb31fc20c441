// Stand-in for the Unity Ads service (UnityEngine.Advertisements): a shown video reports its result
// through the callback on a later frame. NextResult is what the viewer does (a test may set it).
using System;
using System.Collections.Generic;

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
		public static ShowResult NextResult = ShowResult.Finished;
		public static List<string> Shown = new List<string>();
		static bool _showing;

		public static bool IsReady(string zoneId)
		{
			return !string.IsNullOrEmpty(zoneId) && !_showing;
		}

		public static void Show(string zoneId, ShowOptions options)
		{
			bool shown = IsReady(zoneId);
			ShowResult result = shown ? NextResult : ShowResult.Failed;
			if (shown)
			{
				_showing = true;
				Shown.Add(zoneId);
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
