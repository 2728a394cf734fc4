/*
 * Circle helpers in 2D: a line-versus-circle hit test and a point-in-circle test.
 */
using UnityEngine;

public static class FCircle
{
    /*
     * Find the points of intersection between a circle and a 2D line.
     * Returns the number of intersection points (0, 1, 2).  intersects[0]
     * and intersects[1] are the intersection points.
    */
    public static int RayIntersect(Vector2 center, float radius, Vector2 rayStart, Vector2 rayEnd, ref Vector2[] intersects)
    {
        // Substituting rayStart + t*dp into |p - center|² = r² gives a t² + b t + c = 0. Example:
        // center (0,0), r 1, (-2,0) to (2,0): a 16, b -16, c 3, disc 64, t 0.25 and 0.75, hits
        // (-1,0) and (1,0).
        Vector2 dp = rayEnd - rayStart;
        Vector2 diff = rayStart - center;

        float a = Vector2.Dot(dp, dp);
        float b = 2.0f * Vector2.Dot(diff, dp);
        float c = Vector2.Dot(diff, diff) - (radius * radius);
        float disc = (b * b) - (4.0f * a * c);
        if (disc < 0.0f)
        {
            return 0;
        }

        disc = Mathf.Sqrt(disc);
        float t1 = (-b - disc) / (2.0f * a);
        float t2 = (-b + disc) / (2.0f * a);
        // Only t below zero is rejected, so hits beyond rayEnd still count.
        if (t1 >= 0.0f && t2 >= 0.0f)
        {
            intersects[0] = rayStart + (dp * t1);
            intersects[1] = rayStart + (dp * t2);
            return 2;
        }
        else if (t1 >= 0.0f)
        {
            intersects[0] = rayStart + (dp * t1);
            return 1;
        }
        else if (t2 >= 0.0f)
        {
            intersects[0] = rayStart + (dp * t2);
            return 1;
        }
        return 0;
    }

    public static bool IsInside(Vector2 center, float radius, Vector2 point)
    {
        // Compares squared lengths strictly, so a point exactly on the circle is not inside.
        return (point - center).sqrMagnitude < (radius * radius);
    }
}
