/// <summary>
/// Fixed-point 2D vector.
/// </summary>
public struct FixVector2
{
    public Fix64 x;
    public Fix64 y;

    /// <summary>
    /// Stores both components unchanged.
    /// </summary>
    public FixVector2(Fix64 vx, Fix64 vy)
    {
        x = vx;
        y = vy;
    }

    public string ToString(string format)
    {
        // Both components use the same format string, inside parentheses and separated by a comma
        // and space.
        return string.Format("({0}, {1})", x.ToString(format), y.ToString(format));
    }
}
