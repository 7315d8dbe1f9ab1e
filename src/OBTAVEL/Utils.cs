using System;
using System.Globalization;
using UnityEngine;

namespace OBTAVEL
{
    public static class Utils
    {
        /// <summary>
        /// Length in seconds of the animator's clip with this name, 0 when it has none.
        /// </summary>
        public static float GetClipLength(Animator animator, string clip_name)
        {
            if (animator && animator.runtimeAnimatorController)
            {
                foreach (AnimationClip clip in animator.runtimeAnimatorController.animationClips)
                {
                    if (clip && clip.name == clip_name) return clip.length;
                }
            }
            Debug.LogWarning("Utils: Animation clip '" + clip_name + "' is not found");
            return 0f;
        }

        /// <summary>
        /// True when at least the given hours have passed since the UTC time stored under the key
        /// by SetCurrentTimeToPref, or when none is stored.
        /// </summary>
        public static bool HasTimePassed(string pref_key, int hours)
        {
            long ticks;
            if (!long.TryParse(PlayerPrefs.GetString(pref_key, ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks))
            {
                return true;
            }
            return DateTime.UtcNow - new DateTime(ticks, DateTimeKind.Utc) >= TimeSpan.FromHours(hours);
        }

        public static void SetCurrentTimeToPref(string pref_key)
        {
            PlayerPrefs.SetString(pref_key, DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture));
            NextFrameCall.SavePrefs();
        }

        /// <summary>
        /// The objects' names joined by ", " (a missing one shows as "null").
        /// </summary>
        public static string ConvertToString(UnityEngine.Object[] objects)
        {
            if (objects == null) return "null";

            string[] names = new string[objects.Length];
            for (int i = 0; i < objects.Length; i++)
            {
                names[i] = objects[i] ? objects[i].name : "null";
            }
            return string.Join(", ", names);
        }

        /// <summary>
        /// The enum value named (any case), else default_value.
        /// </summary>
        public static T ToEnum<T>(string value, T default_value) where T : struct
        {
            T result;
            if (Enum.TryParse(value, true, out result) && Enum.IsDefined(typeof(T), result))
            {
                return result;
            }
            return default_value;
        }

        /// <summary>
        /// Calls on_complete with the operation when it is done (at once if it already is).
        /// </summary>
        public static void OnComplete(AsyncOperation operation, Action<AsyncOperation> on_complete)
        {
            if (operation.isDone)
            {
                on_complete(operation);
            }
            else
            {
                operation.completed += on_complete;
            }
        }
    }
}
