/// <summary>
/// Easing by t to the fifth, (t, b, c, d) as in GoEaseLinear.
/// </summary>
public static class GoEaseQuintic
{
    public static float EaseIn(float t, float b, float c, float d)
    {
        t /= d;
        return c * t * t * t * t * t + b;
    }

    public static float EaseOut(float t, float b, float c, float d)
    {
        t = t / d - 1.0f;
        return c * (t * t * t * t * t + 1.0f) + b;
    }

    public static float EaseInOut(float t, float b, float c, float d)
    {
        t /= d / 2.0f;
        if (t < 1.0f)
        {
            return c / 2.0f * t * t * t * t * t + b;
        }
        t -= 2.0f;
        return c / 2.0f * (t * t * t * t * t + 2.0f) + b;
    }
}
