/// <summary>
/// Integer counterpart of FDeltaFix64Entry: an operation, its operand and an owner ID, fixed at
/// construction. It is saved as mode, value and ID in that order, and LoadInternal reads them back
/// in the same sequence.
/// </summary>
[SaveVersion(0)]
public class FDeltaIntEntry : ISaveRef
{
    protected DeltaOps mMode;
    protected int mValue = 0;
    protected int mUniqueID = -1;

    public FDeltaIntEntry()
    {
    }

    public FDeltaIntEntry(DeltaOps mode, int value, int uniqueID)
    {
        mMode = mode;
        mValue = value;
        mUniqueID = uniqueID;
    }

    public DeltaOps Mode
    {
        get { return mMode; }
    }

    public int Value
    {
        get { return mValue; }
    }

    public int UniqueID
    {
        get { return mUniqueID; }
    }

    public void SaveInternal(FSavegameWriter writer)
    {
        writer.WriteEnum(mMode);
        writer.Write(mValue);
        writer.Write(mUniqueID);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        mMode = reader.ReadEnum<DeltaOps>(DeltaOps.None);
        mValue = reader.ReadInt();
        mUniqueID = reader.ReadInt();
    }
}
