// Stand-in for DOTween's tweens: Tween, Tweener and Sequence, played on the host's frames by
// DOTween (Host.AfterUpdate), with eases and loops.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum LoopType { Restart, Yoyo }

	public enum PathType { Linear, CatmullRom }

	public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }

	public abstract class Tween
	{
		internal object target;
		internal float duration;
		internal Ease ease = Ease.OutQuad;
		internal int loops = 1;
		internal LoopType loopType;
		internal bool isIndependentUpdate, sequenced, started;
		internal bool playing = true, active = true;
		// Time played so far, loops included.
		internal float elapsed;
		internal TweenCallback onComplete;

		internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }

		public bool IsActive() { return active; }

		public void Play() { playing = true; }

		public void Pause() { playing = false; }

		public float Duration(bool includeLoops = true) { return includeLoops ? FullDuration : duration; }

		public void Kill(bool complete = false)
		{
			if (!active)
				return;
			if (complete && loops >= 0)
			{
				Goto(FullDuration);
				if (!active)
					return;
			}
			active = false;
			OnKill();
			DOTween.tweens.Remove(this);
		}

		// Moves the tween to a point of its whole time; reaching the end completes it.
		internal void Goto(float time)
		{
			if (!started)
			{
				started = true;
				OnStart();
			}
			elapsed = time;
			bool done = time >= FullDuration || (duration <= 0f && loops < 0);
			float local = duration;
			if (done)
			{
				if (loopType == LoopType.Yoyo && loops > 0 && loops % 2 == 0)
					local = 0f;
			}
			else if (duration > 0f)
			{
				int loop = (int)(time / duration);
				local = time - loop * duration;
				if (loopType == LoopType.Yoyo && loop % 2 == 1)
					local = duration - local;
			}
			Apply(local);
			if (done && active)
			{
				active = false;
				OnKill();
				DOTween.tweens.Remove(this);
				if (onComplete != null)
					onComplete();
			}
		}

		internal virtual void OnStart() { }

		internal virtual void OnKill() { }

		// Sets the target for a time within one loop.
		internal abstract void Apply(float local);
	}

	// A tween of one value: start values are taken when it first plays, then each frame the setter
	// gets the eased progress (0 to 1, beyond for the Back eases).
	public class Tweener : Tween
	{
		readonly Action startup;
		readonly Action<float> setter;

		internal Tweener(object target, float duration, Action startup, Action<float> setter)
		{
			this.target = target;
			this.duration = duration;
			this.startup = startup;
			this.setter = setter;
		}

		internal override void OnStart()
		{
			if (startup != null)
				startup();
		}

		internal override void Apply(float local)
		{
			setter(EaseCurve.Evaluate(ease, duration > 0f ? local / duration : 1f));
		}
	}

	// Tweens and callbacks placed on one timeline; the sequence plays them (they no longer play
	// on their own) and killing it kills them.
	public sealed class Sequence : Tween
	{
		readonly List<KeyValuePair<float, Tween>> tweens = new List<KeyValuePair<float, Tween>>();
		readonly List<KeyValuePair<float, TweenCallback>> callbacks = new List<KeyValuePair<float, TweenCallback>>();
		float lastInsert, lastPosition = -1f;

		internal Sequence()
		{
			ease = Ease.Linear;
		}

		public Sequence Join(Tween t) { return Put(lastInsert, t); }

		public Sequence AppendCallback(TweenCallback callback)
		{
			callbacks.Add(new KeyValuePair<float, TweenCallback>(duration, callback));
			return this;
		}

		public Sequence AppendInterval(float interval)
		{
			duration += interval;
			return this;
		}

		Sequence Put(float at, Tween t)
		{
			t.sequenced = true;
			DOTween.tweens.Remove(t);
			lastInsert = at;
			tweens.Add(new KeyValuePair<float, Tween>(at, t));
			duration = Math.Max(duration, at + t.Duration());
			return this;
		}

		internal override void Apply(float local)
		{
			float position = duration > 0f ? duration * EaseCurve.Evaluate(ease, local / duration) : 0f;
			if (position < lastPosition)
				lastPosition = -1f;
			foreach (var item in tweens.ToArray())
				if (item.Value.active && position >= item.Key)
					item.Value.Goto(Math.Min(position - item.Key, item.Value.FullDuration));
			foreach (var item in callbacks.ToArray())
				if (item.Key > lastPosition && item.Key <= position && active)
					item.Value();
			lastPosition = position;
		}

		internal override void OnKill()
		{
			foreach (var item in tweens)
				item.Value.Kill();
		}
	}
}
