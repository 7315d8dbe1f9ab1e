using System;
using System.Collections;
using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// Defers work to the next frame.
    /// </summary>
    public static class NextFrameCall
    {
        /// <summary>
        /// The runner a save is waiting on; a save is pending only while that runner lives.
        /// </summary>
        private static MonoBehaviour save_runner;

        public static void Add(Action action)
        {
            CoroutineHandler.Start(CallNextFrame(action));
        }

        /// <summary>
        /// Writes PlayerPrefs to disk next frame; many calls in one frame save once.
        /// </summary>
        public static void SavePrefs()
        {
            if (save_runner) return;

            save_runner = CoroutineHandler.GetRunner();
            Add(() =>
            {
                save_runner = null;
                PlayerPrefs.Save();
            });
        }

        private static IEnumerator CallNextFrame(Action action)
        {
            yield return null;
            action();
        }
    }
}
