using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace OBTAVEL.SceneManagement
{
	/// <summary>
	/// Scene switch: covers the screen (fade or at once), asks the offers, runs the loadables,
	/// loads the target scene (async when the settings say so) and uncovers the screen.
	/// </summary>
	internal sealed class TransitionHandlerMain : TransitionHandler
	{
		readonly bool fade;
		readonly LoadSceneMode scene_load_mode;
		
		internal TransitionHandlerMain(float fade_duration, TransitionMethod method, LoadSceneMode scene_load_mode) : base(fade_duration)
		{
			if (method == TransitionMethod.Default)
				method = SceneLoaderBase.transition_method;
			fade = method != TransitionMethod.Immediately;
			this.scene_load_mode = scene_load_mode;
		}
		
		protected override void PrepareTransition()
		{
			if (fade)	ServiceFade.FadeScreen(1, fade_in_duration, ScreenGotObscured, fade_color);
			else		ScreenGotObscured();
		}
		
		void ScreenGotObscured()
		{
			ScreenObscured();
			// Continues the switch itself unless an offer shows an ad; the ad's close does it then.
			SceneLoaderBase.CheckAllOffers();
		}
		
		protected override IEnumerator LoadAction()
		{
			var target_scene = SceneLoaderBase.GetTargetSceneName();
			var show_ui = visible_loading_ui && (SceneLoaderBase.IsResourcesAreWaiting() || LoadableObject.IsLoadingNecessaryFor(target_scene));
			if (show_ui)
				ServiceFade.ShowLoadingUI();
			
			if (handle_loadables)
				yield return SceneLoaderBase.LoadResourcesAction();
			// Background loads the target scene needs finish before it loads.
			while (LoadableObject.IsLoadingNecessaryFor(target_scene))
				yield return null;
			
			if (show_ui)
				ServiceFade.HideLoadingUI();
			
			if (SceneLoaderBase.async_load)
				yield return SceneManager.LoadSceneAsync(target_scene, scene_load_mode);
			else
			{
				SceneManager.LoadScene(target_scene, scene_load_mode);
				yield return null;
			}
			
			if (fade)	ServiceFade.FadeScreen(0, fade_out_duration, SceneLoaderBase.CompleteTransition, fade_color);
			else		SceneLoaderBase.CompleteTransition();
		}
	}
}
