// Stand-in for DOTween's Ease: the curves computed from their textbook formulas.
using System;

namespace DG.Tweening
{
	/// <summary>
	/// Maps progress t (0 to 1) to eased progress for these six curves.
	/// </summary>
	public enum Ease { Linear, OutSine, OutQuad, OutCubic, InBack, OutBack }

	static class EaseCurve
	{
		const float Overshoot = 1.70158f;

		internal static float Evaluate(Ease ease, float t)
		{
			switch (ease)
			{
				case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
				case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
				case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
				case Ease.InBack: return Back(t);
				case Ease.OutBack: return 1f - Back(1f - t);
				default: return t;
			}
		}

		static float Back(float t) { return t * t * ((Overshoot + 1f) * t - Overshoot); }
	}
}
