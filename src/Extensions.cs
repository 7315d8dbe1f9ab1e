/*
 * The vector and colour helpers change a copy of the struct and return it, leaving the caller's
 * value unchanged. Shuffle reorders the list in place.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Extensions
{
	public static Vector3 SetX(this Vector3 v, float x)
	{
		v.x = x;
		return v;
	}

	public static Vector3 SetY(this Vector3 v, float y)
	{
		v.y = y;
		return v;
	}

	public static Vector3 SetZ(this Vector3 v, float z)
	{
		v.z = z;
		return v;
	}

	public static Vector3 AddToX(this Vector3 v, float x)
	{
		v.x += x;
		return v;
	}

	public static Vector3 AddToY(this Vector3 v, float y)
	{
		v.y += y;
		return v;
	}

	/// <summary>
	/// All three components set to the value.
	/// </summary>
	public static Vector3 Set(this Vector3 v, float value)
	{
		return new Vector3(value, value, value);
	}

	public static Color SetAlpha(this Color c, float alpha)
	{
		c.a = alpha;
		return c;
	}

	/// <summary>
	/// Fisher-Yates shuffle in place.
	/// </summary>
	public static void Shuffle<T>(this List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			// With ints, Random.Range excludes the upper bound, so i + 1 lets j equal i and an
			// item may stay where it is.
			int j = Random.Range(0, i + 1);
			T tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
	}
}
