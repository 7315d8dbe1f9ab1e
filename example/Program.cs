using System;
using System.Globalization;
using System.IO;
using System.Linq;
using OBTAVEL.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
	/// <summary>
	/// The start: plays the engine's part. It builds the scenes, boots the game as a device would
	/// (the build's first scene, then the splash to the scene asked for) and runs the commands read
	/// from standard input; the game's own log lines are the output.
	/// </summary>
	public static class Program
	{
		static readonly Vector3 centre = new Vector3(Screen.width / 2f, Screen.height / 2f);
		const string Usage = "usage: Example [InitScene|MainMenu|Game]";
		static readonly string[] panels = { "MissionsIndicatorsPanel", "StartMissionPanel", "PurchasePanel", "PausePanel", "TimerPanel",
			"WaterGatheringPanel", "MoneyBagsGatheringPanel", "MissionCompletePanel", "MissionFailedPanel" };

		static int Main(string[] args)
		{
			string scene = args.Length > 0 ? args[0] : "Game";
			Host.PersistentDataPath = Environment.GetEnvironmentVariable("CITY_DRIVER_SAVE") ?? Path.Combine(Path.GetTempPath(), "city-driver-example");
			if (int.TryParse(Environment.GetEnvironmentVariable("CITY_DRIVER_SEED") ?? "1", out int seed))
				UnityEngine.Random.InitState(seed);
			Scenes.Register();
			if (!SceneManager.GetSceneByName(scene).IsValid())
			{
				Console.Error.WriteLine(Usage);
				return 1;
			}
			Scenes.Start(scene);
			Commands(Console.In);
			return 0;
		}

		/// <summary>
		/// Runs the commands read until quit or the input's end, then writes the save as Unity does
		/// when the application quits.
		/// </summary>
		public static void Commands(TextReader input)
		{
			string line;
			while (!Host.QuitRequested && (line = input.ReadLine()) != null)
			{
				var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0 || words[0].StartsWith("#"))
					continue;
				Console.WriteLine("> " + line.Trim());
				Run(words);
			}
			PlayerPrefs.Save();
		}

		static void Run(string[] words)
		{
			string arg = words.Length > 1 ? words[1] : "";
			switch (words[0])
			{
				case "wait":
					if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
						goto default;
					Host.Run(seconds);
					break;
				case "touch":
					Host.PointerDown(centre);
					break;
				case "release":
					Host.PointerUp();
					break;
				case "swipe":
					if (arg != "left" && arg != "right")
						goto default;
					Swipe(arg == "right");
					break;
				case "tap":
					var target = GameObject.Find(arg);
					if (target == null)
						Console.WriteLine("no active object " + arg);
					else
						Host.Click(target);
					break;
				case "load":
					if (!SceneManager.GetSceneByName(arg).IsValid())
					{
						Console.WriteLine(Usage);
						break;
					}
					SceneLoaderBase.SwitchToScene(arg);
					Scenes.Settle(arg);
					break;
				case "state":
					Console.WriteLine(State());
					break;
				case "quit":
					Host.QuitRequested = true;
					break;
				default:
					Console.WriteLine("commands: wait SECONDS, touch, release, swipe left|right, tap NAME, load SCENE, state, quit");
					break;
			}
		}

		/// <summary>
		/// A finger put down (lifted first if it was held), moved 160 px sideways over four frames and
		/// lifted; a held touch is put back.
		/// </summary>
		public static void Swipe(bool right)
		{
			bool held = Input.GetMouseButton(0);
			if (held)
			{
				Host.PointerUp();
				Host.Frame();
			}
			Host.PointerDown(centre);
			Host.Frame();
			for (int i = 1; i <= 4; i++)
			{
				Host.PointerMove(centre + new Vector3((right ? 40 : -40) * i, 0));
				Host.Frame();
			}
			Host.PointerUp();
			Host.Frame();
			if (held)
				Host.PointerDown(centre);
		}

		static string State()
		{
			string state = "scene=" + SceneManager.GetActiveScene().name;
			if (MissionsController.instance != null)
			{
				var car = CarController.instance;
				state += " mission=" + MissionsController.CurrentMission + " state=" + MissionsController.CurrentState + " coins=" + CoinsManager.instance.Coins
					+ " road=" + (car.currentRoad == null ? "-" : car.currentRoad.coordinates.ToString().Replace(" ", "")) + " drive=" + car.CurrentDriveMode;
			}
			return state + " panels=" + string.Join(",", panels.Where(name => GameObject.Find(name) != null));
		}
	}
}
