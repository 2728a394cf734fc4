/*
 * Pairs a fixed-point current position with the previous position, stored as a Unity Vector3, and
 * lerps between them for drawing. Advance moves current into last, and SetImmediate sets both at
 * once.
 */
using UnityEngine;
using UnityEngine.Networking;

[SaveVersion (0)]
public class FInterpVector3
{
    public FInterpVector3() {}
    public FInterpVector3(Vector3 last, FixVector3 current) { mLast = last; mCurrent = current; }

    public FixVector3 Current { get { return mCurrent; } set { mCurrent = value; } }
    public Vector3 Last { get { return mLast; } }

    /// <summary>
    /// The component setters write into mCurrent only, so they change the target without moving
    /// Last, like a partial Set.
    /// </summary>
    public Fix64 x { get { return Current.x; } set { mCurrent.x = value; } }
    public Fix64 y { get { return Current.y; } set { mCurrent.y = value; } }
    public Fix64 z { get { return Current.z; } set { mCurrent.z = value; } }

    public Vector3 GetInterpolated( float t ) 
    {
        return Vector3.Lerp( mLast, mCurrent.ToVector3(), t );
    }

    public static implicit operator FixVector3( FInterpVector3 v ) { return v.mCurrent; }

    public void SetImmediate( FixVector3 v ) { mLast = v.ToVector3(); mCurrent = v; }
    public void Set( FixVector3 v ) { mCurrent = v; }    
    public void Advance() { mLast = mCurrent.ToVector3(); }

    public void Save( FBinWriter writer )
    {
        // Only the current value is saved. Load copies it into mLast, so interpolation after
        // loading starts with no movement.
        writer.Write( mCurrent );
    }

    public bool Load( FBinReader reader )
    {
        mCurrent = reader.ReadFixVector3();
        mLast = mCurrent.ToVector3();

        return true;
    }

    protected Vector3 mLast;
    protected FixVector3 mCurrent;
}
