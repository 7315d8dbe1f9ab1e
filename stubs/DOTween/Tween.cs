// Stand-in for DOTween's tweens: Tween, Tweener and Sequence, played on the host's frames by
// DOTween (Host.AfterUpdate), with eases and loops.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum PathType { Linear, CatmullRom }

	public enum PathMode { Full3D }

	public abstract class Tween
	{
		internal object target;
		internal float duration;
		internal Ease ease = Ease.OutQuad;
		internal int loops = 1;
		internal bool isIndependentUpdate, started;
		internal bool playing = true, active = true;
		// Time played so far, loops included.
		internal float elapsed;
		internal TweenCallback onComplete;

		public bool IsActive() { return active; }

		public void Play() { playing = true; }

		public void Pause() { playing = false; }

		// With its loops; endless loops last forever.
		public float Duration() { return loops < 0 ? float.PositiveInfinity : duration * loops; }

		public void Kill(bool complete = false)
		{
			if (!active)
				return;
			if (complete && loops >= 0)
				Goto(Duration());
			else
				End();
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
			bool done = time >= Duration();
			Apply(done || duration <= 0f ? duration : time - (int)(time / duration) * duration);
			if (done && active)
			{
				End();
				if (onComplete != null)
					onComplete();
			}
		}

		void End()
		{
			active = false;
			OnKill();
			DOTween.tweens.Remove(this);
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

	// Tweens and callbacks placed on one timeline, played linearly; the sequence plays its tweens
	// (they no longer play on their own) and killing it kills them.
	public sealed class Sequence : Tween
	{
		readonly List<Tween> tweens = new List<Tween>();
		readonly List<KeyValuePair<float, TweenCallback>> callbacks = new List<KeyValuePair<float, TweenCallback>>();
		float lastPosition = -1f;

		internal Sequence() { }

		// Nothing is appended before a joined tween here, so it plays from the start.
		public Sequence Join(Tween t)
		{
			DOTween.tweens.Remove(t);
			tweens.Add(t);
			duration = Math.Max(duration, t.Duration());
			return this;
		}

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

		internal override void Apply(float position)
		{
			foreach (var t in tweens)
				if (t.active)
					t.Goto(Math.Min(position, t.Duration()));
			foreach (var item in callbacks)
				if (item.Key > lastPosition && item.Key <= position && active)
					item.Value();
			lastPosition = position;
		}

		internal override void OnKill()
		{
			foreach (var t in tweens)
				t.Kill();
		}
	}
}
