/*
 * Pairs a fixed-point current rotation with the previous rotation, stored as a Unity Quaternion,
 * and slerps between them. Advance must run before Set for Last to hold the previous step's
 * rotation.
 */
using UnityEngine;
using UnityEngine.Networking;

[SaveVersion (0)]
public class FInterpQuaternion
{
    public FInterpQuaternion() {}
    public FInterpQuaternion(Quaternion last, FixQuaternion current) { mLast = last; mCurrent = current; }

    public FixQuaternion Current { get { return mCurrent; } set { mCurrent = value; } }
    public Quaternion Last { get { return mLast; } }

    public Quaternion GetInterpolated( float t ) 
    {
        return Quaternion.Slerp( mLast, mCurrent.ToQuaternion(), t );
    }

    public static implicit operator FixQuaternion( FInterpQuaternion v ) { return v.mCurrent; }

    public void SetImmediate( FixQuaternion v ) { mLast = v.ToQuaternion(); mCurrent = v; }
    public void Set( FixQuaternion v ) { mCurrent = v; }    
    public void Advance() { mLast = mCurrent.ToQuaternion(); }

    public void Save( FBinWriter writer )
    {
        // Only the current value is saved. Load copies it into mLast, so the first interpolation
        // after loading shows no blend.
        writer.Write( mCurrent );
    }

    public bool Load( FBinReader reader )
    {
        mCurrent = reader.ReadFixQuaternion();
        mLast = mCurrent.ToQuaternion();

        return true;
    }

    protected Quaternion mLast;
    protected FixQuaternion mCurrent;
}
