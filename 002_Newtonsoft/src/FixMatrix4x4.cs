/// <summary>
/// Fixed-point 4x4 matrix, fields mRowColumn (the engine's layout: column 3 holds the translation).
/// </summary>
public struct FixMatrix4x4
{
    /// <summary>
    /// Fields are named by row and column; TRS fills rows and columns 0 to 2 with rotation times
    /// scale and puts the position in column 3.
    /// </summary>
    public Fix64 m00, m01, m02, m03;
    public Fix64 m10, m11, m12, m13;
    public Fix64 m20, m21, m22, m23;
    public Fix64 m30, m31, m32, m33;

    /// <summary>The 16 elements in row order.</summary>
    public FixMatrix4x4(
        Fix64 m00, Fix64 m01, Fix64 m02, Fix64 m03,
        Fix64 m10, Fix64 m11, Fix64 m12, Fix64 m13,
        Fix64 m20, Fix64 m21, Fix64 m22, Fix64 m23,
        Fix64 m30, Fix64 m31, Fix64 m32, Fix64 m33)
    {
        this.m00 = m00; this.m01 = m01; this.m02 = m02; this.m03 = m03;
        this.m10 = m10; this.m11 = m11; this.m12 = m12; this.m13 = m13;
        this.m20 = m20; this.m21 = m21; this.m22 = m22; this.m23 = m23;
        this.m30 = m30; this.m31 = m31; this.m32 = m32; this.m33 = m33;
    }

    /// <summary>Translation * rotation * scale.</summary>
    public static FixMatrix4x4 TRS(FixVector3 pos, FixQuaternion q, FixVector3 s)
    {
        // Builds the rotation matrix of the quaternion, which holds only for a unit quaternion,
        // and scales column j by the j-th scale; applied to a point, this scales, then rotates,
        // then translates.
        Fix64 one = Fix64.One;
        Fix64 x2 = q.x * Fix64.Two, y2 = q.y * Fix64.Two, z2 = q.z * Fix64.Two;
        Fix64 xx = q.x * x2, yy = q.y * y2, zz = q.z * z2;
        Fix64 xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
        Fix64 wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
        return new FixMatrix4x4(
            (one - (yy + zz)) * s.x, (xy - wz) * s.y, (xz + wy) * s.z, pos.x,
            (xy + wz) * s.x, (one - (xx + zz)) * s.y, (yz - wx) * s.z, pos.y,
            (xz - wy) * s.x, (yz + wx) * s.y, (one - (xx + yy)) * s.z, pos.z,
            Fix64.Zero, Fix64.Zero, Fix64.Zero, one);
    }

    /// <summary>General 4x4 inverse (all zeros when the matrix is singular).</summary>
    public FixMatrix4x4 inverse
    {
        get
        {
            // s0 to s5 are the 2x2 minors of rows 0 and 1, and c0 to c5 those of rows 2 and 3; the
            // determinant is the signed sum of their products, and the same minors build every
            // cofactor below.
            Fix64 s0 = m00 * m11 - m10 * m01;
            Fix64 s1 = m00 * m12 - m10 * m02;
            Fix64 s2 = m00 * m13 - m10 * m03;
            Fix64 s3 = m01 * m12 - m11 * m02;
            Fix64 s4 = m01 * m13 - m11 * m03;
            Fix64 s5 = m02 * m13 - m12 * m03;
            Fix64 c5 = m22 * m33 - m32 * m23;
            Fix64 c4 = m21 * m33 - m31 * m23;
            Fix64 c3 = m21 * m32 - m31 * m22;
            Fix64 c2 = m20 * m33 - m30 * m23;
            Fix64 c1 = m20 * m32 - m30 * m22;
            Fix64 c0 = m20 * m31 - m30 * m21;
            Fix64 det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
            // Only an exactly zero determinant is caught; any other determinant is divided by, and
            // the results are clamped to the Fix64 range.
            if (det == Fix64.Zero)
            {
                // The default struct has every element zero.
                return new FixMatrix4x4();
            }
            return new FixMatrix4x4(
                (m11 * c5 - m12 * c4 + m13 * c3) / det,
                (-m01 * c5 + m02 * c4 - m03 * c3) / det,
                (m31 * s5 - m32 * s4 + m33 * s3) / det,
                (-m21 * s5 + m22 * s4 - m23 * s3) / det,
                (-m10 * c5 + m12 * c2 - m13 * c1) / det,
                (m00 * c5 - m02 * c2 + m03 * c1) / det,
                (-m30 * s5 + m32 * s2 - m33 * s1) / det,
                (m20 * s5 - m22 * s2 + m23 * s1) / det,
                (m10 * c4 - m11 * c2 + m13 * c0) / det,
                (-m00 * c4 + m01 * c2 - m03 * c0) / det,
                (m30 * s4 - m31 * s2 + m33 * s0) / det,
                (-m20 * s4 + m21 * s2 - m23 * s0) / det,
                (-m10 * c3 + m11 * c1 - m12 * c0) / det,
                (m00 * c3 - m01 * c1 + m02 * c0) / det,
                (-m30 * s3 + m31 * s1 - m32 * s0) / det,
                (m20 * s3 - m21 * s1 + m22 * s0) / det);
        }
    }

    /// <summary>Transforms a point (affine: 3x3 part plus the translation column).</summary>
    public FixVector3 MultiplyPoint(FixVector3 p)
    {
        // Row 3 is not used, so no perspective divide takes place.
        return new FixVector3(
            m00 * p.x + m01 * p.y + m02 * p.z + m03,
            m10 * p.x + m11 * p.y + m12 * p.z + m13,
            m20 * p.x + m21 * p.y + m22 * p.z + m23);
    }

    /// <summary>Transforms a direction (3x3 part only).</summary>
    public FixVector3 MultiplyVector(FixVector3 v)
    {
        return new FixVector3(
            m00 * v.x + m01 * v.y + m02 * v.z,
            m10 * v.x + m11 * v.y + m12 * v.z,
            m20 * v.x + m21 * v.y + m22 * v.z);
    }

    /// <summary>Splits a TRS matrix back into position, rotation and scale (a mirrored matrix gets a negative x scale).</summary>
    public void DecomposeTRS(out FixVector3 pos, out FixQuaternion rot, out FixVector3 scale)
    {
        pos = new FixVector3(m03, m13, m23);
        FixVector3 right = new FixVector3(m00, m10, m20);
        FixVector3 up = new FixVector3(m01, m11, m21);
        FixVector3 forward = new FixVector3(m02, m12, m22);
        // Column lengths are the scales, since TRS scales whole columns.
        Fix64 sx = right.magnitude;
        Fix64 sy = up.magnitude;
        Fix64 sz = forward.magnitude;
        // A negative triple product means the basis is mirrored; the sign goes on x, and dividing
        // right by the negative sx below flips that column back, so FromBasis gets an unmirrored
        // basis.
        if (FixVector3.Dot(right, FixVector3.Cross(up, forward)) < Fix64.Zero)
        {
            sx = -sx;
        }
        scale = new FixVector3(sx, sy, sz);
        // Dividing by a zero scale would throw DivideByZeroException, so the rotation falls back
        // to identity instead.
        if (sx == Fix64.Zero || sy == Fix64.Zero || sz == Fix64.Zero)
        {
            rot = FixQuaternion.identity;
            return;
        }
        rot = FixQuaternion.FromBasis(right / sx, up / sy, forward / sz);
    }
}
