using static Languages;
using System;
using OBTAVEL.AssetBundles;
using OBTAVEL.Localization;
using UnityEngine;

namespace OBTAVEL
{
	/// <summary>
	/// Access to the sounds of the loaded language; the storage is made when the game starts.
	/// </summary>
	public static class LocalizationManager
	{
		public static LocalizationStorage storage { get; private set; }

		public static event Action<Language> OnLanguageLoaded;

		[AwakeStatic(true)]
		static void StaticAwake()
		{
			// With bundles the storage loads the languages from them, else sounds are the ones
			// added to it or found in Resources.
			storage = EditorOBTAVELSettings.AllowedAssetBundles() ? new LocalizationBundles() : new LocalizationStorage();
			storage.InitLanguage();
		}

		public static AudioClip GetSound(string snd_name)
		{
			return storage.GetSound(snd_name);
		}

		/// <summary>
		/// The loaded (or loading) language; while the storage is being made, the device's.
		/// </summary>
		public static Language GetLanguage()
		{
			return storage == null ? Languages.DetectLanguage(true) : storage.GetLoadedLang();
		}

		internal static void LanguageLoaded(Language lang)
		{
			if (OnLanguageLoaded != null) OnLanguageLoaded(lang);
		}
	}
}
