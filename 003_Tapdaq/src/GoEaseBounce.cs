/// <summary>
/// Easing like a ball dropped on the end value, bouncing three times, (t, b, c, d) as in
/// GoEaseLinear.
/// </summary>
public static class GoEaseBounce
{
    public static float EaseOut(float t, float b, float c, float d)
    {
        t /= d;
        if (t < 1.0f / 2.75f)
        {
            return c * (7.5625f * t * t) + b;
        }
        if (t < 2.0f / 2.75f)
        {
            t -= 1.5f / 2.75f;
            return c * (7.5625f * t * t + 0.75f) + b;
        }
        if (t < 2.5f / 2.75f)
        {
            t -= 2.25f / 2.75f;
            return c * (7.5625f * t * t + 0.9375f) + b;
        }
        t -= 2.625f / 2.75f;
        return c * (7.5625f * t * t + 0.984375f) + b;
    }

    public static float EaseIn(float t, float b, float c, float d)
    {
        return c - EaseOut(d - t, 0.0f, c, d) + b;
    }

    public static float EaseInOut(float t, float b, float c, float d)
    {
        if (t < d / 2.0f)
        {
            return EaseIn(t * 2.0f, 0.0f, c, d) * 0.5f + b;
        }
        return EaseOut(t * 2.0f - d, 0.0f, c, d) * 0.5f + c * 0.5f + b;
    }
}
