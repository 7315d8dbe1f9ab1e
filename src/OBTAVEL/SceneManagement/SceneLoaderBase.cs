/*
 * Static scene switching. At most one TransitionHandler is active at a time: SwitchToScene,
 * SimulateTransition and ApplyTransition set it, and CompleteTransition clears it. Before a switch
 * continues, CheckAllOffers lets registered offers run in priority order, and an ad-closed event
 * resumes the handler. Queued loadables are run by LoadResourcesAction, which reports progress
 * through OnLoadProgressChange. When the app starts in the zero scene, the splash scenes play and
 * then the first scene loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace OBTAVEL.SceneManagement
{
	public class SceneLoaderBase
	{
		/// <summary>
		/// Raised through ScreenObscured and ChangeLoadProgress, which log listener exceptions
		/// instead of passing them on.
		/// </summary>
		public static event System.Action			OnScreenObscured;
		public static event System.Action<float>	OnLoadProgressChange;
		/// <summary>
		/// Non-null while a transition is running; IsLoadingLevel tests exactly this.
		/// </summary>
		public static TransitionHandler				transition_handler { get; private set; }
		
		public const string zero_scene	= "InitScene";
		public const string none_scene	= "None";
		
		/// <summary>
		/// These properties read straight from OBTAVELSettings.settings on each access.
		/// </summary>
		public static bool async_load
		{
			get { return OBTAVELSettings.settings.async_load; }
		}
		
		public static string[] splash_scenes
		{
			get { return OBTAVELSettings.settings.splash_scenes; }
		}
		
		public static string first_scene
		{
			get { return OBTAVELSettings.settings.first_scene_name; }
		}
		
		public static float splash_duration
		{
			get { return OBTAVELSettings.settings.splash_duration; }
		}
		
		public static float transition_duration
		{
			get { return OBTAVELSettings.settings.transition_duration; }
		}
		
		public static TransitionMethod transition_method
		{
			get { return OBTAVELSettings.settings.transition_method; }
		}
		
		/// <summary>
		/// Seeded from the settings when the class is statically initialized and changed by
		/// SetTargetScene.
		/// </summary>
		static string	_target_scene		= first_scene;
		/// <summary>
		/// Set by CheckAllOffers to the target scene when an offer was shown without ads, and reset
		/// to null otherwise.
		/// </summary>
		static string	suspended_scene		= null;
		
		[AwakeStatic(false)]
		public static void StaticAwake ()
		{
			AwakeStatic.Done(typeof(SceneLoaderBase));
			
			// When an interstitial or rewarded ad closes, the active transition is resumed.
			ManagerGoogle.OnInterstitialClosed += ContinueSwitchSceneAfterAd;
			ManagerGoogle.OnRewardedClosed += ContinueSwitchSceneAfterAd;
			
			if (GetCurrentSceneName() == zero_scene)
			{
				// Clears the screen to black before the splash sequence starts.
				GL.Clear (false, true, Color.black);
				LoadSplash();
			}
		}
		
		
		internal static void ScreenObscured()
		{
			try
			{
				if (OnScreenObscured != null)
					OnScreenObscured();
			}
			catch (System.Exception e)
			{
				UnityEngine.Debug.LogError("SceneLoader: OnScreenObscured Error: " + e);
			}
		}
		
		
		internal static void CompleteTransition()
		{
			transition_handler = null;
		}
		
		
		internal static void ChangeLoadProgress(float percent)
		{
			try
			{
				if (OnLoadProgressChange != null)
					OnLoadProgressChange(percent);
			}
			catch (System.Exception e)
			{
				UnityEngine.Debug.LogError("SceneLoader: OnLoadProgressChange Error: " + e);
			}
		}
		
		
		/// <summary>
		/// Does nothing when no transition is active.
		/// </summary>
		static void ContinueSwitchSceneAfterAd()
		{
			if (IsLoadingLevel())
				transition_handler.ContinueSwitchSceneAfterAd();
		}
		
		
		[System.Obsolete("Deprecated. Use IsSceneActive instead", true)]
		public static bool IsSceneLoaded(string scene_name)
		{
			return false;
		}
		
		/// <summary>
		/// The name comparison ignores case, and "None" also matches whenever the active scene has
		/// build index 0.
		/// </summary>
		public static bool IsSceneActive(string scene_name)
		{
			var scene = SceneManager.GetActiveScene();
			
			return scene.name.Equals(scene_name, StringComparison.OrdinalIgnoreCase) ||
				   (scene.buildIndex == 0 &&
				    none_scene.Equals(scene_name, StringComparison.OrdinalIgnoreCase));
		}
		
		public static string GetCurrentSceneName()
		{
			return SceneManager.GetActiveScene().name;
		}
		
		[System.Obsolete("Renamed to GetCurrentSceneName()")]
		public static string GetStringCurrentScene()
		{
			return SceneManager.GetActiveScene().name;
		}
		
		public static string GetSuspendedSceneName()
		{
			return suspended_scene;
		}
		
		public static void SetTargetScene(string scene)
		{
			_target_scene = scene;
		}
		
		public static string GetTargetSceneName()
		{
			return _target_scene;
		}
		
		
		public static bool IsLoadingLevel ()
		{
			return transition_handler != null;
		}
		
		
		/// <summary>
		/// Starts a transition only when none is running and the name is non-empty. Either way it
		/// returns the current handler, which is null after the empty-name error and the existing
		/// handler after the busy error.
		/// </summary>
		public static TransitionHandler SwitchToScene (string target_scene,
													   TransitionMethod transition_type = TransitionMethod.Default,
													   float fade_duration = -1,
													   LoadSceneMode scene_load_mode = LoadSceneMode.Single)
		{
			if (!IsLoadingLevel ())
			{
				if (string.IsNullOrEmpty (target_scene))
				{
					UnityEngine.Debug.LogError ("SceneLoader: Switch to Null scene is impossible!");
					return null;
				}

				SetTargetScene(target_scene);
				transition_handler = new TransitionHandlerMain(fade_duration, transition_type, scene_load_mode);
			}
			else
				UnityEngine.Debug.LogError ("SceneLoader: There is still a transition to the scene, so the next transition is impossible!");
					
			return transition_handler;
		}
		
		
		/// <summary>
		/// Runs the fade and offer flow without changing scene and calls on_screen_obscured while
		/// the screen is covered.
		/// </summary>
		public static TransitionHandler SimulateTransition (System.Action on_screen_obscured, bool show_interstitial = true, float override_duration = -1)
		{
			if (!IsLoadingLevel())
				transition_handler = new SimulationTransitionHandler(on_screen_obscured, show_interstitial, override_duration);
			else
				UnityEngine.Debug.LogError("SceneLoader: There is still a transition to the scene, so the next transition is impossible!");
			
			return transition_handler;
		}


		/// <summary>
		/// Installs a handler built by the caller under the same one-at-a-time rule.
		/// </summary>
		public static TransitionHandler ApplyTransition (TransitionHandler handler)
		{
			if (!IsLoadingLevel())
				transition_handler = handler;
			else
				UnityEngine.Debug.LogError("SceneLoader: There is still a transition to the scene, so the next transition is impossible!");
			
			return transition_handler;
		}
		
		
		public static void LoadSplash()
		{
			CoroutineHandler.Start(SplashSequence());
		}
		
		/// <summary>
		/// Waits one frame, then requests each splash scene, splash_duration seconds apart, and
		/// finally the first scene. A request made while the previous transition is still running
		/// is logged and does nothing.
		/// </summary>
		static IEnumerator SplashSequence()
		{
			yield return new UnityEngine.WaitForEndOfFrame();
			var number = splash_scenes.Length;
			for (int i = 0; i < number; i++)
			{
				SwitchToScene(splash_scenes[i], TransitionMethod.Default);
				yield return new UnityEngine.WaitForSeconds(splash_duration);
			}
			
			SwitchToScene(first_scene, TransitionMethod.Default);
		}
		
		
		/// <summary>
		/// Null until the first use, which triggers the reflection scan.
		/// </summary>
		static List<ISceneOffer>	offers_list	= null;
		
		/// <summary>
		/// An empty offer is never added, and the same instance is never added twice.
		/// </summary>
		public static void AddOffer (ISceneOffer offer)
		{
			if (offer.IsEmpty()) return;
			
			if (offers_list == null)
				InitializeSceneOffers();
			
			if (!offers_list.Contains(offer)) offers_list.Add(offer);
		}
		
		public static void RemoveOffer (ISceneOffer offer)
		{
			if (offers_list != null)
				offers_list.Remove(offer);
		}
		
		public static void RemoveOffers<T>() where T : ISceneOffer
		{
			if (offers_list == null) return;
			
			// Iterates backwards so that RemoveAt does not shift entries not yet visited.
			for (int i = offers_list.Count-1; i >= 0; i--)
				if (offers_list[i] is T) offers_list.RemoveAt(i);
		}
		
		/// <summary>
		/// Returns the first offer of type T in list order, or the default value when none exists.
		/// </summary>
		public static T FindOffer<T>() where T : ISceneOffer
		{
			if (offers_list == null)
				InitializeSceneOffers();
			
			var n = offers_list.Count;
			for (int i = 0; i < n; i++)
				if (offers_list[i] is T)
					return (T)offers_list[i];
			
			return default(T);
		}
		
		static void InitializeSceneOffers()
		{
			offers_list	= new List<ISceneOffer>(4);

			// Assembly-CSharp is Unity's default assembly for game scripts, so only marked types
			// there are found.
			InitializeSceneOffers(System.AppDomain.CurrentDomain.Load("Assembly-CSharp"));
		}

        static void InitializeSceneOffers(System.Reflection.Assembly assembly)
		{
			var attribute	= typeof(InitializeSceneOfferAttribute);
			var types		= assembly.GetTypes();
			var n = types.Length;
			for (int i = 0; i < n; i++)
			{
				if (types[i].GetCustomAttributes(attribute, false).Length > 0)
				{
					try
					{
						// Each marked type needs a public parameterless constructor and must
						// implement ISceneOffer. Failures are logged, and scanning continues with
						// the next type.
						var offer = (ISceneOffer)Activator.CreateInstance(types[i]);
						if (!offer.IsEmpty()) offers_list.Add(offer);
					}
					catch (Exception e)
					{
						UnityEngine.Debug.LogError("SceneLoader: create offer error " + e);
					}
				}
			}
        }
		
		
		/// <summary>
		/// Sorts the offers ascending by priority, then walks from the end so the highest priority
		/// is tried first. Invalid offers are removed along the way; the backward walk keeps this
		/// safe. An exception in TryShow counts as Skipped.
		/// </summary>
		internal static OfferReply CheckAllOffers()
		{
			if (offers_list == null)
				InitializeSceneOffers();
			if (offers_list.Count > 0)
			{
				offers_list.Sort(SortByPriority);
				var cur_scene	= GetCurrentSceneName();
				var target_scene= _target_scene;
				for (int i = offers_list.Count - 1; i >= 0; i--)
				{
					if (offers_list[i].IsValid())
					{
						var offer_reply = OfferReply.Skipped;
						try
						{
							offer_reply = offers_list[i].TryShow(cur_scene, target_scene);
						}
						catch (Exception e)
						{
							UnityEngine.Debug.LogError ("SceneLoader: offer error " + e);
						}
						
						switch (offer_reply)
						{
						// Nothing external will resume the switch, so it continues at once and
						// remembers the target as suspended.
						case OfferReply.ShownNoAds:
                            suspended_scene = target_scene;
							ContinueSwitchSceneAfterAd();
							return OfferReply.ShownNoAds;
						// Returns without continuing, because the ad-closed event calls
						// ContinueSwitchSceneAfterAd later.
						case OfferReply.ShowWithAds:
                            suspended_scene = null;
							return OfferReply.ShowWithAds;
						default:
							break;
						}
					}
					else
						offers_list.RemoveAt(i);
				}
			}
			
            // Reached when every offer skipped, and also when there are no offers.
            suspended_scene = null;
			ContinueSwitchSceneAfterAd();
			return OfferReply.Skipped;
		}
		
		/// <summary>
		/// Compares priorities ascending, so int.MaxValue sorts last and is tried first.
		/// </summary>
		static int SortByPriority(ISceneOffer x, ISceneOffer y) {return x.priority.CompareTo(y.priority);}
		
		#region Loadables
		static List<ILoadable>	loaddable_list	= new List<ILoadable>();

		/// <summary>
		/// Loadables are unique by identifier, and a second one with the same identifier is
		/// ignored.
		/// </summary>
		public static void AddLoadable (ILoadable loadable)
		{
			var n = loaddable_list.Count;
			for (int i = 0; i < n; i++)
				if (loaddable_list[i].identifier == loadable.identifier)
					return;
			
			loaddable_list.Add(loadable);
		}
		
		/// <summary>
		/// Null loadables are ignored, and so are loadables that are already done.
		/// </summary>
		public static void RemoveLoadable (ILoadable loadable)
		{
			if (loadable == null || loadable.isDone) return;

			RemoveLoadable(loadable.identifier);
		}
		
		/// <summary>
		/// Disposes the first loadable with that identifier. It is taken out of the list only when
		/// no transition is active, which leaves the list untouched while a transition may be
		/// iterating it.
		/// </summary>
		public static void RemoveLoadable (string identifier)
		{
			if (string.IsNullOrEmpty(identifier)) return;
			
			var n = loaddable_list.Count;
			for (int i = 0; i < n; i++)
			{
				if (identifier == loaddable_list[i].identifier)
				{
					loaddable_list[i].Dispose();
					if (!IsLoadingLevel())
						loaddable_list.RemoveAt(i);
					
					return;
				}
			}
		}
		
		public static T FindLoadable<T>() where T : ILoadable
		{
			var n = loaddable_list.Count;
			for (int i = 0; i < n; i++)
				if (loaddable_list[i] is T)
					return (T)loaddable_list[i];
			
			return default(T);
		}
		
		
		public static bool IsResourcesAreWaiting ()
		{
			return loaddable_list.Count > 0;
		}
		
		/// <summary>
		/// Runs every queued loadable in order and then clears the queue. Nested IEnumerators are
		/// pushed onto a stack and run inline, so only non-enumerator yields reach the caller. Each
		/// loadable owns an equal share of the bar, so with 4 loadables, part 1 at progress 0.5
		/// targets 0.25 + 0.125 = 0.375. MoveTowards limits each step to Time.deltaTime.
		/// </summary>
		public static IEnumerator LoadResourcesAction()
		{
			if (IsResourcesAreWaiting())
			{
				string			loading_message	= null;
				ServiceMessage	service_mes		= null;
				float			load_percent	= 0f;
				
				for (int loading_part = 0; loading_part < loaddable_list.Count; loading_part++)
				{
					var loadable = loaddable_list[loading_part];
					var done_percent = loading_part * (1f / loaddable_list.Count);
					
					var instructions	= new Stack<IEnumerator>(1);
					instructions.Push(loadable.GetEnumerator());
					
					while (instructions.Count > 0)
					{
						var current = instructions.Peek();
						if (current.MoveNext())
						{
							var load_percent_next = done_percent + (loadable.progress / loaddable_list.Count);
							load_percent		= UnityEngine.Mathf.MoveTowards(load_percent, load_percent_next, UnityEngine.Time.deltaTime);
							ChangeLoadProgress(load_percent);
							
							var next = current.Current;
							if (next != null && next is IEnumerator)
							{
								instructions.Push((IEnumerator)next);
								continue;
							}
							else
							{
								yield return next;
								// The update message is shown while the loadable reports a
								// byte-progress string and hidden once that string is empty.
								var progress_string = loadable.GetProgressBytesString();
								if (!string.IsNullOrEmpty(progress_string))
								{
									if (!service_mes)
										service_mes = CreateUpdateMessage(out loading_message);
									service_mes.SetMessage(progress_string + " " + loading_message);
								}
								else if (service_mes)
								{
									service_mes = null;
									ServiceMessage.Hide(0);
								}
							}
						}
						else
							instructions.Pop();
					}
					
				}

				if (service_mes)
					ServiceMessage.Hide(0);
				
				loaddable_list.Clear();
			}
		}
		
		/// <summary>
		/// Picks Russian text for the Russian language and English for every other language, then
		/// shows the message at the bottom center.
		/// </summary>
		static ServiceMessage CreateUpdateMessage(out string message)
		{
			if (Languages.GetLanguage() == Languages.Language.Russian)
				message = " Пожалуйста, подождите, скачивается обновление.";
			else
				message = " Please wait, the update is downloading.";
			
			var service_mes = ServiceMessage.Show(message, 0);
			service_mes.SetPosition(TextAnchor.LowerCenter);
			service_mes.SetAlligment(TextAnchor.UpperRight);
			
			return service_mes;
		}
		#endregion
	}
	
	/// <summary>
	/// An offer that only manages screen sleep and never shows anything. Its priority is
	/// int.MaxValue, so CheckAllOffers tries it first, and it always returns Skipped.
	/// </summary>
	public abstract class SleeplessSceneBaseOffer : ISceneOffer
	{
		public abstract HashSet<string> ScenesList();
		
		public int priority {get{return int.MaxValue;}}
		
		public virtual bool IsNeverSleepScreen()
		{
			return false;
		}
		
		public bool IsValid() {return true;}
		
		/// <summary>
		/// When the offer is empty, it sets NeverSleep for the whole app before returning true, so
		/// an empty instance is never registered.
		/// </summary>
		public bool IsEmpty()
		{
			if (IsNeverSleepScreen() ||
				ScenesList() == null)
			{
				UnityEngine.Screen.sleepTimeout = UnityEngine.SleepTimeout.NeverSleep;
				return true;
			}
			else return false;
		}
		
		/// <summary>
		/// Only acts on a real scene change: scenes in ScenesList never sleep, and the others get a
		/// 60-second timeout.
		/// </summary>
		public OfferReply TryShow(string current_scene, string target_scene)
		{
			if (target_scene != current_scene)
			{
				if (IsNotSleep(target_scene))
					UnityEngine.Screen.sleepTimeout = UnityEngine.SleepTimeout.NeverSleep;
				else
					UnityEngine.Screen.sleepTimeout = 60;
			}
		
			return OfferReply.Skipped;
		}

		public virtual bool IsNotSleep(string target_scene)
		{
			return ScenesList().Contains(target_scene);
		}
		
		#region ISceneOffer realization
		/// <summary>
		/// Exposes the HashSet through the interface's ICollection return type.
		/// </summary>
		System.Collections.Generic.ICollection<string> ISceneOffer.ScenesList()
		{
			return ScenesList();
		}
		
		public string OfferScene()
		{
            return null;
		}
		#endregion
	}
}
