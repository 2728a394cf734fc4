using System;

/// <summary>
/// Easing along a quarter circle, (t, b, c, d) as in GoEaseLinear.
/// </summary>
public static class GoEaseCircular
{
    public static float EaseIn(float t, float b, float c, float d)
    {
        t /= d;
        return -c * ((float)Math.Sqrt(1.0f - t * t) - 1.0f) + b;
    }

    public static float EaseOut(float t, float b, float c, float d)
    {
        t = t / d - 1.0f;
        return c * (float)Math.Sqrt(1.0f - t * t) + b;
    }

    public static float EaseInOut(float t, float b, float c, float d)
    {
        t /= d / 2.0f;
        if (t < 1.0f)
        {
            return -c / 2.0f * ((float)Math.Sqrt(1.0f - t * t) - 1.0f) + b;
        }
        t -= 2.0f;
        return c / 2.0f * ((float)Math.Sqrt(1.0f - t * t) + 1.0f) + b;
    }
}
