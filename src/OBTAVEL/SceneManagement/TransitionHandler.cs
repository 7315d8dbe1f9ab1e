using System.Collections;
using UnityEngine;

namespace OBTAVEL.SceneManagement
{
	/// <summary>
	/// One transition: PrepareTransition covers the screen on the next frame, and
	/// ContinueSwitchSceneAfterAd runs LoadAction once the offers or the ad let it go on.
	/// </summary>
	public abstract class TransitionHandler
	{
		protected readonly float fade_in_duration;
		protected readonly float fade_out_duration;
		protected Color fade_color			= Color.black;
		protected bool visible_loading_ui	= true;
		protected bool handle_loadables		= true;
		bool load_started;
		
		/// <summary>
		/// A negative override takes each fade's duration from the settings.
		/// </summary>
		protected TransitionHandler(float override_duration)
		{
			fade_in_duration = fade_out_duration = override_duration >= 0 ? override_duration : SceneLoaderBase.transition_duration;
			NextFrameCall.Add(PrepareTransition);
		}
		
		protected abstract void PrepareTransition();
		
		protected abstract IEnumerator LoadAction();
		
		protected void ScreenObscured()
		{
			SceneLoaderBase.ScreenObscured();
		}
		
		/// <summary>
		/// Runs LoadAction once, even when an offer and an ad both let the switch go on.
		/// </summary>
		internal void ContinueSwitchSceneAfterAd()
		{
			if (load_started) return;
			load_started = true;
			CoroutineHandler.Start(LoadAction());
		}
	}
}
