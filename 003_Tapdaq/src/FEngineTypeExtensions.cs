/*
 * Extensions on engine value types used by the 2D renderer and UI: a colour with its alpha
 * scaled, a rect scaled as a whole, the distance from a rect to a point (0 inside), the
 * overlap of two rects (empty, at the nearest edge, when they do not overlap), and looking up a
 * bone of a skeleton by name.
 */
using UnityEngine;

public static class FEngineTypeExtensions
{
    public static Color CloneWithMultipliedAlpha(this Color color, float alphaMultiplier)
    {
        return new Color(color.r, color.g, color.b, color.a * alphaMultiplier);
    }

    // Multiplies position and size, e.g. a rect in pixels times 1/DisplayScale gives points.
    public static Rect CloneAndMultiply(this Rect rect, float multiplier)
    {
        return new Rect(rect.x * multiplier, rect.y * multiplier, rect.width * multiplier, rect.height * multiplier);
    }

    public static float DistanceToPoint(this Rect rect, Vector2 point)
    {
        float dx = Mathf.Max(0f, Mathf.Max(rect.xMin - point.x, point.x - rect.xMax));
        float dy = Mathf.Max(0f, Mathf.Max(rect.yMin - point.y, point.y - rect.yMax));
        return Mathf.Sqrt(dx * dx + dy * dy);
    }

    public static Rect Intersect(this Rect rect, Rect other)
    {
        float xMin = Mathf.Max(rect.xMin, other.xMin);
        float yMin = Mathf.Max(rect.yMin, other.yMin);
        float xMax = Mathf.Max(xMin, Mathf.Min(rect.xMax, other.xMax));
        float yMax = Mathf.Max(yMin, Mathf.Min(rect.yMax, other.yMax));
        return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
    }

    public static Transform FindBone(this string boneName, Transform[] skeleton)
    {
        return FUtil.FindBone(boneName, skeleton);
    }
}
