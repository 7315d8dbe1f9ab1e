/*
 * Keeps four mission progress flags in PlayerPrefs through one shared pair of helpers, each flag
 * under its own property name as key. A missing key reads as false, and every write is saved at
 * once.
 */
using UnityEngine;

/// <summary>
/// The four mission progress flags, kept in PlayerPrefs as 0/1.
/// </summary>
public static class GameSettings
{
	public static bool IsTaxiMissionCompleted
	{
		get { return GetFlag("IsTaxiMissionCompleted"); }
		set { SetFlag("IsTaxiMissionCompleted", value); }
	}

	public static bool IsPoliceMissionCompleted
	{
		get { return GetFlag("IsPoliceMissionCompleted"); }
		set { SetFlag("IsPoliceMissionCompleted", value); }
	}

	public static bool IsFireFightMissionCompleted
	{
		get { return GetFlag("IsFireFightMissionCompleted"); }
		set { SetFlag("IsFireFightMissionCompleted", value); }
	}

	public static bool AllMissionsCompleted
	{
		get { return GetFlag("AllMissionsCompleted"); }
		set { SetFlag("AllMissionsCompleted", value); }
	}

	private static bool GetFlag(string key)
	{
		// Only a stored 1 reads as true, so a missing key (default 0) or any other number gives
		// false.
		return PlayerPrefs.GetInt(key, 0) == 1;
	}

	private static void SetFlag(string key, bool value)
	{
		PlayerPrefs.SetInt(key, value ? 1 : 0);
		// Save writes the change to disk now, not only when the application quits.
		PlayerPrefs.Save();
	}
}
