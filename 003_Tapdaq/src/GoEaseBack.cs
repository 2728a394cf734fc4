/// <summary>
/// Easing that overshoots (backs up before leaving or passes the end before settling), by the
/// usual overshoot amount 1.70158, (t, b, c, d) as in GoEaseLinear.
/// </summary>
public static class GoEaseBack
{
    private const float cOvershoot = 1.70158f;

    public static float EaseIn(float t, float b, float c, float d)
    {
        t /= d;
        return c * t * t * ((cOvershoot + 1.0f) * t - cOvershoot) + b;
    }

    public static float EaseOut(float t, float b, float c, float d)
    {
        t = t / d - 1.0f;
        return c * (t * t * ((cOvershoot + 1.0f) * t + cOvershoot) + 1.0f) + b;
    }
}
