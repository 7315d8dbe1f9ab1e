// Stand-in for the store rating plug-in: the dialogue is only logged and closes, not rated, on the
// next frame.
using System;
using UnityEngine;

namespace RateMePlugin
{
	public static class RateMeModule
	{
		// Raised when the dialogue closes: true when the player rated.
		public static event Action<bool> OnCloseDialogue;

		public static void ShowDialogue(bool force)
		{
			Debug.Log("RateMeModule.ShowDialogue(" + force + ")");
			NextFrame.Call(() =>
			{
				if (OnCloseDialogue != null)
					OnCloseDialogue(false);
			});
		}
	}
}
