/// <summary>
/// Integer grid point on the x/z plane.
/// </summary>
public struct FPoint2
{
    public int x;
    public int z;

    public FPoint2(int x, int z)
    {
        this.x = x;
        this.z = z;
    }

    /// <summary>"x,z", as the parser reads it back.</summary>
    public string ToStringSimple()
    {
        return x.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + z.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
