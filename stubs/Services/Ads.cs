// Stand-in for the ads service (OBTAVEL.ManagerGoogle): no ad is shown; an interstitial "closes"
// on the next frame, and the delay between interstitials runs on real time.
using System;
using UnityEngine;

namespace OBTAVEL
{
	public static class ManagerGoogle
	{
		// Seconds that must pass after an interstitial (or the start) before the next is due.
		const float InterDelay = 30f;
		static float lastInterstitialTime;

		public static event Action OnInterstitialClosed;
		public static event Action OnRewardedClosed;

		static ManagerGoogle() { Host.OnReset += () => lastInterstitialTime = 0f; }

		public static bool IsInterDelayPassed()
		{
			return Time.realtimeSinceStartup - lastInterstitialTime >= InterDelay;
		}

		public static void ShowInterstitial()
		{
			Debug.Log("ManagerGoogle.ShowInterstitial: no ad shown");
			lastInterstitialTime = Time.realtimeSinceStartup;
			NextFrame.Call(() =>
			{
				if (OnInterstitialClosed != null)
					OnInterstitialClosed();
			});
		}
	}
}
