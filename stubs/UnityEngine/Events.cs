// Stand-in for Unity's UnityEvent and UnityAction: listeners added in code, invoked in order.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		readonly List<UnityAction> calls = new List<UnityAction>();

		public void AddListener(UnityAction call) { calls.Add(call); }

		// Listeners added while invoking take effect from the next Invoke.
		public void Invoke()
		{
			foreach (UnityAction call in calls.ToArray()) call();
		}
	}

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { calls.Add(call); }

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in calls.ToArray()) call(arg0);
		}
	}
}
