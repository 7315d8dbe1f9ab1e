// Stand-in for Unity's Renderer and ParticleSystem: a renderer is visible while it is enabled and
// its object is active in the hierarchy, and hears OnBecameVisible/OnBecameInvisible after each
// frame's LateUpdate when that changes; a particle system only has its main module's duration.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private static readonly List<Renderer> renderers = new List<Renderer>();

		public bool enabled = true;
		public int sortingOrder;
		public string sortingLayerName = "Default";

		[NonSerialized] private bool _wasVisible;

		static Renderer()
		{
			Host.AfterLateUpdate += UpdateVisibility;
			Host.OnReset += renderers.Clear;
		}

		public bool isVisible
		{
			get { return this != null && enabled && gameObject.activeInHierarchy; }
		}

		void Awake()
		{
			renderers.Add(this);
		}

		void OnDestroy()
		{
			renderers.Remove(this);
		}

		private static void UpdateVisibility()
		{
			foreach (Renderer r in renderers.ToArray())
			{
				if (r == null)
					continue;
				bool visible = r.isVisible;
				if (visible == r._wasVisible)
					continue;
				r._wasVisible = visible;
				r.gameObject.SendMessage(visible ? "OnBecameVisible" : "OnBecameInvisible", null);
			}
		}
	}

	public class ParticleSystem : Component
	{
		[SerializeField] private float duration = 5f;

		public MainModule main
		{
			get { return new MainModule(this); }
		}

		public struct MainModule
		{
			private readonly ParticleSystem _system;

			internal MainModule(ParticleSystem system)
			{
				_system = system;
			}

			public float duration
			{
				get { return _system.duration; }
				set { _system.duration = value; }
			}
		}
	}
}
