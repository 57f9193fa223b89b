/*
 * Small helpers that turn JSON text into a string-keyed dictionary and find the next date on a
 * given weekday.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public static class Extensions {
	public static Dictionary<string, object> dictionaryFromJson(string json) {
		return JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
	}

	public static DateTime Next(this DateTime from, DayOfWeek dayOfWeek) {
		// Friday to Monday gives (1 - 5 + 7) % 7 = 3 days. The same weekday gives 0, which becomes
		// 7, so the result is always later and keeps the time of day.
		int days = ((int)dayOfWeek - (int)from.DayOfWeek + 7) % 7;
		return from.AddDays(days == 0 ? 7 : days);
	}
}
