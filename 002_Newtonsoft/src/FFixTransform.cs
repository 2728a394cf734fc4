/// <summary>
/// Holds a fixed-point 4x4 matrix and splits it into position, rotation and scale when one of those
/// properties is read; assigning Matrix clears the decomposed flag. Serialization writes and reads
/// only the matrix.
/// </summary>
public class FFixTransform
{
    public FixMatrix4x4 Matrix { get { return mMatrix; } set { mMatrix = value; mDecomposed = false; } }
    public FixVector3 Position { get { Decompose(); return mPosition; } }
    public FixQuaternion Rotation { get { Decompose(); return mRotation; } }
    public FixVector3 Scale { get { Decompose(); return mScale; } }

    protected FixMatrix4x4 mMatrix;
    protected FixVector3 mPosition;
    protected FixQuaternion mRotation;
    protected FixVector3 mScale;
    protected bool mDecomposed;

    public FFixTransform() { }

    public FFixTransform(FixMatrix4x4 matrix)
    {
        mMatrix = matrix;
    }

    public static FFixTransform CreateFromBinReader(FBinReader reader)
    {
        var ret = new FFixTransform();
        ret.BinRead(reader);
        return ret;
    }

    public void BinWrite(FBinWriter writer)
    {
        writer.Write(mMatrix);
    }

    public void BinRead(FBinReader reader)
    {
        mMatrix = reader.ReadFixMatrix4x4();
    }

    /// <summary>
    /// Returns at once when mDecomposed is set; otherwise DecomposeTRS fills the three stored parts
    /// from the current matrix.
    /// </summary>
    public void Decompose()
    {
        if (mDecomposed)
        {
            return;
        }

        mMatrix.DecomposeTRS(out mPosition, out mRotation, out mScale);
    }
}
