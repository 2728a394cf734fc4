/// <summary>
/// Easing by t squared, (t, b, c, d) as in GoEaseLinear.
/// </summary>
public static class GoEaseQuadratic
{
    public static float EaseIn(float t, float b, float c, float d)
    {
        t /= d;
        return c * t * t + b;
    }

    public static float EaseOut(float t, float b, float c, float d)
    {
        t /= d;
        return -c * t * (t - 2.0f) + b;
    }

    public static float EaseInOut(float t, float b, float c, float d)
    {
        t /= d / 2.0f;
        if (t < 1.0f)
        {
            return c / 2.0f * t * t + b;
        }
        t -= 1.0f;
        return -c / 2.0f * (t * (t - 2.0f) - 1.0f) + b;
    }
}
