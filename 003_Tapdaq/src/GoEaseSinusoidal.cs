using System;

/// <summary>
/// Quarter and half sine wave easing, (t, b, c, d) as in GoEaseLinear.
/// </summary>
public static class GoEaseSinusoidal
{
    private const float cHalfPi = (float)(Math.PI / 2.0);

    public static float EaseIn(float t, float b, float c, float d)
    {
        return -c * (float)Math.Cos(t / d * cHalfPi) + c + b;
    }

    public static float EaseInOut(float t, float b, float c, float d)
    {
        return -c / 2.0f * ((float)Math.Cos(Math.PI * t / d) - 1.0f) + b;
    }
}
