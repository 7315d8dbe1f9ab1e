using System;
using System.Collections;
using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// Runs coroutines for code that has no MonoBehaviour, on a runner object kept across scenes
    /// and made again when it is gone.
    /// </summary>
    public static class CoroutineHandler
    {
        private class Runner : MonoBehaviour
        {
        }

        private static Runner runner;

        internal static MonoBehaviour GetRunner()
        {
            if (!runner)
            {
                GameObject runner_object = new GameObject("[CoroutineHandler]");
                UnityEngine.Object.DontDestroyOnLoad(runner_object);
                runner = runner_object.AddComponent<Runner>();
            }
            return runner;
        }

        public static Coroutine Start(IEnumerator routine)
        {
            return GetRunner().StartCoroutine(routine);
        }

        /// <summary>
        /// Runs the routine, then on_complete; a stopped routine doesn't call it.
        /// </summary>
        /// <param name="skip_frame_before">Wait one frame before the routine starts.</param>
        /// <param name="skip_frame_after">Wait one frame between the routine's end and on_complete.</param>
        public static Coroutine Start(IEnumerator routine, Action on_complete, bool skip_frame_before, bool skip_frame_after)
        {
            return Start(RunAndComplete(routine, on_complete, skip_frame_before, skip_frame_after));
        }

        public static void Stop(Coroutine coroutine)
        {
            if (coroutine != null && runner)
            {
                runner.StopCoroutine(coroutine);
            }
        }

        private static IEnumerator RunAndComplete(IEnumerator routine, Action on_complete, bool skip_frame_before, bool skip_frame_after)
        {
            if (skip_frame_before) yield return null;
            yield return routine;
            if (skip_frame_after) yield return null;
            if (on_complete != null) on_complete();
        }
    }
}
