using System;

/// <summary>
/// Easing by powers of two, exact at both ends, (t, b, c, d) as in GoEaseLinear.
/// </summary>
public static class GoEaseExponential
{
    public static float EaseIn(float t, float b, float c, float d)
    {
        if (t == 0.0f)
        {
            return b;
        }
        return c * (float)Math.Pow(2.0, 10.0 * (t / d - 1.0)) + b;
    }

    public static float EaseOut(float t, float b, float c, float d)
    {
        if (t == d)
        {
            return b + c;
        }
        return c * (1.0f - (float)Math.Pow(2.0, -10.0 * t / d)) + b;
    }

    public static float EaseInOut(float t, float b, float c, float d)
    {
        if (t == 0.0f)
        {
            return b;
        }
        if (t == d)
        {
            return b + c;
        }
        t /= d / 2.0f;
        if (t < 1.0f)
        {
            return c / 2.0f * (float)Math.Pow(2.0, 10.0 * (t - 1.0)) + b;
        }
        t -= 1.0f;
        return c / 2.0f * (2.0f - (float)Math.Pow(2.0, -10.0 * t)) + b;
    }
}
