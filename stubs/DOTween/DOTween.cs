// Stand-in for DOTween's entry points: DOTween (the running tweens, advanced after each frame's
// Update), DOVirtual, the tween settings and the DO... shortcuts on Transform and Graphic.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
	public static class DOTween
	{
		internal static readonly List<Tween> tweens = new List<Tween>();

		static DOTween()
		{
			Host.AfterUpdate += Update;
			Host.OnReset += () =>
			{
				foreach (var t in tweens)
					t.active = false;
				tweens.Clear();
			};
		}

		public static Sequence Sequence() { return Add(new Sequence()); }

		internal static T Add<T>(T tween) where T : Tween
		{
			tweens.Add(tween);
			return tween;
		}

		static void Update()
		{
			foreach (var t in tweens.ToArray())
			{
				if (!t.active || !t.playing)
					continue;
				// A tween whose target was destroyed ends silently.
				var o = t.target as Object;
				if (!ReferenceEquals(o, null) && o == null)
				{
					t.Kill();
					continue;
				}
				try
				{
					t.Goto(t.elapsed + (t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime));
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}

	public static class DOVirtual
	{
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
		{
			return DOTween.Sequence().AppendInterval(delay).AppendCallback(callback).SetUpdate(ignoreTimeScale);
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.ease = ease;
			return t;
		}

		// loops -1 repeats forever.
		public static T SetLoops<T>(this T t, int loops) where T : Tween
		{
			t.loops = loops;
			return t;
		}

		// true plays on unscaled time, unaffected by Time.timeScale.
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
		{
			t.isIndependentUpdate = isIndependentUpdate;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
		{
			var from = Vector3.zero;
			return Make(target, duration, () => from = target.position,
				e => target.position = Vector3.LerpUnclamped(from, endValue, e));
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			var from = Vector3.zero;
			return Make(target, duration, () => from = target.localPosition,
				e => target.localPosition = Snap(Vector3.LerpUnclamped(from, endValue, e), snapping));
		}

		// Each Euler angle turns the short way to the end angle (half a turn goes forward).
		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
		{
			Vector3 from = Vector3.zero, turn = Vector3.zero;
			return Make(target, duration, () => turn = Turn(from = target.eulerAngles, endValue),
				e => target.eulerAngles = from + turn * e);
		}

		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
		{
			Vector3 from = Vector3.zero, turn = Vector3.zero;
			return Make(target, duration, () => turn = Turn(from = target.localEulerAngles, endValue),
				e => target.localEulerAngles = from + turn * e);
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return target.DOScale(Vector3.one * endValue, duration);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			var from = Vector3.zero;
			return Make(target, duration, () => from = target.localScale,
				e => target.localScale = Vector3.LerpUnclamped(from, endValue, e));
		}

		// Swings the scale by punch and back to where it was: vibrato swings, fading out when more
		// than one; elasticity (0..1) is how far each swing goes past the start the other way.
		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			var from = Vector3.zero;
			return Make(target, duration, () => from = target.localScale, e =>
			{
				float wave = Mathf.Sin(e * Mathf.PI * Math.Max(vibrato, 1)) * (vibrato > 1 ? 1f - e : 1f);
				target.localScale = from + punch * (wave < 0f ? wave * elasticity : wave);
			});
		}

		// Moves through the points from where the target is, at an even speed along the way.
		public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D)
		{
			var points = new Vector3[path.Length + 1];
			return Make(target, duration, () =>
			{
				points[0] = target.position;
				Array.Copy(path, 0, points, 1, path.Length);
			}, e => target.position = PathPoint(points, pathType, e));
		}

		public static Tweener DOFade(this Graphic target, float endValue, float duration)
		{
			float from = 0f;
			return Make(target, duration, () => from = target.color.a, e =>
			{
				var c = target.color;
				c.a = Mathf.LerpUnclamped(from, endValue, e);
				target.color = c;
			});
		}

		// Kills the running tweens of the target; returns how many.
		public static int DOKill(this Component target)
		{
			int count = 0;
			foreach (var t in DOTween.tweens.ToArray())
				if (ReferenceEquals(t.target, target))
				{
					t.Kill();
					count++;
				}
			return count;
		}

		static Tweener Make(object target, float duration, Action startup, Action<float> setter)
		{
			return DOTween.Add(new Tweener(target, duration, startup, setter));
		}

		static Vector3 Snap(Vector3 v, bool snapping)
		{
			return snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
		}

		static Vector3 Turn(Vector3 from, Vector3 to)
		{
			return new Vector3(ShortAngle(to.x - from.x), ShortAngle(to.y - from.y), ShortAngle(to.z - from.z));
		}

		static float ShortAngle(float degrees)
		{
			degrees %= 360f;
			if (degrees > 180f)
				degrees -= 360f;
			else if (degrees <= -180f)
				degrees += 360f;
			return degrees;
		}

		static Vector3 PathPoint(Vector3[] p, PathType type, float e)
		{
			float total = 0f;
			for (int i = 1; i < p.Length; i++)
				total += Vector3.Distance(p[i - 1], p[i]);
			float d = Mathf.Clamp01(e) * total;
			for (int i = 1; i < p.Length; i++)
			{
				float length = Vector3.Distance(p[i - 1], p[i]);
				if (d <= length || i == p.Length - 1)
				{
					float s = length > 0f ? Mathf.Clamp01(d / length) : 1f;
					if (type == PathType.Linear)
						return Vector3.LerpUnclamped(p[i - 1], p[i], s);
					return CatmullRom(p[Math.Max(i - 2, 0)], p[i - 1], p[i], p[Math.Min(i + 1, p.Length - 1)], s);
				}
				d -= length;
			}
			return p[p.Length - 1];
		}

		// The curve through b and c that also heads from a and toward d.
		static Vector3 CatmullRom(Vector3 a, Vector3 b, Vector3 c, Vector3 d, float s)
		{
			return 0.5f * (2f * b + (c - a) * s + (2f * a - 5f * b + 4f * c - d) * (s * s) + (3f * b - a - 3f * c + d) * (s * s * s));
		}
	}
}
