// Stand-in for the Adjust attribution SDK (com.adjust.sdk): once started, records and prints what the game sends it.
using System.Collections.Generic;
using UnityEngine;

namespace com.adjust.sdk
{
	public enum AdjustEnvironment
	{
		Production,
	}

	public class AdjustConfig
	{
		public string appToken;
		public AdjustEnvironment environment;

		public AdjustConfig(string appToken, AdjustEnvironment environment)
		{
			this.appToken = appToken;
			this.environment = environment;
		}
	}

	public class AdjustEvent
	{
		public string eventToken;
		public double revenue;
		public string currency;

		public AdjustEvent(string eventToken)
		{
			this.eventToken = eventToken;
		}

		public void setRevenue(double amount, string currency)
		{
			this.revenue = amount;
			this.currency = currency;
		}
	}

	/// <summary>
	/// Unlike the Adjust SDK, which sends events to its servers, trackEvent here only logs them and
	/// keeps them in Events.
	/// </summary>
	public static class Adjust
	{
		public static bool Enabled = true;
		public static List<AdjustEvent> Events = new List<AdjustEvent>();

		static bool _started;

		public static void start(AdjustConfig adjustConfig)
		{
			_started = true;
			Debug.Log("Adjust: start " + adjustConfig.appToken + " " + adjustConfig.environment);
		}

		public static void setEnabled(bool enabled)
		{
			Enabled = enabled;
			Debug.Log("Adjust: setEnabled " + enabled);
		}

		public static void trackEvent(AdjustEvent adjustEvent)
		{
			if (!_started)
			{
				Debug.Log("Adjust: not started, dropped " + adjustEvent.eventToken);
				return;
			}
			if (!Enabled)
			{
				Debug.Log("Adjust: disabled, dropped " + adjustEvent.eventToken);
				return;
			}
			Events.Add(adjustEvent);
			Debug.Log("Adjust: trackEvent " + adjustEvent.eventToken + (adjustEvent.currency == null ? "" : " revenue " + adjustEvent.revenue + " " + adjustEvent.currency));
		}
	}
}
