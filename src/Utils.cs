/*
 * Static helpers for display and conversion. The formatting methods build on-screen text and take
 * unit words and the thousand separator from Localization. DecodeColor and EncodeColor convert
 * between Color and comma-separated integers on a shared 256 scale. The rest convert Unix seconds,
 * parse dates with a fallback and step a value towards a target.
 */
using System;
using UnityEngine;

public class Utils
{
	public enum Timeformat
	{
		Compact,
		Long,
		Short
	}

	public Utils()
	{
	}

	/// <summary>
	/// Counts serverTime as seconds after the Unix epoch in UTC, so 86400 gives one day past it.
	/// </summary>
	public static DateTime FromServerTime(long serverTime)
	{
		return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(serverTime);
	}

	public static string FormatTime(double timeInSeconds, bool digital = true)
	{
		// Rounds to the nearest second, then splits it into days, hours and minutes; 3725.4
		// becomes 1 h 2 min 5 s.
		int seconds = (int)(timeInSeconds + 0.5);
		int days = seconds / 86400;
		seconds -= days * 86400;
		int hours = seconds / 3600;
		seconds -= hours * 3600;
		int minutes = seconds / 60;
		seconds -= minutes * 60;
		// Digital mode shows only days once a day is reached; otherwise it uses clock text with
		// two-digit fields, such as "1:02:05" or "0:45".
		if (digital)
		{
			if (days > 1)
			{
				return days + " " + Localization.Get("STR_DAYS");
			}
			if (days == 1)
			{
				return days + " " + Localization.Get("STR_DAY");
			}
			if (hours > 0)
			{
				return string.Concat(new string[]
				{
					hours.ToString(),
					":",
					minutes.ToString("d2"),
					":",
					seconds.ToString("d2")
				});
			}
			if (minutes > 0)
			{
				return minutes + ":" + seconds.ToString("d2");
			}
			return "0:" + seconds.ToString("d2");
		}
		else
		{
			// Shows the two largest units and drops the smaller when it is zero; under a minute
			// shows "<1" plus the minute suffix.
			if (days >= 1)
			{
				if (hours > 0)
				{
					return string.Concat(new string[]
					{
						days.ToString(),
						Localization.Get("STR_TIME_DAYS_SHORT"),
						" ",
						hours.ToString(),
						Localization.Get("STR_TIME_HOURS_SHORT")
					});
				}
				return days + Localization.Get("STR_TIME_DAYS_SHORT");
			}
			else if (hours > 0)
			{
				if (minutes > 0)
				{
					return string.Concat(new string[]
					{
						hours.ToString(),
						Localization.Get("STR_TIME_HOURS_SHORT"),
						" ",
						minutes.ToString(string.Empty),
						Localization.Get("STR_TIME_MINUTES_SHORT")
					});
				}
				return hours + Localization.Get("STR_TIME_HOURS_SHORT");
			}
			else if (minutes > 0)
			{
				if (seconds > 0)
				{
					return string.Concat(new string[]
					{
						minutes.ToString(),
						Localization.Get("STR_TIME_MINUTES_SHORT"),
						" ",
						seconds.ToString(string.Empty),
						Localization.Get("STR_TIME_SECONDS_SHORT")
					});
				}
				return minutes + Localization.Get("STR_TIME_MINUTES_SHORT");
			}
			else
			{
				return "<1" + Localization.Get("STR_TIME_MINUTES_SHORT");
			}
		}
	}

	public static string FormatLargeInteger(int number)
	{
		string text = string.Empty;
		int remaining = number;
		string separator = Localization.Get("STR_THOUSAND_SEPARATOR");
		// Peels three-digit groups from the right, zero-padded, so 1002003 gives "1", "002" and
		// "003" joined by the separator. Negative numbers print without separators.
		while (remaining > 999)
		{
			int thousands = remaining / 1000;
			int group = remaining - thousands * 1000;
			text = separator + group.ToString("000") + text;
			remaining = thousands;
		}
		text = remaining + text;
		return text;
	}

	public static string FormatPercentage(float percentage, int decimals)
	{
		return percentage.ToString("F" + decimals) + "%";
	}

	public static Color DecodeColor(string color)
	{
		if (color == null)
		{
			return Color.white;
		}
		string[] parts = color.Split(new char[]
		{
			','
		});
		// A fourth part sets alpha and extra parts are ignored. Null, short or unparseable input
		// returns white. Alpha defaults to 256, which divides to 1.
		if (parts.Length < 3)
		{
			Debug.LogWarning("Malformed (incorrect length) color " + color);
			return Color.white;
		}
		int alpha = 256;
		int red;
		bool redParsed = int.TryParse(parts[0], out red);
		int green;
		bool greenParsed = int.TryParse(parts[1], out green);
		int blue;
		bool blueParsed = int.TryParse(parts[2], out blue);
		bool alphaParsed = true;
		if (parts.Length == 4)
		{
			alphaParsed = int.TryParse(parts[3], out alpha);
		}
		if (redParsed && greenParsed && blueParsed && alphaParsed)
		{
			return new Color(red / 256f, green / 256f, blue / 256f, alpha / 256f);
		}
		return Color.white;
	}

	public static string EncodeColor(Color color)
	{
		// Uses the same 256 scale that DecodeColor divides by.
		int red = (int)(color.r * 256f);
		int green = (int)(color.g * 256f);
		int blue = (int)(color.b * 256f);
		int alpha = (int)(color.a * 256f);
		return string.Concat(new string[]
		{
			red.ToString(),
			",",
			green.ToString(),
			",",
			blue.ToString(),
			",",
			alpha.ToString()
		});
	}

	public static float MoveTowardsTarget(float current, float target, float speedPerSec)
	{
		// The step scales with RealTime.deltaTime, and the value is clamped at target so it never
		// overshoots.
		float step = RealTime.deltaTime * speedPerSec;
		if (current < target)
		{
			current += step;
			if (current > target)
			{
				current = target;
			}
		}
		if (current > target)
		{
			current -= step;
			if (current < target)
			{
				current = target;
			}
		}
		return current;
	}

	public static bool ParseDateTime(string source, out DateTime result, DateTime defaultDate)
	{
		bool parsed = false;
		// The default date is used for null, empty or unreadable input, which returns false.
		if (!string.IsNullOrEmpty(source))
		{
			parsed = DateTime.TryParse(source, out result);
			if (!parsed)
			{
				Debug.LogError("ParseDateTime cannot parse " + source);
				result = defaultDate;
			}
		}
		else
		{
			result = defaultDate;
		}
		return parsed;
	}
}
