// Stand-in for the Spine runtime's data and animation state: skeleton data with skins and timed
// animations (no bones or meshes), a skeleton wearing a skin, and tracks of animations that play
// over time and report their completions.
using System;
using System.Collections.Generic;

namespace Spine
{
	// A list whose array is open to callers; Add keeps Items exactly as long as the list, while the
	// runtime's own array may hold spare slots past Count.
	public class ExposedList<T>
	{
		public T[] Items = new T[0];
		public int Count;

		public void Add(T item)
		{
			Array.Resize(ref Items, Items.Length + 1);
			Items[Items.Length - 1] = item;
			Count++;
		}
	}

	public class Skin
	{
		public string name;

		public Skin(string name) { this.name = name; }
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
			return Array.Find(skins.Items, skin => skin.name == skinName);
		}

		public Animation FindAnimation(string animationName)
		{
			return Array.Find(animations.Items, animation => animation.name == animationName);
		}
	}

	// A new skeleton wears the default skin.
	public class Skeleton
	{
		public SkeletonData data;
		public bool flipX;

		public Skeleton(SkeletonData data)
		{
			this.data = data;
			Skin = data.defaultSkin;
		}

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
	}

	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);

		static readonly Animation Empty = new Animation("<empty>", 0f);

		readonly SkeletonData data;
		readonly List<TrackEntry> tracks = new List<TrackEntry>();

		public event TrackEntryDelegate Complete;

		public AnimationState(SkeletonData data) { this.data = data; }

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			var animation = data.FindAnimation(animationName);
			if (animation == null)
				throw new ArgumentException("Animation not found: " + animationName, "animationName");
			return SetAnimation(trackIndex, animation, loop);
		}

		// Replaces the track's entry with a new one starting at time 0.
		TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
		{
			while (tracks.Count <= trackIndex)
				tracks.Add(null);
			return tracks[trackIndex] = new TrackEntry(trackIndex, animation, loop);
		}

		// An empty animation that leaves the track once mixDuration has passed.
		public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
		{
			var entry = SetAnimation(trackIndex, Empty, false);
			entry.trackEnd = mixDuration;
			return entry;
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
				entry.TrackTime += delta;
				float end = entry.animation.duration;
				int completions;
				if (entry.Loop && end > 0f)
					completions = (int)(Math.Floor(entry.TrackTime / end) - Math.Floor(before / end));
				else
					completions = entry.TrackTime >= end && (first || before < end) ? 1 : 0;
				for (; completions > 0 && tracks[entry.TrackIndex] == entry; completions--)
					if (Complete != null)
						Complete(entry);
				if (tracks[entry.TrackIndex] == entry && entry.TrackTime >= entry.trackEnd)
					tracks[entry.TrackIndex] = null;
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

	// The type of an animation's keyed events; none are raised here.
	public class Event { }

	// The type of an atlas's texture pages, which a TextureLoader loads.
	public class AtlasPage { }
}
