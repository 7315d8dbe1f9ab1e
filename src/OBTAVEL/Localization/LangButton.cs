/*
 * Shows the current language's icon on the attached Image and can rebuild a set of language
 * toggles. Awake matches the sprites in lang_array to languages by asset name. While the component
 * is enabled, the icon follows LocalizationManager.OnLanguageLoaded. SpawnToggles is run from the
 * inspector context menu and fills toggles_parrent with one toggle per recognized sprite.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using UnityEngine.UI;

namespace OBTAVEL.Localization
{	
	[RequireComponent(typeof(Image))]
	public abstract class LangButton : MonoBehaviour
	{
		public Sprite[] lang_array;
		/// <summary>
		/// Maps each language to its index in lang_array. If two sprites parse to the same
		/// language, the later one wins.
		/// </summary>
		Dictionary<Languages.Language, int>	lang_icons;
		Image img;
		
		public Transform	toggles_parrent;
		public GameObject	toggle_prefab;
		[ContextMenu("SpawnAllToggles")]
		void SpawnToggles()
		{
			if (toggles_parrent != null && toggle_prefab != null)
			{
				// Parsed on demand because the context menu can run in edit mode, before Awake has
				// been called.
				if (lang_icons == null) ParseIcons();
				
				// Removes the existing children in reverse order so the child indices stay valid.
				// In the editor, DestroyImmediate is used because Destroy is deferred.
				for (int i = toggles_parrent.childCount-1; i >= 0; i--)
				{
					if (UnityEngine.Application.isEditor)
						DestroyImmediate(toggles_parrent.GetChild(i).gameObject);
					else
						Destroy(toggles_parrent.GetChild(i).gameObject);
				}
					
				var group = toggles_parrent.GetComponent<ToggleGroup>();
				
				// Creates one toggle per recognized language. A missing Toggle, target Image,
				// LangToggle or ToggleGroup only skips that particular setup step.
				foreach (var pair in lang_icons)
				{
					var toggle_obj = Instantiate(toggle_prefab);
					toggle_obj.name						= pair.Key.ToString();
					toggle_obj.transform.SetParent(toggles_parrent);
					toggle_obj.transform.localScale		= Vector3.one;

					var toggle = toggle_obj.GetComponent<Toggle>();
					if (toggle != null)
					{
						var image = toggle.targetGraphic as Image;
						if (image != null)
							image.sprite = GetLangSprite(pair.Key);
								
						var lang_toggle = toggle_obj.GetComponent<LangToggle>();
						if (lang_toggle != null)
							lang_toggle.lang		= pair.Key;
								
						if (group != null)
							toggle.group = group;
					}
				}
			}
		}
		
		protected void Awake()
		{
			img = GetComponent<Image>();
			
			ParseIcons();
		}
		
		void ParseIcons()
		{
			lang_icons = new Dictionary<Languages.Language, int>(lang_array.Length);
			for (int i = 0; i < lang_array.Length; i++)
			{
				if (lang_array[i])
				{
					// A sprite whose name does not parse to a language, or parses to None, is
					// logged and skipped.
					var lang = Utils.ToEnum(lang_array[i].name, Languages.Language.None);
					if (lang == Languages.Language.None)
					{
						UnityEngine.Debug.Log ("LangButton: Key are not language " + lang_array[i].name);
						continue;
					}
					lang_icons[lang] = i;
				}
			}
		}
		
		protected void OnEnable()
		{
			// Applies the icon right away, then subscribes for later language loads; OnDisable
			// removes the subscription.
			var lang = Languages.GetLanguage();
			SetSprite(lang);
				
			LocalizationManager.OnLanguageLoaded += SetSprite;
		}
		
		protected void OnDisable()
		{
			LocalizationManager.OnLanguageLoaded -= SetSprite;
		}
		
		/// <summary>
		/// A language without an icon leaves the current sprite unchanged.
		/// </summary>
		void SetSprite(Languages.Language lang)
		{
			if (lang_icons.ContainsKey(lang))
				img.sprite = GetLangSprite(lang);
		}
		
		/// <summary>
		/// Returns null and logs a message when the language has no icon entry.
		/// </summary>
		public Sprite GetLangSprite(Languages.Language lang)
		{
			Sprite sprite = null;
			
			if (lang_icons.ContainsKey(lang))
				sprite = lang_array[lang_icons[lang]];
			if (sprite == null)
				UnityEngine.Debug.Log ("No language icon for " + lang);
			
			return sprite;
		}
		
		public Image GetButtonImage()
		{
			return img;
		}
	}
}
