using System;

/// <summary>
/// Easing as a damped spring: an exponentially decaying sine with a period of 0.3 of the duration
/// (0.45 for InOut), (t, b, c, d) as in GoEaseLinear.
/// </summary>
public static class GoEaseElastic
{
    private const float cTwoPi = (float)(Math.PI * 2.0);

    public static float EaseIn(float t, float b, float c, float d)
    {
        if (t == 0.0f)
        {
            return b;
        }
        t /= d;
        if (t == 1.0f)
        {
            return b + c;
        }
        float p = d * 0.3f;
        float s = p / 4.0f;
        t -= 1.0f;
        return -(c * (float)Math.Pow(2.0, 10.0 * t) * (float)Math.Sin((t * d - s) * cTwoPi / p)) + b;
    }

    public static float EaseOut(float t, float b, float c, float d)
    {
        if (t == 0.0f)
        {
            return b;
        }
        t /= d;
        if (t == 1.0f)
        {
            return b + c;
        }
        float p = d * 0.3f;
        float s = p / 4.0f;
        return c * (float)Math.Pow(2.0, -10.0 * t) * (float)Math.Sin((t * d - s) * cTwoPi / p) + c + b;
    }

    public static float EaseInOut(float t, float b, float c, float d)
    {
        if (t == 0.0f)
        {
            return b;
        }
        t /= d / 2.0f;
        if (t == 2.0f)
        {
            return b + c;
        }
        float p = d * (0.3f * 1.5f);
        float s = p / 4.0f;
        t -= 1.0f;
        if (t < 0.0f)
        {
            return -0.5f * (c * (float)Math.Pow(2.0, 10.0 * t) * (float)Math.Sin((t * d - s) * cTwoPi / p)) + b;
        }
        return c * (float)Math.Pow(2.0, -10.0 * t) * (float)Math.Sin((t * d - s) * cTwoPi / p) * 0.5f + c + b;
    }
}
