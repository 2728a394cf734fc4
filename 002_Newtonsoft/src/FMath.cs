using System;
using System.Collections.Generic;

/// <summary>
/// Float math helpers (the fixed-point ones are in FMathUtil and Fix64).
/// </summary>
public static class FMath
{
    public const float Epsilon = 0.0001f;
    public const float Rad2Deg = (float)(180.0 / Math.PI);
    private const float cDeg2Rad = (float)(Math.PI / 180.0);

    // lerp functions by value type, registered at start (FUtil)
    private static Dictionary<Type, Delegate> mLerpFuncs = new Dictionary<Type, Delegate>();

    public static void AddLerpFunc(Type type, Delegate lerpFunc)
    {
        mLerpFuncs[type] = lerpFunc;
    }

    public static int FloorToInt(float f)
    {
        return (int)Math.Floor(f);
    }

    /// <summary>Rounds halves to the even number.</summary>
    public static int RoundToInt(float f)
    {
        return (int)Math.Round(f);
    }

    /// <summary>Smooth 0..1 ease: 3t^2 - 2t^3, t clamped to [0, 1].</summary>
    public static float smoothstep(float t)
    {
        if (t <= 0.0f)
        {
            return 0.0f;
        }
        if (t >= 1.0f)
        {
            return 1.0f;
        }
        return t * t * (3.0f - 2.0f * t);
    }

    /// <summary>Wraps an angle in degrees to [0, 360) and converts it to radians.</summary>
    public static float NormalizedDegreesToRadians(float degrees)
    {
        float wrapped = degrees % 360.0f;
        if (wrapped < 0.0f)
        {
            wrapped += 360.0f;
        }
        return wrapped * cDeg2Rad;
    }
}
