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

		// A skeleton of the asset, or null without an asset (the component then stays without a
		// skeleton until initialized again).
		internal static Skeleton NewSkeleton(SkeletonDataAsset asset)
		{
			return asset == null ? null : new Skeleton(asset.data);
		}
	}

	public class SkeletonRenderer : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset;
		[NonSerialized] public Skeleton skeleton;

		void Awake()
		{
			Initialize(false);
		}

		// Builds the skeleton from the asset unless already built (overwrite rebuilds it).
		public virtual void Initialize(bool overwrite)
		{
			if (skeleton == null || overwrite)
				skeleton = SkeletonDataAsset.NewSkeleton(skeletonDataAsset);
		}
	}

	public class SkeletonAnimation : SkeletonRenderer
	{
		[NonSerialized] public AnimationState state;
		[SerializeField] private string _animationName;
		public bool loop;

		// Track 0's animation.
		public string AnimationName
		{
			get
			{
				var entry = state == null ? null : state.GetCurrent(0);
				return entry == null ? null : entry.animation.name;
			}
		}

		public override void Initialize(bool overwrite)
		{
			if (skeleton != null && !overwrite)
				return;
			base.Initialize(overwrite);
			state = skeleton == null ? null : new AnimationState(skeleton.data);
			if (state != null && !string.IsNullOrEmpty(_animationName))
				state.SetAnimation(0, _animationName, loop);
		}

		void Update()
		{
			if (state != null)
				state.Update(Time.deltaTime);
		}
	}

	public class SkeletonGraphic : MaskableGraphic
	{
		public SkeletonDataAsset skeletonDataAsset;
		[NonSerialized] private Skeleton skeleton;
		[NonSerialized] private AnimationState state;

		public Skeleton Skeleton
		{
			get
			{
				Initialize();
				return skeleton;
			}
		}

		public AnimationState AnimationState
		{
			get
			{
				Initialize();
				return state;
			}
		}

		// Builds the skeleton and its animation state from the asset on first use.
		void Initialize()
		{
			if (skeleton != null)
				return;
			skeleton = SkeletonDataAsset.NewSkeleton(skeletonDataAsset);
			state = skeleton == null ? null : new AnimationState(skeleton.data);
		}

		void Update()
		{
			if (state != null)
				state.Update(Time.deltaTime);
		}
	}

	// What the mesh buffers name; no meshes are made here.
	public class MeshGenerator { }

	// Marks a string field as naming a skin of the skeleton data.
	public class SpineSkin : PropertyAttribute { }

	// Marks a string field as naming an animation of the skeleton data.
	public class SpineAnimation : PropertyAttribute { }
}
