/*
 * A 2D affine matrix. A local point p maps to (p.x*a + p.y*c + tx, p.x*b + p.y*d + ty).
 * ConcatAndCopyValues(first, second) applies first, then second (a child's local matrix, then its
 * parent's concatenated one). Translate, Rotate and SetScale apply after what the matrix already
 * does, while ConcatOther(m) and PreScale apply m or the scale before it. Angles are in radians.
 */
using System;
using UnityEngine;

public class FMatrix
{
    public float a = 1;
    public float b = 0;
    public float c = 0;
    public float d = 1;
    public float tx = 0;
    public float ty = 0;

    public FMatrix()
    {
    }

    public void Identity()
    {
        a = 1;
        b = 0;
        c = 0;
        d = 1;
        tx = 0;
        ty = 0;
    }

    public void CopyValues(FMatrix source)
    {
        a = source.a;
        b = source.b;
        c = source.c;
        d = source.d;
        tx = source.tx;
        ty = source.ty;
    }

    public FMatrix Clone()
    {
        FMatrix result = new FMatrix();
        result.CopyValues(this);
        return result;
    }

    /// <summary>
    /// Scale, then skew, then rotate, then translate to (x, y). sin and cos are those of the
    /// rotation angle (FNode passes the negated degrees so positive rotation turns clockwise).
    /// </summary>
    public void SetScaleSkewRotateT(float x, float y, float scaleX, float scaleY, float skewXTan, float skewYTan, float sin, float cos)
    {
        a = scaleX * (cos - sin * skewYTan);
        b = scaleX * (sin + cos * skewYTan);
        c = scaleY * (cos * skewXTan - sin);
        d = scaleY * (sin * skewXTan + cos);
        tx = x;
        ty = y;
    }

    /// <summary>
    /// this = second applied after first.
    /// </summary>
    public void ConcatAndCopyValues(FMatrix first, FMatrix second)
    {
        float na = second.a * first.a + second.c * first.b;
        float nb = second.b * first.a + second.d * first.b;
        float nc = second.a * first.c + second.c * first.d;
        float nd = second.b * first.c + second.d * first.d;
        float ntx = second.a * first.tx + second.c * first.ty + second.tx;
        float nty = second.b * first.tx + second.d * first.ty + second.ty;

        a = na;
        b = nb;
        c = nc;
        d = nd;
        tx = ntx;
        ty = nty;
    }

    /// <summary>
    /// this = other applied first, then this.
    /// </summary>
    public void ConcatOther(FMatrix other)
    {
        ConcatAndCopyValues(other, this);
    }

    public void InvertAndCopyValues(FMatrix source)
    {
        float det = source.a * source.d - source.b * source.c;
        float na = source.d / det;
        float nb = -source.b / det;
        float nc = -source.c / det;
        float nd = source.a / det;
        float ntx = (source.c * source.ty - source.d * source.tx) / det;
        float nty = (source.b * source.tx - source.a * source.ty) / det;

        a = na;
        b = nb;
        c = nc;
        d = nd;
        tx = ntx;
        ty = nty;
    }

    /// <summary>
    /// this = source applied after a scale of (scaleX, scaleY).
    /// </summary>
    public void PreScale(float scaleX, float scaleY, FMatrix source)
    {
        a = source.a * scaleX;
        b = source.b * scaleX;
        c = source.c * scaleY;
        d = source.d * scaleY;
        tx = source.tx;
        ty = source.ty;
    }

    public void SetScale(float scaleX, float scaleY)
    {
        a = scaleX;
        b = 0;
        c = 0;
        d = scaleY;
    }

    public void Translate(float x, float y)
    {
        tx += x;
        ty += y;
    }

    public void Translate(Vector2 offset)
    {
        Translate(offset.x, offset.y);
    }

    /// <summary>
    /// Rotates counterclockwise by radians after what the matrix already does.
    /// </summary>
    public void Rotate(float radians)
    {
        float sin = (float)Math.Sin(radians);
        float cos = (float)Math.Cos(radians);

        float na = cos * a - sin * b;
        float nb = sin * a + cos * b;
        float nc = cos * c - sin * d;
        float nd = sin * c + cos * d;
        float ntx = cos * tx - sin * ty;
        float nty = sin * tx + cos * ty;

        a = na;
        b = nb;
        c = nc;
        d = nd;
        tx = ntx;
        ty = nty;
    }

    public float GetScaleX()
    {
        return (float)Math.Sqrt(a * a + b * b);
    }

    public float GetScaleY()
    {
        return (float)Math.Sqrt(c * c + d * d);
    }

    /// <summary>
    /// The angle of the transformed x axis, in radians (counterclockwise positive).
    /// </summary>
    public float GetRotation()
    {
        return (float)Math.Atan2(b, a);
    }

    public bool SameTranslation(FMatrix other)
    {
        return tx == other.tx && ty == other.ty;
    }

    public bool SameScaleRotation(FMatrix other)
    {
        return a == other.a && b == other.b && c == other.c && d == other.d;
    }

    public Vector2 GetNewTransformedVector(Vector2 v)
    {
        return new Vector2(v.x * a + v.y * c + tx, v.x * b + v.y * d + ty);
    }

    public Vector3 GetVector3FromLocalVector2(Vector2 v, float z)
    {
        return new Vector3(v.x * a + v.y * c + tx, v.x * b + v.y * d + ty, z);
    }

    public void ApplyVector3FromLocalVector2(out Vector3 result, Vector2 v, float z = 0)
    {
        result = new Vector3(v.x * a + v.y * c + tx, v.x * b + v.y * d + ty, z);
    }
}

/// <summary>
/// The ref form of ApplyVector3FromLocalVector2 (C# cannot overload on ref versus out, so this
/// one is an extension that the compiler picks when the instance out form does not apply).
/// </summary>
public static class FMatrixExtensions
{
    public static void ApplyVector3FromLocalVector2(this FMatrix m, ref Vector3 result, Vector2 v, float z)
    {
        m.ApplyVector3FromLocalVector2(out result, v, z);
    }
}
