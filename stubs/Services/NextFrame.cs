// Stand-in helper for the service plug-ins' callbacks, which arrive on a later frame in a real
// player: calls queued in one frame run at the start of the next one.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	static class NextFrame
	{
		static readonly List<KeyValuePair<int, Action>> queue = new List<KeyValuePair<int, Action>>();

		static NextFrame()
		{
			Host.BeforeUpdate += Run;
			Host.OnReset += queue.Clear;
		}

		internal static void Call(Action action)
		{
			queue.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
		}

		static void Run()
		{
			foreach (var item in queue.ToArray())
				if (item.Key < Time.frameCount)
				{
					queue.Remove(item);
					item.Value();
				}
		}
	}
}
