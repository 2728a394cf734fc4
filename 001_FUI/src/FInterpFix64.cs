/*
 * Keeps the previous value as a float and the current one as Fix64, so rendering can blend between
 * them. Advance copies current into last, and SetImmediate sets both so no blend from an old value
 * happens.
 */
using UnityEngine;
using UnityEngine.Networking;

public class FInterpFix64
{
    public FInterpFix64() {}
    public FInterpFix64(float last, Fix64 current) { mLast = last; mCurrent = current; }

    public Fix64 Current { get { return mCurrent; } set { mCurrent = value; } }
    public float Last { get { return mLast; } }

    public float GetInterpolated( float t ) 
    {
        // Mathf.Lerp clamps t to the range 0 to 1.
        return Mathf.Lerp( mLast, (float)mCurrent, t );
    }

    public static implicit operator Fix64( FInterpFix64 v ) { return v.mCurrent; }

    public void SetImmediate( Fix64 v ) { mLast = (float)v; mCurrent = v; }
    public void Set( Fix64 v ) { mCurrent = v; }
    public void Advance() { mLast = (float)mCurrent; }

    protected float mLast;
    protected Fix64 mCurrent;
}
