using System;
using OBTAVEL;
using UnityEngine;

/// <summary>
/// The game's languages: the device's, the player's choice (kept in PlayerPrefs) and the ones the
/// settings make available.
/// </summary>
public static class Languages
{
	public enum Language
	{
		None,
		English,
		Russian,
		German,
		French,
		Spanish,
		Portuguese,
		Italian,
		Turkish
	}

	const string language_pref = "OBTAVEL_Language";

	/// <summary>
	/// The device's language (English when the game has none such).
	/// </summary>
	/// <param name="only_available">If true, a language that the settings don't make available gives English.</param>
	public static Language DetectLanguage(bool only_available)
	{
		Language lang = Utils.ToEnum(Application.systemLanguage.ToString(), Language.English);
		if (only_available && !IsAvailable(lang)) lang = Language.English;
		return lang;
	}

	/// <summary>
	/// The language the player chose with SetLanguage, else the one given.
	/// </summary>
	public static Language GetOverrideLanguage(Language detected)
	{
		Language chosen = Utils.ToEnum(PlayerPrefs.GetString(language_pref, string.Empty), Language.None);
		return chosen == Language.None ? detected : chosen;
	}

	public static bool IsAvailable(Language lang)
	{
		return Array.IndexOf(OBTAVELSettings.settings.available_languages, lang) >= 0;
	}

	public static Language GetLanguage()
	{
		return LocalizationManager.GetLanguage();
	}

	/// <summary>
	/// Remembers the player's choice and loads that language.
	/// </summary>
	public static void SetLanguage(Language lang)
	{
		PlayerPrefs.SetString(language_pref, lang.ToString());
		NextFrameCall.SavePrefs();
		LocalizationManager.storage.InitLanguage(lang);
	}
}
