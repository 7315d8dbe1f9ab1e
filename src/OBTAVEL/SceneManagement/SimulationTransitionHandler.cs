/*
 * A transition that covers the screen without loading a scene. It fades to black, calls
 * ScreenObscured, and then either shows an interstitial or calls ContinueSwitchSceneAfterAd right
 * away. LoadAction runs any queued loadables, invokes the caller's callback, and fades back out,
 * calling SceneLoaderBase.CompleteTransition when the fade-out finishes.
 */
using System.Collections;
using UnityEngine;

namespace OBTAVEL.SceneManagement
{
	internal sealed class SimulationTransitionHandler : TransitionHandler
	{
		public readonly bool need_show_ads;
		readonly System.Action OnScreenChanged;
		
		internal SimulationTransitionHandler(System.Action OnScreenChanged, bool show_ads, float override_duration) : base(override_duration)
		{
			this.OnScreenChanged = OnScreenChanged;
			this.need_show_ads = show_ads;
			
			// The loading UI starts hidden, loadables are processed, and the fades use black.
			this.visible_loading_ui	= false;
			this.handle_loadables	= true;
			this.fade_color			= Color.black;
		}
		
		protected override void PrepareTransition()
		{
			ServiceFade.FadeScreen(1, fade_in_duration, ScreenGotObscured, fade_color);
		}
		
		void ScreenGotObscured()
		{
			ScreenObscured();
			
			// When an ad is shown, the ad-closed event registered in SceneLoaderBase resumes the
			// transition.
			if (need_show_ads)	ManagerGoogle.ShowInterstitial();
			else				ContinueSwitchSceneAfterAd();
		}

		protected override IEnumerator LoadAction()
		{
			var resources_loading = handle_loadables && SceneLoaderBase.IsResourcesAreWaiting();

			if (resources_loading)
			{
				if (visible_loading_ui)
					ServiceFade.ShowLoadingUI();
				
				yield return SceneLoaderBase.LoadResourcesAction();
			}
			
			// A callback exception is logged so that the fade-out and CompleteTransition still
			// run.
			try
			{
				if (OnScreenChanged != null)
					OnScreenChanged();
			}
			catch (System.Exception e)
			{
				UnityEngine.Debug.LogError("SceneLoader: OnScreenChanged Error: " + e);
			}
			
			if (resources_loading && visible_loading_ui)
				ServiceFade.HideLoadingUI();
			
			ServiceFade.FadeScreen(0f, fade_out_duration, SceneLoaderBase.CompleteTransition, UnityEngine.Color.black);
		}
	}
}
