/// <summary>
/// Names the four edges of a rectangle, numbered Left (0) through Bottom (3).
/// </summary>
public enum Constraint
{
	Left,
	Right,
	Top,
	Bottom
}
