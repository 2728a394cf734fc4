/// <summary>
/// Fixed-point rotation quaternion (the engine's conventions: q * v rotates v; x, y, z, w with w the scalar part).
/// </summary>
public struct FixQuaternion
{
    public Fix64 x;
    public Fix64 y;
    public Fix64 z;
    public Fix64 w;

    public static readonly FixQuaternion identity = new FixQuaternion(Fix64.Zero, Fix64.Zero, Fix64.Zero, Fix64.One);

    /// <summary>
    /// Built through the double conversion, so each holds the nearest raw step to its decimal.
    /// </summary>
    private static readonly Fix64 cNearlyParallel = (Fix64)0.9995;
    private static readonly Fix64 cNearlyOpposite = (Fix64)(-0.999999);
    /// <summary>
    /// The smallest squared length a cross product may have to serve as an axis.
    /// </summary>
    private static readonly Fix64 cMinAxisSqr = (Fix64)1E-06;

    public FixQuaternion(Fix64 x, Fix64 y, Fix64 z, Fix64 w)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }

    public static FixQuaternion Make(float x, float y, float z, float w)
    {
        return new FixQuaternion((Fix64)x, (Fix64)y, (Fix64)z, (Fix64)w);
    }

    private static Fix64 Dot(FixQuaternion a, FixQuaternion b)
    {
        return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
    }

    private static FixQuaternion Normalize(FixQuaternion q)
    {
        // A zero quaternion would make the divisions throw, so it maps to identity.
        Fix64 mag = Fix64.Sqrt(Dot(q, q));
        if (mag == Fix64.Zero)
        {
            return identity;
        }
        return new FixQuaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
    }

    /// <summary>The shortest rotation that turns the direction of from into the direction of to.</summary>
    public static FixQuaternion FromToRotation(FixVector3 fromDirection, FixVector3 toDirection)
    {
        FixVector3 from = fromDirection.normalized;
        FixVector3 to = toDirection.normalized;
        if (from == FixVector3.zero || to == FixVector3.zero)
        {
            return identity;
        }
        Fix64 dot = FixVector3.Dot(from, to).Clamp(Fix64.MinusOne, Fix64.One);
        // For nearly opposite vectors, both 1 + dot and the cross product approach zero, so the
        // half-angle formula below has no usable direction; a half turn about a perpendicular axis
        // is used instead.
        if (dot < cNearlyOpposite)
        {
            // half turn about any axis at right angles to from
            FixVector3 axis = FixVector3.Cross(FixVector3.right, from);
            // The cross with right is almost zero when from lies along right, so up is used then.
            if (axis.sqrMagnitude < cMinAxisSqr)
            {
                axis = FixVector3.Cross(FixVector3.up, from);
            }
            axis.Normalize();
            // A unit axis with w = 0 is a 180-degree rotation.
            return new FixQuaternion(axis.x, axis.y, axis.z, Fix64.Zero);
        }
        FixVector3 c = FixVector3.Cross(from, to);
        // (from x to, 1 + dot) points along the half-angle quaternion, so normalizing it gives the
        // rotation by the angle between the vectors. Example: for perpendicular unit vectors, dot
        // is 0 and the cross has length 1, so w equals the axis length and the turn is 90 degrees.
        return Normalize(new FixQuaternion(c.x, c.y, c.z, Fix64.One + dot));
    }

    public static FixQuaternion Slerp(FixQuaternion a, FixQuaternion b, Fix64 t)
    {
        return SlerpUnclamped(a, b, Fix64.Clamp01(t));
    }

    public static FixQuaternion SlerpUnclamped(FixQuaternion a, FixQuaternion b, Fix64 t)
    {
        Fix64 dot = Dot(a, b);
        // q and -q are the same rotation; flipping b when the dot is negative makes the blend
        // follow the shorter arc.
        if (dot < Fix64.Zero)
        {
            dot = -dot;
            b = new FixQuaternion(-b.x, -b.y, -b.z, -b.w);
        }
        Fix64 wa;
        Fix64 wb;
        // Close to parallel, sin(theta) nears zero and the divisions would blow up, so plain
        // linear weights are used and the sum is renormalized.
        if (dot > cNearlyParallel)
        {
            wa = Fix64.One - t;
            wb = t;
        }
        else
        {
            // With dot in [0, 0.9995], theta lies between about 0.03 and pi/2, so sin(theta) stays
            // clear of zero.
            Fix64 theta = Fix64.Acos(dot);
            Fix64 sinTheta = Fix64.Sin(theta);
            wa = Fix64.Sin((Fix64.One - t) * theta) / sinTheta;
            wb = Fix64.Sin(t * theta) / sinTheta;
        }
        return Normalize(new FixQuaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w));
    }

    /// <summary>The rotation whose matrix has the columns right, up, forward (an orthonormal basis).</summary>
    internal static FixQuaternion FromBasis(FixVector3 right, FixVector3 up, FixVector3 forward)
    {
        Fix64 m00 = right.x, m10 = right.y, m20 = right.z;
        Fix64 m01 = up.x, m11 = up.y, m21 = up.z;
        Fix64 m02 = forward.x, m12 = forward.y, m22 = forward.z;
        // Equals 0.25 and gives the component computed straight from s.
        Fix64 quarter = Fix64.Half * Fix64.Half;
        // Picks among four formulas so that s, the divisor, comes from the largest of the trace
        // and the diagonal entries and stays away from zero. Example: the identity basis has trace
        // 3, so s = 2 * sqrt(4) = 4 and q = (0, 0, 0, 0.25 * 4) = (0, 0, 0, 1).
        Fix64 trace = m00 + m11 + m22;
        FixQuaternion q;
        if (trace > Fix64.Zero)
        {
            Fix64 s = Fix64.Sqrt(trace + Fix64.One) * Fix64.Two;
            q = new FixQuaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, quarter * s);
        }
        else if (m00 > m11 && m00 > m22)
        {
            Fix64 s = Fix64.Sqrt(Fix64.One + m00 - m11 - m22) * Fix64.Two;
            q = new FixQuaternion(quarter * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
        }
        else if (m11 > m22)
        {
            Fix64 s = Fix64.Sqrt(Fix64.One + m11 - m00 - m22) * Fix64.Two;
            q = new FixQuaternion((m01 + m10) / s, quarter * s, (m12 + m21) / s, (m02 - m20) / s);
        }
        else
        {
            Fix64 s = Fix64.Sqrt(Fix64.One + m22 - m00 - m11) * Fix64.Two;
            q = new FixQuaternion((m02 + m20) / s, (m12 + m21) / s, quarter * s, (m10 - m01) / s);
        }
        // Renormalizing absorbs the rounding from the square roots and divisions.
        return Normalize(q);
    }

    public static FixVector3 operator *(FixQuaternion q, FixVector3 v)
    {
        // Applies the same rotation matrix as FixMatrix4x4.TRS without scale, which is a true
        // rotation only when q is a unit quaternion.
        Fix64 x2 = q.x * Fix64.Two, y2 = q.y * Fix64.Two, z2 = q.z * Fix64.Two;
        Fix64 xx = q.x * x2, yy = q.y * y2, zz = q.z * z2;
        Fix64 xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
        Fix64 wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
        return new FixVector3(
            (Fix64.One - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
            (xy + wz) * v.x + (Fix64.One - (xx + zz)) * v.y + (yz - wx) * v.z,
            (xz - wy) * v.x + (yz + wx) * v.y + (Fix64.One - (xx + yy)) * v.z);
    }
}
