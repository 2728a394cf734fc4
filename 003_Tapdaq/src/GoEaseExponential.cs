using System;

/// <summary>
/// Easing by powers of two, exact at both ends, (t, b, c, d) as in GoEaseLinear.
/// </summary>
public static class GoEaseExponential
{
    public static float EaseOut(float t, float b, float c, float d)
    {
        if (t == d)
        {
            return b + c;
        }
        return c * (1.0f - (float)Math.Pow(2.0, -10.0 * t / d)) + b;
    }
}
