// Stand-in for the engine's message sending, coroutine scheduler and object cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	static class Lifecycle
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

		static MethodInfo Find(Type type, string method)
		{
			if (cache.TryGetValue((type, method), out var found)) return found;
			for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
			{
				found = t.GetMethods(Flags).FirstOrDefault(m => m.Name == method && m.GetParameters().Length <= 1 && !m.IsGenericMethod);
				if (found != null) break;
			}
			cache[(type, method)] = found;
			return found;
		}

		internal static void Call(object target, string method, object arg = null)
		{
			var m = Find(target.GetType(), method);
			if (m == null) return;
			try
			{
				var args = m.GetParameters().Length == 0 ? null : new[] { arg };
				var result = m.Invoke(target, args);
				if (result is IEnumerator routine && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
					Coroutines.Start(mb, routine);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}

		internal static void Awaken(Component c)
		{
			if (c.destroyed) return;
			if (!c.awoken)
			{
				c.awoken = true;
				Call(c, "Awake");
			}
			if (c.Runs && !c.enable_called && !c.destroyed && c.gameObject.activeInHierarchy)
			{
				c.enable_called = true;
				Call(c, "OnEnable");
			}
		}

		internal static void Disable(Component c)
		{
			if (!c.enable_called) return;
			c.enable_called = false;
			Call(c, "OnDisable");
		}

		internal static void EnabledChanged(Behaviour b, bool now)
		{
			if (now) Awaken(b);
			else Disable(b);
		}

		internal static void ActivationChanged(GameObject go, bool now)
		{
			foreach (var c in go.components.ToArray())
			{
				if (now) Awaken(c);
				else
				{
					Disable(c);
					if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
				}
			}
			foreach (var child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf) ActivationChanged(child.gameObject, now);
		}

		internal static void Destroyed(GameObject go)
		{
			if (go.destroyed) return;
			foreach (var child in go.transform.children.ToArray()) Destroyed(child.gameObject);
			foreach (var c in go.components.ToArray()) Destroyed(c);
			go.destroyed = true;
			Host.objects.Remove(go);
		}

		internal static void Destroyed(Component c)
		{
			if (c.destroyed) return;
			Disable(c);
			if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
			if (c.awoken) Call(c, "OnDestroy");
			c.destroyed = true;
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal MonoBehaviour owner;
		internal bool done;
		internal object waiting;
		internal float resume_at;
		internal int yielded_frame;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;
		public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
	}

	/// <summary>
	/// No allowSceneActivation here; in Unity it can hold back a scene's activation.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
		public AsyncOperation() { Host.operations.Add(this); }

		public bool isDone { get; private set; }
		public float progress { get; internal set; }

		/// <summary>
		/// A handler added after completion never runs here; Unity calls it at once instead.
		/// </summary>
		public event Action<AsyncOperation> completed;

		internal void SetDone()
		{
			if (isDone) return;
			isDone = true;
			progress = 1f;
			Host.operations.Remove(this);
			completed?.Invoke(this);
		}

		internal virtual void Tick() { }
	}

	static class Coroutines
	{
		internal static readonly List<Coroutine> running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine { owner = owner };
			co.stack.Push(routine);
			running.Add(co);
			Step(co);
			return co;
		}

		internal static void Stop(Coroutine co)
		{
			if (co == null) return;
			co.done = true;
			running.Remove(co);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (var co in running.Where(c => c.owner == (object)owner).ToArray()) Stop(co);
		}

		static void Step(Coroutine co)
		{
			co.waiting = null;
			while (!co.done)
			{
				var top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop(co);
					return;
				}
				if (co.done) return;
				if (!more)
				{
					co.stack.Pop();
					if (co.stack.Count == 0) { Stop(co); return; }
					continue;
				}
				var current = top.Current;
				if (current is IEnumerator nested && !(current is CustomYieldInstruction))
				{
					co.stack.Push(nested);
					continue;
				}
				co.waiting = current;
				co.yielded_frame = Time.frameCount;
				if (current is WaitForSeconds ws) co.resume_at = Time.time + ws.seconds;
				return;
			}
		}

		static bool Ready(Coroutine co, bool end_of_frame)
		{
			var w = co.waiting;
			if (w is WaitForEndOfFrame) return end_of_frame;
			if (end_of_frame || co.yielded_frame == Time.frameCount) return false;
			if (w is WaitForSeconds) return Time.time >= co.resume_at;
			if (w is CustomYieldInstruction c) return !c.keepWaiting;
			if (w is Coroutine other) return other.done;
			if (w is AsyncOperation op) return op.isDone;
			return true;
		}

		internal static void Resume(bool end_of_frame)
		{
			foreach (var co in running.ToArray())
			{
				if (co.done) continue;
				if (co.owner == null || !co.owner.gameObject.activeInHierarchy) { Stop(co); continue; }
				if (Ready(co, end_of_frame)) Step(co);
			}
		}
	}

	static class Cloner
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly engine = typeof(Object).Assembly;

		internal static Object Clone(Object original, Transform parent, bool defer_activation = false)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<object, object>();
			var root = Structure(source, map);
			root.name = source.name + "(Clone)";
			foreach (var pair in map.ToArray())
				if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
			if (parent != null)
			{
				root.transform.parent_ref = parent;
				parent.children.Add(root.transform);
			}
			if (!defer_activation) Activate(root);
			return (Object)map[original];
		}

		internal static void Activate(GameObject root)
		{
			if (root.activeInHierarchy) Lifecycle.ActivationChanged(root, true);
		}

		static GameObject Structure(GameObject source, Dictionary<object, object> map)
		{
			var go = new GameObject(true) { name = source.name, layer = source.layer, tag = source.tag };
			go.SetActiveSilently(source.activeSelf);
			map[source] = go;
			foreach (var c in source.components)
			{
				if (c.destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.gameObject = go;
				go.components.Add(copy);
				map[c] = copy;
				if (c is Transform t) go.transform = (Transform)copy;
			}
			foreach (var child in source.transform.children)
			{
				var clone = Structure(child.gameObject, map);
				clone.transform.parent_ref = go.transform;
				go.transform.children.Add(clone.transform);
			}
			return go;
		}

		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			for (var type = from.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
			{
				bool engine_type = type.Assembly == engine;
				foreach (var f in type.GetFields(Flags))
				{
					if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (!engine_type && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					var value = f.GetValue(from);
					if (Convert(value, f.FieldType, map, engine_type, 0, out var converted)) f.SetValue(to, converted);
				}
			}
		}

		static bool Convert(object value, Type type, Dictionary<object, object> map, bool engine_type, int depth, out object result)
		{
			result = value;
			if (value == null || value is string || type.IsValueType) return true;
			if (value is Object o) { result = map.TryGetValue(o, out var mapped) ? mapped : o; return true; }
			if (depth > 8) return false;
			if (value is Array array)
			{
				var copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					if (Convert(array.GetValue(i), type.GetElementType(), map, engine_type, depth + 1, out var item)) copy.SetValue(item, i);
				result = copy;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (var element in (IList)value)
					if (Convert(element, type.GetGenericArguments()[0], map, engine_type, depth + 1, out var item)) list.Add(item);
				result = list;
				return true;
			}
			var value_type = value.GetType();
			if (engine_type && value_type.Assembly == engine && value_type.GetConstructor(Type.EmptyTypes) != null)
			{
				result = Activator.CreateInstance(value_type);
				return true;
			}
			if (!value_type.IsSerializable || value_type.GetConstructor(Type.EmptyTypes) == null) return engine_type;
			result = Activator.CreateInstance(value_type);
			CopyFields(value, result, map);
			return true;
		}
	}
}
