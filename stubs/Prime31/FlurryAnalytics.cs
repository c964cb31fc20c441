// Stand-in for the Prime31 Flurry Analytics plugin: records and prints what the game sends it.
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public static class FlurryAnalytics
	{
		public class LoggedEvent
		{
			public string name;
			public Dictionary<string, string> parameters;
		}

		public static List<LoggedEvent> Events = new List<LoggedEvent>();
		public static bool SessionStarted;

		/// <summary>
		/// Only sets SessionStarted and prints the key, so no session reaches Flurry; the settings
		/// calls after it likewise only print and change nothing.
		/// </summary>
		public static void startSession(string apiKey, bool enableCrashReporting)
		{
			SessionStarted = true;
			Debug.Log("Flurry: startSession " + apiKey + " crashReporting=" + enableCrashReporting);
		}

		public static void onEndSession()
		{
			SessionStarted = false;
			Debug.Log("Flurry: onEndSession");
		}

		public static void setLogEnabled(bool enable)
		{
			Debug.Log("Flurry: setLogEnabled " + enable);
		}

		public static void setUserID(string userId)
		{
			Debug.Log("Flurry: setUserID " + userId);
		}

		public static void setAge(int age)
		{
			Debug.Log("Flurry: setAge " + age);
		}

		public static void addUserCookie(string key, string value)
		{
			Debug.Log("Flurry: addUserCookie " + key + "=" + value);
		}

		public static void clearUserCookies()
		{
			Debug.Log("Flurry: clearUserCookies");
		}

		public static void setContinueSessionMillis(long milliseconds)
		{
			Debug.Log("Flurry: setContinueSessionMillis " + milliseconds);
		}

		public static void logEvent(string eventName)
		{
			Log(eventName, false, null);
		}

		public static void logEvent(string eventName, bool isTimed)
		{
			Log(eventName, isTimed, null);
		}

		public static void logEvent(string eventName, Dictionary<string, string> parameters)
		{
			Log(eventName, false, parameters);
		}

		/// <summary>
		/// Events are only kept in Events and printed, never sent to Flurry; the timed flag is
		/// printed but not stored with the event.
		/// </summary>
		static void Log(string eventName, bool isTimed, Dictionary<string, string> parameters)
		{
			LoggedEvent e = new LoggedEvent();
			e.name = eventName;
			e.parameters = parameters == null ? null : new Dictionary<string, string>(parameters);
			Events.Add(e);
			string text = "Flurry: logEvent " + eventName + (isTimed ? " (timed)" : "");
			if (parameters != null)
			{
				foreach (KeyValuePair<string, string> p in parameters)
				{
					text += " " + p.Key + "=" + p.Value;
				}
			}
			Debug.Log(text);
		}
	}
}
