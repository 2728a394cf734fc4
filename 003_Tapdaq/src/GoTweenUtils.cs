/*
 * Helpers shared by the tweens and by the program's own tween actions: the easing function of a
 * GoEaseType, property getters and setters bound by reflection, and unclamped lerps whose second
 * argument is the change from the start (start + diff * t), so overshooting eases go past the end.
 */
using System;
using System.Reflection;
using UnityEngine;

public static class GoTweenUtils
{
    public static Func<float, float, float, float, float> easeFunctionForType(GoEaseType easeType)
    {
        switch (easeType)
        {
            case GoEaseType.Linear: return GoEaseLinear.EaseNone;

            case GoEaseType.SineIn: return GoEaseSinusoidal.EaseIn;
            case GoEaseType.SineInOut: return GoEaseSinusoidal.EaseInOut;

            case GoEaseType.QuadIn: return GoEaseQuadratic.EaseIn;
            case GoEaseType.QuadOut: return GoEaseQuadratic.EaseOut;
            case GoEaseType.QuadInOut: return GoEaseQuadratic.EaseInOut;

            case GoEaseType.QuintIn: return GoEaseQuintic.EaseIn;
            case GoEaseType.ExpoOut: return GoEaseExponential.EaseOut;

            case GoEaseType.BackIn: return GoEaseBack.EaseIn;
            case GoEaseType.BackOut: return GoEaseBack.EaseOut;
        }

        return GoEaseLinear.EaseNone;
    }

    /// <summary>
    /// A delegate of type T (an Action of the property's type) that sets the target's public
    /// property, or null when the target has no such writable property.
    /// </summary>
    public static T setterForProperty<T>(object target, string propertyName) where T : class
    {
        PropertyInfo property = target.GetType().GetProperty(propertyName);
        if (property == null)
        {
            return null;
        }

        MethodInfo setter = property.GetSetMethod();
        if (setter == null)
        {
            return null;
        }

        return Delegate.CreateDelegate(typeof(T), target, setter) as T;
    }

    /// <summary>
    /// A delegate of type T (a Func of the property's type) that reads the target's public
    /// property, or null when the target has no such readable property.
    /// </summary>
    public static T getterForProperty<T>(object target, string propertyName) where T : class
    {
        PropertyInfo property = target.GetType().GetProperty(propertyName);
        if (property == null)
        {
            return null;
        }

        MethodInfo getter = property.GetGetMethod();
        if (getter == null)
        {
            return null;
        }

        return Delegate.CreateDelegate(typeof(T), target, getter) as T;
    }

    public static Color unclampedColorLerp(Color start, Color diff, float t)
    {
        return new Color(start.r + diff.r * t, start.g + diff.g * t, start.b + diff.b * t, start.a + diff.a * t);
    }

    public static Vector2 unclampedVector2Lerp(Vector2 start, Vector2 diff, float t)
    {
        return new Vector2(start.x + diff.x * t, start.y + diff.y * t);
    }

    public static Vector3 unclampedVector3Lerp(Vector3 start, Vector3 diff, float t)
    {
        return new Vector3(start.x + diff.x * t, start.y + diff.y * t, start.z + diff.z * t);
    }

    public static Vector4 unclampedVector4Lerp(Vector4 start, Vector4 diff, float t)
    {
        return new Vector4(start.x + diff.x * t, start.y + diff.y * t, start.z + diff.z * t, start.w + diff.w * t);
    }
}
