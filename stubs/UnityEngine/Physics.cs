// Stand-in for Unity's Collider and Physics: colliders are spheres (radius around the object's
// position); Physics.OverlapBox and, each frame, OnTriggerEnter/OnTriggerExit between overlapping
// enabled colliders on active objects when at least one of the two is a trigger.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity, where the shape comes from subclasses such as BoxCollider, every collider here
	/// is a sphere of radius around transform.position, and scale and rotation are ignored.
	/// </summary>
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public float radius = 0.5f;

		internal bool IsLive
		{
			get { return this != null && enabled && gameObject.activeInHierarchy; }
		}

		void Awake()
		{
			Physics.colliders.Add(this);
		}

		void OnDestroy()
		{
			Physics.colliders.Remove(this);
		}
	}

	public static class Physics
	{
		internal static readonly List<Collider> colliders = new List<Collider>();
		// Pairs overlapping at the last check, in the order they started.
		private static readonly List<KeyValuePair<Collider, Collider>> touching = new List<KeyValuePair<Collider, Collider>>();

		static Physics()
		{
			Host.BeforeUpdate += DetectTriggers;
			Host.OnReset += () => { colliders.Clear(); touching.Clear(); };
		}

		public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents)
		{
			var found = new List<Collider>();
			foreach (Collider c in colliders)
			{
				if (!c.IsLive)
					continue;
				Vector3 local = c.transform.position - center;
				Vector3 closest = new Vector3(Mathf.Clamp(local.x, -halfExtents.x, halfExtents.x),
					Mathf.Clamp(local.y, -halfExtents.y, halfExtents.y),
					Mathf.Clamp(local.z, -halfExtents.z, halfExtents.z));
				if (Vector3.Distance(local, closest) <= c.radius)
					found.Add(c);
			}
			return found.ToArray();
		}

		private static bool Overlap(Collider a, Collider b)
		{
			return (a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject
				&& Vector3.Distance(a.transform.position, b.transform.position) <= a.radius + b.radius;
		}

		/// <summary>
		/// Unity only sends trigger messages when one of the two colliders has a Rigidbody; this
		/// check needs none.
		/// </summary>
		private static void DetectTriggers()
		{
			var live = colliders.FindAll(c => c.IsLive);
			var now = new List<KeyValuePair<Collider, Collider>>();
			for (int i = 0; i < live.Count; i++)
				for (int j = i + 1; j < live.Count; j++)
					if (Overlap(live[i], live[j]))
						now.Add(new KeyValuePair<Collider, Collider>(live[i], live[j]));

			var ended = touching.FindAll(p => !Has(now, p));
			var started = now.FindAll(p => !Has(touching, p));
			touching.Clear();
			touching.AddRange(now);

			foreach (var pair in ended)
			{
				Send(pair.Key, "OnTriggerExit", pair.Value);
				Send(pair.Value, "OnTriggerExit", pair.Key);
			}
			foreach (var pair in started)
			{
				Send(pair.Key, "OnTriggerEnter", pair.Value);
				Send(pair.Value, "OnTriggerEnter", pair.Key);
			}
		}

		private static bool Has(List<KeyValuePair<Collider, Collider>> pairs, KeyValuePair<Collider, Collider> pair)
		{
			return pairs.Exists(p => ReferenceEquals(p.Key, pair.Key) && ReferenceEquals(p.Value, pair.Value));
		}

		private static void Send(Collider receiver, string message, Collider other)
		{
			// A destroyed collider hears nothing more.
			if (receiver != null)
				receiver.gameObject.SendMessage(message, other);
		}
	}
}
