using static Languages;
using System.Collections.Generic;
using UnityEngine;

namespace OBTAVEL.Localization
{
	/// <summary>
	/// Sounds by name: the loaded language's and the ones for every language. This base keeps the
	/// sounds added to it and finds others in Resources; LocalizationBundles loads them from bundles.
	/// </summary>
	public class LocalizationStorage
	{
		protected Language loaded_lang = Language.None;
		public readonly Dictionary<string, AudioClip> language_sounds = new Dictionary<string, AudioClip>();
		public readonly Dictionary<string, AudioClip> nonlanguage_sounds = new Dictionary<string, AudioClip>();

		public void AddSound(AudioClip clip, Dictionary<string, AudioClip> store)
		{
			store[clip.name] = clip;
		}

		/// <summary>
		/// The language's sound first, then the one for every language, then Resources.
		/// </summary>
		public AudioClip GetSound(string snd_name)
		{
			AudioClip clip;
			if (language_sounds.TryGetValue(snd_name, out clip) || nonlanguage_sounds.TryGetValue(snd_name, out clip))
			{
				return clip;
			}
			clip = Resources.Load<AudioClip>(snd_name);
			if (!clip) Debug.LogWarning("LocalizationManager: Sound '" + snd_name + "' is not found");
			return clip;
		}

		public void SetReadyLanguage(Language lang)
		{
			loaded_lang = lang;
			LocalizationManager.LanguageLoaded(lang);
		}

		public virtual Language GetLoadedLang()
		{
			return loaded_lang;
		}

		public virtual bool IsLanguageReady()
		{
			return loaded_lang != Language.None;
		}

		/// <summary>
		/// Starts with the player's choice, else the device's language.
		/// </summary>
		public virtual void InitLanguage()
		{
			InitLanguage(Languages.GetOverrideLanguage(Languages.DetectLanguage(true)));
		}

		public virtual void InitLanguage(Language required_lang)
		{
			SetReadyLanguage(required_lang);
		}
	}
}
