/*
 * Four-component counterpart of FixVector3 that holds x, y, z and w as Fix64. It offers the same
 * operators, equality, normalization, distance, angle and interpolation helpers, without the cross
 * product, projection or rotation ones. The normalized property underlies Angle and Normalize, and
 * it falls back to zero below this type's own MinNormalizeMagnitude.
 */
using System;

public struct FixVector4 : IEquatable<FixVector4>, IFormattable
{
	public Fix64 x;
	public Fix64 y;
	public Fix64 z;
	public Fix64 w;

	public FixVector4(Fix64 vx, Fix64 vy, Fix64 vz, Fix64 vw)
	{
		x = vx;
		y = vy;
		z = vz;
		w = vw;
	}

	/// <summary>
	/// Missing components default to Fix64.Zero: this form gives w = 0, and the two-argument form
	/// gives z = w = 0.
	/// </summary>
	public FixVector4(Fix64 vx, Fix64 vy, Fix64 vz)
	{
		x = vx;
		y = vy;
		z = vz;
		w = Fix64.Zero;
	}

	public FixVector4(Fix64 vx, Fix64 vy)
	{
		x = vx;
		y = vy;
		z = Fix64.Zero;
		w = Fix64.Zero;
	}

	public static FixVector4 FromFloat(float x, float y, float z, float w)
	{
		return new FixVector4((Fix64)x, (Fix64)y, (Fix64)z, (Fix64)w);
	}

	public static FixVector4 FromDouble(double x, double y, double z, double w)
	{
		return new FixVector4((Fix64)x, (Fix64)y, (Fix64)z, (Fix64)w);
	}
	public void SetFloat(float xFloat, float yFloat, float zFloat, float wFloat)
	{
		x = (Fix64)xFloat;
		y = (Fix64)yFloat;
		z = (Fix64)zFloat;
		w = (Fix64)wFloat;
	}

	public void SetDouble(double xDouble, double yDouble, double zDouble, double wDouble)
	{
		x = (Fix64)xDouble;
		y = (Fix64)yDouble;
		z = (Fix64)zDouble;
		w = (Fix64)wDouble;
	}

	/// <summary>
	/// All four fields must match exactly; null or any other type is unequal.
	/// </summary>
	public override bool Equals(object obj)
	{
		if ((obj == null) || !(obj is FixVector4))
		{
			return false;
		}
		else
		{
			var v = (FixVector4) obj;
			return (this == v);
		}
	}

	public bool Equals(FixVector4 other)
	{
		return this == other;
	}

	public Fix64 magnitude
	{
		get
		{
			return Fix64.Sqrt(sqrMagnitude);
		}
	}

	public Fix64 sqrMagnitude
	{
		get
		{
			return x * x + y * y + z * z + w * w;
		}
	}

	/// <summary>
	/// This threshold is separate from FixVector3's. It is static and assignable, so changing it
	/// affects normalization of every FixVector4.
	/// </summary>
	public static Fix64 MinNormalizeMagnitude = (Fix64) 1E-08;

	/// <summary>
	/// Divides by the four-component length, so (1, 1, 1, 1), whose length is 2, becomes (0.5, 0.5,
	/// 0.5, 0.5). Below the threshold it returns zero.
	/// </summary>
	public FixVector4 normalized
	{
		get
		{
			var mag = magnitude;
			if (mag < MinNormalizeMagnitude)
				return zero;
			else
				return Fix64.One / mag * this;
		}
	}

	/// <summary>
	/// Indices 0 to 3 map to x, y, z and w; any other index throws IndexOutOfRangeException.
	/// </summary>
	public Fix64 this[int index]
	{
		get
		{
			switch (index)
			{
				case 0: return x;
				case 1: return y;
				case 2: return z;
				case 3: return w;

				default:
					throw new IndexOutOfRangeException();
			}
		}

		set
		{
			switch (index)
			{
			case 0: x = value; break;
			case 1: y = value; break;
			case 2: z = value; break;
			case 3: w = value; break;
			default:
				throw new IndexOutOfRangeException();
			}
		}
	}

	/// <summary>
	/// The direction constants keep w at 0, matching FixVector3's directions with an extra zero.
	/// one is the only constant with w = 1.
	/// </summary>
	public static readonly FixVector4 back = new FixVector4((Fix64)0L, (Fix64)0L, (Fix64)(-1L), (Fix64)0L);
	public static readonly FixVector4 down = new FixVector4((Fix64)0L, (Fix64)(-1L), (Fix64)0L, (Fix64)0L);
	public static readonly FixVector4 forward = new FixVector4((Fix64)0L, (Fix64)0L, (Fix64)1L, (Fix64)0L);
	public static readonly FixVector4 left = new FixVector4(-(Fix64)1L, (Fix64)0L, (Fix64)0L, (Fix64)0L);
	public static readonly FixVector4 one = new FixVector4((Fix64)1L, (Fix64)1L, (Fix64)1L, (Fix64)1L);
	public static readonly FixVector4 right = new FixVector4((Fix64)1L, (Fix64)0L, (Fix64)0L, (Fix64)0L);
	public static readonly FixVector4 up = new FixVector4((Fix64)0L, (Fix64)1L, (Fix64)0L, (Fix64)0L);
	public static readonly FixVector4 zero = new FixVector4((Fix64)0L, (Fix64)0L, (Fix64)0L, (Fix64)0L);

	public void Set(Fix64 vx, Fix64 vy, Fix64 vz, Fix64 vw)
	{
		x = vx;
		y = vy;
		z = vz;
		w = vw;
	}

	/// <summary>
	/// Prints each component as a float rounded to one decimal place. The provider overload below
	/// ignores the provider.
	/// </summary>
	public override string ToString()
	{
		return string.Format("({0:F1}, {1:F1}, {2:F1}, {3:F1})", (float)x, (float)y, (float)z, (float)w);
	}

	public string ToString(string format)
	{
		return string.Format("({0}, {1}, {2}, {3})", x.ToString(format), y.ToString(format), z.ToString(format), w.ToString(format));
	}

	public string ToString(string format, IFormatProvider provider)
	{
		return ToString(format);
	}

	public override int GetHashCode()
	{
		return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode() ^ w.GetHashCode();
	}

	public static FixVector4 operator +(FixVector4 a, FixVector4 b)
	{
		return new FixVector4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
	}

	public static FixVector4 operator -(FixVector4 a, FixVector4 b)
	{
		return new FixVector4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
	}

	public static FixVector4 operator -(FixVector4 a)
	{
		return new FixVector4(-a.x, -a.y, -a.z, -a.w);
	}

	public static FixVector4 operator *(Fix64 k, FixVector4 v)
	{
		return new FixVector4(k * v.x, k * v.y, k * v.z, k * v.w);
	}

	public static FixVector4 operator *(FixVector4 v, Fix64 k)
	{
		return k * v;
	}

	/// <summary>
	/// Multiplies by the reciprocal of k instead of dividing each component.
	/// </summary>
	public static FixVector4 operator /(FixVector4 v, Fix64 k)
	{
		return Fix64.One / k * v;
	}

	public static bool operator ==(FixVector4 a, FixVector4 b)
	{
		return a.x == b.x && a.y == b.y && a.z == b.z && a.w == b.w;
	}

	public static bool operator !=(FixVector4 a, FixVector4 b)
	{
		return !(a == b);
	}

	public static Fix64 Distance(FixVector4 a, FixVector4 b)
	{
		return (a - b).magnitude;
	}

	public static Fix64 Dot(FixVector4 a, FixVector4 b)
	{
		return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
	}

	public void Normalize()
	{
		this = normalized;
	}

	public static FixVector4 Normalize(FixVector4 value)
	{
		return value.normalized;
	}

	public static Fix64 SqrMagnitude(FixVector4 a)
	{
		return a.sqrMagnitude;
	}

	/// <summary>
	/// Clamps the dot product of the normalized inputs to [-1, 1] before Acos. A zero input gives
	/// Acos(0).
	/// </summary>
	public static Fix64 AngleRadians(FixVector4 from, FixVector4 to)
	{
		var f = from.normalized;
		var t = to.normalized;
		var dot = Dot(f,t);
		dot = dot.Clamp(-Fix64.One, Fix64.One);
		return Fix64.Acos(dot);
	}

    public static Fix64 Angle(FixVector4 from, FixVector4 to)
	{
		return Fix64.Rad2Deg * AngleRadians(from, to);
	}

	/// <summary>
	/// Returns vector unchanged when it is no longer than maxLength; otherwise it is rescaled to
	/// exactly that length. A vector of length 2 with maxLength 1 has every component halved.
	/// </summary>
	public static FixVector4 ClampMagnitude(FixVector4 vector, Fix64 maxLength)
	{
		var magnitude = vector.magnitude;
		if (magnitude <= maxLength)
		{
			return vector;
		}

		return maxLength / magnitude * vector;
	}

	/// <summary>
	/// Clamps t to [0, 1] before calling LerpUnclamped, so out-of-range t returns an endpoint.
	/// </summary>
	public static FixVector4 Lerp(FixVector4 from, FixVector4 to, Fix64 t)
	{
		t = Fix64.Min(Fix64.One, t);
		t = Fix64.Max(Fix64.Zero, t);
		return LerpUnclamped(from, to, t);
	}

	public static FixVector4 LerpUnclamped(FixVector4 from, FixVector4 to, Fix64 t)
	{
		var delta = to - from;
		return from + t * delta;
	}

	public static FixVector4 Max(FixVector4 a, FixVector4 b)
	{
		return new FixVector4(Fix64.Max(a.x, b.x), Fix64.Max(a.y, b.y), Fix64.Max(a.z, b.z), Fix64.Max(a.w, b.w));
	}

	public static FixVector4 Min(FixVector4 a, FixVector4 b)
	{
		return new FixVector4(Fix64.Min(a.x, b.x), Fix64.Min(a.y, b.y), Fix64.Min(a.z, b.z), Fix64.Min(a.w, b.w));
	}

	/// <summary>
	/// Returns target once it is within maxDistanceDelta. Otherwise it moves exactly that distance
	/// along the line toward target.
	/// </summary>
	public static FixVector4 MoveTowards(FixVector4 current, FixVector4 target, Fix64 maxDistanceDelta)
	{
		var delta = target - current;
		var len = delta.magnitude;
		if (len <= maxDistanceDelta)
		{
			return target;
		}

		var frac = maxDistanceDelta / len;
		return current + frac * delta;
	}

	public static FixVector4 Scale(FixVector4 a, FixVector4 b)
	{
		return new FixVector4(a.x * b.x, a.y * b.y, a.z * b.z, a.w * b.w);
	}
}
