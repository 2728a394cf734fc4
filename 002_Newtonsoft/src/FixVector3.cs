/*
 * Three-component vector of Fix64 values with the arithmetic, distance, angle, interpolation and
 * projection helpers built on it. Most helpers rest on the component-wise operators, Dot,
 * sqrMagnitude and the normalized property, which falls back to zero below the shared
 * MinNormalizeMagnitude threshold. Normalize, NormalizeAndGetLength, Set and BinRead overwrite the
 * struct in place, so they only change a variable and not a copy. The XZ variants ignore y. Slerp
 * and RotateTowards leave the rotation itself to FixQuaternion.
 */
using System;

public struct FixVector3 : IEquatable<FixVector3>, IFixSplineInterp<FixVector3>, IFormattable
{
	public Fix64 x;
	public Fix64 y;
	public Fix64 z;

	public FixVector3(Fix64 vx, Fix64 vy, Fix64 vz)
	{
		x = vx;
		y = vy;
		z = vz;
	}

	/// <summary>
	/// Two-component form: z is set to Fix64.Zero, so the vector lies in the XY plane.
	/// </summary>
	public FixVector3(Fix64 vx, Fix64 vy)
	{
		x = vx;
		y = vy;
		z = Fix64.Zero;
	}

	/// <summary>
	/// Each component goes through Fix64's explicit conversion from float, and the double overload
	/// does the same from double.
	/// </summary>
	public static FixVector3 Make(float x, float y, float z)
	{
		return new FixVector3((Fix64)x, (Fix64)y, (Fix64)z);
	}

	public static FixVector3 Make(double x, double y, double z)
	{
		return new FixVector3((Fix64)x, (Fix64)y, (Fix64)z);
	}
	public void SetFloat(float xFloat, float yFloat, float zFloat)
	{
		x = (Fix64)xFloat;
		y = (Fix64)yFloat;
		z = (Fix64)zFloat;
	}

	public void SetDouble(double xDouble, double yDouble, double zDouble)
	{
		x = (Fix64)xDouble;
		y = (Fix64)yDouble;
		z = (Fix64)zDouble;
	}

	/// <summary>
	/// Null or any value that is not a FixVector3 is unequal. Otherwise the components must match
	/// exactly, with no tolerance; EpsilonEqual and CloseToEqual give tolerant checks.
	/// </summary>
	public override bool Equals(object obj)
	{
		if ((obj == null) || !(obj is FixVector3))
		{
			return false;
		}
		else
		{
			var v = (FixVector3) obj;
			return (this == v);
		}
	}

	public bool Equals(FixVector3 other)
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
			return x * x + y * y + z * z;
		}
	}

	public Fix64 magnitudeXZ
	{
		get
		{
			return Fix64.Sqrt(sqrMagnitudeXZ);
		}
	}

	public Fix64 sqrMagnitudeXZ
	{
		get
		{
			return x * x + z * z;
		}
	}

	/// <summary>
	/// This is the length below which normalization returns a fallback. The field is static and not
	/// readonly, so assigning it changes normalized, NormalizedOrDefault and NormalizeAndGetLength
	/// for every vector. FixVector4 keeps its own separate threshold.
	/// </summary>
	public static Fix64 MinNormalizeMagnitude = (Fix64) 1E-08;

	/// <summary>
	/// Scales by the reciprocal of the length, so (3, 0, 4) with length 5 becomes (0.6, 0, 0.8). A
	/// length under MinNormalizeMagnitude, including the zero vector, returns zero instead of
	/// dividing.
	/// </summary>
	public FixVector3 normalized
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
	/// Works like normalized, but the caller chooses what a near-zero vector returns instead of
	/// zero.
	/// </summary>
	public FixVector3 NormalizedOrDefault(FixVector3 defaultValue)
	{
		var mag = magnitude;
		if (mag < MinNormalizeMagnitude)
			return defaultValue;
		else
			return Fix64.One / mag * this;
	}

	/// <summary>
	/// Indices 0, 1 and 2 map to x, y and z; any other index throws IndexOutOfRangeException on
	/// both read and write. CompareAxis depends on this mapping.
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
			default:
				throw new IndexOutOfRangeException();
			}
		}
	}

	/// <summary>
	/// Direction constants: forward is +z, up is +y and right is +x, with back, down and left as
	/// their negatives. MinValue and MaxValue fill all three components with Fix64's extremes.
	/// </summary>
	public static readonly FixVector3 back = new FixVector3((Fix64)0L, (Fix64)0L, (Fix64)(-1L));
	public static readonly FixVector3 down = new FixVector3((Fix64)0L, (Fix64)(-1L), (Fix64)0L);
	public static readonly FixVector3 forward = new FixVector3((Fix64)0L, (Fix64)0L, (Fix64)1L);
	public static readonly FixVector3 left = new FixVector3(-(Fix64)1L, (Fix64)0L, (Fix64)0L);
	public static readonly FixVector3 one = new FixVector3((Fix64)1L, (Fix64)1L, (Fix64)1L);
	public static readonly FixVector3 right = new FixVector3((Fix64)1L, (Fix64)0L, (Fix64)0L);
	public static readonly FixVector3 up = new FixVector3((Fix64)0L, (Fix64)1L, (Fix64)0L);
	public static readonly FixVector3 zero = new FixVector3((Fix64)0L, (Fix64)0L, (Fix64)0L);
	public static readonly FixVector3 MinValue = new FixVector3(Fix64.MinValue, Fix64.MinValue, Fix64.MinValue);
	public static readonly FixVector3 MaxValue = new FixVector3(Fix64.MaxValue, Fix64.MaxValue, Fix64.MaxValue);

	public void Set(Fix64 vx, Fix64 vy, Fix64 vz)
	{
		x = vx;
		y = vy;
		z = vz;
	}

	/// <summary>
	/// Each component is cast to float and printed rounded to one decimal place. The format
	/// overload uses Fix64's own ToString instead.
	/// </summary>
	public override string ToString()
	{
		return string.Format("({0:F1}, {1:F1}, {2:F1})", (float)x, (float)y, (float)z);
	}

	public string ToString(string format)
	{
		return string.Format("({0}, {1}, {2})", x.ToString(format), y.ToString(format), z.ToString(format));
	}

	/// <summary>
	/// The provider is ignored; only format is passed on to each component.
	/// </summary>
	public string ToString(string format, IFormatProvider provider)
	{
		return ToString(format);
	}

	public override int GetHashCode()
	{
		return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();
	}

	public static FixVector3 operator +(FixVector3 a, FixVector3 b)
	{
		return new FixVector3(a.x + b.x, a.y + b.y, a.z + b.z);
	}

	public static FixVector3 operator -(FixVector3 a, FixVector3 b)
	{
		return new FixVector3(a.x - b.x, a.y - b.y, a.z - b.z);
	}

	public static FixVector3 operator -(FixVector3 a)
	{
		return new FixVector3(-a.x, -a.y, -a.z);
	}

	public static FixVector3 operator *(Fix64 k, FixVector3 v)
	{
		return new FixVector3(k * v.x, k * v.y, k * v.z);
	}

	public static FixVector3 operator *(FixVector3 v, Fix64 k)
	{
		return k * v;
	}

	/// <summary>
	/// Multiplies by the reciprocal of k instead of dividing each component, so each call does one
	/// Fix64 division.
	/// </summary>
	public static FixVector3 operator /(FixVector3 v, Fix64 k)
	{
		return Fix64.One / k * v;
	}

	/// <summary>
	/// Widens k to long before the Fix64 cast, then reuses the Fix64 division.
	/// </summary>
	public static FixVector3 operator /(FixVector3 v, int k)
	{
		return v / (Fix64)(long) k;
	}

	public static bool operator ==(FixVector3 a, FixVector3 b)
	{
		return a.x == b.x && a.y == b.y && a.z == b.z;
	}

	public static bool operator !=(FixVector3 a, FixVector3 b)
	{
		return !(a == b);
	}

	/// <summary>
	/// Determinant form: right (1, 0, 0) crossed with up (0, 1, 0) gives (0, 0, 1), which equals
	/// forward.
	/// </summary>
	public static FixVector3 Cross(FixVector3 a, FixVector3 b)
	{
		return new FixVector3(
			a.y * b.z - a.z * b.y,
			a.z * b.x - a.x * b.z,
			a.x * b.y - a.y * b.x);
	}

	public FixVector3 Cross(FixVector3 b)
	{
		return Cross(this, b);
	}

	public Fix64 Distance(FixVector3 b)
	{
		return Distance(this, b);
	}

	public Fix64 DistanceSqr(FixVector3 b)
	{
		return DistanceSqr(this, b);
	}

	public static Fix64 Distance(FixVector3 a, FixVector3 b)
	{
		return (a - b).magnitude;
	}

	public static Fix64 DistanceSqr(FixVector3 a, FixVector3 b)
	{
		return (a - b).sqrMagnitude;
	}

	/// <summary>
	/// Works like Distance but uses only the x and z differences, so (0, 5, 0) and (3, 0, 4) are 5
	/// apart.
	/// </summary>
	public static Fix64 DistanceXZ(FixVector3 a, FixVector3 b) {
		var deltaX = a.x - b.x;
		var deltaZ = a.z - b.z;
		return Fix64.Sqrt(deltaX*deltaX + deltaZ*deltaZ);
	}
	public static Fix64 DistanceSqrXZ(FixVector3 a, FixVector3 b) {
		var deltaX = a.x - b.x;
		var deltaZ = a.z - b.z;
		return deltaX*deltaX + deltaZ*deltaZ;
	}
	/// <summary>
	/// Drops y and normalizes the rest. A vector whose x and z are both near zero comes back as
	/// zero.
	/// </summary>
	public FixVector3 GetDirectionXZ() {
		var vec = new FixVector3(x, Fix64.Zero, z);
		vec.Normalize();
		return vec;
	}

	public static Fix64 Dot(FixVector3 a, FixVector3 b)
	{
		return a.x * b.x + a.y * b.y + a.z * b.z;
	}

	public Fix64 Dot(FixVector3 b)
	{
		return x * b.x + y * b.y + z * b.z;
	}

	/// <summary>
	/// Normalizes in place and returns the length measured before scaling: (0, 0, 2) becomes (0, 0,
	/// 1) and the method returns 2. Below MinNormalizeMagnitude the vector becomes zero and the
	/// method returns 0.
	/// </summary>
	public Fix64 NormalizeAndGetLength()
	{
		var length = this.magnitude;
		if (length < MinNormalizeMagnitude)
		{
			this = zero;
			return Fix64.Zero;
		}

		this = this * (Fix64.One / length);
		return length;
	}

	public void Normalize()
	{
		this = normalized;
	}

	public static FixVector3 Normalize(FixVector3 value)
	{
		return value.normalized;
	}

	public static Fix64 SqrMagnitude(FixVector3 a)
	{
		return a.sqrMagnitude;
	}

	/// <summary>
	/// Both inputs are normalized first. The dot product is then clamped to [-1, 1], so rounding
	/// cannot push it outside the domain of Acos. A zero input normalizes to zero, which gives a
	/// dot of 0 and the angle Acos(0).
	/// </summary>
	public static Fix64 AngleRads(FixVector3 from, FixVector3 to)
	{
		var f = from.normalized;
		var t = to.normalized;
		var dot = Dot(f, t);
		dot = dot.Clamp(-Fix64.One, Fix64.One);
		return Fix64.Acos(dot);
	}

	public static Fix64 Angle(FixVector3 from, FixVector3 to) {
		return Fix64.Rad2Deg * AngleRads(from, to);
	}

	/// <summary>
	/// Returns vector unchanged when it is no longer than maxLength. Otherwise it is rescaled to
	/// that length, so (3, 0, 4) with maxLength 2 gives (1.2, 0, 1.6).
	/// </summary>
	public static FixVector3 ClampMagnitude(FixVector3 vector, Fix64 maxLength)
	{
		var magnitude = vector.magnitude;
		if (magnitude <= maxLength)
		{
			return vector;
		}

		return maxLength / magnitude * vector;
	}

	/// <summary>
	/// t is clamped to [0, 1] first, so t = 1.5 returns to and t = -1 returns from. LerpUnclamped
	/// extrapolates instead.
	/// </summary>
	public static FixVector3 Lerp(FixVector3 from, FixVector3 to, Fix64 t)
	{
		t = Fix64.Min(Fix64.One, t);
		t = Fix64.Max(Fix64.Zero, t);
		return LerpUnclamped(from, to, t);
	}

	public static FixVector3 LerpUnclamped(FixVector3 from, FixVector3 to, Fix64 t)
	{
		var delta = to - from;
		return from + t * delta;
	}

	public static FixVector3 Max(FixVector3 a, FixVector3 b)
	{
		return new FixVector3(Fix64.Max(a.x, b.x), Fix64.Max(a.y, b.y), Fix64.Max(a.z, b.z));
	}

	public static FixVector3 Min(FixVector3 a, FixVector3 b)
	{
		return new FixVector3(Fix64.Min(a.x, b.x), Fix64.Min(a.y, b.y), Fix64.Min(a.z, b.z));
	}

	/// <summary>
	/// Moves at most maxDistanceDelta along the line to target and returns target exactly once it
	/// is within reach. From the origin toward (0, 0, 10) with a step of 4, frac is 0.4 and the
	/// result is (0, 0, 4).
	/// </summary>
	public static FixVector3 MoveTowards(FixVector3 current, FixVector3 target, Fix64 maxDistanceDelta)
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

	/// <summary>
	/// The order matters: normal is normalized first, so Project gives the part of tangent along
	/// it, and that part is removed before tangent is normalized. The three-vector overload also
	/// removes binormal's parts along normal and along the new tangent.
	/// </summary>
	public static void OrthoNormalize(ref FixVector3 normal, ref FixVector3 tangent)
	{
		normal.Normalize();
		tangent = tangent - Project(tangent, normal);
		tangent.Normalize();
	}

	public static void OrthoNormalize(ref FixVector3 normal, ref FixVector3 tangent, ref FixVector3 binormal)
	{
		normal.Normalize();
		tangent = tangent - Project(tangent, normal);
		tangent.Normalize();
		binormal = binormal - Project(binormal, normal);
		binormal = binormal - Project(binormal, tangent);
		binormal.Normalize();
	}

	/// <summary>
	/// Scales onNormal by the dot product divided by its squared length, so onNormal need not be
	/// unit length. Projecting (2, 3, 0) onto (0, 2, 0) gives a dot of 6 and a squared length of 4,
	/// so the result is (0, 3, 0).
	/// </summary>
	public static FixVector3 Project(FixVector3 vector, FixVector3 onNormal)
	{
		var dot = Dot(vector, onNormal);
		var sqrMag = onNormal.sqrMagnitude;
		return onNormal * dot / sqrMag;
	}

	/// <summary>
	/// Skips the squared-length division, so the result is a true projection only when
	/// onNormalNormalized has length 1.
	/// </summary>
	public static FixVector3 ProjectOntoNormalized(FixVector3 vector, FixVector3 onNormalNormalized)
	{
		return onNormalNormalized * Dot(vector, onNormalNormalized);
	}

	/// <summary>
	/// inNormal is passed straight to ProjectOntoNormalized, so it must be unit length. Reflecting
	/// (1, -1, 0) off up gives (1, 1, 0).
	/// </summary>
	public static FixVector3 Reflect(FixVector3 inDirection, FixVector3 inNormal)
	{
		return inDirection - Fix64.Two * ProjectOntoNormalized(inDirection, inNormal);
	}

	public static FixVector3 Scale(FixVector3 a, FixVector3 b)
	{
		return new FixVector3(a.x * b.x, a.y * b.y, a.z * b.z);
	}

	/// <summary>
	/// t at or below 0 returns from, and t at or above 1 returns to. Otherwise the direction is
	/// rotated by a t-fraction of the from-to rotation, and the two lengths are blended separately
	/// with Fix64.Lerp. NormalizeAndGetLength makes the local copy of from a unit vector for the
	/// rotation to act on.
	/// </summary>
	public static FixVector3 Slerp(FixVector3 from, FixVector3 to, Fix64 t)
	{
		if (t <= (Fix64)0L) return from;
		if (t >= (Fix64)1L) return to;
		var lenA = from.NormalizeAndGetLength();
		var lenB = to.magnitude;
		var magnitude = Fix64.Lerp(lenA, lenB, t);
		var unClampedRot = FixQuaternion.FromToRotation(from, to);
		var rot = FixQuaternion.Slerp(FixQuaternion.identity, unClampedRot, t);
		var fromRot = rot * from;
		return magnitude * fromRot;
	}

	/// <summary>
	/// Length and angle are limited separately. With lengths 1 and 5 and a maxMagnitudeDelta of 1,
	/// lenT is 1/4. A gap already within the limit, or below Epsilon, uses 1 and reaches the target
	/// length. slerpT works the same way on the angle with maxRadsDelta.
	/// </summary>
	public static FixVector3 RotateTowards(FixVector3 from, FixVector3 to, Fix64 maxRadsDelta, Fix64 maxMagnitudeDelta)
	{
		var lenA = from.NormalizeAndGetLength();
		var lenB = to.magnitude;
		var lenDelta = Fix64.Abs(lenA - lenB);
		var lenT = lenDelta < Fix64.Epsilon || lenDelta <= maxMagnitudeDelta ? Fix64.One : maxMagnitudeDelta / lenDelta;
		var magnitude = Fix64.Lerp(lenA, lenB, lenT);

		var angle = AngleRads(from, to);
		var slerpT = angle < Fix64.Epsilon || angle <= maxRadsDelta ? Fix64.One : maxRadsDelta / angle;
		if (slerpT < Fix64.MinusOne) slerpT = Fix64.MinusOne;
		var unclampedRot = FixQuaternion.FromToRotation(from, to);
		var rot = FixQuaternion.SlerpUnclamped(FixQuaternion.identity, unclampedRot, slerpT);
		var fromRot = rot * from;
		return magnitude * fromRot;
	}

	/// <summary>
	/// smoothTime is floored at 0.0001, so 2 / smoothTime stays finite. The offset from target is
	/// clamped to maxSpeed * smoothTime. vector3_1 keeps the original target because target is
	/// reassigned to the clamped point. currentVelocity is updated through the ref parameter and
	/// has to be carried between calls.
	/// </summary>
	public static FixVector3 SmoothDamp(FixVector3 current, FixVector3 target, ref FixVector3 currentVelocity, Fix64 smoothTime, Fix64 maxSpeed, Fix64 deltaTime)
	{
		smoothTime = Fix64.Max((Fix64)0.0001f, smoothTime);
		var num1 = (Fix64)2L / smoothTime;
		var num2 = num1 * deltaTime;
		var num3 = (Fix64)1L / ((Fix64)1L + num2 + (Fix64)0.48f * num2 * num2 + (Fix64)0.235f * num2 * num2 * num2);
		var vector = current - target;
		var vector3_1 = target;
		var maxLength = maxSpeed * smoothTime;
		vector = ClampMagnitude(vector, maxLength);
		target = current - vector;
		var vector3_2 = (currentVelocity + num1 * vector) * deltaTime;
		currentVelocity = (currentVelocity - num1 * vector3_2) * num3;
		var vector3_3 = target + (vector + vector3_2) * num3;
		// A positive dot means the new point lies past the original target as seen from current.
		// In that case the result snaps to the target and the velocity becomes zero.
		if (Dot(vector3_1 - current, vector3_3 - vector3_1) > (Fix64)0L)
		{
			vector3_3 = vector3_1;
			currentVelocity = (vector3_3 - vector3_1) / deltaTime;
		}

		return vector3_3;
	}

	/// <summary>
	/// Removes the part along planeNormal and keeps what lies in the plane. planeNormal need not be
	/// unit length, because Project divides by its squared length.
	/// </summary>
	public static FixVector3 ProjectOnPlane(FixVector3 vector, FixVector3 planeNormal)
	{
		return vector - Project(vector, planeNormal);
	}

	/// <summary>
	/// Tests each component with a strict &lt;, so a difference exactly equal to Fix64.Epsilon
	/// counts as unequal. The XZ variant skips y.
	/// </summary>
	public static bool EpsilonEqual(FixVector3 p1, FixVector3 p2)
	{
		FixVector3 delta = p2 - p1;
		return ((Fix64.Abs(delta.x) < Fix64.Epsilon) &&
			(Fix64.Abs(delta.y) < Fix64.Epsilon) &&
			(Fix64.Abs(delta.z) < Fix64.Epsilon));
	}

	public static bool EpsilonEqualXZ(FixVector3 p1, FixVector3 p2)
	{
		FixVector3 delta = p2 - p1;
		return ((Fix64.Abs(delta.x) < Fix64.Epsilon) &&
			(Fix64.Abs(delta.z) < Fix64.Epsilon));
	}

	public static bool CloseToEqual(FixVector3 p1, FixVector3 p2, Fix64 epsilon)
	{
		FixVector3 delta = p2 - p1;
		return ((Fix64.Abs(delta.x) < epsilon) &&
			(Fix64.Abs(delta.y) < epsilon) &&
			(Fix64.Abs(delta.z) < epsilon));
	}

	public FixVector3 Add(FixVector3 b)
	{
		FixVector3 value = this + b;
		return value;
	}

	public FixVector3 Subtract(FixVector3 b)
	{
		FixVector3 value = this - b;
		return value;
	}

	public FixVector3 MultiplyScalar(Fix64 a)
	{
		FixVector3 value = this * a;
		return value;
	}
	/// <summary>
	/// Both methods hand off to the binary writer and reader. BinRead replaces the whole struct
	/// with what the reader returns.
	/// </summary>
	public void BinWrite(FBinWriter writer) {writer.Write(this);}
	public void BinRead(FBinReader reader) {this = reader.ReadFixVector3();}

	/// <summary>
	/// Casts the axis to int and uses the indexer, so only values 0 to 2 work. The result is
	/// Fix64.CompareTo on that one component.
	/// </summary>
	public int CompareAxis(FAxis axis, FixVector3 other) {
		var axisValue = this[(int)axis];
		var otherValue = other[(int)axis];
		return axisValue.CompareTo(otherValue);
	}


	/// <summary>
	/// Uses &gt;, so a difference exactly equal to epsilon still counts as equal, unlike
	/// CloseToEqual. Returns false at the first component that is out of tolerance.
	/// </summary>
	public bool ApproximatelyEquals(FixVector3 v, Fix64 epsilon) {
		var a = Fix64.Abs(this.x - v.x);
		if (a > epsilon)
			return false;
		a = Fix64.Abs(this.y - v.y);
		if (a > epsilon)
			return false;
		a = Fix64.Abs(this.z - v.z);
		if (a > epsilon)
			return false;
		return true;
	}
}
