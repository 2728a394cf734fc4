/*
 * Vector3 counterpart of the spline helper that supplies add, scale, subtract and binary I/O to
 * FHermiteSpline through a shared Instance. It adds an overload that generates evenly spaced key
 * times.
 */
using UnityEngine;

public class FVector3SplineHelper : ISplineHelper<Vector3>
{
    public static FVector3SplineHelper Instance = new FVector3SplineHelper();
    public Vector3 Add(Vector3 a, Vector3 b) { return a + b; }
    public Vector3 MultiplyScalar(float a, Vector3 b) { return a * b; }
    public Vector3 Subtract(Vector3 a, Vector3 b) { return a - b; }
    public Vector3 BinRead(FBinReader reader) { return reader.ReadVector3(); }
    public void BinWrite(FBinWriter writer, Vector3 a) { writer.Write(a); }
    public static FHermiteSpline<Vector3> CreateCatmullRom(Vector3[] keys, float[] times, bool loopTangents)
    {
        return FHermiteSpline<Vector3>.CreateCatmullRom(Instance, keys, times, loopTangents);
    }

    public static FHermiteSpline<Vector3> CreateCatmullRom(Vector3[] keys, bool loopTangents)
    {
        float[] times = new float[keys.Length];
        // Spaces key times evenly over 0..1, so the last key always lands on 1: four keys give a
        // step of 1/3 and times 0, 0.333, 0.667, 1.
        float step = 1.0f / (keys.Length - 1);
        for (int i = 0; i < times.Length; ++i) { times[i] = i * step; }
        return CreateCatmullRom(keys, times, loopTangents);
    }

    public static FHermiteSpline<Vector3> Create()
    {
        return new FHermiteSpline<Vector3>(Instance);
    }
}
