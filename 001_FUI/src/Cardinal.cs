/// <summary>
/// Direction a hit comes from. FUtil.IncomingDirection2D answers with the compass names, and
/// FImpactPoint tests the side names: Right is a hit on the front, Left on the back, Up on the
/// left side, Down on the right side, so each side name is the compass value of that hit.
/// </summary>
public enum Cardinal
{
    North,
    East,
    South,
    West,

    Up = North,
    Right = East,
    Left = South,
    Down = West,
}
