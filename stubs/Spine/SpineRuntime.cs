// Stand-in for the Spine runtime's data and animation state: skeleton data with skins and timed
// animations (no bones or meshes), a skeleton wearing a skin, and tracks of animations that play
// over time and report their start, end and completions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Spine
{
	// A list whose array is open to callers; Items is kept exactly Count long.
	public class ExposedList<T> : IEnumerable<T>
	{
		public T[] Items = new T[0];
		public int Count;

		public void Add(T item)
		{
			Array.Resize(ref Items, Count + 1);
			Items[Count++] = item;
		}

		public IEnumerator<T> GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
				yield return Items[i];
		}

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class Skin
	{
		public string name;

		public Skin(string name) { this.name = name; }

		public string Name { get { return name; } }

		public override string ToString() { return name; }
	}

	public class Animation
	{
		public string name;
		public float duration;

		public Animation(string name, float duration)
		{
			this.name = name;
			this.duration = duration;
		}

		public string Name { get { return name; } }
		public float Duration { get { return duration; } }
	}

	public class SkeletonData
	{
		public ExposedList<Skin> skins = new ExposedList<Skin>();
		public ExposedList<Animation> animations = new ExposedList<Animation>();
		// The skin named "default", if any.
		public Skin defaultSkin;

		public Skin FindSkin(string skinName)
		{
			foreach (var skin in skins)
				if (skin.name == skinName)
					return skin;
			return null;
		}

		public Animation FindAnimation(string animationName)
		{
			foreach (var animation in animations)
				if (animation.name == animationName)
					return animation;
			return null;
		}
	}

	public class Skeleton
	{
		public SkeletonData data;
		public bool flipX;

		public Skeleton(SkeletonData data) { this.data = data; }

		public SkeletonData Data { get { return data; } }

		public Skin Skin { get; set; }

		public void SetSkin(string skinName)
		{
			var skin = data.FindSkin(skinName);
			if (skin == null)
				throw new ArgumentException("Skin not found: " + skinName, "skinName");
			SetSkin(skin);
		}

		public void SetSkin(Skin newSkin) { Skin = newSkin; }
	}

	public class TrackEntry
	{
		public Animation animation;
		internal bool updated;
		internal float trackEnd = float.MaxValue;

		internal TrackEntry(int trackIndex, Animation animation, bool loop)
		{
			TrackIndex = trackIndex;
			this.animation = animation;
			Loop = loop;
		}

		public Animation Animation { get { return animation; } }
		public int TrackIndex { get; private set; }
		public float TrackTime { get; set; }
		public bool Loop { get; set; }
		public float TimeScale { get; set; } = 1f;
		public float MixDuration { get; set; }
		public float AnimationEnd { get { return animation.duration; } }

		public override string ToString() { return animation.name; }
	}

	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);

		static readonly Animation Empty = new Animation("<empty>", 0f);

		readonly SkeletonData data;
		readonly List<TrackEntry> tracks = new List<TrackEntry>();

		public event TrackEntryDelegate Start, End, Complete;

		public AnimationState(SkeletonData data) { this.data = data; }

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			var animation = data.FindAnimation(animationName);
			if (animation == null)
				throw new ArgumentException("Animation not found: " + animationName, "animationName");
			return SetAnimation(trackIndex, animation, loop);
		}

		// Replaces the track's entry (its End is raised) with a new one starting at time 0.
		public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
		{
			ClearTrack(trackIndex);
			while (tracks.Count <= trackIndex)
				tracks.Add(null);
			var entry = new TrackEntry(trackIndex, animation, loop);
			tracks[trackIndex] = entry;
			if (Start != null)
				Start(entry);
			return entry;
		}

		// An empty animation that leaves the track once mixDuration has passed.
		public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
		{
			var entry = SetAnimation(trackIndex, Empty, false);
			entry.MixDuration = mixDuration;
			entry.trackEnd = mixDuration;
			return entry;
		}

		public void ClearTrack(int trackIndex)
		{
			var entry = GetCurrent(trackIndex);
			if (entry == null)
				return;
			tracks[trackIndex] = null;
			if (End != null)
				End(entry);
		}

		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < tracks.Count ? tracks[trackIndex] : null;
		}

		// Advances every track; Complete is raised when an animation reaches its end, and for a
		// looping one at the end of each loop.
		public void Update(float delta)
		{
			foreach (var entry in tracks.ToArray())
			{
				if (entry == null || tracks[entry.TrackIndex] != entry)
					continue;
				bool first = !entry.updated;
				entry.updated = true;
				float before = entry.TrackTime;
				entry.TrackTime += delta * entry.TimeScale;
				float end = entry.AnimationEnd;
				int completions;
				if (entry.Loop && end > 0f)
					completions = (int)(Math.Floor(entry.TrackTime / end) - Math.Floor(before / end));
				else
					completions = entry.TrackTime >= end && (first || before < end) ? 1 : 0;
				for (; completions > 0 && tracks[entry.TrackIndex] == entry; completions--)
					if (Complete != null)
						Complete(entry);
				if (tracks[entry.TrackIndex] == entry && entry.TrackTime >= entry.trackEnd)
					ClearTrack(entry.TrackIndex);
			}
		}

		public override string ToString()
		{
			var names = new List<string>();
			foreach (var entry in tracks)
				if (entry != null)
					names.Add(entry.animation.name);
			return names.Count == 0 ? "<none>" : string.Join(", ", names);
		}
	}

	public class EventData
	{
		public EventData(string name) { Name = name; }

		public string Name { get; private set; }
	}

	// A keyed event of an animation's timeline.
	public class Event
	{
		public Event(float time, EventData data)
		{
			Time = time;
			Data = data;
		}

		public EventData Data { get; private set; }
		public float Time { get; private set; }
	}

	// A texture page of an atlas; TextureLoader sets what renders it.
	public class AtlasPage
	{
		public string name;
	}
}
