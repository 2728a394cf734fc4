/*
 * Plays an animation on the target entity when the action starts and keeps the action going while
 * that animation runs. OnStart keeps the FAnimState returned by the target's PlayAnimType, and
 * OnUpdate checks it each tick, returning false once the action is zero-duration, no state came
 * back, the state is disabled, its speed is below epsilon without spinOnStoppedAnim, or its
 * current time has reached its duration.
 */
using GameLib.Util;

public class FEntityActionPlayAnimType : FEntityAction
{
    protected int mAnimType;
    protected float mAnimSpeed;
    protected bool mRecursive;
    protected bool mSpinOnStoppedAnim;
    protected bool mZeroDuration;
    protected IAnimTagResponder mTagResponder;

    public FAnimState            mAnimState;

    public FEntityActionPlayAnimType( int animType, float animSpeed, bool recursive, IAnimTagResponder tagResponder, bool zeroDuration = false, bool spinOnStoppedAnim = false )
    {
        mAnimType = animType;
        mAnimSpeed = animSpeed;
        mRecursive = recursive;
        mTagResponder = tagResponder;
        mZeroDuration = zeroDuration;
        mSpinOnStoppedAnim = spinOnStoppedAnim;
    }

    /// <summary>
    /// Same as the int overload; the AnimTypes value is cast to its int.
    /// </summary>
    public FEntityActionPlayAnimType( AnimTypes animType, float animSpeed, bool recursive, IAnimTagResponder tagResponder, bool zeroDuration = false, bool spinOnStoppedAnim = false ) : this( (int)animType, animSpeed, recursive, tagResponder, zeroDuration, spinOnStoppedAnim )
    {
    }

    public int AnimType { get { return mAnimType; } }

    public float AnimSpeed { get { return mAnimSpeed; } }

    public bool Recursive { get { return mRecursive; } }

    public bool SpinOnStoppedAnim { get { return mSpinOnStoppedAnim; } }

    public bool ZeroDuration { get { return mZeroDuration; } }

    public IAnimTagResponder TagResponder { get { return mTagResponder; } }

    public override void OnSetTarget()
    {
        base.OnSetTarget();
    }

    public override void OnStart()
    {
        mAnimState = mTarget.PlayAnimType( mAnimType, mAnimSpeed, mRecursive, mTagResponder );
    }

    public override bool OnUpdate( Fix64 deltaTime )
    {
        // Checked first, so a zero-duration action ends on its first update without reading
        // mAnimState.
        if( mZeroDuration )
        {
            return false;
        }
        if( mAnimState == null )
        {
            return false;
        }
        if( !mAnimState.Enabled )
        {
            return false;
        }
        if( !SpinOnStoppedAnim && mAnimState.Speed < FMath.Epsilon )
        {
            return false;
        }
        if( mAnimState.CurrentTime >= mAnimState.Duration )
        {
            return false;
        }
        return true;
    }
}
