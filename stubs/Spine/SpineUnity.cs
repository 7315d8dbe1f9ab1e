// Stand-in for the Spine runtime's Unity components: the skeleton data asset the host fills with
// skins and timed animations, and the components that hold a skeleton and play its animation
// state each frame (SkeletonAnimation in the world, SkeletonGraphic on a canvas).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
	public class SkeletonDataAsset : ScriptableObject
	{
		readonly SkeletonData data = new SkeletonData();

		// The host's side: a skin named "default" becomes the default skin.
		public SkeletonDataAsset AddSkin(string name)
		{
			var skin = new Skin(name);
			data.skins.Add(skin);
			if (name == "default")
				data.defaultSkin = skin;
			return this;
		}

		public SkeletonDataAsset AddAnimation(string name, float duration)
		{
			data.animations.Add(new Animation(name, duration));
			return this;
		}

		public SkeletonData GetSkeletonData(bool quiet) { return data; }

		// A skeleton wearing the named skin (the default skin for "default" or none), or null
		// without an asset (the component then stays without a skeleton until initialized again).
		internal static Skeleton NewSkeleton(SkeletonDataAsset asset, string skinName)
		{
			if (asset == null)
				return null;
			var skeleton = new Skeleton(asset.GetSkeletonData(false));
			if (string.IsNullOrEmpty(skinName) || skinName == "default")
				skeleton.SetSkin(skeleton.data.defaultSkin);
			else
				skeleton.SetSkin(skinName);
			return skeleton;
		}
	}

	public class SkeletonRenderer : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset;
		public string initialSkinName = "default";
		[NonSerialized] public Skeleton skeleton;
		[NonSerialized] public bool valid;

		public Skeleton Skeleton
		{
			get
			{
				Initialize(false);
				return skeleton;
			}
		}

		protected virtual void Awake()
		{
			Initialize(false);
		}

		// Builds the skeleton from the asset unless already built (overwrite rebuilds it).
		public virtual void Initialize(bool overwrite)
		{
			if (valid && !overwrite)
				return;
			skeleton = SkeletonDataAsset.NewSkeleton(skeletonDataAsset, initialSkinName);
			valid = skeleton != null;
		}
	}

	public class SkeletonAnimation : SkeletonRenderer
	{
		[NonSerialized] public AnimationState state;
		[SerializeField] private string _animationName;
		public bool loop;
		public float timeScale = 1f;

		public AnimationState AnimationState
		{
			get
			{
				Initialize(false);
				return state;
			}
		}

		// Track 0's animation; setting it plays that animation there (loop as set).
		public string AnimationName
		{
			get
			{
				var entry = valid ? state.GetCurrent(0) : null;
				return entry == null ? null : entry.animation.name;
			}
			set
			{
				_animationName = value;
				if (!valid)
					return;
				if (string.IsNullOrEmpty(value))
					state.ClearTrack(0);
				else
					state.SetAnimation(0, value, loop);
			}
		}

		public override void Initialize(bool overwrite)
		{
			if (valid && !overwrite)
				return;
			base.Initialize(overwrite);
			state = valid ? new AnimationState(skeleton.data) : null;
			if (valid && !string.IsNullOrEmpty(_animationName))
				state.SetAnimation(0, _animationName, loop);
		}

		void Update()
		{
			if (valid)
				state.Update(Time.deltaTime * timeScale);
		}
	}

	public class SkeletonGraphic : MaskableGraphic
	{
		public SkeletonDataAsset skeletonDataAsset;
		public string initialSkinName = "default";
		public string startingAnimation;
		public bool startingLoop;
		public float timeScale = 1f;
		[NonSerialized] private Skeleton skeleton;
		[NonSerialized] private AnimationState state;

		public Skeleton Skeleton
		{
			get
			{
				Initialize(false);
				return skeleton;
			}
		}

		public AnimationState AnimationState
		{
			get
			{
				Initialize(false);
				return state;
			}
		}

		protected virtual void Awake()
		{
			Initialize(false);
		}

		public void Initialize(bool overwrite)
		{
			if (skeleton != null && !overwrite)
				return;
			skeleton = SkeletonDataAsset.NewSkeleton(skeletonDataAsset, initialSkinName);
			state = skeleton == null ? null : new AnimationState(skeleton.data);
			if (state != null && !string.IsNullOrEmpty(startingAnimation))
				state.SetAnimation(0, startingAnimation, startingLoop);
		}

		void Update()
		{
			if (state != null)
				state.Update(Time.deltaTime * timeScale);
		}
	}

	// What the mesh buffers name; no meshes are made here.
	public class MeshGenerator { }

	// Marks a string field as naming a skin of the skeleton data.
	public class SpineSkin : PropertyAttribute { }

	// Marks a string field as naming an animation of the skeleton data.
	public class SpineAnimation : PropertyAttribute { }
}
