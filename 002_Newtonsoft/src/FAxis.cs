/// <summary>
/// A coordinate axis; the value is the component index into a vector (X = 0, Y = 1, Z = 2).
/// </summary>
public enum FAxis
{
    X = 0,
    Y = 1,
    Z = 2,
}
