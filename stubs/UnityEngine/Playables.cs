// Stand-in for Unity's Playables API as used by timeline clips: a graph with its time update
// mode, playable assets that create playables, script playables that carry a behaviour, and the
// frame data a player passes to the behaviour's callbacks.
using System;

namespace UnityEngine.Playables
{
	public enum DirectorUpdateMode
	{
		DSPClock,
		GameTime,
		UnscaledGameTime,
		Manual
	}

	public interface IPlayableBehaviour
	{
		void OnGraphStart(Playable playable);
		void OnGraphStop(Playable playable);
		void OnPlayableCreate(Playable playable);
		void OnPlayableDestroy(Playable playable);
		void OnBehaviourPlay(Playable playable, FrameData info);
		void OnBehaviourPause(Playable playable, FrameData info);
		void PrepareFrame(Playable playable, FrameData info);
		void ProcessFrame(Playable playable, FrameData info, object playerData);
	}

	public abstract class PlayableAsset : ScriptableObject
	{
		/// <summary>Unbounded unless the asset knows its length.</summary>
		public virtual double duration
		{
			get { return double.PositiveInfinity; }
		}

		public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
	}

	/// <summary>A handle on a graph; copies share the same graph.</summary>
	public struct PlayableGraph
	{
		private class Data
		{
			public DirectorUpdateMode mode = DirectorUpdateMode.GameTime;
		}

		private Data _data;

		public static PlayableGraph Create(string name = null)
		{
			return new PlayableGraph { _data = new Data() };
		}

		public DirectorUpdateMode GetTimeUpdateMode()
		{
			return _data.mode;
		}

		public void SetTimeUpdateMode(DirectorUpdateMode value)
		{
			_data.mode = value;
		}
	}

	public struct Playable
	{
		private readonly IPlayableBehaviour _behaviour;

		internal Playable(IPlayableBehaviour behaviour)
		{
			_behaviour = behaviour;
		}

		public static Playable Null
		{
			get { return new Playable(); }
		}

		public bool IsNull()
		{
			return _behaviour == null;
		}

		internal IPlayableBehaviour Behaviour
		{
			get { return _behaviour; }
		}
	}

	public struct ScriptPlayable<T> where T : class, IPlayableBehaviour, new()
	{
		private readonly Playable _playable;

		private ScriptPlayable(Playable playable)
		{
			_playable = playable;
		}

		/// <summary>The behaviour is a clone of the template when the template can be cloned.</summary>
		public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
		{
			ICloneable cloneable = template as ICloneable;
			T behaviour = cloneable != null ? (T)cloneable.Clone() : template;
			var playable = new ScriptPlayable<T>(new Playable(behaviour));
			behaviour.OnPlayableCreate(playable);
			return playable;
		}

		public T GetBehaviour()
		{
			return _playable.Behaviour as T;
		}

		public static implicit operator Playable(ScriptPlayable<T> playable)
		{
			return playable._playable;
		}

		public static explicit operator ScriptPlayable<T>(Playable playable)
		{
			return new ScriptPlayable<T>(playable);
		}
	}

	/// <summary>What the player passes to a behaviour for one frame.</summary>
	public struct FrameData
	{
		public enum EvaluationType
		{
			Evaluate,
			Playback
		}

		private readonly EvaluationType _evaluationType;
		private readonly float _weight;

		/// <summary>Host side: the frame a timeline player would pass.</summary>
		public FrameData(EvaluationType evaluationType, float weight = 1f)
		{
			_evaluationType = evaluationType;
			_weight = weight;
		}

		public EvaluationType evaluationType { get { return _evaluationType; } }
		public float weight { get { return _weight; } }
	}
}
