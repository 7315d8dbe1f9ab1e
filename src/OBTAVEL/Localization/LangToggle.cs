/*
 * A toggle that selects one language. It deactivates itself when that language is unavailable and
 * starts switched on for the current language.
 */
using UnityEngine;
using UnityEngine.UI;

namespace OBTAVEL.Localization
{	
	public abstract class LangToggle : ToggleButton
	{
		public Languages.Language lang;
		
		/// <summary>
		/// Stays false until Start ends, so any value change raised before then does not call
		/// SetLanguage.
		/// </summary>
		bool initialized = false;
		protected override void OnValueChanged(bool is_on)
		{
			if (initialized && is_on)
				Languages.SetLanguage(lang);
		}
		
		protected void Awake()
		{
			if (!Languages.IsAvailable(lang))
			{
				gameObject.SetActive(false);
				return;
			}
			
			base.Awake();
		}
		
		protected void Start()
		{
			if (Languages.GetLanguage() == lang)
				SetToggle(true);
			initialized = true;
		}
	}
}
