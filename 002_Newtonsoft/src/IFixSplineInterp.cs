/// <summary>
/// What a fixed-point spline needs of its key type: the vector operations and binary save/load.
/// BinRead loads into the value itself (a struct key is updated in place).
/// </summary>
public interface IFixSplineInterp<T>
{
    T Add(T b);
    T Subtract(T b);
    T MultiplyScalar(Fix64 a);
    void BinWrite(FBinWriter writer);
    void BinRead(FBinReader reader);
}
