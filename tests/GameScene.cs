using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Example;
using OBTAVEL;
using OBTAVEL.AssetBundles;
using OBTAVEL.Audio;
using UnityEngine;
using UnityEngine.SceneManagement;

// A scene of the example started as a new run of the application would start it: the engine and
// the framework's static state reset, a fresh save, seeded random numbers, the placeholder sounds.
static class GameScene
{
	const BindingFlags Static = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
	public static readonly List<string> Log = Framework.Log;

	public static void Start(string scene = "Game", int seed = 1)
	{
		Framework.Stop();
		Host.Reset();
		Log.Clear();
		SceneLoaderTests.ResetLoader();
		Example.Scenes.UsePlaceholderSounds();
		BundlesManager.Init();
		Framework.Renew();
		typeof(BundlesManager).GetProperty("prepareNowIndex").SetValue(null, 0);
		((IDictionary<string, object>)typeof(BufferManager).GetField("vars", Static).GetValue(null)).Clear();
		TouchController.Active = true;
		typeof(TouchController).GetField("isTouchActive", Static).SetValue(null, false);
		Random.InitState(seed);
		Example.Scenes.Register();
		Example.Scenes.Start(scene);
	}

	public static string Active { get { return SceneManager.GetActiveScene().name; } }

	public static void Tap(string name) { Host.Click(GameObject.Find(name)); }

	// Frames until the condition holds, at most the seconds given; whether it held.
	public static bool RunUntil(System.Func<bool> condition, float seconds)
	{
		for (float t = 0; t < seconds; t += Host.FrameTime)
		{
			if (condition()) return true;
			Host.Frame();
		}
		return condition();
	}
}
