// Stand-in for Unity's Timeline assets: tracks holding clips (timing and a playable asset), the
// clip capabilities and the attributes that tie clip types and colours to tracks.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
	[Flags]
	public enum ClipCaps
	{
		None = 0,
		Looping = 1,
		Extrapolation = 2,
		ClipIn = 4,
		SpeedMultiplier = 8,
		Blending = 16,
		All = Looping | Extrapolation | ClipIn | SpeedMultiplier | Blending
	}

	public interface ITimelineClipAsset
	{
		ClipCaps clipCaps { get; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class TrackClipTypeAttribute : Attribute
	{
		public readonly Type inspectedType;

		public TrackClipTypeAttribute(Type clipClass)
		{
			inspectedType = clipClass;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TrackColorAttribute : Attribute
	{
		public Color color { get; private set; }

		public TrackColorAttribute(float r, float g, float b)
		{
			color = new Color(r, g, b);
		}
	}

	public class TimelineClip
	{
		public string displayName;
		/// <summary>Seconds skipped at the clip's beginning.</summary>
		public double clipIn;
		/// <summary>The speed multiplier.</summary>
		public double timeScale = 1;
		public Object asset;
	}

	public abstract class TrackAsset : PlayableAsset
	{
		protected List<TimelineClip> m_Clips = new List<TimelineClip>();

		/// <summary>Adds a clip holding a new asset of type T.</summary>
		public TimelineClip CreateClip<T>() where T : PlayableAsset
		{
			var clip = new TimelineClip
			{
				asset = ScriptableObject.CreateInstance<T>(),
				displayName = typeof(T).Name
			};
			m_Clips.Add(clip);
			return clip;
		}

		/// <summary>A track plays through its clips' playables, not one of its own.</summary>
		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			return Playable.Null;
		}
	}

	public class PlayableTrack : TrackAsset
	{
	}
}
