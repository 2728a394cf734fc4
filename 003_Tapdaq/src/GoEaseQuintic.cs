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
}
