// Stand-in for Unity's small engine types: Sprite, Screen, SleepTimeout, GL, TextMesh, the Android
// Java bridge (a device stand-in that logs its calls) and the engine's enums.
using System;
using System.Linq;

namespace UnityEngine
{
	public class Sprite : Object
	{
		// The picture's size in pixels (set by whoever creates the sprite; used by SetNativeSize).
		public Rect rect { get; set; }
	}

	public static class Screen
	{
		static Screen() { Host.OnReset += () => sleepTimeout = SleepTimeout.SystemSetting; }

		public static int width { get; } = 1080;
		public static int height { get; } = 1920;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class GL
	{
		// No renderer here: nothing to clear.
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
	}

	public class TextMesh : Component { }

	// The device's Java side: every class resolves, and a static call is written to the log.
	public class AndroidJavaClass
	{
		static int next_handle;
		readonly string class_name;
		readonly IntPtr handle;

		public AndroidJavaClass(string className)
		{
			class_name = className;
			handle = new IntPtr(++next_handle);
		}

		public IntPtr GetRawClass() { return handle; }

		public void CallStatic(string methodName, params object[] args)
		{
			Debug.Log("AndroidJavaClass " + class_name + "." + methodName + "(" + string.Join(", ", args.Select(Show)) + ")");
		}

		static string Show(object arg)
		{
			return arg is Array a ? "[" + string.Join(", ", a.Cast<object>()) + "]" : Convert.ToString(arg);
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
		LinuxPlayer = 13, LinuxEditor = 16
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
		Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
		Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian,
		SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese,
		ChineseSimplified, ChineseTraditional, Unknown
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum TextAnchor
	{
		UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
	}
}
