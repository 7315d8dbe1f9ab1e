using System;
using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// Game pause: stops scaled time and tells the listeners (audio pauses the listener).
    /// </summary>
    public static class PauseManager
    {
        public static event Action<bool> OnPause;

        public static void SetPause(bool pause)
        {
            Time.timeScale = pause ? 0f : 1f;

            if (OnPause != null) OnPause(pause);
        }
    }
}
