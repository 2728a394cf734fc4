/// <summary>
/// Sets a vertical anchor; Bottom is 0, then Top, then CenterY on y.
/// </summary>
public enum VertSide
{
	Bottom,
	Top,
	CenterY,
	Center = CenterY,
	Middle = CenterY
}
