// Stand-in for Unity's UnityEvent and UnityAction: listeners added in code, invoked in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		internal readonly List<Delegate> calls = new List<Delegate>();

		internal void Add(Delegate call) { calls.Add(call); }
		internal void Remove(Delegate call) { calls.RemoveAll(c => c.Equals(call)); }
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }

		// Listeners added or removed while invoking take effect from the next Invoke.
		public void Invoke()
		{
			foreach (UnityAction call in calls.ToArray()) call();
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in calls.ToArray()) call(arg0);
		}
	}
}
