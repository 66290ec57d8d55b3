// Stand-in for Prime31's Flurry Analytics plugin: nothing is sent anywhere; the session's key and each event with its
// parameters are printed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prime31
{
	public static class FlurryAnalytics
	{
		public static void startSession(string apiKey, bool enableCrashReporting)
		{
			Console.WriteLine("[flurry] session started with key " + apiKey);
		}

		/// <summary>
		/// isTimed is ignored, so no timed event is started.
		/// </summary>
		public static void logEvent(string eventName, bool isTimed)
		{
			Console.WriteLine("[flurry] " + eventName);
		}

		public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed)
		{
			Console.WriteLine("[flurry] " + eventName + " {" + string.Join(",", parameters.Select(p => p.Key + "=" + p.Value)) + "}");
		}
	}
}
