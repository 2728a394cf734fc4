/*
 * Tweens a named property of the target entity from a start value toward, or by, a tween value
 * over a fixed duration. The generic base resolves a setter on the target from the property name
 * and reads the start through a getter at start unless one was passed in. It also supplies an ease
 * function called as (elapsed, start, change, duration), and EasedT is that ease run from 0 to 1.
 * Each concrete class computes the value in OnUpdate, writes it through the setter and returns
 * true until Elapsed comes within DeltaTimeThreshhold of Duration. To classes ease toward the
 * tween value, and By classes offset the start by it.
 */
using System;
using GameLib.Util;
using UnityEngine;

public abstract class FEntityActionTweenProperty<T> : FEntityActionTweenPropertyBase
{
    /// <summary>
    /// Filled in OnSetTarget; every OnUpdate below calls it without a null check, so the property
    /// name must resolve to a setter on the target.
    /// </summary>
    protected Action<T> mPropertySetter;

    /// <summary>
    /// The end value for the To classes and the offset for the By classes.
    /// </summary>
    protected T mTweenValue;

    // When true, the initial value is read from the target's property getter in OnStart
    protected bool mGetInitialValueOnStart = true;

    protected T mInitialValue;
    /// <summary>
    /// Linear by default, but each constructor overwrites it with the ease it was given.
    /// </summary>
    protected Func<float, float, float, float, float> mEaseFunction = GoEaseLinear.EaseNone;

    /// <summary>
    /// Primary constructor; every other overload chains here, the GoEaseType ones after converting
    /// the type to its function.
    /// </summary>
    public FEntityActionTweenProperty(float duration, string propertyName, T tweenValue, Func<float, float, float, float, float> easeFunc)
    {
        mPropertyName = propertyName;
        mTweenValue = tweenValue;
        mDuration = (Fix64)duration;
        mEaseFunction = easeFunc;
    }

    public FEntityActionTweenProperty(float duration, string propertyName, T tweenValue, GoEaseType easeType) : this(duration, propertyName, tweenValue, GoTweenUtils.easeFunctionForType(easeType))
    {
    }

    /// <summary>
    /// Passing an initial value turns off the getter read in OnStart, so the tween starts from this
    /// value whatever the property holds then.
    /// </summary>
    public FEntityActionTweenProperty(float duration, string propertyName, T initialValue, T tweenValue, Func<float, float, float, float, float> easeFunc) : this(duration, propertyName, tweenValue, easeFunc)
    {
        mInitialValue = initialValue;
        mGetInitialValueOnStart = false;
    }

    public FEntityActionTweenProperty(float duration, string propertyName, T initialValue, T tweenValue, GoEaseType easeType) : this(duration, propertyName, tweenValue, easeType)
    {
        mInitialValue = initialValue;
        mGetInitialValueOnStart = false;
    }

    public Action<T> PropertySetter { get { return mPropertySetter; } }

    public T TweenValue { get { return mTweenValue; } }

    public T InitialValue { get { return mInitialValue; } }

    protected bool GetInitialValueOnStart { get { return mGetInitialValueOnStart; } }

    /// <summary>
    /// Settable, so a caller can swap the ease after construction; the next OnUpdate or EasedT read
    /// picks it up.
    /// </summary>
    public Func<float, float, float, float, float> EaseFunction
    {
        get { return mEaseFunction; }
        set { mEaseFunction = value; }
    }

    /// <summary>
    /// Splits one tween between two eases: the first cutover fraction of the duration covers the
    /// same fraction of the change with ease1, and the rest runs with ease2 from where that slice
    /// ends. With b 0, c 10, d 2 and cutover 0.5, ct is 1 and the slice is 5, so t 0.5 calls
    /// ease1(0.5, 0, 5, 1) and t 1.5 calls ease2(0.5, 5, 5, 1).
    /// </summary>
    public static float TestEaseOut(float t, float b, float c, float d, Func<float, float, float, float, float> ease1, Func<float, float, float, float, float> ease2, float cutover)
    {
        float ct = cutover*d;

        float slice2Amount = c*cutover;
        if (t < ct)
        {
            return ease1(t, b, slice2Amount, ct);
        }

        return ease2(t - ct, b + slice2Amount, c - slice2Amount, d - ct);
    }

    public override void OnSetTarget()
    {
        base.OnSetTarget();

        // look for a setter
        mPropertySetter = GoTweenUtils.setterForProperty<Action<T>>(mTarget, mPropertyName);
    }

    public override void OnStart()
    {
        base.OnStart();
        // When no getter is found the start falls back to default(T), such as 0 for float or a
        // zero vector, and the tween runs from there.
        if( mGetInitialValueOnStart )
        {
            var getterFunc = GoTweenUtils.getterForProperty<Func<T>>(mTarget, mPropertyName);
            if( getterFunc != null )
            {
                mInitialValue = getterFunc();
            }
            else
            {
                mInitialValue = default(T);
            }
        }
    }

    /// <summary>
    /// The ease evaluated with start 0 and change 1, giving normalized progress for the vector and
    /// color lerps; with a linear ease, Elapsed 0.25 of Duration 1 gives 0.25.
    /// </summary>
    public float EasedT
    {
        get { 
            return mEaseFunction((float)Elapsed, 0, 1, (float)Duration);
        }
    }
}

/// <summary>
/// Eases a float from the start to tweenValue by passing their difference as the change; start 2
/// and target 5 pass a change of 3, reaching 5 when Elapsed equals Duration under a linear ease.
/// </summary>
public class FEntityActionTweenPropertyToFloat : FEntityActionTweenProperty<float>
{
    public FEntityActionTweenPropertyToFloat( float duration, string propertyName, float tweenValue, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, tweenValue, easeType )
    {
    }

    public FEntityActionTweenPropertyToFloat( float duration, string propertyName, float initialValue, float tweenValue, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, initialValue, tweenValue, easeType )
    {
    }

    public FEntityActionTweenPropertyToFloat( float duration, string propertyName, float initialValue, float tweenValue, Func<float, float, float, float, float> easeFunc ) : base( duration, propertyName, initialValue, tweenValue, easeFunc )
    {
    }

    public override bool OnUpdate(Fix64 deltaTime)
    {
        float value = mEaseFunction((float)Elapsed, mInitialValue, mTweenValue - mInitialValue, (float)Duration);
        // Written before the end test so the frame that ends the tween still sets a value.
        mPropertySetter(value);

        // Ends slightly early: with Duration 1 this returns false once Elapsed reaches 1 minus
        // DeltaTimeThreshhold rather than exactly 1.
        if( Elapsed < Duration - DeltaTimeThreshhold )
        {
            return true;
        }

        return false;
    }
}

/// <summary>
/// Like the To float tween, but its end value comes from a callback that is invoked once in the
/// constructor to seed mTweenValue and again on every update, so the target can move during the
/// tween.
/// </summary>
public class FEntityActionTweenPropertyToFloatCallback : FEntityActionTweenProperty<float>
{
    protected Func<float> mTweenCallback;

    /// <summary>
    /// tweenCallback is invoked while the base constructor arguments are evaluated, so it must be
    /// callable at construction.
    /// </summary>
    public FEntityActionTweenPropertyToFloatCallback( float duration, string propertyName, Func<float> tweenCallback, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, tweenCallback(), easeType )
    {
        mTweenCallback = tweenCallback;
    }

    public FEntityActionTweenPropertyToFloatCallback(float duration, string propertyName, float initialValue, Func<float> tweenCallback, GoEaseType easeType = GoEaseType.Linear) : base(duration, propertyName, initialValue, tweenCallback(), easeType)
    {
        mTweenCallback = tweenCallback;
    }

    public FEntityActionTweenPropertyToFloatCallback(float duration, string propertyName, float initialValue, Func<float> tweenCallback, Func<float, float, float, float, float> easeFunc) : base(duration, propertyName, initialValue, tweenCallback(), easeFunc)
    {
        mTweenCallback = tweenCallback;
    }

    public override bool OnUpdate( Fix64 deltaTime )
    {
        //Calculate the tween value via this being recalced
        mTweenValue = mTweenCallback();

        // Because mTweenValue changes each frame, the change passed to the ease is recomputed too,
        // and the value follows the moving target.
        float value = mEaseFunction((float)Elapsed, mInitialValue, mTweenValue - mInitialValue, (float)Duration);
        mPropertySetter(value);

        if( Elapsed < Duration - DeltaTimeThreshhold )
        {
            return true;
        }

        return false;
    }
}

public class FEntityActionTweenPropertyToInt : FEntityActionTweenProperty<int>
{
    public FEntityActionTweenPropertyToInt( float duration, string propertyName, int tweenValue, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, tweenValue, easeType )
    {
    }

    public FEntityActionTweenPropertyToInt( float duration, string propertyName, int initialValue, int tweenValue, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, initialValue, tweenValue, easeType )
    {
    }

    public override bool OnUpdate(Fix64 deltaTime)
    {
        // The eased float is cast to int, which truncates toward zero: start 0, target 10 and an
        // eased 3.9 write 3, while an eased -3.9 writes -3.
        int value = (int)mEaseFunction((float)Elapsed, mInitialValue, mTweenValue - mInitialValue, (float)Duration);
        mPropertySetter(value);

        if( Elapsed < Duration - DeltaTimeThreshhold )
        {
            return true;
        }

        return false;
    }
}

/// <summary>
/// Vector2 version: the lerp gets the start, the difference to tweenValue and EasedT, whereas the
/// float classes pass elapsed and duration to the ease directly.
/// </summary>
public class FEntityActionTweenPropertyToVector2 : FEntityActionTweenProperty<Vector2>
{
    public FEntityActionTweenPropertyToVector2( float duration, string propertyName, Vector2 tweenValue, GoEaseType easeType = GoEaseType.Linear) : base(duration, propertyName, tweenValue, easeType)
    {
    }

    public FEntityActionTweenPropertyToVector2( float duration, string propertyName, Vector2 initialValue, Vector2 tweenValue, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, initialValue, tweenValue, easeType )
    {
    }

    public override bool OnUpdate(Fix64 deltaTime)
    {
        Vector2 value = GoTweenUtils.unclampedVector2Lerp(mInitialValue, mTweenValue - mInitialValue, EasedT);
        mPropertySetter(value);

        if( Elapsed < Duration - DeltaTimeThreshhold )

        {
            return true;
        }

        return false;
    }
}

/// <summary>
/// Vector3 version of the Vector2 To tween.
/// </summary>
public class FEntityActionTweenPropertyToVector3 : FEntityActionTweenProperty<Vector3>
{
    public FEntityActionTweenPropertyToVector3( float duration, string propertyName, Vector3 tweenValue, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, tweenValue, easeType )
    {
    }

    public FEntityActionTweenPropertyToVector3( float duration, string propertyName, Vector3 initialValue, Vector3 tweenValue, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, initialValue, tweenValue, easeType )
    {
    }

    public override bool OnUpdate(Fix64 deltaTime)
    {
        Vector3 value = GoTweenUtils.unclampedVector3Lerp(mInitialValue, mTweenValue - mInitialValue, EasedT);
        mPropertySetter(value);

        if( Elapsed < Duration - DeltaTimeThreshhold )
        {
            return true;
        }

        return false;
    }
}

/// <summary>
/// Vector4 version of the Vector2 To tween.
/// </summary>
public class FEntityActionTweenPropertyToVector4 : FEntityActionTweenProperty<Vector4>
{
    public FEntityActionTweenPropertyToVector4( float duration, string propertyName, Vector4 tweenValue, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, tweenValue, easeType )
    {
    }

    public FEntityActionTweenPropertyToVector4( float duration, string propertyName, Vector4 initialValue, Vector4 tweenValue, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, initialValue, tweenValue, easeType )
    {
    }

    public override bool OnUpdate(Fix64 deltaTime)
    {
        Vector4 value = GoTweenUtils.unclampedVector4Lerp(mInitialValue, mTweenValue - mInitialValue, EasedT);
        mPropertySetter(value);

        if( Elapsed < Duration - DeltaTimeThreshhold )
        {
            return true;
        }

        return false;
    }
}

/// <summary>
/// Color version of the same pattern; Color subtraction works per channel, alpha included, so alpha
/// is tweened too.
/// </summary>
public class FEntityActionTweenPropertyToColor : FEntityActionTweenProperty<Color>
{
    public FEntityActionTweenPropertyToColor( float duration, string propertyName, Color tweenValue, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, tweenValue, easeType )
    {
    }

    public FEntityActionTweenPropertyToColor( float duration, string propertyName, Color initialValue, Color tweenValue, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, initialValue, tweenValue, easeType )
    {
    }

    public override bool OnUpdate(Fix64 deltaTime)
    {
        Color value = GoTweenUtils.unclampedColorLerp(mInitialValue, mTweenValue - mInitialValue, EasedT);
        mPropertySetter(value);

        if( Elapsed < Duration - DeltaTimeThreshhold )
        {
            return true;
        }

        return false;
    }
}

/// <summary>
/// By tween: tweenValue is passed as the change itself, so the property ends at start plus
/// tweenValue; start 2 and tweenValue 5 end at 7 under a linear ease, where the To float tween
/// would end at 5.
/// </summary>
public class FEntityActionTweenPropertyByFloat : FEntityActionTweenProperty<float>
{
    public FEntityActionTweenPropertyByFloat( float duration, string propertyName, float tweenValue, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, tweenValue, easeType )
    {
    }

    public FEntityActionTweenPropertyByFloat( float duration, string propertyName, float initialValue, float tweenValue, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, initialValue, tweenValue, easeType )
    {
    }

    public override bool OnUpdate(Fix64 deltaTime)
    {
        
        // The full tweenValue is the change argument, so no difference with the start is taken
        // here.
        float value = mEaseFunction((float)Elapsed, mInitialValue, mTweenValue, (float)Duration);
        mPropertySetter(value);

        if (Elapsed < Duration - DeltaTimeThreshhold)
        {
            return true;
        }

        return false;
    }
}

/// <summary>
/// Truncates like the To int tween: start 10, tweenValue 3 and an eased 12.7 write 12.
/// </summary>
public class FEntityActionTweenPropertyByInt : FEntityActionTweenProperty<int>
{
    public FEntityActionTweenPropertyByInt( float duration, string propertyName, int tweenValue, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, tweenValue, easeType )
    {
    }

    public FEntityActionTweenPropertyByInt( float duration, string propertyName, int initialValue, int tweenValue, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, initialValue, tweenValue, easeType )
    {
    }

    public override bool OnUpdate(Fix64 deltaTime)
    {
        
        int value = (int)mEaseFunction((float)Elapsed, mInitialValue, mTweenValue, (float)Duration);
        mPropertySetter(value);

        if (Elapsed < Duration - DeltaTimeThreshhold)
        {
            return true;
        }

        return false;
    }
}

/// <summary>
/// Differs from the To Vector2 tween only in passing tweenValue unchanged as the lerp's second
/// argument, instead of tweenValue minus the start.
/// </summary>
public class FEntityActionTweenPropertyByVector2 : FEntityActionTweenProperty<Vector2>
{
    public FEntityActionTweenPropertyByVector2( float duration, string propertyName, Vector2 tweenValue, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, tweenValue, easeType )
    {
    }

    public FEntityActionTweenPropertyByVector2( float duration, string propertyName, Vector2 initialValue, Vector2 tweenValue, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, initialValue, tweenValue, easeType )
    {
    }

    public override bool OnUpdate(Fix64 deltaTime)
    {
        
        Vector2 value = GoTweenUtils.unclampedVector2Lerp(mInitialValue, mTweenValue, EasedT);
        mPropertySetter(value);

        if (Elapsed < Duration - DeltaTimeThreshhold)

        {
            return true;
        }

        return false;
    }
}

/// <summary>
/// Vector3 version of the Vector2 By tween.
/// </summary>
public class FEntityActionTweenPropertyByVector3 : FEntityActionTweenProperty<Vector3>
{
    public FEntityActionTweenPropertyByVector3( float duration, string propertyName, Vector3 tweenValue, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, tweenValue, easeType )
    {
    }

    public FEntityActionTweenPropertyByVector3( float duration, string propertyName, Vector3 initialValue, Vector3 tweenValue, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, initialValue, tweenValue, easeType )
    {
    }

    public override bool OnUpdate(Fix64 deltaTime)
    {
        
        Vector3 value = GoTweenUtils.unclampedVector3Lerp(mInitialValue, mTweenValue, EasedT);
        mPropertySetter(value);

        if (Elapsed < Duration - DeltaTimeThreshhold)
        {
            return true;
        }

        return false;
    }
}

/// <summary>
/// Vector4 version of the Vector2 By tween.
/// </summary>
public class FEntityActionTweenPropertyByVector4 : FEntityActionTweenProperty<Vector4>
{
    public FEntityActionTweenPropertyByVector4( float duration, string propertyName, Vector4 tweenValue, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, tweenValue, easeType )
    {
    }

    public FEntityActionTweenPropertyByVector4( float duration, string propertyName, Vector4 initialValue, Vector4 tweenValue, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, initialValue, tweenValue, easeType )
    {
    }

    public override bool OnUpdate(Fix64 deltaTime)
    {
        
        Vector4 value = GoTweenUtils.unclampedVector4Lerp(mInitialValue, mTweenValue, EasedT);
        mPropertySetter(value);

        if (Elapsed < Duration - DeltaTimeThreshhold)
        {
            return true;
        }

        return false;
    }
}

/// <summary>
/// Color By tween; as in the vector By classes, tweenValue goes to the lerp unchanged.
/// </summary>
public class FEntityActionTweenPropertyByColor : FEntityActionTweenProperty<Color>
{
    public FEntityActionTweenPropertyByColor( float duration, string propertyName, Color tweenValue, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, tweenValue, easeType )
    {
    }

    public FEntityActionTweenPropertyByColor( float duration, string propertyName, Color initialValue, Color tweenValue, GoEaseType easeType = GoEaseType.Linear ) : base( duration, propertyName, initialValue, tweenValue, easeType )
    {
    }

    public override bool OnUpdate(Fix64 deltaTime)
    {

        Color value = GoTweenUtils.unclampedColorLerp(mInitialValue, mTweenValue, EasedT);
        mPropertySetter(value);

        if (Elapsed < Duration - DeltaTimeThreshhold)
        {
            return true;
        }

        return false;
    }
}
