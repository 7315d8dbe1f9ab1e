// Stand-in for the analytics service: events are written to the log.
using UnityEngine;

public static class AnalyticsEvents
{
	public const string ErrorLog = "ErrorLog";
}

public static class AnalyticsManager
{
	public static void LogEvent(string eventName, string value)
	{
		Debug.Log("Analytics " + eventName + ": " + value);
	}
}
