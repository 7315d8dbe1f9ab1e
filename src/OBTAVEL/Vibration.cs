using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// Static wrapper over a native Android vibration plugin; on any other platform every call is a
    /// no-op.
    /// </summary>
    public static class Vibration
    {
        private const string native_android_class_name = "com.psvplugins.nativevibration.Vibration";
        private const string settings_enabled = "vibroEnabled";
        private static AndroidJavaClass native_android_class = null;

        private const int code_invalid = -5;//Invalid state!
        /// <summary>
        /// Starts unknown, so the first IsEnabled or native call reads the saved choice; becomes
        /// code_invalid for good once the native class fails to load, after which SetEnabled can no
        /// longer turn vibration back on.
        /// </summary>
        private static int valid_state = code_unknown;

        const int code_unknown = -1;
        const int code_disabled = 0;
        const int code_enabled = 1;


        public static event System.Action<bool> OnVibroEnabled;

        /// <summary>
        /// This method applies the value to the vibration.
        /// </summary>
        /// <param name="enabled">If true, vibration allowed</param>
        /// <param name="save_settings">If true, setting will save</param>
        public static void SetEnabled(bool enabled, bool save_settings = false)
        {
            if (save_settings)
            {
                PlayerPrefs.SetInt(settings_enabled, enabled ? 1 : 0);

                NextFrameCall.SavePrefs();
            }

            // The invalid state is sticky, so enabling cannot revive a plugin that failed to load.
            if (valid_state != code_invalid) valid_state = enabled ? code_enabled : code_disabled;

            if (OnVibroEnabled != null) OnVibroEnabled(enabled);
        }

        /// <summary>
        /// If true, vibration allowed
        /// </summary>
        public static bool IsEnabled()
        {
            ReadSavedState();
            return valid_state == code_enabled;
        }


        /// <summary>
        /// Android device will vibrate for milliseconds milliseconds.
        /// </summary>
        public static void Vibrate(long milliseconds)
        {
            CallNative("Vibrate", milliseconds);
        }

        /// <summary>
        /// Pass in an array of ints that are the durations for which to turn on or off the vibrator in milliseconds. 
        /// The first value indicates the number of milliseconds to wait before turning the vibrator on. 
        /// The next value indicates the number of milliseconds for which to keep the vibrator on before turning it off. 
        /// Subsequent values alternate between durations in milliseconds to turn the vibrator off or to turn the vibrator on.
        /// </summary>
        public static void VibratePattern(long[] pattern)
        {
            CallNative("VibratePattern", pattern);
        }

        /// <summary>
        /// This method allows you to cancel vibration.
        /// </summary>
        public static void Cancel()
        {
            CallNative("Stop");
        }

        public static bool IsAllowPlatform(RuntimePlatform platform)
        {
            return platform == RuntimePlatform.Android;
        }

        private static void ReadSavedState()
        {
            // The saved choice is read lazily on the first IsEnabled or native call, and only while
            // the state is still unknown; a missing key counts as enabled.
            if (valid_state == code_unknown) valid_state = PlayerPrefs.GetInt(settings_enabled, code_enabled);
        }

        private static void CallNative (string nameMethod, params object[] args)
        {
            ReadSavedState();

            // Disabled or invalid state skips the native call entirely, so Vibrate, VibratePattern
            // and Cancel all do nothing.
            if (valid_state != code_enabled) return;

            if (Application.platform == RuntimePlatform.Android)
            {

                try
                {
                    if (native_android_class == null)
                    {
                        native_android_class = new AndroidJavaClass(native_android_class_name);

                        // A Java class that failed to resolve can come back with a zero raw
                        // pointer instead of throwing, so both outcomes mark the plugin invalid.
                        if (native_android_class == null || native_android_class.GetRawClass() == System.IntPtr.Zero)
                        {
                            valid_state = code_invalid;
                            return;
                        }
                    }

                    native_android_class.CallStatic(nameMethod, args);
                }
                catch
                {
                    Debug.LogError("Vibration: " + native_android_class_name + " class not found!");
                    valid_state = code_invalid;
                }

            }
        }
    }
}
