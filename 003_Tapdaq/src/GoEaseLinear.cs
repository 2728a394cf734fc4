/*
 * Easing functions take (t, b, c, d): the time elapsed t of a duration d, the start value b and
 * the change c, and return the value at t (b at t = 0, b + c at t = d).
 */
public static class GoEaseLinear
{
    public static float EaseNone(float t, float b, float c, float d)
    {
        return c * t / d + b;
    }
}
