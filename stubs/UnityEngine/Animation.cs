// Stand-in for Unity's Animator, RuntimeAnimatorController, AnimationClip, AnimatorStateInfo and
// StateMachineBehaviour: named states with clip lengths, advanced each frame, moved by triggers,
// by Play and by exit-time transitions; state machine behaviours hear when a state is left.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length { get; internal set; }
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	/// <summary>
	/// The host builds the machine: states (the first added is the default one), trigger
	/// transitions (from a state or "Any"), exit-time transitions (the state's next, or taken when
	/// an integer parameter has a value) and behaviours.
	/// </summary>
	public class RuntimeAnimatorController : Object
	{
		internal class State
		{
			public string name;
			public AnimationClip clip;
			public bool loop;
			public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
		}

		internal class Transition
		{
			public string from, to;
			public int trigger;       // 0 = taken when the state's clip has ended
			public int parameter;     // 0 = no integer condition
			public int value;
		}

		internal readonly List<State> states = new List<State>();
		internal readonly List<Transition> transitions = new List<Transition>();

		public AnimationClip[] animationClips
		{
			get { return states.ConvertAll(s => s.clip).ToArray(); }
		}

		public RuntimeAnimatorController AddState(string name, float length, bool loop = false, string next = null)
		{
			var clip = new AnimationClip { name = name, length = length };
			states.Add(new State { name = name, clip = clip, loop = loop });
			if (next != null)
				transitions.Add(new Transition { from = name, to = next });
			return this;
		}

		public RuntimeAnimatorController AddTransition(string fromStateOrAny, string trigger, string toState)
		{
			transitions.Add(new Transition { from = fromStateOrAny, trigger = Animator.StringToHash(trigger), to = toState });
			return this;
		}

		/// <summary>When fromState's clip ends and the integer parameter equals value.</summary>
		public RuntimeAnimatorController AddTransition(string fromState, string parameter, int value, string toState)
		{
			transitions.Add(new Transition { from = fromState, parameter = Animator.StringToHash(parameter), value = value, to = toState });
			return this;
		}

		public RuntimeAnimatorController AddBehaviour(string state, StateMachineBehaviour behaviour)
		{
			Find(state).behaviours.Add(behaviour);
			return this;
		}

		internal State Find(string name)
		{
			State state = states.Find(s => s.name == name);
			if (state == null)
				throw new ArgumentException("No animator state " + name);
			return state;
		}
	}

	public struct AnimatorStateInfo
	{
		private readonly int _fullPathHash, _shortNameHash;
		private readonly float _normalizedTime, _length;

		internal AnimatorStateInfo(int fullPathHash, int shortNameHash, float normalizedTime, float length)
		{
			_fullPathHash = fullPathHash;
			_shortNameHash = shortNameHash;
			_normalizedTime = normalizedTime;
			_length = length;
		}

		public int fullPathHash { get { return _fullPathHash; } }
		/// <summary>Plays of the clip so far: 1 at the end of the first, growing past it.</summary>
		public float normalizedTime { get { return _normalizedTime; } }
		public float length { get { return _length; } }

		public bool IsName(string name)
		{
			int hash = Animator.StringToHash(name);
			return hash == _fullPathHash || hash == _shortNameHash;
		}
	}

	public class Animator : Behaviour
	{
		private class Layer
		{
			public RuntimeAnimatorController.State state;
			public float time;
		}

		public RuntimeAnimatorController runtimeAnimatorController;

		// Runtime state: reset when the animator is disabled, as Unity rebinds it on enable.
		[NonSerialized] private Dictionary<int, Layer> _layers;
		[NonSerialized] private Dictionary<int, int> _parameters;

		/// <summary>FNV-1a of the name: the same name always gives the same id.</summary>
		public static int StringToHash(string name)
		{
			uint hash = 2166136261;
			foreach (char c in name)
			{
				hash ^= c;
				hash *= 16777619;
			}
			return (int)hash;
		}

		private static int FullPathHash(int layer, string state)
		{
			return StringToHash((layer == 0 ? "Base Layer" : "Layer " + layer) + "." + state);
		}

		private Dictionary<int, int> Parameters
		{
			get { return _parameters ?? (_parameters = new Dictionary<int, int>()); }
		}

		private Layer GetLayer(int index)
		{
			if (_layers == null)
				_layers = new Dictionary<int, Layer>();
			Layer layer;
			if (!_layers.TryGetValue(index, out layer))
			{
				layer = new Layer();
				_layers[index] = layer;
				// Layer 0 starts in the controller's first state; other layers wait for Play.
				if (index == 0 && runtimeAnimatorController != null && runtimeAnimatorController.states.Count > 0)
					Enter(0, layer, runtimeAnimatorController.states[0], 0f);
			}
			return layer;
		}

		private AnimatorStateInfo Info(int index, Layer layer)
		{
			if (layer.state == null)
				return new AnimatorStateInfo();
			float length = layer.state.clip.length;
			return new AnimatorStateInfo(FullPathHash(index, layer.state.name), StringToHash(layer.state.name),
				length > 0f ? layer.time / length : 1f, length);
		}

		private void Enter(int index, Layer layer, RuntimeAnimatorController.State state, float time)
		{
			if (layer.state != null)
			{
				AnimatorStateInfo oldInfo = Info(index, layer);
				foreach (StateMachineBehaviour b in layer.state.behaviours)
					b.OnStateExit(this, oldInfo, index);
			}
			layer.state = state;
			layer.time = time;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return Info(layerIndex, GetLayer(layerIndex));
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Play(StringToHash(stateName), layer, normalizedTime);
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			if (runtimeAnimatorController == null)
				return;
			int index = layer < 0 ? 0 : layer;
			RuntimeAnimatorController.State state = runtimeAnimatorController.states.Find(
				s => StringToHash(s.name) == stateNameHash || FullPathHash(index, s.name) == stateNameHash);
			if (state == null)
			{
				Debug.LogWarning("Animator.Play: no state " + stateNameHash + " on " + name);
				return;
			}
			Layer current = GetLayer(index);
			float time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * state.clip.length;
			if (current.state == state)
				current.time = time;
			else
				Enter(index, current, state, time);
		}

		public void SetTrigger(int id)
		{
			Parameters[id] = 1;
		}

		public void SetInteger(string name, int value)
		{
			Parameters[StringToHash(name)] = value;
		}

		public int GetInteger(string name)
		{
			int value;
			Parameters.TryGetValue(StringToHash(name), out value);
			return value;
		}

		void Update()
		{
			if (runtimeAnimatorController == null)
				return;
			GetLayer(0);
			float dt = Time.deltaTime;
			foreach (KeyValuePair<int, Layer> pair in new List<KeyValuePair<int, Layer>>(_layers))
			{
				Layer layer = pair.Value;
				if (layer.state == null)
					continue;
				layer.time += dt;
				RuntimeAnimatorController.Transition next = NextTransition(layer);
				if (next != null)
					Enter(pair.Key, layer, runtimeAnimatorController.Find(next.to), 0f);
			}
		}

		private RuntimeAnimatorController.Transition NextTransition(Layer layer)
		{
			bool ended = !layer.state.loop && layer.time >= layer.state.clip.length;
			foreach (RuntimeAnimatorController.Transition t in runtimeAnimatorController.transitions)
			{
				if (t.from != layer.state.name && !(t.trigger != 0 && t.from == "Any"))
					continue;
				if (t.trigger != 0)
				{
					int set;
					if (Parameters.TryGetValue(t.trigger, out set) && set != 0)
					{
						// A trigger is used up by the transition it fires.
						Parameters.Remove(t.trigger);
						return t;
					}
				}
				else if (ended)
				{
					int value;
					if (t.parameter == 0 || (Parameters.TryGetValue(t.parameter, out value) ? value : 0) == t.value)
						return t;
				}
			}
			return null;
		}

		void OnDisable()
		{
			_layers = null;
			_parameters = null;
		}
	}
}
