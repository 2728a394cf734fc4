/// <summary>
/// Fixed-point 3D geometry helpers and double range remapping: a triangle's centroid, a
/// Möller–Trumbore ray/triangle hit test that reports the hit distance through a ref argument, and
/// linear mapping from one range to another with optional clamping.
/// </summary>
public static class FMathUtil
{
    public static FixVector3 TriangleCentroid(FixVector3 p1, FixVector3 p2, FixVector3 p3)
    {
        return Fix64.OneThird * (p1 + p2 + p3);
    }

    public static bool RayIntersectTriangle(FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, FixVector3 v1, FixVector3 v2, FixVector3 v3, ref Fix64 t)
    {
        FixVector3 edge1 = v2 - v1;
        FixVector3 edge2 = v3 - v1;
        FixVector3 h = FixVector3.Cross(rayDirectionNormalized, edge2);
        Fix64 a = FixVector3.Dot(edge1, h);
        if (Fix64.Abs(a) < Fix64.Epsilon) // Ray is parallel to the triangle.
        {
            return false;
        }

        Fix64 f = Fix64.One / a;
        FixVector3 s = rayOrigin - v1;
        // u and v are the hit point's barycentric coordinates; inside the triangle both are
        // non-negative and u + v is at most 1.
        Fix64 u = f * (FixVector3.Dot(s, h));
        // The intersection lies outside of the triangle
        if (u < Fix64.Zero || u > Fix64.One)
        {
            return false;
        }

        FixVector3 q = FixVector3.Cross(s, edge1);
        Fix64 v = f * FixVector3.Dot(rayDirectionNormalized, q);
        // The intersection lies outside of the triangle
        if (v < Fix64.Zero || u + v > Fix64.One)
        {
            return false;
        }

        // t is the distance along the ray in units of the direction vector; it is written even
        // when the test below rejects a hit at or behind the origin.
        t = f * FixVector3.Dot(edge2, q);
        if (t > Fix64.Epsilon)
        {
            // Ray intersection
            return true;
        }

        return false;
    }

    public static double MapRangeUnclamped(double x, double inMin, double inMax, double outMin, double outMax)
    {
        // Example: x = 5 mapped from [0, 10] to [100, 200] gives 150; inMin equal to inMax divides
        // by zero.
        return (x - inMin) * (outMax - outMin) / (inMax - inMin) + outMin;
    }

    public static double MapRangeClamped(double x, double inMin, double inMax, double outMin, double outMax)
    {
        // Clamping into [outMin, outMax] assumes outMin is not greater than outMax.
        double ret = MapRangeUnclamped(x, inMin, inMax, outMin, outMax);
        if (ret < outMin)
        {
            ret = outMin;
        }
        if (ret > outMax)
        {
            ret = outMax;
        }
        return ret;
    }
}
