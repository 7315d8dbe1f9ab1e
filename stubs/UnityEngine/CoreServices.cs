// Stand-in for Unity's Debug, PlayerPrefs, Application, Resources, ScriptableObject and
// SceneManagement: the log goes to standard output, prefs to a file, scenes to the host's builders.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		/// <summary>
		/// Always true here; Unity gives false in a release build.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception); }

		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
			// Non-exception entries get an empty stack trace, and exceptions get the message in
			// its place; Unity passes a real trace.
			Application.Raise(text, type == LogType.Exception ? text : "", type);
		}
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (var line in File.ReadAllLines(FilePath))
					{
						var parts = line.Split('\t');
						if (parts.Length != 3) continue;
						string key = Uri.UnescapeDataString(parts[0]), text = Uri.UnescapeDataString(parts[2]);
						values[key] = parts[1] == "i" ? int.Parse(text, CultureInfo.InvariantCulture)
							: parts[1] == "f" ? float.Parse(text, CultureInfo.InvariantCulture) : (object)text;
					}
				return values;
			}
		}

		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetFloat(string key, float value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { return Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }

		public static void Save()
		{
			var lines = Values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t"
				+ Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
			File.WriteAllLines(FilePath, lines);
		}

		internal static void Reset() { values = null; }
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		public static RuntimePlatform platform { get { return Host.Platform; } }
		public static NetworkReachability internetReachability { get { return Host.InternetReachability; } }
		public static SystemLanguage systemLanguage { get { return Host.SystemLanguage; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }

		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(Host.PersistentDataPath);
				return Host.PersistentDataPath;
			}
		}

		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			Host.QuitRequested = true;
		}

		internal static void Raise(string condition, string trace, LogType type) { logMessageReceived?.Invoke(condition, trace, type); }
	}

	public static class Resources
	{
		public static T Load<T>(string path) where T : Object { return Host.resources.TryGetValue(path, out var asset) ? asset as T : null; }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			Lifecycle.Call(so, "Awake");
			Lifecycle.Call(so, "OnEnable");
			return so;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }

		public string name { get; }
		public int buildIndex { get; }
		public bool IsValid() { return name != null; }
	}

	public static class SceneManager
	{
		static Scene active = new Scene("", -1);
		static SceneLoad pending;

		public static Scene GetActiveScene() { return active; }

		public static Scene GetSceneByName(string name)
		{
			// Finds any scene listed by the host; Unity searches only the scenes that are loaded.
			int index = Host.scenes.FindIndex(s => s.name == name);
			return index < 0 ? default(Scene) : new Scene(name, index);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { LoadSceneAsync(sceneName, mode); }
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { LoadSceneAsync(sceneBuildIndex, mode); }

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			int index = Host.scenes.FindIndex(s => s.name == sceneName);
			if (index < 0)
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
				return null;
			}
			return LoadSceneAsync(index, mode);
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
		{
			// The index is not checked. A bad index fails later in ProcessPending, where Unity
			// logs an error and returns null.
			pending = new SceneLoad { index = sceneBuildIndex, mode = mode };
			return pending;
		}

		internal static void ProcessPending()
		{
			var load = pending;
			if (load == null) return;
			pending = null;
			if (load.mode == LoadSceneMode.Single) Host.UnloadScene();
			var scene = Host.scenes[load.index];
			active = new Scene(scene.name, load.index);
			Time.timeSinceLevelLoad = 0f;
			scene.build();
			load.SetDone();
		}

		internal static void Reset()
		{
			active = new Scene("", -1);
			pending = null;
		}

		sealed class SceneLoad : AsyncOperation
		{
			internal int index;
			internal LoadSceneMode mode;
		}
	}
}
