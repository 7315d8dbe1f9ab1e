using System;
using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// Passes on the application's pause and resume; the agent object is made, and kept across
    /// scenes, when the first listener subscribes.
    /// </summary>
    public class ApplicationEventAgent : MonoBehaviour
    {
        private static ApplicationEventAgent agent;
        private static Action<bool> on_pause;

        public static event Action<bool> OnPause
        {
            add
            {
                if (!agent)
                {
                    GameObject agentObject = new GameObject("[ApplicationEventAgent]");
                    DontDestroyOnLoad(agentObject);
                    agent = agentObject.AddComponent<ApplicationEventAgent>();
                }
                on_pause += value;
            }
            remove
            {
                on_pause -= value;
            }
        }

        private void OnApplicationPause(bool pause)
        {
            if (on_pause != null) on_pause(pause);
        }
    }
}
