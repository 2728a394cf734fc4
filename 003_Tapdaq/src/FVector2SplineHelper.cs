/*
 * Stateless Vector2 arithmetic and binary I/O for the generic Hermite spline. CreateCatmullRom
 * passes the shared Instance along with the caller's keys and times to build a Catmull-Rom spline.
 */
using UnityEngine;



public class FVector2SplineHelper : ISplineHelper<Vector2>
{
    public static FVector2SplineHelper Instance = new FVector2SplineHelper();

    public Vector2 Add(Vector2 a, Vector2 b) { return a + b; }

    public Vector2 MultiplyScalar(float a, Vector2 b) { return a * b; }

    public Vector2 Subtract(Vector2 a, Vector2 b) { return a - b; }

    public Vector2 BinRead(FBinReader reader) { return reader.ReadVector2(); }

    public void BinWrite(FBinWriter writer, Vector2 a) { writer.Write(a); }

    public static FHermiteSpline<Vector2> CreateCatmullRom(Vector2[] keys, float[] times, bool loopTangents)
    {
        return FHermiteSpline<Vector2>.CreateCatmullRom(Instance, keys, times, loopTangents);
    }
}
