// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour.
// Life-cycle messages are sent by reflection as the engine does (see Host.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		static int next_id;
		readonly int id = ++next_id;
		internal bool destroyed;

		public virtual string name { get; set; }

		public override string ToString() { return name + " (" + GetType().Name + ")"; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
		public override int GetHashCode() { return id; }

		public static bool operator ==(Object a, Object b)
		{
			bool a_null = (object)a == null || a.destroyed, b_null = (object)b == null || b.destroyed;
			if (a_null || b_null) return a_null && b_null;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }

		public static void Destroy(Object obj, float t = 0f)
		{
			if (obj != null) Host.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
		{
			// allowDestroyingAssets is ignored; Unity refuses to destroy assets unless it is true.
			if (obj != null) Host.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			// Marks the root of the hierarchy; Unity only warns when given a non-root object.
			if (go != null) go.transform.root.gameObject.kept = true;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			T clone = (T)Cloner.Clone(original, null, true);
			var t = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
			t.position = position;
			t.rotation = rotation;
			Cloner.Activate(t.gameObject);
			return clone;
		}

		public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }

		/// <summary>
		/// Only components are searched, so FindObjectsOfType&lt;GameObject&gt;() is empty here,
		/// while Unity returns the active GameObjects.
		/// </summary>
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach (var go in Host.objects.ToArray())
			{
				if (!go.activeInHierarchy) continue;
				foreach (var c in go.components) if (c is T tc && !c.destroyed) found.Add(tc);
			}
			return found.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool kept;
		bool active_self = true;

		public Transform transform { get; internal set; }
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public GameObject gameObject { get { return this; } }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, null) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			bool rect = components != null && components.Contains(typeof(RectTransform));
			transform = rect ? new RectTransform() : new Transform();
			transform.gameObject = this;
			this.components.Add(transform);
			Host.objects.Add(this);
			if (components != null)
				foreach (var type in components)
					if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
		}

		internal GameObject(bool _) { Host.objects.Add(this); }

		public bool activeSelf { get { return active_self; } }
		public bool activeInHierarchy
		{
			get
			{
				if (destroyed) return false;
				for (var t = transform; t != null; t = t.parent)
					if (!t.gameObject.active_self) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (value == active_self || destroyed) return;
			bool was = activeInHierarchy;
			active_self = value;
			bool now = activeInHierarchy;
			if (was != now) Lifecycle.ActivationChanged(this, now);
		}

		internal void SetActiveSilently(bool value) { active_self = value; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform) && !(transform is RectTransform))
			{
				var rect = new RectTransform();
				rect.CopyFrom(transform);
				components[0] = rect;
				transform = rect;
				return rect;
			}
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			if (activeInHierarchy) Lifecycle.Awaken(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
		public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }

		public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(transform, includeInactive, list);
			return list.ToArray();
		}

		static void Collect<T>(Transform t, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !t.gameObject.activeInHierarchy) return;
			list.AddRange(t.gameObject.GetComponents<T>());
			foreach (var child in t.children.ToArray()) Collect(child, includeInactive, list);
		}

		public T GetComponentInParent<T>()
		{
			for (var t = transform; t != null; t = t.parent)
			{
				var c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		public void SendMessage(string methodName, object value = null)
		{
			// A message nobody handles passes silently; Unity's default logs an error for it.
			foreach (var c in components.ToArray())
				if (!c.destroyed) Lifecycle.Call(c, methodName, value);
		}

		public static GameObject Find(string name)
		{
			// Exact name only; Unity also accepts a path with '/'.
			return Host.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal bool awoken, started, enable_called;
		[NonSerialized] GameObject game_object;

		public GameObject gameObject { get { return game_object; } internal set { game_object = value; } }
		public Transform transform { get { return game_object.transform; } }
		public override string name { get { return game_object?.name; } set { game_object.name = value; } }
		public string tag { get { return game_object.tag; } }

		public T GetComponent<T>() { return game_object.GetComponent<T>(); }
		public T[] GetComponents<T>() { return game_object.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return game_object.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return game_object.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return game_object.GetComponentInParent<T>(); }

		internal virtual bool Runs { get { return true; } }
	}

	public class Behaviour : Component
	{
		bool is_enabled = true;

		public bool enabled
		{
			get { return is_enabled; }
			set
			{
				if (value == is_enabled) return;
				is_enabled = value;
				if (gameObject != null && gameObject.activeInHierarchy) Lifecycle.EnabledChanged(this, value);
			}
		}

		public bool isActiveAndEnabled { get { return is_enabled && gameObject.activeInHierarchy; } }

		internal override bool Runs { get { return is_enabled; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutines.Start(this, routine);
		}

		public void StopCoroutine(Coroutine routine) { Coroutines.Stop(routine); }
		public void StopAllCoroutines() { Coroutines.StopAll(this); }
	}
}
