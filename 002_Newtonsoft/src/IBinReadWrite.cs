/// <summary>
/// An object that writes itself to a binary stream and reads itself back; BinRead answers false
/// when the data does not read.
/// </summary>
public interface IBinReadWrite
{
    bool BinRead(FBinReader reader);
    void BinWrite(FBinWriter writer);
}
