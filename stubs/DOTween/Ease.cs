// Stand-in for DOTween's Ease: the curves computed from their textbook formulas.
using System;

namespace DG.Tweening
{
	// Linear, then In, Out and InOut of each family in that order (EaseCurve relies on it).
	public enum Ease
	{
		Linear,
		InSine, OutSine, InOutSine,
		InQuad, OutQuad, InOutQuad,
		InCubic, OutCubic, InOutCubic,
		InBack, OutBack, InOutBack
	}

	static class EaseCurve
	{
		const float Overshoot = 1.70158f;

		internal static float Evaluate(Ease ease, float t)
		{
			if (ease == Ease.Linear)
				return t;
			int family = ((int)ease - 1) / 3;
			switch (((int)ease - 1) % 3)
			{
				case 0: return In(family, t);
				case 1: return 1f - In(family, 1f - t);
				default: return t < 0.5f ? In(family, 2f * t) / 2f : 1f - In(family, 2f - 2f * t) / 2f;
			}
		}

		static float In(int family, float t)
		{
			switch (family)
			{
				case 0: return 1f - (float)Math.Cos(t * Math.PI / 2);
				case 1: return t * t;
				case 2: return t * t * t;
				default: return t * t * ((Overshoot + 1f) * t - Overshoot);
			}
		}
	}
}
