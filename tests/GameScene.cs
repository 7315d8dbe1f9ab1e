using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using OBTAVEL.AssetBundles;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// A scene of the example started as a new run of the application would start it (Framework.Reset,
// a fresh save, seeded random numbers, the placeholder sounds), and the player's moves on it.
static class GameScene
{
	const BindingFlags Static = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
	static readonly Vector3 centre = new Vector3(Screen.width / 2f, Screen.height / 2f);
	public static readonly List<string> Log = Framework.Log;

	public static void Start(string scene = "Game", int seed = 1)
	{
		Framework.Reset();
		Example.Scenes.UsePlaceholderSounds();
		BundlesManager.Init();
		((IDictionary<string, object>)typeof(BufferManager).GetField("vars", Static).GetValue(null)).Clear();
		TouchController.Active = true;
		typeof(TouchController).GetField("isTouchActive", Static).SetValue(null, false);
		Random.InitState(seed);
		Example.Scenes.Register();
		Example.Scenes.Start(scene);
	}

	// A new run of the Game scene with a save holding the coins and the missions completed: the
	// scene is opened again to read it, as a later run with that save would.
	public static void Start(int seed, int coins, params Mission[] completed)
	{
		Start("Game", seed);
		PlayerPrefs.SetInt("Coins", coins);
		GameSettings.IsPoliceMissionCompleted = completed.Contains(Mission.Police);
		GameSettings.IsTaxiMissionCompleted = completed.Contains(Mission.Taxi);
		GameSettings.IsFireFightMissionCompleted = completed.Contains(Mission.FireFight);
		SceneManager.LoadScene("Game");
		Host.Run(0.5f);
	}

	public static string Active { get { return SceneManager.GetActiveScene().name; } }

	// Whether an active object of that name is in the scene.
	public static bool Shown(string name) { return GameObject.Find(name) != null; }

	public static string Text(string name) { return GameObject.Find(name).GetComponent<Text>().text; }

	public static List<GameObject> Live(string pool) { return PoolManager.GetPoolByName(pool).pooledObjects.Where(o => o.activeSelf).ToList(); }

	// Pointer clicks on the active objects of these names, in turn.
	public static void Tap(params string[] names)
	{
		foreach (string name in names)
			Host.Click(GameObject.Find(name));
	}

	public static void Touch() { Host.PointerDown(centre); }

	// Frames until the condition holds, at most the seconds given; it must hold by then.
	public static void Until(System.Func<bool> condition, float seconds)
	{
		bool held;
		for (float t = 0; !(held = condition()) && t < seconds; t += Host.FrameTime)
			Host.Frame();
		Assert.True(held, "not reached in " + seconds + " s");
	}
}
