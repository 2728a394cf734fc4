/// <summary>
/// Sets a horizontal anchor: the left edge, the right edge, or centered on x.
/// </summary>
public enum HorizSide
{
	Left,
	Right,
	CenterX
}
