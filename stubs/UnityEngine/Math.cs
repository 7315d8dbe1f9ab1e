// Stand-in for Unity's math types: Vector2, Vector3, Quaternion, Mathf, Color, Color32, Rect, Random.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity's Vector2, which has == and != operators that compare with a small tolerance,
	/// this one defines neither, so Vector2 values can only be compared through Equals, which needs
	/// exact component matches.
	/// </summary>
	public struct Vector2 : IEquatable<Vector2>
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }

		public static Vector2 zero => new Vector2(0, 0);

		public float sqrMagnitude => x * x + y * y;
		public float magnitude => (float)Math.Sqrt(sqrMagnitude);

		public static Vector2 MoveTowards(Vector2 current, Vector2 target, float maxDistanceDelta)
		{
			Vector2 d = target - current;
			float dist = d.magnitude;
			if (dist <= maxDistanceDelta || dist == 0f) return target;
			return current + d / dist * maxDistanceDelta;
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
		public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);

		public bool Equals(Vector2 o) => x.Equals(o.x) && y.Equals(o.y);
		public override bool Equals(object o) => o is Vector2 v && Equals(v);
		public override int GetHashCode() => HashCode.Combine(x, y);
		public override string ToString() => $"({x:F2}, {y:F2})";
	}

	public struct Vector3 : IEquatable<Vector3>
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public Vector3(float x, float y) { this.x = x; this.y = y; z = 0; }

		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 one => new Vector3(1, 1, 1);
		public static Vector3 up => new Vector3(0, 1, 0);
		public static Vector3 right => new Vector3(1, 0, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);

		public float sqrMagnitude => x * x + y * y + z * z;
		public float magnitude => (float)Math.Sqrt(sqrMagnitude);
		public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }

		public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
		public static Vector3 Cross(Vector3 a, Vector3 b) =>
			new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
		public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
		{
			Vector3 d = target - current;
			float dist = d.magnitude;
			if (dist <= maxDistanceDelta || dist == 0f) return target;
			return current + d / dist * maxDistanceDelta;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => a * d;
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
		public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

		public bool Equals(Vector3 o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z);
		public override bool Equals(object o) => o is Vector3 v && Equals(v);
		public override int GetHashCode() => HashCode.Combine(x, y, z);
		public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
	}

	/// <summary>
	/// Unlike Unity's Quaternion, which has == and != operators based on the dot product, this one
	/// defines neither, so quaternions can only be compared through Equals, which needs all four
	/// components to match exactly.
	/// </summary>
	public struct Quaternion : IEquatable<Quaternion>
	{
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity => new Quaternion(0, 0, 0, 1);

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			Vector3 n = axis.normalized;
			double h = angle * Mathf.Deg2Rad * 0.5;
			float s = (float)Math.Sin(h);
			return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(h));
		}

		// Unity's order: rotate around z, then x, then y.
		public static Quaternion Euler(float x, float y, float z) =>
			AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
		public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

		public Vector3 eulerAngles
		{
			get
			{
				Quaternion n = normalized;
				double qx = n.x, qy = n.y, qz = n.z, qw = n.w;
				double r12 = 2 * (qy * qz - qx * qw), ex = Math.Asin(Math.Clamp(-r12, -1, 1)), ey, ez = 0;
				if (Math.Abs(r12) < 0.99999)
				{
					ey = Math.Atan2(2 * (qx * qz + qy * qw), 1 - 2 * (qx * qx + qy * qy));
					ez = Math.Atan2(2 * (qx * qy + qz * qw), 1 - 2 * (qx * qx + qz * qz));
				}
				else
				{
					ex = Math.Sign(-r12) * Math.PI / 2;
					ey = Math.Atan2(-2 * (qx * qz - qy * qw), 1 - 2 * (qy * qy + qz * qz));
				}
				return new Vector3(Mathf.Repeat((float)(ex * 180 / Math.PI), 360f), Mathf.Repeat((float)(ey * 180 / Math.PI), 360f),
					Mathf.Repeat((float)(ez * 180 / Math.PI), 360f));
			}
		}

		public Quaternion normalized
		{
			get
			{
				float m = (float)Math.Sqrt(Dot(this, this));
				return m < 1e-6f ? identity : new Quaternion(x / m, y / m, z / m, w / m);
			}
		}

		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			Vector3 f = forward.normalized;
			if (f == Vector3.zero) return identity;
			Vector3 r = Vector3.Cross(upwards, f).normalized;
			if (r == Vector3.zero) r = Vector3.Cross(Math.Abs(f.y) < 0.9f ? Vector3.up : Vector3.forward, f).normalized;
			Vector3 u = Vector3.Cross(f, r);
			// rotation matrix with columns r, u, f to quaternion
			float m00 = r.x, m11 = u.y, m22 = f.z, trace = m00 + m11 + m22;
			Quaternion q;
			if (trace > 0)
			{
				float s = (float)Math.Sqrt(trace + 1) * 2;
				q = new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25f * s);
			}
			else if (m00 > m11 && m00 > m22)
			{
				float s = (float)Math.Sqrt(1 + m00 - m11 - m22) * 2;
				q = new Quaternion(0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
			}
			else if (m11 > m22)
			{
				float s = (float)Math.Sqrt(1 + m11 - m00 - m22) * 2;
				q = new Quaternion((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
			}
			else
			{
				float s = (float)Math.Sqrt(1 + m22 - m00 - m11) * 2;
				q = new Quaternion((f.x + r.z) / s, (f.y + u.z) / s, 0.25f * s, (r.y - u.x) / s);
			}
			return q.normalized;
		}

		public static Quaternion Inverse(Quaternion q)
		{
			float n = Dot(q, q);
			return n < 1e-12f ? identity : new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
			a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			// v + 2w(u x v) + 2u x (u x v), u = (x, y, z)
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = Vector3.Cross(u, v) * 2f;
			return v + t * q.w + Vector3.Cross(u, t);
		}

		public bool Equals(Quaternion o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w);
		public override bool Equals(object o) => o is Quaternion q && Equals(q);
		public override int GetHashCode() => HashCode.Combine(x, y, z, w);
		public override string ToString() => $"({x:F5}, {y:F5}, {z:F5}, {w:F5})";
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;

		public static float Abs(float f) => Math.Abs(f);
		public static float Min(float a, float b) => a < b ? a : b;
		public static int Min(int a, int b) => a < b ? a : b;
		public static float Max(float a, float b) => a > b ? a : b;
		public static int Max(int a, int b) => a > b ? a : b;
		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Floor(float f) => (float)Math.Floor(f);
		public static float Round(float f) => (float)Math.Round(f, MidpointRounding.ToEven);
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);
		public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);

		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
		public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
		public static float Clamp01(float value) => Clamp(value, 0f, 1f);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
		public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;
		public static float MoveTowards(float current, float target, float maxDelta) =>
			Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
		public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0f, length);
	}

	public struct Color : IEquatable<Color>
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) : this(r, g, b, 1f) { }

		public static Color white => new Color(1, 1, 1, 1);
		public static Color black => new Color(0, 0, 0, 1);
		public static Color grey => new Color(0.5f, 0.5f, 0.5f, 1);

		public static bool operator ==(Color x, Color y) => Math.Abs(x.r - y.r) + Math.Abs(x.g - y.g) + Math.Abs(x.b - y.b) + Math.Abs(x.a - y.a) < 1e-5f;
		public static bool operator !=(Color x, Color y) => !(x == y);

		public bool Equals(Color o) => r.Equals(o.r) && g.Equals(o.g) && b.Equals(o.b) && a.Equals(o.a);
		public override bool Equals(object o) => o is Color c && Equals(c);
		public override int GetHashCode() => HashCode.Combine(r, g, b, a);
		public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
	}

	/// <summary>
	/// Only the four byte fields are defined here, unlike Unity's Color32, which also has a
	/// constructor taking the four channels and implicit conversions to and from Color.
	/// </summary>
	public struct Color32
	{
		public byte r, g, b, a;
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		public Vector2 size => new Vector2(width, height);
		public override string ToString() => $"(x:{x:F2}, y:{y:F2}, width:{width:F2}, height:{height:F2})";
	}

	// Seedable random numbers: Range(int, int) excludes max, Range(float, float) includes both ends.
	public static class Random
	{
		/// <summary>
		/// A seed given to InitState starts System.Random's sequence, so the numbers drawn differ
		/// from those Unity's own generator gives for the same seed, though each seed still repeats
		/// its own sequence from run to run.
		/// </summary>
		static System.Random rng = new System.Random();

		public static void InitState(int seed) { rng = new System.Random(seed); }

		public static int Range(int min, int max)
		{
			if (min == max) return min;
			return min < max ? rng.Next(min, max) : max + 1 + rng.Next(0, min - max);
		}

		public static float Range(float min, float max) => min + (max - min) * value;

		public static float value => (float)(rng.Next(0, 16777217) / 16777216.0);
	}
}
