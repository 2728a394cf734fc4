/*
 * One property a tween drives. GoTweenConfig keeps unprepared ones as templates; each GoTween
 * takes its own copies, so one config can start several tweens. Prepare binds the copy to the
 * target's public property and reads its start value; SetValue writes start + change * easedT,
 * where the change is the end value minus the start, or the given amount for relative properties.
 */
using UnityEngine;

public abstract class GoTweenProperty
{
    protected string mPropertyName;
    protected bool mIsRelative;

    protected GoTweenProperty(string propertyName, bool isRelative)
    {
        mPropertyName = propertyName;
        mIsRelative = isRelative;
    }

    public string PropertyName
    {
        get { return mPropertyName; }
    }

    public GoTweenProperty Clone()
    {
        return (GoTweenProperty)MemberwiseClone();
    }

    /// <summary>
    /// False when the target has no readable and writable property of that name and type.
    /// </summary>
    public abstract bool Prepare(object target);

    public abstract void SetValue(float easedT);
}

public abstract class GoTweenProperty<T> : GoTweenProperty
{
    protected T mValue;
    protected T mStartValue;
    protected T mDiffValue;
    protected System.Func<T> mGetter;
    protected System.Action<T> mSetter;

    protected GoTweenProperty(string propertyName, T value, bool isRelative) : base(propertyName, isRelative)
    {
        mValue = value;
    }

    public override bool Prepare(object target)
    {
        mGetter = GoTweenUtils.getterForProperty<System.Func<T>>(target, mPropertyName);
        mSetter = GoTweenUtils.setterForProperty<System.Action<T>>(target, mPropertyName);
        if (mGetter == null || mSetter == null)
        {
            return false;
        }

        mStartValue = mGetter();
        mDiffValue = mIsRelative ? mValue : Subtract(mValue, mStartValue);
        return true;
    }

    public override void SetValue(float easedT)
    {
        mSetter(Lerp(mStartValue, mDiffValue, easedT));
    }

    protected abstract T Subtract(T a, T b);

    protected abstract T Lerp(T start, T diff, float t);
}

public class GoFloatTweenProperty : GoTweenProperty<float>
{
    public GoFloatTweenProperty(string propertyName, float value, bool isRelative) : base(propertyName, value, isRelative)
    {
    }

    protected override float Subtract(float a, float b)
    {
        return a - b;
    }

    protected override float Lerp(float start, float diff, float t)
    {
        return start + diff * t;
    }
}

public class GoColorTweenProperty : GoTweenProperty<Color>
{
    public GoColorTweenProperty(string propertyName, Color value, bool isRelative) : base(propertyName, value, isRelative)
    {
    }

    protected override Color Subtract(Color a, Color b)
    {
        return a - b;
    }

    protected override Color Lerp(Color start, Color diff, float t)
    {
        return GoTweenUtils.unclampedColorLerp(start, diff, t);
    }
}

public class GoVector2TweenProperty : GoTweenProperty<Vector2>
{
    public GoVector2TweenProperty(string propertyName, Vector2 value, bool isRelative) : base(propertyName, value, isRelative)
    {
    }

    protected override Vector2 Subtract(Vector2 a, Vector2 b)
    {
        return a - b;
    }

    protected override Vector2 Lerp(Vector2 start, Vector2 diff, float t)
    {
        return GoTweenUtils.unclampedVector2Lerp(start, diff, t);
    }
}
