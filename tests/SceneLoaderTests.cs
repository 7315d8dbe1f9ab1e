/*
 * Tests the scene loader by advancing simulated frames with Host and then checking
 * GameScene.Active, the ServiceFade alpha and the captured log messages. Before each test the
 * constructor resets the Framework, registers four scenes, runs StaticAwake once per process,
 * hooks the log and loads InitScene. Each test therefore starts in InitScene with an empty list of
 * errors. Dispose removes the log hook, so a later test instance never writes into an earlier
 * instance's lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OBTAVEL;
using OBTAVEL.Linker;
using OBTAVEL.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Scene loader: switches, simulated transitions, splash, offers, loadables, the sleepless offer.
[Collection("engine")]
public class SceneLoaderTests : IDisposable
{
	/// <summary>
	/// The flag is static because xUnit builds a new instance for every test, and StaticAwake must
	/// only run on the first one.
	/// </summary>
	static bool awoken;
	/// <summary>
	/// Tests assert on substrings of these messages, such as "Null scene" and "still a transition".
	/// </summary>
	readonly List<string> errors = new List<string>(), logs = new List<string>();

	public SceneLoaderTests()
	{
		Framework.Reset();
		// Each factory captures its own copy of the loop variable, so the roots are named
		// InitSceneRoot, SplashRoot, MainMenuRoot and GameRoot.
		foreach (var name in new[] { "InitScene", "Splash", "MainMenu", "Game" })
			Host.RegisterScene(name, () => new GameObject(name + "Root"));
		// ManagerGoogle's ad-closed events are subscribed once, as at start.
		if (!awoken) { SceneLoaderBase.StaticAwake(); awoken = true; }
		// The hook is added before InitScene loads, so messages from that load are captured too.
		Application.logMessageReceived += OnLog;
		SceneManager.LoadScene("InitScene");
		// The scene requested by LoadScene only becomes active after a frame, and every test
		// expects InitScene to be active when it starts.
		Host.Frame();
	}

	public void Dispose() { Application.logMessageReceived -= OnLog; }

	/// <summary>
	/// Only LogType.Error goes to errors; warnings, asserts and plain logs all go to logs.
	/// </summary>
	void OnLog(string text, string trace, LogType type) { (type == LogType.Error ? errors : logs).Add(text); }

	/// <summary>
	/// This throws if ServiceFade does not exist, so it is only read while a fade object is
	/// present.
	/// </summary>
	static float FadeAlpha { get { return GameObject.Find("ServiceFade").GetComponent<Image>().color.a; } }

	class Offer : ISceneOffer
	{
		public int prio;
		public OfferReply reply = OfferReply.Skipped;
		public bool valid = true, fail;
		public List<string> shown = new List<string>();
		public int priority { get { return prio; } }
		public bool IsEmpty() { return false; }
		public bool IsValid() { return valid; }
		/// <summary>
		/// The call is recorded before the throw, so a failing offer still shows that it was tried.
		/// </summary>
		public OfferReply TryShow(string current, string target)
		{
			shown.Add(current + ">" + target);
			if (fail) throw new InvalidOperationException("offer broke");
			return reply;
		}
		public ICollection<string> ScenesList() { return null; }
		public string OfferScene() { return null; }
	}

	/// <summary>
	/// Runs for one frame per step and records the active scene on each frame.
	/// </summary>
	class Job : LoadableObject
	{
		public readonly List<string> seen = new List<string>();
		readonly int steps;
		int step;
		public Job(string id, int steps) : base(id) { this.steps = steps; }
		/// <summary>
		/// With 4 steps, the progress after two frames is 2/4 = 0.5.
		/// </summary>
		public override float progress { get { return isDone ? 1 : (float)step / steps; } }
		protected override IEnumerator GetInstruction()
		{
			// step is a field rather than a local, so progress can see the loop counter between
			// frames.
			for (step = 0; step < steps; step++)
			{
				seen.Add(GameScene.Active);
				yield return null;
			}
		}
	}

	[Fact]
	public void SwitchToScene_FadesOut_LoadsTarget_AndFadesBackIn()
	{
		int obscured = 0;
		Action count = () => obscured++;
		SceneLoaderBase.OnScreenObscured += count;
		var handler = SceneLoader.SwitchToScene(Scenes.MainMenu, TransitionMethod.Fade);
		// At 0.3 s the fade is partway through: the loader is still busy and the old scene is
		// still shown.
		Host.Run(0.3f);
		Assert.True(SceneLoaderBase.IsLoadingLevel());
		Assert.Equal("InitScene", GameScene.Active);
		Assert.InRange(FadeAlpha, 0.2f, 0.9f);

		Host.Run(2f);
		SceneLoaderBase.OnScreenObscured -= count;
		Assert.NotNull(handler);
		Assert.Equal("MainMenu", GameScene.Active);
		Assert.Equal(1, obscured);
		// The fade object is still found after the switch, so FadeAlpha can read its alpha of 0.
		Assert.Equal(0f, FadeAlpha);
		Assert.False(SceneLoaderBase.IsLoadingLevel());
	}

	[Fact]
	public void SwitchToScene_Rules_Immediately_Default_Refused()
	{
		// Immediately: no fade object at all, the scene is there a few frames later.
		SceneLoader.SwitchToScene(Scenes.Game, TransitionMethod.Immediately);
		Host.Run(0.2f);
		Assert.Equal("Game", GameScene.Active);
		Assert.False(SceneLoaderBase.IsLoadingLevel());
		Assert.Null(GameObject.Find("ServiceFade"));

		// Default takes the settings' method and duration.
		OBTAVELSettings.settings.transition_method = TransitionMethod.Immediately;
		SceneLoaderBase.SwitchToScene("MainMenu");
		Host.Run(0.2f);
		Assert.Equal("MainMenu", GameScene.Active);
		Assert.Null(GameObject.Find("ServiceFade"));

		// No target, and a second switch while one runs, are refused.
		Assert.Null(SceneLoaderBase.SwitchToScene(""));
		var first = SceneLoaderBase.SwitchToScene("Game", TransitionMethod.Fade, 0.1f);
		// While the first switch runs, a second one returns the first handler and leaves the
		// target unchanged.
		Assert.Same(first, SceneLoaderBase.SwitchToScene("InitScene"));
		Assert.Equal("Game", SceneLoaderBase.GetTargetSceneName());
		Host.Run(1f);
		Assert.Equal("Game", GameScene.Active);
		Assert.Contains(errors, e => e.Contains("Null scene"));
		Assert.Contains(errors, e => e.Contains("still a transition"));
	}

	[Fact]
	public void SimulateTransition_RunsCallbackWhileObscured_WithOrWithoutInterstitial()
	{
		var root = GameObject.Find("InitSceneRoot");
		float alpha_at_call = -1;
		// The callback records the alpha at the moment it runs; a value of 1 means the screen was
		// fully covered.
		SceneLoaderBase.SimulateTransition(() => alpha_at_call = FadeAlpha, false);
		Host.Run(1.5f);
		Assert.Equal(1f, alpha_at_call);
		Assert.False(SceneLoaderBase.IsLoadingLevel());
		Assert.Equal(0f, FadeAlpha);
		// UnityEngine.Object converts to false once destroyed, so a true value shows that
		// InitScene was not reloaded.
		Assert.True(root);

		// With the interstitial the ad's close continues it; a failing callback is only logged.
		SceneLoaderBase.SimulateTransition(() => { throw new Exception("callback broke"); }, true, 0.1f);
		Host.Run(1f);
		Assert.Contains("ManagerGoogle.ShowInterstitial: no ad shown", logs);
		Assert.False(SceneLoaderBase.IsLoadingLevel());
		Assert.Contains(errors, e => e.Contains("callback broke"));
		Assert.Equal("InitScene", GameScene.Active);
	}

	[Fact]
	public void StaticAwake_InInitScene_ShowsSplashThenFirstScene()
	{
		var settings = OBTAVELSettings.settings;
		settings.splash_scenes = new[] { "Splash" };
		settings.splash_duration = 2f;
		settings.transition_duration = 0.2f;
		// StaticAwake is called again here so that it reads the splash settings just set; the
		// constructor's guard does not apply to this call.
		SceneLoaderBase.StaticAwake();
		Host.Run(1f);
		Assert.Equal("Splash", GameScene.Active);
		Host.Run(2f);
		Assert.Equal("MainMenu", GameScene.Active);

		// Outside the init scene no splash starts.
		SceneLoaderBase.StaticAwake();
		Host.Run(1f);
		Assert.Equal("MainMenu", GameScene.Active);

		// The example's menu: its play button leads to the game.
		Example.Scenes.MainMenu();
		GameObject.Find("PlayButton").GetComponent<Button>().onClick.Invoke();
		Host.Run(1f);
		Assert.Equal("Game", GameScene.Active);
	}

	[Fact]
	public void Offers_ByPriority_ErrorsSkipped_AdHoldsTheSwitch()
	{
		var broken = new Offer { prio = 30, fail = true };
		var ad = new Offer { prio = 20, reply = OfferReply.ShowWithAds };
		var low = new Offer { prio = 10 };
		var invalid = new Offer { prio = 40, valid = false };
		// Order of handling by priority: the invalid offer (40) is passed over, the broken one
		// (30) throws, and the ad (20) stops the chain before low (10) is reached. The ad is added
		// twice, yet it is shown only once.
		foreach (var o in new[] { low, ad, broken, invalid, ad })
			SceneLoaderBase.AddOffer(o);

		SceneLoaderBase.SwitchToScene("Game", TransitionMethod.Immediately);
		Host.Run(1f);
		// The broken offer is logged and skipped; the ad offer took over, so nothing loads.
		Assert.Equal(new[] { "InitScene>Game" }, broken.shown);
		Assert.Single(ad.shown);
		Assert.Empty(low.shown);
		Assert.Empty(invalid.shown);
		Assert.Equal("InitScene", GameScene.Active);
		Assert.Null(SceneLoaderBase.GetSuspendedSceneName());

		// The ad-closed subscription made by StaticAwake resumes the switch that was held.
		ManagerGoogle.ShowInterstitial();
		Host.Run(0.3f);
		Assert.Equal("Game", GameScene.Active);

		// An offer shown without ads remembers where the player was going and goes on.
		SceneLoaderBase.RemoveOffer(ad);
		low.reply = OfferReply.ShownNoAds;
		SceneLoaderBase.SwitchToScene("MainMenu", TransitionMethod.Immediately);
		Host.Run(0.3f);
		Assert.Equal("MainMenu", SceneLoaderBase.GetSuspendedSceneName());
		Assert.Equal("MainMenu", GameScene.Active);
		// FindOffer returns low, so removing ad left the other offers registered.
		Assert.Same(low, SceneLoaderBase.FindOffer<Offer>());
	}

	[Fact]
	public void Loadables_RunBeforeTheSceneLoads_WithProgressAndLoadingUI()
	{
		var job = new Job("job", 4);
		var progress = new List<float>();
		Action<float> report = p => progress.Add(p);
		SceneLoaderBase.OnLoadProgressChange += report;
		job.Preload();
		// The second "job" shares its id with the preloaded one, and FindLoadable still returns
		// the first.
		SceneLoaderBase.AddLoadable(new Job("job", 2));
		Assert.Same(job, SceneLoaderBase.FindLoadable<Job>());

		SceneLoaderBase.SwitchToScene("Game", TransitionMethod.Fade, 0.1f);
		bool ui_shown = false;
		// LoadingUI is polled every frame because it may exist only while the load is running.
		for (int i = 0; i < 30; i++)
		{
			Host.Frame();
			ui_shown |= GameObject.Find("LoadingUI") != null;
		}
		SceneLoaderBase.OnLoadProgressChange -= report;
		// All four steps ran while InitScene was active, so the loadable finished before the
		// target scene loaded.
		Assert.Equal(new[] { "InitScene", "InitScene", "InitScene", "InitScene" }, job.seen);
		Assert.True(job.isDone);
		Assert.True(ui_shown);
		Assert.True(progress[progress.Count - 1] > 0);
		// Comparing the reports with their sorted copy shows that progress never goes down.
		Assert.Equal(progress, progress.OrderBy(p => p));
		Assert.Equal("Game", GameScene.Active);
		Assert.False(SceneLoaderBase.IsResourcesAreWaiting());
	}

	[Fact]
	public void LoadableObject_LoadOnZeroScene_NecessaryFor_Remove_AndDownloadMessage()
	{
		// With no transition it loads at once.
		var now = new Job("now", 2);
		now.LoadOnZeroScene();
		Host.Run(0.2f);
		Assert.True(now.isDone);

		// A background load the target scene needs holds the switch until it is done.
		var needed = new Job("needed", 20);
		needed.SetNecessaryFor(new[] { "Game" });
		needed.LoadAsync();
		SceneLoaderBase.SwitchToScene("Game", TransitionMethod.Immediately);
		// Started during the transition, a zero-scene load joins it.
		var joined = new Job("joined", 3) { content_length = 3 * 1024 * 1024 };
		joined.LoadOnZeroScene();
		Assert.True(SceneLoaderBase.IsResourcesAreWaiting());
		var messages = new List<string>();
		for (int i = 0; i < 10; i++)
		{
			Host.Frame();
			var label = GameObject.Find("ServiceMessage");
			if (label) messages.Add(label.GetComponent<Text>().text);
		}
		Assert.Contains(messages, m => m.StartsWith("1.0/3.0 MB  Please wait"));
		// The label is gone once the loads finish, even though the switch has not happened yet.
		Assert.Null(GameObject.Find("ServiceMessage"));
		Assert.Equal("InitScene", GameScene.Active);
		Host.Run(1f);
		Assert.True(needed.isDone && joined.isDone);
		Assert.Equal("Game", GameScene.Active);

		// Removing a waiting loadable outside a transition disposes it.
		var removed = new Job("removed", 1);
		removed.Preload();
		// The job is removed by its id string rather than by its reference.
		SceneLoaderBase.RemoveLoadable("removed");
		Assert.True(removed.isDone);
		Assert.False(SceneLoaderBase.IsResourcesAreWaiting());
	}

	[Fact]
	public void SleeplessOffer_KeepsTheScreenOnInGameOnly()
	{
		Assert.NotNull(SceneLoaderBase.FindOffer<SleeplessSceneOffer>());
		SceneLoader.SwitchToScene(Scenes.Game, TransitionMethod.Immediately);
		Host.Run(0.2f);
		Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
		SceneLoader.SwitchToScene(Scenes.MainMenu, TransitionMethod.Immediately);
		Host.Run(0.2f);
		// Leaving Game switches the sleepless offer back to a timeout of 60.
		Assert.Equal(60, Screen.sleepTimeout);
		// The lowercase name still matches, so the scene name check ignores case.
		Assert.True(SceneLoaderBase.IsSceneActive("mainmenu"));
	}
}
