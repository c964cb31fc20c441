// Stand-in for the Prime31 Etcetera Android plugin: keeps the local notifications the game schedules.
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public static class EtceteraAndroid
	{
		public class Notification
		{
			public long secondsFromNow;
			public string title;
			public int requestCode;
		}

		public static List<Notification> Scheduled = new List<Notification>();

		/// <summary>
		/// Only records the request and prints it, so nothing appears on the device, and tickerText
		/// and extraData are dropped.
		/// </summary>
		public static void scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData, int requestCode)
		{
			Notification n = new Notification();
			n.secondsFromNow = secondsFromNow;
			n.title = title;
			n.requestCode = requestCode;
			Scheduled.Add(n);
			Debug.Log("EtceteraAndroid: notification " + requestCode + " in " + secondsFromNow + "s: " + title + " / " + subtitle);
		}

		public static void cancelNotification(int requestCode)
		{
			int removed = Scheduled.RemoveAll(n => n.requestCode == requestCode);
			Debug.Log("EtceteraAndroid: cancelNotification " + requestCode + " (" + removed + " removed)");
		}
	}
}
