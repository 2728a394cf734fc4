/*
 * Converts Unity's float-based Vector3, Quaternion and Matrix4x4 to and from fixed-point
 * counterparts, with one extension method per direction, and builds an FFixTransform from a
 * Transform. Going from fixed point back to Unity types casts each component to float.
 */
using UnityEngine;

/// <summary>
/// Fix vector3 extentions.
/// </summary>
public static class FFixedPointHelpers
{
    #region FixVector3 and Unity Vector3
    /// <summary>
    /// Passes the three float components to FixVector3.Make, which does the conversion to fixed
    /// point.
    /// </summary>
    public static FixVector3 ToFixVector3(this Vector3 v)
    {
        return 
            FixVector3.Make(
                v.x, 
                v.y, 
                v.z
                );
    }
    
    public static Vector3 ToVector3(this FixVector3 v)
    {
        return new Vector3(
            (float)v.x,
            (float)v.y, 
            (float)v.z
            );
    }
    #endregion

    #region FixQuaternion

    /// <summary>
    /// Copies x, y, z and w in the same order, so the quaternion is passed through component by
    /// component and not rebuilt from angles.
    /// </summary>
    public static FixQuaternion ToFixQuaternion(this Quaternion v)
    {
        return FixQuaternion.Make(
                v.x,
                v.y,
                v.z,
                v.w
        );
    }
    
    public static Quaternion ToQuaternion(this FixQuaternion v)
    {
        return new Quaternion(
            (float)v.x,
            (float)v.y,
            (float)v.z,
            (float)v.w
        );
    }

    #endregion

    #region FixMatrix4x4

    /// <summary>
    /// Each element is cast to Fix64 and passed in row order from m00 to m33, and ToMatrix4x4 maps
    /// the same field names back.
    /// </summary>
    public static FixMatrix4x4 ToFixMatrix4x4(this Matrix4x4 v)
    {
        return new FixMatrix4x4(
            (Fix64)v.m00,
            (Fix64)v.m01,
            (Fix64)v.m02,
            (Fix64)v.m03,

            (Fix64)v.m10,
            (Fix64)v.m11,
            (Fix64)v.m12,
            (Fix64)v.m13,

            (Fix64)v.m20,
            (Fix64)v.m21,
            (Fix64)v.m22,
            (Fix64)v.m23,

            (Fix64)v.m30,
            (Fix64)v.m31,
            (Fix64)v.m32,
            (Fix64)v.m33
        );
    }

    public static Matrix4x4 ToMatrix4x4(this FixMatrix4x4 v)
    {
        return new Matrix4x4 {
            m00 = (float)v.m00,
            m01 = (float)v.m01,
            m02 = (float)v.m02,
            m03 = (float)v.m03,

            m10 = (float)v.m10,
            m11 = (float)v.m11,
            m12 = (float)v.m12,
            m13 = (float)v.m13,

            m20 = (float)v.m20,
            m21 = (float)v.m21,
            m22 = (float)v.m22,
            m23 = (float)v.m23,

            m30 = (float)v.m30,
            m31 = (float)v.m31,
            m32 = (float)v.m32,
            m33 = (float)v.m33
        };
    }

    #endregion

    #region FFixTransform

    /// <summary>
    /// Uses localToWorldMatrix, so the result includes parent transforms and gives world-space
    /// position, rotation and scale.
    /// </summary>
    public static FFixTransform ToFFixTransform(this Transform v)
    {
        return new FFixTransform(v.localToWorldMatrix.ToFixMatrix4x4());
    }

    #endregion

}
